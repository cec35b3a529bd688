/*
 * Keeps the buttons that trigger list-actions for one parent List, each stored as a
 * ListActionButton that pairs a Button with its action. Adding an entry sets the button's
 * ListWhereListActionButton back-reference to the parent List, and removing an entry sets it to
 * null. The public Add and Clear also forward each change to the parent List, so the parent's
 * command state follows the collection. Remove rebuilds the whole registration: it clears
 * everything and then adds the remaining buttons again.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /// <summary>
    /// Pairs a button with the list-action it triggers; both values are set only in the
    /// constructor.
    /// </summary>
    class ListActionButton
    {
        private ListActionForButton _action;
        private Button _widget = null;

        public ListActionButton(Button widget, ListActionForButton action)
        {
            _widget = widget;
            _action = action;
        }

        public Button Widget
        {
            get { return _widget; }
        }

        public ListActionForButton Action
        {
            get { return _action; }
        }
    }

    /// <summary>
    /// Represents all buttons, on which a user can click to proceed a list-action.
    /// </summary>
    class ListActionButtonCollection
    {
        private List _parent = null;
        private List<ListActionButton> _buttonActions = new List<ListActionButton>();

        internal ListActionButtonCollection(List parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Buttons are matched by ID, not by reference, so a different Button instance with an ID
        /// that is already registered also throws.
        /// </summary>
        private void CheckButtonUnique(Button button)
        {
            foreach (ListActionButton b in _buttonActions)
            {
                if (b.Widget.ID == button.ID)
                    throw new InvalidOperationException("A button can trigger only one list-action!");
            }
        }

        /// <summary>
        /// Throws when the button is already flagged as a list-action button, and names the other
        /// list's ID in the message.
        /// </summary>
        private void CheckButtonUsedByAntoherList(Button button)
        {
            if (button.UsedAsListActionButton)
                throw new InvalidOperationException("Button with ID " + button.ID + " already used by another list (ID: " + button.ListWhereListActionButton.ID + ")");
        }

        /// <summary>
        /// Gets a <see cref="ListActionButton"/> by its index.
        /// </summary>
        public ListActionButton this[int index]
        {
            // An index outside 0..Count-1 makes List<T> throw ArgumentOutOfRangeException.
            get { return _buttonActions[index]; }
        }

        internal List Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the number of buttons, registered for list-actions.
        /// </summary>
        public int Count
        {
            get { return _buttonActions.Count; }
        }

        /// <summary>
        /// Only records the entry and sets the back-reference; it runs no checks and sends nothing
        /// to the parent List.
        /// </summary>
        internal void Add(ListActionButton listActionButton)
        {
            _buttonActions.Add(listActionButton);
            listActionButton.Widget.ListWhereListActionButton = _parent;
        }

        internal void RemoveAt(int index)
        {
            // Reading the entry first means a bad index throws before any state is changed.
            Button usedBtn = _buttonActions[index].Widget;
            usedBtn.ListWhereListActionButton = null;
            _buttonActions.RemoveAt(index);
        }

        internal void RemoveButton(Button btn)
        {
            for(int i = 0; i < _buttonActions.Count; i++)
            {
                if (_buttonActions[i].Widget.ID == btn.ID)
                {
                    _buttonActions.RemoveAt(i);
                    btn.ListWhereListActionButton = null;
                }
            }
        }

        /// <summary>
        /// Nulls every back-reference before emptying the list, then asks the parent form to drop
        /// this list's ADD_LIST_ACTION_BUTTON commands.
        /// </summary>
        internal void ClearCommands()
        {
            for (int i = 0; i < _buttonActions.Count; i++)
            {
                _buttonActions[i].Widget.ListWhereListActionButton = null;
            }
            _buttonActions.Clear();
                
            _parent.ParentForm.RemoveWidgetCmdFromFixedCmdBlocksBeforeLastAdd(
                _parent.ID, HermesFrontendCommand.ADD_LIST_ACTION_BUTTON);
        }

        /// <summary>
        /// Linear search by button ID, the same match rule that CheckButtonUnique uses.
        /// </summary>
        internal bool IsButtonUsedAsActionButton(Button btn)
        {
            for (int i = 0; i < _buttonActions.Count; i++)
            {
                if (_buttonActions[i].Widget.ID == btn.ID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Registers the button for a list-action.
        /// </summary>
        /// <param name="button">The <see cref="Button"/>, whick will trigger a list-action, when clicked.</param>
        /// <param name="action">The desired action.</param>
        public void Add(Button button, ListActionForButton action)
        {
            CheckButtonUnique(button);
            // When AllowScreenDesignerFix is set, a button already used by another list is
            // accepted.
            if(!_parent.AllowScreenDesignerFix)
                CheckButtonUsedByAntoherList(button);
            Add(new ListActionButton(button, action));
            // The parent List is told only after the local entry and back-reference exist.
            _parent.AddListActionButton(button, action);
        }

        /// <summary>
        /// Removes the list-action registered for <paramref name="btn"/> and registers the remaining
        /// list-action buttons again.
        /// </summary>
        /// <param name="btn">The <see cref="Button"/> object, whose list-action should be removed.</param>
        public void Remove(Button btn)
        {
            if (IsButtonUsedAsActionButton(btn))
            {
                RemoveButton(btn);
                List<ListActionButton> newBuffer = new List<ListActionButton>();
                // The copy is needed because Clear empties _buttonActions; each remaining pair
                // then goes through the public Add again, with its checks and its parent
                // registration.
                newBuffer.AddRange(_buttonActions);
                Clear();
                foreach (ListActionButton actionBtn in newBuffer)
                    Add(actionBtn.Widget, actionBtn.Action);
            }
        }

        /// <summary>
        /// Clears all registered list-action buttons.
        /// </summary>
        public void Clear()
        {
            // Local cleanup runs first, then the parent List clears its own list-action button
            // state.
            ClearCommands();
            _parent.ClearListActionButtonsWithCommand();
        }
    }
}
