/*
 * Wraps a Record as an item in a list group, tracking which kinds of edits happened since the last
 * commit and passing notifications upward. Edits to a cell, a change of template name, and record
 * changes in the owned child group each set their own flag and _isChanged, then raise Changed.
 * Committed clears every flag and commits each cell. Ensure-visible and set-top requests, whether
 * started on this item or bubbled up from the child group, are re-raised with this item as sender.
 * Group must be assigned before Height is read, and reassigning Group releases the child group.
 */
using System.Collections.Generic;
using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.Hermes.Commands;
using GALVONIA.ZalmetroDRV.Hermes.Data;
using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    internal class ListItem : IRecord
    {
        /// <summary>
        /// Both constructors subscribe to every cell's Changed event on this record, so any cell
        /// edit marks the item changed.
        /// </summary>
        private readonly Record _record;
        private ListGroup _group;
        /// <summary>
        /// True when the item was built from a RecordSet whose Id is not -1; Committed clears it.
        /// </summary>
        private bool _addingFromSet;

        /// <summary>
        /// -1 means no id is assigned; otherwise the Id setter only accepts 0 to 65535.
        /// </summary>
        private int _recordId = -1;

        private bool _isChanged = false;
        private bool _templateChanged = false;
        private bool _cellChanged = false;
        private bool _isExpanded = false;
        /// <summary>
        /// Template passed at construction or at the latest Committed call, exposed as
        /// CommittedTemplate.
        /// </summary>
        private RecordTemplate _committedTemplate = null;
        
        private bool _childGroupChanged = false;
        /// <summary>
        /// Created with -1 and kept for the item's whole lifetime; Init hooks its events, and a
        /// change of Group releases it.
        /// </summary>
        private readonly ListGroup _childGroup = new ListGroup(-1);
        private RecordSet _set = null;

        internal event EventHandler Changed;
        internal event EventHandler<ListGroup.EnsureVisibleInternalEventArgs> InternalEnsureVisible;
        internal event EventHandler<ListGroup.EnsureVisibleInternalEventArgs> InternalSetTop;
        public event EventHandler Collapsed;
        public event EventHandler Expanded;

        public ListItem(RecordDataDefinition dataDefinition)
        {
            if (dataDefinition == null)
                throw new NullReferenceException();

            _record = new Record(dataDefinition);
            foreach (RecordCell cell in _record.Cells)
            {
                cell.Changed += cell_Changed;
            }
            _addingFromSet = false;
            // Init must run in both constructors so the child group's events reach this item.
            Init();
        }

        private void Init()
        {
            _childGroup.RecordsChanged += _childGroup_RecordsChanged;
            _childGroup.EnsureVisibleInternal += _childGroup_EnsureVisibleInternal;
            _childGroup.SetTopInternal += _childGroup_SetTopInternal;
        }

        /// <summary>
        /// Re-raises the child group's request with this item as sender but keeps the original
        /// event arguments, so the item named in them is unchanged as the request bubbles up.
        /// </summary>
        void _childGroup_SetTopInternal(object sender, ListGroup.EnsureVisibleInternalEventArgs e)
        {
            if (InternalSetTop != null)
            {
                InternalSetTop(this, e);
            }
        }

        void _childGroup_EnsureVisibleInternal(object sender, ListGroup.EnsureVisibleInternalEventArgs e)
        {
            if (InternalEnsureVisible != null)
            {
                InternalEnsureVisible(this, e);
            }
        }

        void _childGroup_RecordsChanged(object sender, EventArgs e)
        {
            // Set before OnRecordChanged so Changed handlers can already read IsChildGroupChanged
            // as true.
            _childGroupChanged = true;
            OnRecordChanged();
        }

        public ListItem(RecordDefinition recordDefinition)
            : this(recordDefinition.DataDefinition)
        {
        }

        internal ListItem(ListGroup recordCollection, RecordSet set, Record data, RecordTemplate committedTemplate)
        {
            // Cell handlers are attached to the record returned by Clone, not to data itself.
            _record = data.Clone();
            foreach (RecordCell cell in _record.Cells)
            {
                cell.Changed += cell_Changed;
            }
            _committedTemplate = committedTemplate;
            _set = set;
            // A set with Id -1 counts as not coming from a set: set.Id 5 gives true, -1 gives
            // false.
            _addingFromSet = !(set.Id == -1);
            Init();
        }

        public void EnsureVisible()
        {
            // With no subscriber the request is dropped silently.
            if (InternalEnsureVisible != null)
                InternalEnsureVisible(this, new ListGroup.EnsureVisibleInternalEventArgs(this));
        }

        public void FirstVisibleItem() 
        {
            if (InternalSetTop != null)
                InternalSetTop(this, new ListGroup.EnsureVisibleInternalEventArgs(this));
        }

        void cell_Changed(object sender, EventArgs e)
        {
            OnCellChanged();
        }

        void OnCellChanged()
        {
            // Set before raising Changed so handlers already see IsCellChanged as true.
            _cellChanged = true;
            OnRecordChanged();
        }

        void OnRecordChanged()
        {
            // _isChanged covers all three sources of change, and only Committed resets it.
            _isChanged = true;
            if (Changed != null)
                Changed(this, new EventArgs());

        }

        public ListGroup ChildGroup
        {
            get { return _childGroup; }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
        }

        /// <summary>
        /// Resets all change tracking: every flag goes false, the given template is remembered and
        /// each cell updates its own committed state.
        /// </summary>
        internal void Committed(RecordTemplate committedTemplate)
        {
            _isChanged = false;
            _templateChanged = false;
            _cellChanged = false;
            _committedTemplate = committedTemplate;
            _addingFromSet = false;
            _childGroupChanged = false;

            foreach (RecordCell cell in _record.Cells)
                cell.Committed();
        }

        internal bool IsAddingFromSet
        {
            get
            {
                return _addingFromSet;
            }
        }

        internal bool IsChanged
        {
            get
            {
                return _isChanged;
            }
        }

        internal bool IsTemplateChanged
        {
            get
            {
                return _templateChanged;
            }
        }

        internal bool IsCellChanged
        {
            get
            {
                return _cellChanged;
            }
        }

        internal bool IsChildGroupChanged
        {
            get
            {
                return _childGroupChanged;
            }
        }

        internal RecordSet Set
        {
            get { return _set; }
        }

        public object Tag
        {
            get
            {
                return _record.Tag;
            }
            set
            {
                _record.Tag = value;
            }
        }

        public string TemplateName
        {
            get
            {
                return _record.TemplateName;
            }
            set
            {
                // Assigning the same name does nothing, so no Changed event is raised.
                if (_record.TemplateName != value)
                {
                    _record.TemplateName = value;
                    OnTemplateChanged();
                }
            }
        }

        public int Height
        {
            get
            {
                // Templates are resolved through the owning group's definition, so an item without
                // a group cannot report a height.
                if (_group == null)
                {
                    throw new InvalidOperationException(string.Format("To access Height property of the ListItem {0} it must belong to a ListGroup", this));
                }
                RecordTemplate template = _group.Definition.GetTemplate(this.TemplateName);
                return template.Height;
            }
        }

        internal RecordTemplate CommittedTemplate
        {
            get
            {
                return _committedTemplate;
            }
        }

        /// <summary>
        /// The group checks the template only when the item is attached; the changed flag is set
        /// either way, after the new name is already stored.
        /// </summary>
        void OnTemplateChanged()
        {
            if (_group != null)
                _group.VerifyTemplate(this);

            _templateChanged = true;
            OnRecordChanged();
        }

        internal int Id 
        { 
            get 
            { 
                return _recordId; 
            }
            set 
            {
                // -1 is allowed as unassigned; for example 65535 is kept, while 65536 and -2
                // throw.
                if ((value > ushort.MaxValue || value < 0) && value != -1)
                {
                    throw new InvalidOperationException("The record id must be an unsigned 16 bit integer (0 <= x <= 0xffff)");
                }
                else
                {
                    _recordId = value;
                }
            }
        }

        public ListGroup Group
        {
            get
            {
                return _group;
            }
            internal set
            {
                // The child group is released before the new group is stored, and only on a real
                // change, including a change to null.
                if (_group != value)
                {
                    OnCollectionChange();
                }
                _group = value;
            }
        }

        void OnCollectionChange()
        {
            _childGroup.Release();
        }

        public IList<RecordCell> Cells
        {
            get
            {
                return _record.Cells;
            }
        }

        internal RecordDataDefinition Definition
        {
            get
            {
                return _record.Definition;
            }
        }

        /// <summary>
        /// Layout is one byte for the template index followed by each cell's bytes in Cells order;
        /// the index is truncated to a byte, so 300 is written as 44. The capacity is only a
        /// starting estimate.
        /// </summary>
        internal IList<byte> ToBytes(int templateIndex)
        {
            List<byte> data = new List<byte>(Cells.Count * 16 + 8);

            data.Add((byte)templateIndex);

            foreach (RecordCell cell in Cells)
            {
                cell.AppendAsBytes(data);
            }

            return data;
        }

        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append("Id=");
            s.Append(_recordId);
            s.Append("; ");
            s.Append(_record);
            return s.ToString();
        }

        /// <summary>
        /// Unlike Expand and Collapse, these record the state and raise events without touching the
        /// child group.
        /// </summary>
        internal void OnExpanded()
        {
			_isExpanded = true;

            if (Expanded != null)
                Expanded(this, EventArgs.Empty);
        }

        internal void OnCollapsed()
        {
            _isExpanded = false;

            if (Collapsed != null)
                Collapsed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the flag and forwards to the child group but raises no Expanded event; that is left
        /// to OnExpanded.
        /// </summary>
        public void Expand(ExpandCollapseMode mode)
        {
            _isExpanded = true;

            if (_childGroup != null)
                _childGroup.ExpandCollapse(true, mode);
        }

        public void Collapse(ExpandCollapseMode mode)
        {
            this._isExpanded = false;

            if (_childGroup != null)
                _childGroup.ExpandCollapse(false, mode);
        }
    }
}
