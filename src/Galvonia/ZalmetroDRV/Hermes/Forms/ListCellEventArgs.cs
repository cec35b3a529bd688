using System;
using System.Drawing;

using GALVONIA.ZalmetroDRV.Hermes.Data;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// Event arguments to the events invoked on generell list item events which are not related
    /// to a specific cell or region
    /// </summary>
    class ListCellEventArgs : EventArgs
    {
        /// <summary>
        /// The ID of the last clicked cell
        /// </summary>
        private readonly int _cellIndex;

        /// <summary>
        /// The item of the last clicked cell
        /// </summary>
        private readonly IRecord _item;

        /// <summary>
        /// Initializes a new instance of the ListCellEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the last clicked cell
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last clicked cell in the parent list item widget
        /// </param>
        public ListCellEventArgs(ListItem item, int cellIndex)
        {
            // A ListItem is stored as an IRecord, so both constructors fill the same field. Item
            // later checks whether the stored value is a ListItem.
            _item = item;
            _cellIndex = cellIndex;
        }

        /// <summary>
        /// Initializes a new instance of the ListCellEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the last clicked cell
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last clicked cell in the parent list item widget
        /// </param>
        public ListCellEventArgs(IRecord item, int cellIndex)
        {
            _item = item;
            _cellIndex = cellIndex;
        }

        /// <summary>
        /// Gets the item of the last clicked cell
        /// </summary>
        public ListItem Item
        {
            get
            {
                // A record that is not a ListItem makes this getter throw. Handlers that may
                // receive plain records should read Record instead, which never throws.
                if (!(_item is ListItem))
                {
                    throw new InvalidCastException("Clicked list-item is an IRecord, not a ListItem!");
                }
                // The cast always succeeds here, because the type test above has already passed. A
                // null item also lands here: null fails the "is" test, so Item throws for a null
                // record as well.
                return (ListItem)_item;
            }
        }

        /// <summary>
        /// Gets the item of the last clicked cell
        /// </summary>
        public IRecord Record
        {
            // This returns the stored record in whatever type it was passed in, including null. It
            // never throws, unlike Item.
            get { return _item; }
        }

        /// <summary>
        /// Gets the ID of the last clicked cell
        /// </summary>
        public int CellIndex
        {
            // The value is returned exactly as given to the constructor. This class never checks
            // it against the number of cells.
            get { return _cellIndex; }
        }
    }

    /// <summary>
    /// Event arguments to the events invoked on list item button click events which are
    /// no related to a specific cell or region
    /// </summary>
    class ListCellButtonClickEventArgs : ListCellEventArgs
    {
        /// <summary>
        /// The last clicked position
        /// </summary>
        private readonly Point _location;

        /// <summary>
        /// Gets the last clicked position
        /// </summary>
        public Point Location
        {
            get { return _location; }
        }

        /// <summary>
        /// Initializes a new instance of the ListCellButtonClickEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the parent list item widget
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last clicked cell in the parent list item widget
        /// </param>
        /// <param name="location">
        /// The last clicked position
        /// </param>
        public ListCellButtonClickEventArgs(ListItem item, int cellIndex, Point location)
            : this((IRecord)item, cellIndex, location)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ListCellButtonClickEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the parent list item widget
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last clicked cell in the parent list item widget
        /// </param>
        /// <param name="location">
        /// The last clicked position
        /// </param>
        public ListCellButtonClickEventArgs(IRecord item, int cellIndex, Point location)
            : base(item, cellIndex)
        {
            // The location is stored as it was received. Point is a value type, so later changes
            // to the caller's Point do not show up here.
            _location = location;
        }
    }

    /// <summary>
    /// Event arguments to the events invoked on list item gesture events
    /// </summary>
    class ListCellGestureEventArgs : ListCellEventArgs
    {
        /// <summary>
        /// The last gesture
        /// </summary>
        private readonly Gesture _gesture;

        /// <summary>
        /// Gets the last gesture
        /// </summary>
        public Gesture Gesture
        {
            get { return _gesture; }
        }

        /// <summary>
        /// Initializes a new instance of the ListCellGestureEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the parent list item widget
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last touched cell in the parent list item widget
        /// </param>
        /// <param name="gesture">
        /// The last gesture
        /// </param>
        public ListCellGestureEventArgs(ListItem item, int cellIndex, Gesture gesture)
            : this((IRecord)item, cellIndex, gesture)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ListCellGestureEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the parent list item widget
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last touched cell in the parent list item widget
        /// </param>
        /// <param name="gesture">
        /// The last gesture
        /// </param>
        public ListCellGestureEventArgs(IRecord item, int cellIndex, Gesture gesture)
            : base(item, cellIndex)
        {
            // The gesture is stored without any check. A null gesture is kept and returned by the
            // Gesture property.
            _gesture = gesture;
        }
    }

    /// <summary>
    /// Event arguments to the events invoked on list item button click events which are
    /// related to a specific region
    /// </summary>
    class ListCellRegionClickEventArgs : ListCellButtonClickEventArgs
    {
        /// <summary>
        /// The last clicked (handled) region in last clicked (handled) cell
        /// </summary>
        private readonly int _region;

        /// <summary>
        /// Gets the last clicked region in last clicked cell
        /// </summary>
        public int Region
        {
            get { return _region; }
        }

        /// <summary>
        /// Initializes a new instance of the ListCellRegionClickEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the parent list item widget
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last clicked cell in the parent list item widget
        /// </param>
        /// <param name="region">
        /// The last clicked region in last clicked cell
        /// </param>
        /// <param name="clickPosition">
        /// The last clicked position
        /// </param>
        public ListCellRegionClickEventArgs(ListItem item, int cellIndex, int region, Point clickPosition)
            : this((IRecord)item, cellIndex, region, clickPosition)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ListCellRegionClickEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the parent list item widget
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last clicked cell in the parent list item widget
        /// </param>
        /// <param name="region">
        /// The last clicked region in last clicked cell
        /// </param>
        /// <param name="clickPosition">
        /// The last clicked position
        /// </param>
        public ListCellRegionClickEventArgs(IRecord item, int cellIndex, int region, Point clickPosition)
            : base(item, cellIndex, clickPosition)
        {
            // The region is kept as a plain number with no range check. What its value means is
            // decided by whoever raises the event.
            _region = region;
        }
    }

    /// <summary>
    /// Event arguments to the events invoked on list item gesture events which are related to a specific region
    /// </summary>
    class ListCellRegionGestureEventArgs : ListCellGestureEventArgs
    {
        /// <summary>
        /// The last touched (handled) region in last handled cell
        /// </summary>
        private readonly int _region;

        /// <summary>
        /// Gets the last touched region in last touched cell
        /// </summary>
        public int Region
        {
            get { return _region; }
        }

        /// <summary>
        /// Initializes a new instance of the ListCellRegionGestureEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the last clicked cell
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last touched cell in the parent list item widget
        /// </param>
        /// <param name="region">
        /// The last touched region in last touched cell
        /// </param>
        /// <param name="gesture">
        /// The last gesture
        /// </param>
        public ListCellRegionGestureEventArgs(ListItem item, int cellIndex, int region, Gesture gesture)
            : this((IRecord)item, cellIndex, region, gesture)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ListCellRegionGestureEventArgs class
        /// </summary>
        /// <param name="item">
        /// The item of the last clicked cell
        /// </param>
        /// <param name="cellIndex">
        /// The index of the last touched cell in the parent list item widget
        /// </param>
        /// <param name="region">
        /// The last touched region in last touched cell
        /// </param>
        /// <param name="gesture">
        /// The last gesture
        /// </param>
        public ListCellRegionGestureEventArgs(IRecord item, int cellIndex, int region, Gesture gesture)
            : base(item, cellIndex, gesture)
        {
            // The region is stored unchecked, in the same way as in ListCellRegionClickEventArgs.
            _region = region;
        }
    }
}
