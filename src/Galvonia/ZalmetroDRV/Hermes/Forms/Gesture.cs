using System;
using System.Drawing;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// Represents a Hermes gesture
    /// </summary>
    class Gesture
    {
        /// <summary>
        /// Type and hot point are readonly, so a gesture cannot change after it is created.
        /// </summary>
        private readonly GestureType _type;
        private readonly Point _hotPoint;

        /// <summary>
        /// The type of this gesture.
        /// </summary>
        public GestureType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The (x,y) coordinate of the mouse cursor when the gesture was made (limited precision)
        /// </summary>
        public Point HotPoint
        {
            get { return _hotPoint; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gesture"/> class.
        /// </summary>
        /// <param name="type">The type of the gesture.</param>
        /// <param name="hotPoint">The hot point.</param>
        internal Gesture(GestureType type, Point hotPoint)
        {
            _type = type;
            _hotPoint = hotPoint;
        }

        public override string ToString()
        {
            // Example output: the gesture type followed by "at" and the point, such as its X and Y
            // values.
            return string.Format("{0} at {1}", _type, _hotPoint);
        }
    }
}
