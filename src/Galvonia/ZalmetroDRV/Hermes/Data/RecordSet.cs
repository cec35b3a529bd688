using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
	/// <summary>
	/// Represents a set of records having the same <see cref="RecordDataDefinition"/>.
	/// </summary>
	public sealed class RecordSet
		: Collection<Record>, IDataObject
	{
		#region Fields
		private readonly int _id;
		private RecordDataDefinition _recordDefinition = null;
		private string _name = null;
		private string _description = null;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the name of the <see cref="RecordSet"/>.
		/// </summary>
		public string Name
		{
			get { return this._name; }
		}

		/// <summary>
		/// Returns the internal ID of the <see cref="RecordSet"/>.
		/// </summary>
		internal int Id
		{
			get { return this._id; }
		}

		/// <summary>
		/// Gets or sets the data definition
		/// </summary>
		public RecordDataDefinition Definition
		{
			get { return this._recordDefinition; }
			internal set
			{
				// The definition may only change while the set is empty, so every contained record
				// keeps the set's definition.
				if (this.Count != 0)
					throw new InvalidOperationException("Can not change record definition for RecordCollection, while the collection contains items");
				this._recordDefinition = value;
			}
		}

		/// <summary>
		/// Gets or sets the description of the <see cref="RecordSet"/>.
		/// </summary>
		public string Description
		{
			get { return this._description; }
			set { this._description = value; }
		}
		#endregion

		#region Construction
		/// <summary>
		/// Creates a new instance of <see cref="RecordSet"/> with a specified DataDefinition.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="definition"></param>
		/// <param name="name"></param>
		public RecordSet(int id, RecordDataDefinition definition, string name)
		{
			this._id = id;
			this._recordDefinition = definition;
			this._name = name;
		}

		/// <summary>
		/// Keeps only the data definition; the templates of the RecordDefinition are not stored.
		/// </summary>
		public RecordSet(int id, RecordDefinition definition, string name)
			: this(id, definition.DataDefinition, name)
		{
		}
		#endregion

		#region Operations
		#region "Collection-Magic" 
		/// <summary>
		/// Check and link the record before it enters the list, so a rejected record is never
		/// added.
		/// </summary>
		protected override void InsertItem(int index, Record item)
		{
			InsertItemInternal(item);

			base.InsertItem(index, item);
		}

		private void InsertItemInternal(Record item)
		{
			VerifyDefinition(item);

			// A record may belong to only one set at a time; it must be removed from its old set
			// first.
			if (item.Set != null)
			{
				throw new InvalidOperationException("Record does already belong to a set");
			}

			if (item.Definition != _recordDefinition)
			{
				throw new InvalidOperationException("All items of a RecordCollection must share the same RecordDefinition");
			}
			item.Set = this;
		}

		private void VerifyDefinition(Record item)
		{
			if(item.Definition != _recordDefinition)
			{
				throw new InvalidOperationException(string.Format("RecordDataDefinition of record {0} is not compatible with the one of the RecordSet {1}", item, this));
			}
		}

		protected override void RemoveItem(int index)
		{
			RemoveItemInternal(index);

			base.RemoveItem(index);
		}

		private void RemoveItemInternal(int index)
		{
			// Reads the item before it leaves the list, then detaches it from this set.
			Record item = base.Items[index];

			item.Set = null;
		}

		protected override void ClearItems()
		{
			// Detaches every record before the list is emptied, so none still points to this set.
			for (int i = 0; i < Items.Count; i++)
				RemoveItemInternal(i);

			base.ClearItems();
		}

		protected override void SetItem(int index, Record item)
		{
			// The old record is detached first; if the new one is rejected by the checks, the old
			// one stays in the list but no longer points to this set.
			RemoveItemInternal(index);
			InsertItemInternal(item);

			base.SetItem(index, item);
		}
		#endregion

		/// <summary>
		/// Writes the <see cref="RecordSet"/> to a stream.
		/// </summary>
		/// <param name="stream">the <see cref="Stream"/> to write to.</param>
		internal void Save(Stream stream)
		{
			List<byte> buffer = new List<byte>();
			// Header: fixed bytes, record count as short, cell count and one type byte per cell.
			// The count and cell values are cast to narrower types, so more than 65535 records or
			// 255 cells would not fit.
			buffer.AddRange(new byte[] { 0xC3, 0xE5, 0xCC, 0x69, 0x01 }); // Always same magic
			CommandBlock.AddShort((ushort)this.Count, buffer); //number of records in the recordset

			buffer.Add((byte)this._recordDefinition.Cells.Count); // number of cells in the definition
			foreach (CellDefinition d in this._recordDefinition.Cells)
			{
				buffer.Add((byte)d.Type); // Cell-types
			}

			// A single zero byte marks a missing name; otherwise AddText writes it.
			if (string.IsNullOrEmpty(this._name))
				buffer.Add(0); // Dataset-Name empty
			else
				CommandBlock.AddText(buffer, this._name);

			// Collect templates used in this recordset
			List<string> templates = new List<string>(); // Template-Name-List
			// Only templates actually used are listed, in first-use order; each record then refers
			// to its template by index into this list.
			foreach (Record r in this.Items)
			{
				string name = r.TemplateName;
				if (!templates.Contains(name))
					templates.Add(name);
			}

			// Template count as one byte, so at most 255 distinct templates fit.
			buffer.Add((byte)templates.Count); // number of templates in list
			foreach (string t in templates) // all template-names
			{
				CommandBlock.AddText(buffer, t);
			}

			if (string.IsNullOrEmpty(this._description))
				buffer.Add(0); // Dataset-Description empty
			else
				CommandBlock.AddText(buffer, this._description);

			// Write all file-data to the stream
			byte[] sendBuffer = new byte[buffer.Count];
			buffer.CopyTo(sendBuffer, 0);
			stream.Write(sendBuffer, 0, buffer.Count);

			// Record definitions...
			foreach (Record r in this.Items)
			{
				IList<byte> recordBuffer = r.ToBytes(templates.IndexOf(r.TemplateName));
				sendBuffer = new byte[recordBuffer.Count];
				recordBuffer.CopyTo(sendBuffer, 0);

				// Each record is written as a one-byte length and then its bytes, so a record must
				// be at most 255 bytes long.
				stream.WriteByte((byte)recordBuffer.Count);
				stream.Write(sendBuffer, 0, recordBuffer.Count);
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Returns all important information about this RecordCollection.
		/// </summary>
		/// <returns>The string-representation.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Id=");
			sb.Append(this._id);
			sb.Append("; Name=\"");
			sb.Append(_name);
			sb.Append("; Description=\"");
			sb.Append(this._description);
			sb.Append("\"; Definition={ ");
			sb.Append(this._recordDefinition);
			sb.Append(" }");
			return sb.ToString();
		}
		#endregion

		#region IDataObject

		public Stream SourceStream
		{
			get {
				// Builds a fresh stream with the whole packed set on every call, rewound to the
				// start for reading.
				MemoryStream ms = new MemoryStream();
				Save(ms);
				ms.Position = 0;
				return ms;
			}
		}

		public string DeviceDataPath
		{
			// Device path is the file named by the set ID inside the "recsets" folder.
			get { return Path.Combine("recsets", DataPath.GetRecordSetFileName(Id)); }
		}

		#endregion
	}
}
