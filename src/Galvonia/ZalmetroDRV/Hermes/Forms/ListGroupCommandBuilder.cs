/*
 * Turns the pending edits of one list group into an ordered batch of protocol commands, and keeps
 * the bookkeeping that lets this happen step by step. A group receives an id from the commit
 * context's id manager once it has records. After that, each CommitChanges call emits commands in
 * a fixed order: create group, column count, expand or collapse, clear, record definition, loaded
 * record sets and inserted records with their child groups, removals, an optional group template,
 * and finally per-record updates. Child groups are committed recursively through each record's
 * ChildGroup, and the expand/collapse mode is passed down to them. Record ids come from a 16-bit
 * wrapping counter, templates are reference counted per group, and record sets registered through
 * AddSet get special handling for one commit.
 */
using System;
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Data;
using System.Collections;
using GALVONIA.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
   /// <summary>
   /// Manages a ListGroup.
   /// </summary>
   internal class ListGroupCommandBuilder
   {
      internal delegate void GroupChanged(ListGroupCommandBuilder group);

      /// <summary>
      /// The group id, when commiting changes with unused ids.
      /// </summary>
      public const int UNCOMMITTED_GROUP_ID = -1;

      /// <summary>
      /// Per-template bookkeeping: the number of records using the template, kept by UsingTemplate
      /// and ReleasingTemplate, plus two scratch counters that GetBestDefaultTemplate resets and
      /// refills on each run.
      /// </summary>
      private class TemplateInfo
      {
         private readonly RecordTemplate _template;
         private int _usageCount = 0;

         /// <summary>
         /// Changed records on this template whose template changed but none of whose cells did;
         /// meaningful only right after GetBestDefaultTemplate fills it.
         /// </summary>
         private int _onlyTemplateModifiedCount = 0;
         /// <summary>
         /// Changed records on this template whose template changed together with exactly one cell.
         /// </summary>
         private int _templateAndSingleCellModifiedCount = 0;

         public TemplateInfo(RecordTemplate template)
         {
            _template = template;
            _usageCount = 0;
         }

         public int UsageCount
         {
            get { return _usageCount; }
         }

         public RecordTemplate Template
         {
            get { return _template; }
         }

         public int TemplateAndSingleCellModifiedCount
         {
            get
            {
               return _templateAndSingleCellModifiedCount;
            }
            set
            {
               _templateAndSingleCellModifiedCount = value;
            }
         }

         public int OnlyTemplateModifiedCount
         {
            get
            {
               return _onlyTemplateModifiedCount;
            }
            set
            {
               _onlyTemplateModifiedCount = value;
            }
         }

         /// <summary>
         /// Only the count changes and the record itself is not kept, so adding the same record
         /// twice counts it twice.
         /// </summary>
         public void AddRecord(ListItem record)
         {
            ++_usageCount;
         }

         public void RemoveRecord(ListItem record)
         {
            --_usageCount;
         }
      }

      /// <summary>
      /// A pending manual expand or collapse request; None means there is nothing to send.
      /// </summary>
      internal enum ManualExpandCollapseMode
      {
         None,
         Expand,
         Collapse
      }
      
      /// <summary>
      /// Stays UNCOMMITTED_GROUP_ID until an id is set through GroupId, and ReleaseId puts it back
      /// to that value.
      /// </summary>
      private int _groupId;
      private readonly ListGroup _group;

      /// <summary>
      /// The id manager that assigned this group's id in CommitChanges; it is non-null only while
      /// that id is held, which tells ReleaseId whether there is anything to give back.
      /// </summary>
      private List.IGroupManager _groupManager = null;
      /// <summary>
      /// The next candidate record id; AllocRecordId advances it modulo 65536.
      /// </summary>
      private int _nextRecordId = 0;

      /// <summary>
      /// Change-tracked values that both report to RecordsChanged; their IsChanged flags decide
      /// which commands CommitChanges emits, and AcceptChanges is called on them only during a
      /// transmitting commit.
      /// </summary>
      private ObjectChangeMonitor<RecordDefinition> _recordDefinition = null;
      private ObjectChangeMonitor<int> _numberOfColumns = null;

      private RecordDefinition _committedRecordDefinition = null;

      private bool _isChanged = false;

      /// <summary>
      /// Reference counts of the templates used by this group's committed records, keyed by
      /// template.
      /// </summary>
      private Dictionary<RecordTemplate, TemplateInfo> _usedTemplates = new Dictionary<RecordTemplate, TemplateInfo>();

      /// <summary>
      /// Record sets registered through AddSet for the coming commit; only the keys matter, and
      /// CommitAddedRecords clears the dictionary at the end of each commit.
      /// </summary>
      private Dictionary<RecordSet, object> _addedSets = new Dictionary<RecordSet, object>();

      /// <summary>
      /// The first field is this group's own pending request; the second is the mode shared by the
      /// child groups as computed by UpdateExpandCollapseState, or None when they disagree.
      /// </summary>
      private ManualExpandCollapseMode _manualExpandCollapseMode = ManualExpandCollapseMode.None;
      private ManualExpandCollapseMode _childrenManualExpandCollapseMode = ManualExpandCollapseMode.None;

      /// <summary>
      /// Initializes a new instance of the <see cref="ListGroupCommandBuilder"/> class.
      /// </summary>
      /// <param name="group">The group.</param>
      /// <param name="groupId">The group id.</param>
      internal ListGroupCommandBuilder(ListGroup group, int groupId)
      {
         // The group starts with no record definition and one column, and both monitors report
         // their changes to RecordsChanged.
         _groupId = groupId;
         _group = group;

         _recordDefinition = new ObjectChangeMonitor<RecordDefinition>(RecordsChanged, null);
         _numberOfColumns = new ObjectChangeMonitor<int>(RecordsChanged, 1);
      }

      /// <summary>
      /// Gets the underlying <see cref="ListGroup"/>.
      /// </summary>
      /// <value>The records.</value>
      public ListGroup Records
      {
         get
         {
            return _group;
         }
      }

      /// <summary>
      /// Gets or sets the id used for this group when broadcasting assembly instructions.
      /// </summary>
      /// <value>The group id.</value>
      internal int GroupId
      {
         get { return _groupId; }
         set { _groupId = value; }
      }

      /// <summary>
      /// Gets or sets the <see cref="GALVONIA.ZalmetroDRV.Hermes.Data.RecordDefinition"/> of the <see cref="ListGroup"/>.
      /// </summary>
      /// <value>The <see cref="GALVONIA.ZalmetroDRV.Hermes.Data.RecordDefinition"/> of the <see cref="ListGroup"/>.</value>
      public RecordDefinition RecordDefinition
      {
         get
         {
            return _recordDefinition.Value;
         }
         set
         {
            // The definition cannot be changed once the group holds records, and CommitChanges
            // also requires every existing record to be re-added after a definition change.
            // Assigning the same definition again is allowed.
            if (_group.Count > 0 && _recordDefinition.Value != value)
            {
               throw new InvalidOperationException("RecordDefinition of the group must not be changed when records have been assigned");
            }

            _recordDefinition.Value = value;
         }
      }

      /// <summary>
      /// Gets or sets the number of columns used to display the groupChild.
      /// </summary>
      /// <value>The number of columns for this group.</value>
      public int NumberOfColumns
      {
         get
         {
            return _numberOfColumns.Value;
         }
         set
         {
            // The count must fit the byte range 0 to 255; for example, 256 throws before the
            // monitor sees it.
            if (value > 255 || value < 0)
               throw new ArgumentOutOfRangeException("ItemsPerRow", "min = 0; max = 255");

            _numberOfColumns.Value = value;
         }
      }

      /// <summary>
      /// Gets a value indicating whether this instance is changed.
      /// </summary>
      /// <value><c>true</c> if this instance is changed; otherwise, <c>false</c>.</value>
      public bool IsChanged
      {
         get { return _isChanged; }
      }

      /// <summary>
      /// Called internally when a new <see cref="ListItem"/> is created.
      /// </summary>
      /// <param name="record">The newly created <see cref="ListItem"/>.</param>
      /// <param name="template">The <see cref="RecordTemplate"/> of the <see cref="ListItem"/>.</param>
      internal void UsingTemplate(ListItem record, RecordTemplate template)
      {
         // Registers one more use of the template and creates its entry on first use; a null
         // template is rejected here, while ReleasingTemplate quietly ignores one.
         if (template == null)
            throw new InvalidOperationException("template must not be null");

         TemplateInfo templateInfo;
         if (!_usedTemplates.TryGetValue(template, out templateInfo))
         {
            templateInfo = new TemplateInfo(template);
            _usedTemplates.Add(template, templateInfo);
         }

         templateInfo.AddRecord(record);
      }

      /// <summary>
      /// Called internally when a <see cref="ListItem"/> is about to be deleted.
      /// </summary>
      /// <param name="record">The <see cref="ListItem"/> that is about to be deleted.</param>
      /// <param name="template">The <see cref="RecordTemplate"/> used by the <see cref="ListItem"/>.</param>
      internal void ReleasingTemplate(ListItem record, RecordTemplate template)
      {
         if (template == null)
            return;

         // The dictionary indexer throws KeyNotFoundException if UsingTemplate never registered
         // this template.
         TemplateInfo templateInfo = _usedTemplates[template];
         templateInfo.RemoveRecord(record);
      }

      /// <summary>
      /// Called internally when assigned items should be dislayed in this group.
      /// </summary>
      /// <returns>The commands to insert into the main access group instruction.</returns>
      internal ICommandList CommitChanges(ListItem parent, List.CommitContext context, ManualExpandCollapseMode manualExpandCollapseMode)
      {
         // Separate lists let each kind of command be built when convenient, then appended to
         // commands in the fixed order used near the end of this method.
         ICommandList commands = ProtocolFactory.CreateCommandList();
         ICommandList childCommands = ProtocolFactory.CreateCommandList();
         ICommandList removeCommands = ProtocolFactory.CreateCommandList();
         ICommandList recordCommands = ProtocolFactory.CreateCommandList();
         ICommandList changeCommands = ProtocolFactory.CreateCommandList();

         bool commitedGroup = false;
         // The id manager assigns the id and is remembered for ReleaseId. The create command names
         // the parent record's group id and record id, so parent must be non-null on this path.
         if (_groupId == UNCOMMITTED_GROUP_ID && _group.Count > 0)
         {
            context.IdManager.AssignGroupId(_group);
            _groupManager = context.IdManager;

            commands.Add(ProtocolFactory.CreateCommand(List.CreateCreateGroupCommand(
               (ushort)parent.Group.Group.GroupId,
               parent.Id,
               (ushort)_groupId
               )));
            commitedGroup = true;
         }
         // An empty group that still has no id has nothing to send, so the still-empty list is
         // returned.
         if (_groupId == UNCOMMITTED_GROUP_ID)
            return commands;

         // Sent whenever the column monitor reports a change; the change is accepted only on a
         // transmitting commit, so a local commit leaves it pending.
         if (_numberOfColumns.IsChanged)
         {
            commands.Add(ProtocolFactory.CreateCommand(List.CreateSetNumberOfColumnsCommand(
               (ushort)_groupId,
               _numberOfColumns.Value
               )));
            if (context.IsTransmitting)
               _numberOfColumns.AcceptChanges();
         }
         // Non-transmitting commits are supported only for empty groups; with records this throws,
         // even if a column command was already added to the local list.
         if (!context.IsTransmitting && _group.Count > 0)
         {
            throw new NotSupportedException("No support for persisting the whole record set.");
         }
         // A pending request is sent only if it differs from the mode the parent passed down. When
         // this group's mode equals the shared mode of its children, one HANDLE_CHILDREN command
         // is sent and that mode is passed to the children so they skip theirs. Otherwise
         // IGNORE_CHILDREN is used and the children receive None.
         if (_manualExpandCollapseMode != ManualExpandCollapseMode.None &&
            manualExpandCollapseMode != _manualExpandCollapseMode)
         {
            ExpandCollapseMode expandCollapseMode;
            if (_manualExpandCollapseMode == _childrenManualExpandCollapseMode)
            {
               manualExpandCollapseMode = _manualExpandCollapseMode;
               expandCollapseMode = ExpandCollapseMode.HANDLE_CHILDREN;
            }
            else
            {
               manualExpandCollapseMode = ManualExpandCollapseMode.None;
               expandCollapseMode = ExpandCollapseMode.IGNORE_CHILDREN;
            }
            
            // Group 0 always gets mode byte 0 instead of the chosen expandCollapseMode.
            switch (_manualExpandCollapseMode)
            {
               case ManualExpandCollapseMode.Collapse:
                  commands.Add(ProtocolFactory.CreateCommand(List.CreateCollapseCommand(
                     (ushort)_groupId, 
                     (byte)(_groupId==0?0:(int)expandCollapseMode)
                     )));
                  break;
               case ManualExpandCollapseMode.Expand:
                  commands.Add(ProtocolFactory.CreateCommand(List.CreateExpandCommand(
                     (ushort)_groupId, 
                     (byte)(_groupId==0?0:(int)expandCollapseMode)
                     )));
                  break;
               case ManualExpandCollapseMode.None:
                  break;
            }
         }

         // Runs before the record definition step: a clear lets the definition change even though
         // old records were not removed one by one, and the clear command is placed ahead of the
         // new definition.
         bool removedAll = HandleRemoveAllRecords(commands, context);

         // When the definition changed or the group was just created, every record must either be
         // in AddedRecords or be covered by the clear; any old record left over raises an internal
         // error naming it.
         if (_recordDefinition.IsChanged || commitedGroup)
         {
            if (!removedAll && _group.AddedRecords.Count != _group.Count)
            {
               foreach (ListItem record in _group)
               {
                  if (!_group.AddedRecords.Contains(record))
                  {
                     throw new InvalidOperationException(string.Format(
                        "Internal error: Can not change record definition for group {0}: Not all existing records (based on the prevoius definition) have been removed\nAt least the record {1} violates this rule.",
                        _group, record
                        ));
                  }
               }
            }

            if (context.IsTransmitting)
               _recordDefinition.AcceptChanges();

            // A null definition sends no command, although the change is still accepted when
            // transmitting.
            if (_recordDefinition.Value != null)
               recordCommands.Add(ProtocolFactory.CreateCommand(List.CreateSetRecordDefinitionCommand(
                  (ushort)_groupId,
                  _recordDefinition.Value.ID
                  )));
         }

         // The definition is placed ahead of the loaded sets and inserted records that end up in
         // childCommands.
         commands.Add(recordCommands);

         // Added records are handled before removals because CommitAddedRecords may retarget or
         // drop entries in RemovedRecords, which CommitRemovedRecords then reads.
         CommitAddedRecords(context, childCommands, manualExpandCollapseMode);
         CommitRemovedRecords(removeCommands, removedAll, context);
         // Each changed record's old template use is released in its own pass, before the next
         // pass registers the template the record has now.
         foreach (ListItem record in _group.ChangedRecords.Keys)
         {
            ReleasingTemplate(record, record.CommittedTemplate);
         }
         
         RecordTemplate defaultTemplate = null;
         bool groupHasChanges = false;

         // For each changed record: build the smallest update command, register its current
         // template, commit its child group recursively into childCommands, and mark the record
         // committed with that template.
         foreach (ListItem record in _group.ChangedRecords.Keys)
         {
            bool usesDefaultTemplate;
            ICommand command = CreateUpdateRecordCommand(record, defaultTemplate, out usesDefaultTemplate);
            groupHasChanges |= usesDefaultTemplate;
            if (command != null) 
               changeCommands.Add(command);
            RecordTemplate template = GetRecordTemplate(record);
            UsingTemplate(record, template);
            childCommands.Add(record.ChildGroup.CommitChanges(record, context, manualExpandCollapseMode));
            record.Committed(template);
         }

         commands.Add(childCommands);
         commands.Add(removeCommands);
         // The group template command is sent only when a default template is present and some
         // change relied on it; it goes ahead of changeCommands so the per-record updates come
         // after it.
         if (groupHasChanges && defaultTemplate != null)
         {
            UpdateGroupTemplate(commands, changeCommands, defaultTemplate);
         }

         commands.Add(changeCommands);

         // Whatever happens - the last records in a added RecordSet should not be released.
         // Thus we should keep the used templates list up to date.
         foreach (ListItem record in _group.AddedRecords)
         {
            // Records whose set has a valid id get their template registered elsewhere, for
            // example in CommitAddedRecords for loaded sets.
            if (record.Set == null || record.Set.Id == -1)
            {
               RecordTemplate template = record.CommittedTemplate;
               UsingTemplate(record, template);
            }
         }

         // Runs only after the added, removed and changed record lists have all been read above.
         _group.Committed();

         _committedRecordDefinition = _recordDefinition.Value;

         // Just for the performance of "nested list": we do not have to accept changes when editing child group.
         if (context.IsTransmitting)
         {
            // A non-transmitting commit leaves the group marked changed and keeps the pending
            // expand/collapse request for the next commit.
            _isChanged = false;
            _manualExpandCollapseMode = ManualExpandCollapseMode.None;
         }

         return commands;
      }

      /// <summary>
      /// Looks up the record's template by name in the current definition, so RecordDefinition must
      /// be set.
      /// </summary>
      private RecordTemplate GetRecordTemplate(ListItem record)
      {
         return _recordDefinition.Value.GetTemplate(record.TemplateName);
      }

      /// <summary>
      /// Emits a remove command for each removed snapshot entry and releases its template. Entries
      /// are addressed by their stored GroupId and ItemId, which CommitAddedRecords may have
      /// rewritten.
      /// </summary>
      private void CommitRemovedRecords(ICommandList addAndRemoveCommands, bool removedAll, List.CommitContext context)
      {
         foreach (ListGroup.ItemSnapshotEntry entry in _group.RemovedRecords)
         {
            // We do not have to do something for POSNR when we have removed all -
            // and we are not in a changed RecordSet - since it is clear anyway.
            if (!removedAll || IsAddedSet(entry.Item.Set))
            {
               // Ensure-visible and set-top commands for a record that is about to disappear are
               // sent just before its removal, and the context flags record that they were
               // handled.
               if (context.EnsureVisibleRecord != null &&
                  context.EnsureVisibleRecord.Item == entry.Item)
               {
                  addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(List.CreateEnsureVisibleCommand(entry.GroupId, entry.ItemId)));
                  context.EnsuredVisible = true;
               }

               if (context.NewTopRecord != null &&
                  context.NewTopRecord.Item == entry.Item)
               {
                  addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(List.CreateSetTopRecordCommand(entry.GroupId, entry.ItemId)));
                  context.SetTopRecord = true;
               }

               addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(
                  List.CreateRemoveRecordCommand((ushort)entry.GroupId, entry.ItemId)
                  ));
            }
            else if (removedAll)
            {
               // After a clear no remove command is needed, but the flags are still set so the
               // context sees the request as handled.
               if (context.EnsureVisibleRecord != null &&
                  context.EnsureVisibleRecord.Item == entry.Item)
               {
                  context.EnsuredVisible = true;
               }

               if (context.NewTopRecord != null &&
                  context.NewTopRecord.Item == entry.Item)
               {
                  context.SetTopRecord = true;
               }
            }
            // The template is released for every entry, whether or not a command was sent.
            ReleasingTemplate(entry.Item, entry.CommittedTemplate);
         }
      }

      /// <summary>
      /// Decides whether a single clear command can replace individual removals, and returns true
      /// only when it added one. Example: with removals pending and every record still in the group
      /// unsaved, a clear is sent if at least one removed record is not being reloaded from an
      /// added set. If any remaining record already has an id, or is the context's new top record,
      /// nothing is cleared.
      /// </summary>
      private bool HandleRemoveAllRecords(ICommandList commands, List.CommitContext context)
      {
         bool removedAll;
         if (_group.RemovedRecords.Count > 0)
         {
            removedAll = true;

            // Check that all existing records are going to be added again, if not we have to clear list first.
            foreach (ListItem record in _group)
            {
               // Either a record that already has an id or the new top record rules out the clear.
               if (record.Id != ListItem.UNSAVED_ITEM_ID ||
                  (context.NewTopRecord != null && record == context.NewTopRecord.Item))
               {
                  removedAll = false;
                  break;
               }
            }

            // Make sure that we do actually remove something - otherwise this
            // would mean we clear a "changed" RecordSet.
            // I.e. it is enough to check is one of the removed records, which does
            // not originate from an "added" (i.e. changed RecordSet), has been
            // removed.
            if (removedAll)
            {
               removedAll = false;
               foreach (ListGroup.ItemSnapshotEntry entry in _group.RemovedRecords)
               {
                  if (!IsAddedSet(entry.Item.Set) ||
                     !entry.Item.IsAddingFromSet)
                  {
                     removedAll = true;
                     break;
                  }
               }

               // If we are just clearing a changed (added) RecordSet we do not
               // need to clear all.
               if (removedAll)
                  commands.Add(ProtocolFactory.CreateCommand(List.CreateClearRecordsCommand((ushort)_groupId)));
            }
         }
         else
         {
            removedAll = false;
         }
         return removedAll;
      }

      private void UpdateGroupTemplate(ICommandList commands, ICommandList changeCommands, RecordTemplate defaultTemplate)
      {
         // The default template is sent by its index in the current definition's template list.
         commands.Add(ProtocolFactory.CreateCommand(List.CreateUpdateGroupTemplateCommand((ushort)_groupId, _recordDefinition.Value.RecordTemplates.IndexOf(defaultTemplate))));

         // Saved, unchanged records that use a different template get an explicit update here;
         // records already in ChangedRecords were handled by the caller.
         foreach (ListItem record in Records)
         {
            if (record.Id != ListItem.UNSAVED_ITEM_ID &&
               !record.IsChanged &&
               GetRecordTemplate(record) != defaultTemplate)
            {
               if (!_group.ChangedRecords.ContainsKey(record))
               {
                  bool usesDefaultTemplate;
                  ICommand command = CreateUpdateRecordCommand(record, defaultTemplate, out usesDefaultTemplate);
                  if (command != null)
                     changeCommands.Add(command);
               }
            }
         }
      }

      /// <summary>
      /// Picks the template whose use as the group default gives the lowest estimated command cost,
      /// or null if none beats having no default. The estimate counts 4 per template-only change
      /// and 10 per template-plus-one-cell change that the default does not cover, plus 2 for the
      /// group command and 4 per record currently on another template.
      /// </summary>
      private RecordTemplate GetBestDefaultTemplate()
      {
         if (_group.Count == 0)
            return null; // We dont really have problem anyway

         if (_group.ChangedRecords.Count == 0)
            return null; // We can not update any records, so forget it.


         // The scratch counters are reset on each run, and total sums current usage across all
         // registered templates.
         int total = 0;
         foreach (TemplateInfo info in _usedTemplates.Values)
         {
            info.TemplateAndSingleCellModifiedCount = 0;
            info.OnlyTemplateModifiedCount = 0;
            
            total += info.UsageCount;
         }
         int onlyTemplateModifiedCountTotal = 0;
         int templateAndSingleCellModifiedCountTotal = 0;
         foreach (ListItem record in _group.ChangedRecords.Keys)
         {
            RecordTemplate template = GetRecordTemplate(record);
            if (template != null)
            {
               TemplateInfo info;
               if (!_usedTemplates.TryGetValue(template, out info))
               {
                  info = new TemplateInfo(template);
                  _usedTemplates.Add(template, info);
               }

               // Records whose template changed along with more than one cell are not counted,
               // because CreateUpdateRecordCommand sends them in full either way.
               if (record.IsTemplateChanged)
               {
                  if (record.IsCellChanged)
                  {
                     int changedCellCount = 0;
                     foreach (RecordCell cell in record.Cells)
                     {
                        if (cell.IsChanged)
                        {
                           ++changedCellCount;
                           if (changedCellCount > 1)
                              break;
                        }
                     }

                     if (changedCellCount == 1)
                     {
                        ++info.TemplateAndSingleCellModifiedCount;
                        ++templateAndSingleCellModifiedCountTotal;
                     }
                  }
                  else
                  {
                     ++info.OnlyTemplateModifiedCount;
                     ++onlyTemplateModifiedCountTotal;
                  }
               }
            }
         }
         // The baseline is the cost of having no default template at all.
         int best = 4 * onlyTemplateModifiedCountTotal + 10 * templateAndSingleCellModifiedCountTotal;
         RecordTemplate bestTemplate = null;

         foreach (TemplateInfo info in _usedTemplates.Values)
         {
            int remainingTotal = total - info.UsageCount;
            // Worked example: 10 records in use, 8 of them on template A, which also has all 3
            // template-only changes and no single-cell ones. The baseline is 4*3 = 12. A costs 2 +
            // 4*2 + 0 + 0 = 10 and wins, while B with 2 uses costs 2 + 4*8 + 4*3 = 46.
            int cost = 2 +
               4 * remainingTotal +
                  4 * (onlyTemplateModifiedCountTotal - info.OnlyTemplateModifiedCount) +
                     10 * (templateAndSingleCellModifiedCountTotal - info.TemplateAndSingleCellModifiedCount);
            // Only a strictly lower cost replaces the current best, so a tie with the baseline
            // still returns null.
            if (cost < best)
            {
               best = cost;
               bestTemplate = info.Template;
            }
         }

         return bestTemplate;
      }

      /// <summary>
      /// Commits added records in two phases: first the records arriving from added record sets,
      /// grouped by set id, then the records inserted one at a time. Each record's child group
      /// commands follow the record's own commands in addAndRemoveCommands.
      /// </summary>
      private void CommitAddedRecords(List.CommitContext context, ICommandList addAndRemoveCommands, ManualExpandCollapseMode manualExpandCollapseMode)
      {
         // Record RecordSets, so we can find out what is going on for
         // empty RecordSets (that do not provide any records - and therefor
         // do not result in calls to ListGroup.NotifyAdding()).
         Dictionary<int, RecordSetInfo> recordSetChanges = new Dictionary<int, RecordSetInfo>();

         //
         // * Handle added records.
         //
         foreach (ListItem record in _group.AddedRecords)
         {
            // Only records still being added from a set registered for this commit take the set
            // path; all others are inserted individually below.
            if (IsAddedSet(record.Set) && record.IsAddingFromSet)
            {
               RecordSetInfo info;
               if (!recordSetChanges.TryGetValue(record.Set.Id, out info))
               {
                  info = new RecordSetInfo();
                  info._set = record.Set;

                  recordSetChanges.Add(record.Set.Id, info);
               }
               info._records.Add(record);
               // A set is loaded only if at least one of its records is attached to a group.
               if (record.Group != null)
               {
                  info._containsUsedRecord = true;
               }
            }
         }
         foreach (RecordSetInfo info in recordSetChanges.Values)
         {
            // The load command comes first, and ids are allocated in the set's record order, each
            // record taking the next free id.
            if (info._containsUsedRecord)
            {
               addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(List.CreateLoadRecordSetCommand((ushort)_groupId, info._set.Id)));
               foreach (ListItem record in info._records)
               {
                  try
                  {
                     int id = AllocRecordId();
                     bool isRemoved = false;
                     // If the record was also removed in this commit, its removal entry is pointed
                     // at the new id and this group instead, and the record itself keeps its old
                     // id.
                     for (int i = 0; i < _group.RemovedRecords.Count; ++i)
                     {
                        if (_group.RemovedRecords[i].Item == record)
                        {
                           // Change the item snapshot of a removed record into
                           // a an entry that points to the new item (i.e. the
                           // one we are taking care of now).
                           _group.RemovedRecords[i].ItemId = id;
                           _group.RemovedRecords[i].GroupId = GroupId;
                           isRemoved = true;
                           break;
                        }
                     }
                     if (!isRemoved)
                        record.Id = id; // Only set if this item has not been in the removed list.
                  }
                  catch (InvalidOperationException ex)
                  {
                     throw new InvalidOperationException(string.Format(
                        "Can not get a free id when trying to add record from client side set:\n{0}",
                        record), ex);
                  }
                  RecordTemplate template = record.CommittedTemplate;
                  // Unchanged attached records commit their child group now; changed ones are put
                  // into ChangedRecords so the changed-record pass in CommitChanges sends their
                  // updates.
                  if (record.Group != null)
                  {
                     if (!record.IsChanged)
                     {
                        addAndRemoveCommands.Add(record.ChildGroup.CommitChanges(record, context, manualExpandCollapseMode));
                        record.Committed(template);
                     }
                     else
                     {
                        // So we can take care of it in our changed coded.
                        Records.ChangedRecords[record] = null;
                     }
                  }

                  UsingTemplate(record, template);
               }
            }
            else
            {
               // For a set with no attached record, no load is sent and the matching removal
               // entries are dropped, so CommitRemovedRecords sends no remove for them.
               foreach (ListItem record in info._records)
               {
                  bool isRemoved = false;
                  for (int i = 0; i < _group.RemovedRecords.Count; ++i)
                  {
                     if (_group.RemovedRecords[i].Item == record)
                     {
                        _group.RemovedRecords.RemoveAt(i);
                        isRemoved = true;
                        break;
                     }
                  }
               }
            }
         }
         //
         // We need to send the commands in this order,
         // since we need the new record set to be loaded
         // before we can assign more records
         // to this group.
         //

         foreach (ListItem record in _group.AddedRecords)
         {
            if (!IsAddedSet(record.Set))
            {
               try
               {
                  record.Id = AllocRecordId();
               }
               catch (InvalidOperationException ex)
               {
                  throw new InvalidOperationException(string.Format(
                     "Can not get a free id when trying to add record:\n{0}", 
                     record), ex);
               }

               int index = _group.IndexOf(record);
               IList<byte> cmd = null;
               // Index 0 inserts first and the last index appends; otherwise the record goes
               // before the nearest following record that already has an id, including ids given
               // earlier in this loop. Example: in [A(5), B(new), C(9)], B is inserted before id
               // 9; if nothing after it has an id, it is appended.
               if (index == 0)
               {
                  cmd = List.CreateInsertFirstRecordCommand((ushort)_groupId, record.ToBytes(GetTemplateIndex(record)));
               }
               else if (index == _group.Count - 1)
               {
                  cmd=List.CreateAppendRecordCommand((ushort)_groupId, record.ToBytes(GetTemplateIndex(record)));
               }
               else
               {
                  bool found = false;
                  for (int i = index + 1; i < _group.Count; ++i)
                  {
                     if (_group[i].Id != ListItem.UNSAVED_ITEM_ID)
                     {
                        cmd=List.CreateInsertRecordBeforeCommand((ushort)_groupId, _group[i].Id, record.ToBytes(GetTemplateIndex(record)));
                        found = true;
                        break;
                     }
                  }
                  if (!found)
                  {
                     cmd=List.CreateAppendRecordCommand((ushort)_groupId, record.ToBytes(GetTemplateIndex(record)));
                  }
               }
               addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(cmd));

               // The child group's commands follow the insert that gave the parent record its id,
               // which the create group command for the child refers to.
               addAndRemoveCommands.Add(record.ChildGroup.CommitChanges(record, context, manualExpandCollapseMode));

               // The record is committed with the template from the current definition rather than
               // with its CommittedTemplate.
               record.Committed(_recordDefinition.Value.GetTemplate(record.TemplateName));
            }
         }

         // Added-set registrations last for exactly one commit.
         _addedSets.Clear();
      }

      /// <summary>
      /// A null set, or one with a negative id, is never treated as added.
      /// </summary>
      internal bool IsAddedSet(RecordSet recordSet)
      {
         if (recordSet == null || recordSet.Id < 0)
            return false;

         return _addedSets.ContainsKey(recordSet);
      }

      internal void AddSet(RecordSet recordSet)
      {
         _addedSets[recordSet] = null;
      }

      private int GetTemplateIndex(ListItem record)
      {
         return _recordDefinition.Value.GetTemplateIndex(record.TemplateName);
      }

      /// <summary>
      /// Returns the counter's current value and then advances it. If that id is still held by a
      /// record in the group, it throws before advancing, so the counter is left unchanged.
      /// </summary>
      private int AllocRecordId()
      {
         int id = _nextRecordId;

         ListItem item = _group.GetById(id);
         if (item != null)
         {
            throw new InvalidOperationException(string.Format(
               "Record id {0} is already in use by another record.\nThis usually happens when you have added more than 65536 records in total and not cleared the list in between.\nOr you may have too many records in your list.\nExisting Record:\n{1}",
               id, item
               ));
         }

         // Masking with 0xFFFF wraps the counter, so 65535 is followed by 0.
         _nextRecordId = ++_nextRecordId & 0xFFFF;
         return id;
      }

      /// <summary>
      /// Collects the records of one added record set during CommitAddedRecords, and notes whether
      /// any of them is attached to a group.
      /// </summary>
      private class RecordSetInfo
      {
         public RecordSet _set;
         public List<ListItem> _records = new List<ListItem>();
         public bool _containsUsedRecord = false;
      }

      /// <summary>
      /// Chooses the smallest command for a changed record, and reports through usesDefaultTemplate
      /// whether that choice relies on the group default template.
      /// </summary>
      private ICommand CreateUpdateRecordCommand(ListItem record, RecordTemplate defaultTemplate, out bool usesDefaultTemplate)
      {
         int changedCellCount = 0;
         int cellIndex = 0;
         int changedCellIndex = -1;
         usesDefaultTemplate = false;
         // Counts the changed cells; changedCellIndex keeps the last changed one, which is the
         // only one when the count is 1.
         foreach (RecordCell cell in record.Cells)
         {
            if (cell.IsChanged)
            {
               changedCellIndex = cellIndex;
               ++changedCellCount;
            }
            cellIndex++;
         }

         // More than one changed cell, or a cell change together with a switch to a non-default
         // template, sends the whole record; for example, changes to cells 1 and 3 give a full
         // update.
         if (changedCellCount > 1 || (changedCellCount > 0 && record.IsTemplateChanged && GetRecordTemplate(record) != defaultTemplate))
         {
            return ProtocolFactory.CreateCommand(List.CreateUpdateRecordCommand((ushort)_groupId, record.Id, record.ToBytes(GetTemplateIndex(record))));
         }

         if (changedCellCount == 1)
         {
            // Exactly one changed cell sends just that cell's bytes, and the flag is set when the
            // template also changed to the default template.
            usesDefaultTemplate = 
               record.IsTemplateChanged &&
               GetRecordTemplate(record) == defaultTemplate;
            List<byte> b = new List<byte>();
            record.Cells[changedCellIndex].AppendAsBytes(b);
            return ProtocolFactory.CreateCommand(List.CreateUpdateRecordCellCommand((ushort)_groupId, record.Id, changedCellIndex, b));
         }
         else if (record.IsTemplateChanged || GetRecordTemplate(record) != defaultTemplate)
         {
            // With no changed cells, a template other than the default is sent on its own, while a
            // record on the default template needs no command.
            usesDefaultTemplate = GetRecordTemplate(record) == defaultTemplate;
            if (usesDefaultTemplate)
            {
               return null;
            }
            return ProtocolFactory.CreateCommand(List.CreateUpdateRecordTemplateCommand((ushort)_groupId, record.Id, GetTemplateIndex(record)));
         }
         else if (record.IsChildGroupChanged && changedCellCount == 0)
         {
            // Only the child group changed, and its commands come from the recursive child commit,
            // so nothing is sent for the record itself.
            return null;
         }
         throw new Exception("The method or operation is not implemented.");
      }

      /// <summary>
      /// Callback shape used by both ObjectChangeMonitor instances; the old and new values are
      /// ignored and the group is only marked changed.
      /// </summary>
      private void RecordsChanged(object sender, object oldValue, object newValue)
      {
         RecordsChanged();
      }

      internal void RecordsChanged()
      {
         _isChanged = true;
      }

      /// <summary>
      /// Gives the group id back only if this builder assigned it in CommitChanges; afterwards the
      /// group is uncommitted, and its next commit with records creates it again with a new id.
      /// </summary>
      internal void ReleaseId()
      {
         if (_groupManager != null)
         {
            _groupManager.ReleaseGroupId(_group);
            _groupManager = null;
            _groupId = UNCOMMITTED_GROUP_ID;
         }
      }

      internal void Uncommit()
      {
         // Also marks the group changed once its id is gone.
         ReleaseId();
         RecordsChanged();
      }

      /// <summary>
      /// Stores a pending request for the next CommitChanges; only the direction is kept.
      /// </summary>
      internal void ExpandCollapse(bool expand, ExpandCollapseMode mode)
      {
         if (expand)
            _manualExpandCollapseMode = ManualExpandCollapseMode.Expand;
         else
            _manualExpandCollapseMode = ManualExpandCollapseMode.Collapse;
         RecordsChanged();
      }

      /// <summary>
      /// Recomputes the shared child mode depth first. A group's value is its own pending mode when
      /// none of its records has a child group; otherwise it is the value common to all child
      /// groups, or None if any two differ. The flag first marks that a child group has been seen.
      /// </summary>
      internal void UpdateExpandCollapseState()
      {
         ManualExpandCollapseMode combinedChildMode = _manualExpandCollapseMode;
         bool first = false;
         foreach (ListItem item in Records)
         {
            if (item.ChildGroup != null)
            {
               item.ChildGroup.UpdateExpandCollapseState();
               item.ChildGroup.UpdateExpandCollapseState();
               if (!first)
               {
                  first = true;
                  combinedChildMode = item.ChildGroup.Group._childrenManualExpandCollapseMode;
               }
               else
               {
                  if (combinedChildMode != item.ChildGroup.Group._childrenManualExpandCollapseMode)
                  {
                     combinedChildMode = ManualExpandCollapseMode.None;
                  }
               }
            }
         }
         _childrenManualExpandCollapseMode = combinedChildMode;
      }
   }
}
