using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
	/// <summary>
	/// Represents one template for a record for a <see cref="RecordSetView"/>.
	/// </summary>
	class RecordTemplate
	{
		#region Fields
		private const string XML_TAG = "recordTemplate";
		private const string XML_HEIGHT_ATTR = "height";
		private const string XML_NAME_ATTR = "name";
		private const string XML_STYLE_ATTR = "style";
		private const string XML_TAG_CELL_TEMPLATES = "cellTemplates";
		private const string XML_TAG_STATE = "state";
		private const string XML_SELECTED_ATTR = "selected";
		private const string XML_ZERO_VALUE_ATTR = "zerovalue";

		/// <summary>
		/// This name will be given to the default (only) template if it is generated silently.
		/// </summary>
		public const string DefaultName = "Default";

		/// <summary>
		/// Height in pixels; 20 unless set by a constructor or read from XML.
		/// </summary>
		private int _height = 20;
		private IList<CellTemplate> _cellTemplates = new List<CellTemplate>(6);
		/// <summary>
		/// Optional state variants; empty means not defined, otherwise they need one entry per cell
		/// as checked in RecordDefinition.Read.
		/// </summary>
		private IList<CellTemplate> _cellTemplatesZeroValue = new List<CellTemplate>();
		private IList<CellTemplate> _cellTemplatesSelected = new List<CellTemplate>();
		private IList<CellTemplate> _cellTemplatesZeroValueSelected = new List<CellTemplate>();

		private string _name = null;
		private string _style = null;

		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of <see cref="RecordTemplate"/> with the specified height and <see cref="CellTemplate"/>-collection.
		/// </summary>
		/// <param name="height">Specifies the height of the cell in pixel.</param>
		/// <param name="cellTemplates">Specifies the collection of <see cref="CellTemplate"/> which are in the template.</param>
		internal RecordTemplate(int height, IList<CellTemplate> cellTemplates)
		{
			// Creates an unnamed template, which Save writes without a name attribute.
			_height = height;
			_cellTemplates = cellTemplates;
		}

		/// <summary>
		/// Initializes a new instance of <see cref="RecordTemplate"/> with the specified name, height and <see cref="CellTemplate"/>-collection.
		/// </summary>
		/// <param name="name">Specifies the name of the template.</param>
		/// <param name="height">Specifies the height of the cell in pixel.</param>
		/// <param name="cellTemplates">Specifies the collection of <see cref="CellTemplate"/> which are in the template.</param>
		internal RecordTemplate(string name, int height, string style, IList<CellTemplate> cellTemplates)
		{
			_name = name;
			_height = height;
			_style = style;
			_cellTemplates = cellTemplates;
			_cellTemplatesSelected.Clear();
			_cellTemplatesZeroValue.Clear();
			_cellTemplatesZeroValueSelected.Clear();
		}

		/// <summary>
		/// Reads a new instance of <see cref="RecordTemplate"/> from an XML-node.
		/// </summary>
		/// <param name="node">The definition-node.</param>
		internal RecordTemplate(XmlElement node)
		{
			/*
			 * <recordTemplate height name>
			 * 		<cellTemplates>
			 * 			<cellTemplate/>+
			 * 		</cellTemplates>
			 * 		<state selected zerovalue state> 
			 * 			<CellTemplates> 
			 * 				<CellTemplate/>*
			 * 			</CellTemplates> 
			 * 		</state>
			 * </recordTemplate>
			 */
			if (node.Name != XML_TAG)
				throw new FormatException("A RecordTemplate can only be built based on a recordTemplate node.");

			XmlAttribute heightAttr = node.Attributes[XML_HEIGHT_ATTR];
			if (heightAttr == null)
				throw new FormatException();

			XmlAttribute nameAttr = node.Attributes[XML_NAME_ATTR];
			if (nameAttr != null)
			{
				this._name = nameAttr.Value;
			}
			else
			{
				this._name = null;
			}

			XmlAttribute styleAttr = node.Attributes[XML_STYLE_ATTR];
			if (styleAttr != null)
			{
				this._style = styleAttr.Value;
			}
			else
			{
				this._style = null;
			}

			// Height is required and must be an integer; a missing attribute or bad text throws.
			_height = int.Parse(heightAttr.Value);
			_cellTemplates.Clear();

			#region Standard-Templates
			XmlNodeList nodesCellTemplates = node.GetElementsByTagName(XML_TAG_CELL_TEMPLATES);
			XmlElement nodeCellTemplates = null;
			foreach (XmlNode n in nodesCellTemplates)
			{
				// Only a cellTemplates element that is a direct child counts, so the ones nested
				// inside state elements are skipped.
				if (n.ParentNode.Equals(node))
				{
					nodeCellTemplates = (XmlElement)n;
					break;
				}
			}
			if(nodeCellTemplates == null)
				throw new FormatException();

			// Picks up every cellTemplate below this element, nested ones included.
			XmlNodeList cells = nodeCellTemplates.GetElementsByTagName("cellTemplate");
			foreach (XmlNode cellNode in cells)
			{
				CellTemplate cellTemplate = new CellTemplate(cellNode);
				_cellTemplates.Add(cellTemplate);
			}
			#endregion

			#region State-Templates
			foreach (XmlNode n in node.ChildNodes)
			{
				XmlElement stateNode = n as XmlElement;
				if (stateNode == null || stateNode.Name != XML_TAG_STATE)
					continue;
				bool selected = IsYes(stateNode.Attributes[XML_SELECTED_ATTR]);
				bool zeroValue = IsYes(stateNode.Attributes[XML_ZERO_VALUE_ATTR]);
				IList<CellTemplate> target = selected
					? (zeroValue ? _cellTemplatesZeroValueSelected : _cellTemplatesSelected)
					: (zeroValue ? _cellTemplatesZeroValue : null);
				if (target == null)
					continue;
				foreach (XmlNode cellNode in stateNode.GetElementsByTagName("cellTemplate"))
					target.Add(new CellTemplate(cellNode));
			}
			#endregion
		}
		#endregion

		#region Operations
		/// <summary>
		/// Writes height, name, style and normal cell templates, followed by each non-empty
		/// state variant.
		/// </summary>
		internal XmlElement Save(XmlDocument xDoc)
		{
			XmlElement rTemplate = xDoc.CreateElement(XML_TAG);
			XmlAttribute a = xDoc.CreateAttribute(XML_HEIGHT_ATTR);
			a.Value = _height.ToString();
			rTemplate.Attributes.Append(a);

			if (!string.IsNullOrEmpty(_name))
			{
				a = xDoc.CreateAttribute(XML_NAME_ATTR);
				a.Value = _name;
				rTemplate.Attributes.Append(a);
			}

			if (!string.IsNullOrEmpty(_style))
			{
				a = xDoc.CreateAttribute(XML_STYLE_ATTR);
				a.Value = _style;
				rTemplate.Attributes.Append(a);
			}

			XmlElement cellTemplatesNode = xDoc.CreateElement(XML_TAG_CELL_TEMPLATES);

			foreach (CellTemplate c in this._cellTemplates)
				cellTemplatesNode.AppendChild(c.Save(xDoc));

			rTemplate.AppendChild(cellTemplatesNode);

			if (_cellTemplatesSelected.Count > 0)
				rTemplate.AppendChild(SaveState(xDoc, _cellTemplatesSelected, true, false));
			if (_cellTemplatesZeroValue.Count > 0)
				rTemplate.AppendChild(SaveState(xDoc, _cellTemplatesZeroValue, false, true));
			if (_cellTemplatesZeroValueSelected.Count > 0)
				rTemplate.AppendChild(SaveState(xDoc, _cellTemplatesZeroValueSelected, true, true));

			return rTemplate;
		}

		/// <summary>
		/// Returns true if the attribute holds the yes value.
		/// </summary>
		private static bool IsYes(XmlAttribute attr)
		{
			return attr != null && string.Equals(attr.Value, RecordDefinition.CreateYesNo(true), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Writes one state element with yes/no flags and its cell templates.
		/// </summary>
		private XmlNode SaveState(XmlDocument xDoc, IList<CellTemplate> cellTemplates, bool selected, bool zeroValue)
		{
			XmlElement state = xDoc.CreateElement(XML_TAG_STATE);

			XmlAttribute a = xDoc.CreateAttribute(XML_SELECTED_ATTR);
			a.Value = RecordDefinition.CreateYesNo(selected);
			state.Attributes.Append(a);
			a = xDoc.CreateAttribute(XML_ZERO_VALUE_ATTR);
			a.Value = RecordDefinition.CreateYesNo(zeroValue);
			state.Attributes.Append(a);

			XmlNode cellTemplatesNode = xDoc.CreateElement(XML_TAG_CELL_TEMPLATES);

			foreach (CellTemplate c in cellTemplates)
				cellTemplatesNode.AppendChild(c.Save(xDoc));

			state.AppendChild(cellTemplatesNode);

			return state;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the height of the <see cref="RecordTemplate"/>.
		/// </summary>
		public int Height
		{
			get { return _height; }
		}

		/// <summary>
		/// Gets the defined collection of <see cref="CellTemplate"/>-instances.
		/// </summary>
		internal IList<CellTemplate> CellTemplates
		{
			get { return _cellTemplates; }
		}

		/// <summary>
		/// Gets the defined collection of <see cref="CellTemplate"/>-instances.
		/// </summary>
		internal IList<CellTemplate> CellTemplatesSelected
		{
			get { return _cellTemplatesSelected; }
		}

		/// <summary>
		/// Gets the defined collection of <see cref="CellTemplate"/>-instances.
		/// </summary>
		internal IList<CellTemplate> CellTemplatesZeroValue
		{
			get { return _cellTemplatesZeroValue; }
		}

		/// <summary>
		/// Gets the defined collection of <see cref="CellTemplate"/>-instances.
		/// </summary>
		internal IList<CellTemplate> CellTemplatesZeroValueSelected
		{
			get { return _cellTemplatesZeroValueSelected; }
		}

		/// <summary>
		/// Gets the name of the <see cref="RecordTemplate"/>.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the style of the <see cref="RecordTemplate"/>.
		/// </summary>
		public string Style	
		{
			get { return _style; }
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Compares two RecordTemplate-instances to determine equality of their values.
		/// </summary>
		/// <param name="left">Left object.</param>
		/// <param name="right">Right object.</param>
		/// <returns>True if object values are equal; otherwise false.</returns>
		public static bool operator ==(RecordTemplate template1, RecordTemplate template2)
		{
			if (Object.ReferenceEquals(template1, template2))
				return true;

			if ((object)template1 == null || (object)template2 == null)
				return false;

			if (template1._height != template2._height ||
				template1._name != template2._name || 
				template1._style != template2._style)
				return false;

			if (template1._cellTemplates.Count != template2._cellTemplates.Count)
				return false;

			for (int i = 0; i < template1._cellTemplates.Count; i++)
			{
				if (template1._cellTemplates[i] != template2._cellTemplates[i])
					return false;
			}

			if (template1._cellTemplatesSelected.Count != template2._cellTemplatesSelected.Count)
				return false;

			for (int i = 0; i < template1._cellTemplatesSelected.Count; i++)
			{
				if (template1._cellTemplatesSelected[i] != template2._cellTemplatesSelected[i])
					return false;
			}

			if (template1._cellTemplatesZeroValue.Count != template2._cellTemplatesZeroValue.Count)
				return false;

			for (int i = 0; i < template1._cellTemplatesZeroValue.Count; i++)
			{
				if (template1._cellTemplatesZeroValue[i] != template2._cellTemplatesZeroValue[i])
					return false;
			}

			if (template1._cellTemplatesZeroValueSelected.Count != template2._cellTemplatesZeroValueSelected.Count)
				return false;

			for (int i = 0; i < template1._cellTemplatesZeroValueSelected.Count; i++)
			{
				if (template1._cellTemplatesZeroValueSelected[i] != template2._cellTemplatesZeroValueSelected[i])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Tests to see if two RecordTemplate-instances are not equal.
		/// </summary>
		/// <param name="left">Left object.</param>
		/// <param name="right">Right object.</param>
		/// <returns>True if object values are not equal; otherwise false.</returns>
		public static bool operator !=(RecordTemplate template1, RecordTemplate template2)
		{
			return !(template1 == template2);
		}

		/// <summary>
		/// Tests whether the specified object is equal to the RecordTemplate.
		/// </summary>
		/// <param name="obj">The Object to test.</param>
		/// <returns>True if the specified object is equal to the RecordTemplate; otherwise false.</returns>
		public override bool Equals(object obj)
		{
			return (obj is RecordTemplate) && this == (RecordTemplate)obj;
		}

		/// <summary>
		/// Generates a hash code for the object since we override <see cref="Equals"/>.
		/// </summary>
		/// <returns>A hash code based on the values of the instance.</returns>
		public override int GetHashCode()
		{
			// Height, name and normal cell templates are hashed; the state lists and style are
			// not, which stays consistent with equality since equal templates still hash alike.
			int hash = this._height.GetHashCode() + (this._name == null ? 0 : this._name.GetHashCode());
			foreach (CellTemplate c in this._cellTemplates)
			{
				hash = ((hash << 2) | (hash >> 30)) ^ c.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Returns the string-representation of this template.
		/// </summary>
		/// <returns>The string-representation.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{ Height: ");
			sb.Append(this._height);
			sb.Append(", Name: ");
			sb.Append(this._name);
			sb.Append(", Style: ");
			sb.Append(this._style);
			sb.Append(", CellTemplates: {");
			for (int i = 0; i < this._cellTemplates.Count; i++)
				sb.Append(this._cellTemplates[i]);
			sb.Append("} Selected: {");
			for (int i = 0; i < this._cellTemplatesSelected.Count; i++)
				sb.Append(this._cellTemplatesSelected[i]);
			sb.Append("} ZeroValue: {");
			for (int i = 0; i < this._cellTemplatesZeroValue.Count; i++)
				sb.Append(this._cellTemplatesZeroValue[i]);
			sb.Append("} ZeroValueSelected: {");
			for (int i = 0; i < this._cellTemplatesZeroValueSelected.Count; i++)
				sb.Append(this._cellTemplatesZeroValueSelected[i]);
			sb.Append("}}");
			return sb.ToString();
		}
		#endregion
	}
}
