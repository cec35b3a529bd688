/*
 * Loads a record definition from an XML file whose name is its hexadecimal ID, checks it and
 * writes it back in the same XML layout. Read builds the cell list first, wraps it in a
 * RecordDataDefinition, then reads the templates and checks gesture targets and template sizes
 * against those cells. Save writes the same elements in the same order, so a saved file can be
 * read again. Value equality and hashing cover the ID, name, comment, cells and templates, and
 * IsCompatible compares only the cells.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using GALVONIA.ZalmetroDRV.Hermes.Forms;

namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
	public sealed class RecordDefinition
	{
		#region Fields

		#region Constants
		internal const string XML_YES = "yes";
		internal const string XML_NO = "no";
		private const string XML_TAG = "recordDefinition";
		private const string XML_VERSION_ATTR = "version";
		private const string XML_NAME_ATTR = "name";
		private const string XML_CURRENT_VERSION = "1";
		private const string elementRecordComment = "comment";
		private const string elementCellDefinitions = "cellDefinitions";
		private const string elementRecordTemplates = "recordTemplates";
		#endregion
		#region Members
		private RecordDataDefinition _dataDefinition;
		private IList<RecordTemplate> _recordTemplates = new List<RecordTemplate>(6);
		private string _name = string.Empty;
		private string _comment = string.Empty;

		private int _id;
		#endregion

		#endregion

		#region XML-String-Convert
		/// <summary>
		/// Matching is exact and case-sensitive: only "yes" and "no" are accepted, and anything
		/// else, including null or "Yes", throws a FormatException.
		/// </summary>
		internal static bool ParseYesNo(string value)
		{
			bool b = false;
			switch (value)
			{
				case RecordDefinition.XML_YES:
					b = true;
					break;
				case RecordDefinition.XML_NO:
					b = false;
					break;
				default:
					throw new FormatException("Only yes or no are allowed!");
			}
			return b;
		}
		internal static string CreateYesNo(bool value)
		{
			if (value)
				return RecordDefinition.XML_YES;
			else
				return RecordDefinition.XML_NO;
		}
		#endregion

		#region Properties

		public string Name
		{
			get { return _name; }
			internal set { _name = value; }
		}
		#endregion

		#region Construction
		/// <summary>
		/// All state comes from the file, so every Read exception, including the format checks,
		/// reaches the caller of this constructor.
		/// </summary>
		internal RecordDefinition(string path)
		{
			Read(path);
		}

		/// <summary>
		/// The template list is kept by reference, not copied, while the cell list is copied by
		/// RecordDataDefinition. Any template that does not fit the cells makes the constructor
		/// throw an InvalidOperationException.
		/// </summary>
		internal RecordDefinition(int id, string name, string comment, IList<CellDefinition> cellDefinitions, IList<RecordTemplate> recordTemplates)
		{
			_id = id;
			_name = name;
			_comment = comment;
			_dataDefinition = new RecordDataDefinition(cellDefinitions);
			_recordTemplates = recordTemplates;

			VerifyCellTypes(_dataDefinition);
			VerifyTemplates(_dataDefinition, _recordTemplates);
		}

		private void VerifyCellTypes(RecordDataDefinition dataDefinition)
		{
		}

		private void VerifyTemplates(RecordDataDefinition dataDefinition, IList<RecordTemplate> templates)
		{
			foreach (RecordTemplate t in templates)
			{
				VerifyTemplate(dataDefinition, t);
			}
		}

		/// <summary>
		/// A template fits only if it has exactly one cell template per cell and each is compatible
		/// with the cell type at the same index. For example, two cells and three cell templates
		/// fail. Only the normal cell templates are checked here, not the selected or zero-value
		/// variants.
		/// </summary>
		private void VerifyTemplate(RecordDataDefinition dataDefinition, RecordTemplate template)
		{
			bool hasErrors = false;
			if (dataDefinition.Cells.Count != template.CellTemplates.Count)
			{
				hasErrors = true;
			}
			else
			{
				for (int i = 0; i < dataDefinition.Cells.Count; i++)
				{
					if (!template.CellTemplates[i].IsCompatibleWith(dataDefinition.Cells[i].Type))
					{
						hasErrors = true;
						break;
					}
				}
			}

			if (hasErrors)
			{
				throw new InvalidOperationException(string.Format("RecordTemplate {0} is not compatible with RecordDataDefinition {1} in RecordDefinition {2}", template, dataDefinition, this));
			}
		}

		/// <summary>
		/// Starts with no cells, no templates and an empty name and comment, ready to be filled
		/// through ModifyableCells and RecordTemplates.
		/// </summary>
		internal RecordDefinition(int id)
		{
			_id = id;
			_dataDefinition = new RecordDataDefinition(new List<CellDefinition>());
		}
		#endregion

		#region Operations

		#region Read
		private void Read(string path)
		{
			if (!File.Exists(path))
				throw new Exception("The file " + path + " is not available.");

			FileInfo fileInfo = new FileInfo(path);
			// FileInfo.Name includes any extension, so the whole file name must be at most four
			// characters.
			if (fileInfo.Name.Length > 4)
				throw new FormatException("The filename of RecordDefinition can only have 4 digits which represent a hexadecimal value.");

			// The name is read as hexadecimal, so a file named "00A3" gets ID 163. FileName does
			// the reverse.
			_id = int.Parse(fileInfo.Name, System.Globalization.NumberStyles.HexNumber);

			XmlDocument file = new XmlDocument();
			file.Load(path);

			if (file.DocumentElement.Name != XML_TAG)
				throw new FormatException("A RecordDefinition can only be built based on a recordDefinition node.");
			// A missing version attribute and a version other than "1" both stop the read before
			// any content is parsed.
			XmlNode versionAttr = file.DocumentElement.Attributes[XML_VERSION_ATTR];
			if (versionAttr == null)
				throw new FormatException();
			if (versionAttr.Value != XML_CURRENT_VERSION)
				throw new Exception("Ony RecordDefinitions with version 1 are allowed.");

			// A missing name attribute gives a null name. Save omits the attribute for an empty
			// name, so an empty name reads back as null.
			XmlAttribute nameAttr = file.DocumentElement.Attributes[XML_NAME_ATTR];
			if (nameAttr != null)
				_name = nameAttr.Value;
			else _name = null;

			// GetElementsByTagName searches all descendants, and only the first comment element is
			// used. Without one, the comment stays empty.
			XmlNodeList recordComments = file.DocumentElement.GetElementsByTagName(elementRecordComment);
			if (recordComments.Count > 0)
				_comment = recordComments[0].InnerText;

			// Only the first matching element anywhere in the document is used for each list.
			XmlNode cellDefs = file.DocumentElement.GetElementsByTagName(elementCellDefinitions)[0];
			XmlNode templates = file.DocumentElement.GetElementsByTagName(elementRecordTemplates)[0];

			// Counts RecordSetView cells so more than one can be rejected. Whitespace and XML
			// comment children are skipped because only elements become cells.
			int max1RecordSetViewCell = 0;
			List<CellDefinition> cellDefinitions = new List<CellDefinition>();
			foreach (XmlNode node in cellDefs.ChildNodes)
			{
				if (node is System.Xml.XmlElement)
				{
					CellDefinition c = new CellDefinition((XmlElement)node);
					if (c.Type == CellType.RecordSetView)
						max1RecordSetViewCell++;
					cellDefinitions.Add(c);
				}
			}

			if (max1RecordSetViewCell > 1)
				throw new FormatException("Cannot have more than 1 RecordSetView-cell in a RecordDefinition!");

			_dataDefinition = new RecordDataDefinition(cellDefinitions);

			foreach (XmlNode node in templates.ChildNodes)
			{
				if (node is System.Xml.XmlElement)
				{
					RecordTemplate t = new RecordTemplate((XmlElement)node);
					_recordTemplates.Add(t);
				}
			}

			//Verify cell-targets
			foreach (CellDefinition cell in _dataDefinition.Cells)
			{
				foreach(KeyValuePair<GestureType, CellDefinition.GestureAction> kvp in cell.GestureActions)
				{
					// Each gesture action has two entries. Any non-null entry that needs a cell
					// index must point at an existing cell of type Word. With three cells, an
					// index of 3 or -1 fails, and so does an index pointing at an Image cell.
					if (
						(kvp.Value[0] != null && kvp.Value[0].NeedsCellIndex && (kvp.Value[0].CellIndex < 0 || kvp.Value[0].CellIndex >= _dataDefinition.Cells.Count || _dataDefinition.Cells[kvp.Value[0].CellIndex].Type != CellType.Word)) ||
						(kvp.Value[1] != null && kvp.Value[1].NeedsCellIndex && (kvp.Value[1].CellIndex < 0 || kvp.Value[1].CellIndex >= _dataDefinition.Cells.Count || _dataDefinition.Cells[kvp.Value[1].CellIndex].Type != CellType.Word))
					  )
						throw new FormatException("Found a target-cell-index either beyond the range of cells or to a cell which is not type Word!");
				}
			}

			// Every template needs exactly one normal cell template per cell. Each state list may
			// be empty, meaning it is not defined, or must have the same count. With four cells, a
			// selected list of 0 or 4 passes and one of 2 fails.
			foreach(RecordTemplate t in _recordTemplates)
			{
				if (
					(t.CellTemplates.Count != _dataDefinition.Cells.Count) ||
					!(t.CellTemplatesSelected.Count == 0 || t.CellTemplatesSelected.Count == _dataDefinition.Cells.Count) ||
					!(t.CellTemplatesZeroValue.Count == 0 || t.CellTemplatesZeroValue.Count == _dataDefinition.Cells.Count) ||
					!(t.CellTemplatesZeroValueSelected.Count == 0 || t.CellTemplatesZeroValueSelected.Count == _dataDefinition.Cells.Count)
					)
					
					throw new FormatException("Different number of cell-definitions and cell-templates!");
			}
		}
		#endregion

		/// <summary>
		/// Saves this instance of the RecordDefinition to a file.
		/// </summary>
		/// <param name="pathDir">Directory which contains the definition-file.</param>
		internal void Save(string pathDir)
		{
			if (!Directory.Exists(pathDir))
				throw new Exception("The directory " + pathDir + " doesn't exist.");

			// The target path uses FileName, so the file is named from the ID and can be found
			// again by Read.
			string path = Path.Combine(pathDir, FileName);
			bool replacing = false;
			try
			{
				XmlDocument doc = new XmlDocument();
				XmlElement recordDefinitionElement = doc.CreateElement(XML_TAG);
				XmlAttribute versionAttr = doc.CreateAttribute(XML_VERSION_ATTR);
				versionAttr.Value = XML_CURRENT_VERSION;
				recordDefinitionElement.Attributes.Append(versionAttr);
				// Null and empty names both leave out the attribute.
				if (!string.IsNullOrEmpty(_name))
				{
					XmlAttribute nameAttr = doc.CreateAttribute(XML_NAME_ATTR);
					nameAttr.Value = _name;
					recordDefinitionElement.Attributes.Append(nameAttr);
				}
				doc.AppendChild(recordDefinitionElement);

				// The comment element is always written, even when empty, so Read finds one on the
				// next load.
				XmlElement comment = doc.CreateElement(elementRecordComment);
				comment.InnerText = this._comment;
				doc.DocumentElement.AppendChild(comment);

				XmlElement celldefinitions = doc.CreateElement(RecordDefinition.elementCellDefinitions);
				foreach (CellDefinition def in this._dataDefinition.Cells)
					celldefinitions.AppendChild(def.Save(doc));
				doc.DocumentElement.AppendChild(celldefinitions);

				XmlElement templates = doc.CreateElement(RecordDefinition.elementRecordTemplates);
				foreach (RecordTemplate t in this._recordTemplates)
					templates.AppendChild(t.Save(doc));
				doc.DocumentElement.AppendChild(templates);

				// The declaration is added once the tree is complete and is placed in front of the
				// root element, so it is the first node in the file.
				doc.InsertBefore(doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty), recordDefinitionElement);

				// Any old file is removed first, so a failed write leaves no file at this path.
				replacing = true;
				if (File.Exists(path))
					File.Delete(path);
				doc.Save(path);
			}
			catch (Exception ex)
			{
				// Errors are shown to the user and not rethrown, so Save returns normally even
				// when nothing was written.
				MessageBox.Show(ex.Message);
				if (replacing)
					File.Delete(path);
			}
		}
		#endregion

		/// <summary>
		/// Gets the ID of this instance.
		/// </summary>
		internal int ID
		{
			get { return _id; }
		}

		/// <summary>
		/// Gets the file name for the current instance.
		/// </summary>
		internal string FileName
		{
			// The ID is formatted as four upper-case hex digits, so ID 163 gives "00A3", which
			// Read parses back to 163.
			get { return this.ID.ToString("X4"); }
		}

		/// <summary>
		/// Gets the list of all available templates in this instance.
		/// </summary>
		public IList<string> TemplateNames
		{
			// Builds a new read-only list on each call, in template order. Templates without a
			// name contribute null entries.
			get
			{
				List<string> templates = new List<string>(_recordTemplates.Count);
				foreach (RecordTemplate t in _recordTemplates)
				{
					templates.Add(t.Name);
				}
				return templates.AsReadOnly();
			}
		}

		/// <summary>
		/// Gets or sets a text with some comment.
		/// </summary>
		internal string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}

		/// <summary>
		/// Returns the live cell list of the data definition. Changes here alter this definition's
		/// cells and its equality and hash results.
		/// </summary>
		internal IList<CellDefinition> ModifyableCells
		{
			get { return _dataDefinition.Cells; }
		}

		/// <summary>
		/// Returns the stored list itself, so adding or removing templates changes this instance
		/// directly.
		/// </summary>
		internal IList<RecordTemplate> RecordTemplates
		{
			get { return _recordTemplates; }
		}

		#region Overrides
		/// <summary>
		/// Compares two RecordDefinition-instances to determine equality of their values.
		/// </summary>
		/// <param name="left">Left object.</param>
		/// <param name="right">Right object.</param>
		/// <returns>True if object values are equal; otherwise false.</returns>
		public static bool operator ==(RecordDefinition left, RecordDefinition right)
		{
			if (object.ReferenceEquals(left, right))
				return true;

			if ((object)left == null || (object)right == null)
				return false;

			// Scalar fields are compared first and template counts next, so the costlier cell and
			// template comparisons run only when those match. Strings are compared by value.
			if (left._id != right._id ||
				left._name != right._name ||
				left._comment != right._comment)
				return false;

			if (left._recordTemplates.Count != right._recordTemplates.Count)
				return false;

			if (left._dataDefinition != right._dataDefinition)
				return false;

			for (int i = 0; i < left._recordTemplates.Count; i++)
			{
				if (left._recordTemplates[i] != right._recordTemplates[i])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Tests to see if two RecordDefinition-instances are not equal.
		/// </summary>
		/// <param name="left">Left object.</param>
		/// <param name="right">Right object.</param>
		/// <returns>True if object values are not equal; otherwise false.</returns>
		public static bool operator !=(RecordDefinition left, RecordDefinition right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Tests whether the specified object is equal to the RecordDefinition.
		/// </summary>
		/// <param name="obj">The Object to test.</param>
		/// <returns>True if the specified object is equal to the RecordDefinition; otherwise false.</returns>
		public override bool Equals(object obj)
		{
			return (obj is RecordDefinition) && this == (RecordDefinition)obj;
		}

		/// <summary>
		/// Generates a hash code for the object since we override <see cref="Equals"/>.
		/// </summary>
		/// <returns>A hash code based on the values of the instance.</returns>
		public override int GetHashCode()
		{
			// Sums the hashes of the ID, name, comment and cells, then mixes in each template in
			// order. This keeps equal instances at equal hash values.
			int hash = this._id.GetHashCode() + (this._name == null ? 0 : this._name.GetHashCode()) + this._comment.GetHashCode() + this._dataDefinition.GetHashCode();

			foreach (RecordTemplate t in this._recordTemplates)
			{
				hash = ((hash << 2) | (hash >> 30)) ^ t.GetHashCode();
			}

			return hash;
		}
		#endregion

		#region Operations
		/// <summary>
		/// Gets the definition of the RecordSet for this instance.
		/// </summary>
		public RecordDataDefinition DataDefinition
		{
			get { return _dataDefinition; }
		}

		internal bool IsCompatible(RecordDataDefinition recordDataDefinition)
		{
			// Compares cells by value, count and then each cell in order, so a separately built
			// definition with the same cells is compatible.
			return recordDataDefinition == _dataDefinition;
		}

		/// <summary>
		/// Returns the first template with the given name, or null if none matches. Passing null
		/// finds the first unnamed template.
		/// </summary>
		internal RecordTemplate GetTemplate(string name)
		{
			foreach (RecordTemplate t in _recordTemplates)
			{
				if (t.Name == name)
					return t;
			}
			return null;
		}

		/// <summary>
		/// Gets the zero-based index for the template. If not exist -1 is returned.
		/// </summary>
		/// <param name="name">The Name of the template.</param>
		/// <returns>The zero-based index or -1.</returns>
		internal int GetTemplateIndex(string name)
		{
			// Uses the same first-match rule as GetTemplate, so both agree on which of two
			// same-named templates is used.
			for (int i = 0; i < _recordTemplates.Count; i++)
			{
				if (_recordTemplates[i].Name == name)
					return i;
			}
			return -1;
		}
		#endregion

		/// <summary>
		/// Returns all important information about this RecordDefinition.
		/// </summary>
		/// <returns>The string-representation.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Id=");
			sb.Append(this._id);
			sb.Append("; Name=\"");
			sb.Append(_name);
			sb.Append("; Comment=\"");
			sb.Append(this._comment);
			sb.Append("\"; DataDefinition=");
			sb.Append(this._dataDefinition);
			sb.Append("; Templates: { ");
			bool first = true;
			foreach (RecordTemplate t in this._recordTemplates)
			{
				if (!first)
				{
					sb.Append(", ");
				}
				sb.Append(t);
				first = false;
			}
			sb.Append(" }");
			return sb.ToString();
		}
	}
}
