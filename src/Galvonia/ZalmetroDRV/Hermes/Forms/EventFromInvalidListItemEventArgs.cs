/*
 * Carries the group ID and item ID, both fixed at construction, for an event raised by a list item
 * considered invalid.
 */
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    internal class EventFromInvalidListItemEventArgs : EventArgs
    {
        private readonly int _groupId;
        private readonly int _itemId;

        public int GroupId { get { return _groupId; } }
        public int ItemId { get { return _itemId; } }

        public EventFromInvalidListItemEventArgs(int groupId, int itemId)
        {
            _groupId = groupId;
            _itemId = itemId;
        }
    }
}
