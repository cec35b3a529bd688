using System;
using GALVONIA.ZalmetroDRV.Hermes.Resources;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// Represents an item of a DropDownMenu.
    /// </summary>
    /// <remarks>
    /// To create a new MenuItem the <see cref="DropDownMenu.Add(string)"/> method can be used.
    /// </remarks>
    sealed class MenuItem
    {
        #region Events

        private EventHandler _clickEvent;

        /// <summary>
        /// The Click event is raised when the MenuItem is selected.
        /// </summary>
        /// <remarks>
        /// For further information see the class description.
        /// </remarks>
        /// <seealso cref="DropDownMenu"/>
        public event EventHandler Click
        {
            add { _clickEvent += value; }
            remove { _clickEvent -= value; }
        }

        /// <summary>
        /// Fires the <see cref="Click"/> event.
        /// </summary>
        internal void FireClickEvent()
        {
            if (_clickEvent != null)
                _clickEvent(this, EventArgs.Empty);
        }
        #endregion

        private DropDownMenu parent = null;
        private int index = -1;
        private string itemText = String.Empty;
        private ushort? itemTextId = null;
        private bool enabled = true;
        private Image _icon;

        /// <summary>
        /// Initializes a new instance of the MenuItem class.
        /// </summary>
        /// <param name="menu">Specifies the parent DropDownMenu</param>
        /// <param name="index">Specifies the index (0-based) of the item in the DropDownMenu.</param>
        /// <param name="caption">Specifies the Text of the item.</param>
        /// <param name="icon">Specifies the icon resource.</param>
        internal MenuItem(DropDownMenu menu, int index, string caption, Image icon)
        {
            // Index is later cast to byte for each menu command; a negative index is not rejected
            // here.
            if (index > 255)
                throw new ArgumentOutOfRangeException("Index may not be greater than " + ((byte)255).ToString());

            this.parent = menu;
            this.index = index;
            this.itemText = caption;
            this.itemTextId = null;
            // Adding the item to the menu uses its position, so MenuItem objects must be created
            // in index order.
            menu.AddMenuItem(caption);

            if (icon != null)
                menu.SetIcon((byte)index, (ushort)icon.ID);
            _icon = icon;
        }

        /// <summary>
        /// With createTelegrams false, the menu receives no add or icon command, so the item exists
        /// only on this side.
        /// </summary>
        internal MenuItem(DropDownMenu menu, int index, string caption, Image icon, bool createTelegrams)
        {
            if (index > 255)
                throw new ArgumentOutOfRangeException("Index may not be greater than " + ((byte)255).ToString());

            this.parent = menu;
            this.index = index;
            this.itemText = caption;
            this.itemTextId = null;
            if (createTelegrams)
                menu.AddMenuItem(caption);
            _icon = icon;
            if (icon != null && createTelegrams)
                menu.SetIcon((byte)index, (ushort)icon.ID);
        }

        /// <summary>
        /// Initializes a new instance of the MenuItem class. (for multi language usage)
        /// </summary>
        /// <param name="menu">Specifies the parent DropDownMenu</param>
        /// <param name="index">Specifies the index (0-based) of the item in the DropDownMenu.</param>
        /// <param name="textId">Specifies the Text Id for the item. All texts should be handled as resource.</param>
        /// <param name="icon">Specifies the icon resource.</param>
        internal MenuItem(DropDownMenu menu, int index, ushort textId, Image icon)
        {
            if (index > 255)
                throw new ArgumentOutOfRangeException("Index may not be greater than " + ((byte)255).ToString());

            this.parent = menu;
            this.index = index;
            this.itemText = null;
            this.itemTextId = textId;
            _icon = icon;
        }

        public object Tag { get; set; }

        internal int Index
        {
            get { return this.index; }
        }

        /// <summary>
        /// Gets or sets the text for this MenuItem.
        /// </summary>
        /// <seealso cref="TextId"/>
        public string Text
        {
            get
            {
                return this.itemText;
            }
            set
            {
                if (value != this.itemText)
                {
                    this.itemText = value;
                    this.itemTextId = null;
                    // Assigning plain text drops any text id, and the change is sent to the menu
                    // at once.
                    this.parent.SetText((byte)this.index, this.itemText);
                }
            }
        }

        /// <summary>
        /// Gets or sets the text resource Id for this MenuItem.
        /// </summary>
        /// <remarks>
        /// <b>HERE BE DRAGONS!</b> At the moment it is not possible to use ids and plain text on the same form!
        /// </remarks>
        public int? TextId
        {
            get
            {
                return itemTextId;
            }
            set
            {
                if (value != itemTextId)
                {
                    // Accepts 0 through 65536, but 65536 wraps to 0 in the cast to ushort.
                    if ((value == null || value < 0 || value > 65536) == false)
                    {
                        itemTextId = (ushort)value.Value;
                        itemText = null;
                        this.parent.SetTextById((byte)this.index, (ushort)itemTextId);
                    }
                    else
                        throw new ArgumentOutOfRangeException("TextId must be between 0 and 65536");
                }
            }
        }

        public Image Icon
        {
            get
            {
                return _icon;
            }
            internal set
            {
                // Setting null sends ClearIcon only if an icon was set; any other change sends
                // SetIcon with the icon ID.
                if (value == null)
                {
                    if (_icon != null)
                    {
                        _icon = value;
                        this.parent.ClearIcon((byte)this.index);
                    }
                }
                else
                {
                    if (!value.Equals(_icon))
                    {
                        _icon = value;
                        this.parent.SetIcon((byte)this.index, (ushort)value.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this MenuItem is enabled.
        /// </summary>        
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                if (this.enabled != value)
                {
                    this.enabled = value;
                    this.parent.EnableMenuItem((byte)this.index, value);
                }
            }
        }

        public override string ToString()
        {
            return this.Text;
        }

        /// <summary>
        /// Equality is based only on the hash code, so two different items whose hash codes collide
        /// compare as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MenuItem other = obj as MenuItem;
            if (other == null)
                return false;
            return GetHashCode() == other.GetHashCode();
        }

        public override int GetHashCode()
        {
            // The hash combines the text id, or else the text, with the parent menu ID; a null
            // Text with no text id throws here.
            if (TextId != null)
                return TextId.GetHashCode() ^ parent.ID.GetHashCode();
            return Text.GetHashCode() ^ parent.ID.GetHashCode();
        }
    }
}
