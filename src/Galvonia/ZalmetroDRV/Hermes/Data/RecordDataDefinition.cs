using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
	/// <summary>
	/// Represents the definition of the data for a RecordSet.
	/// </summary>
	public class RecordDataDefinition
	{
		#region Fields
		/// <summary>
		/// Cells in order; equality, hashing and the template checks in RecordDefinition all
		/// compare by position, so order is part of the definition.
		/// </summary>
		IList<CellDefinition> _cells;
		#endregion

		#region Construction
		internal RecordDataDefinition(IList<CellDefinition> cellDefinitions)
		{
			// Copies the list so later changes to the caller's list do not alter this definition;
			// the copy itself stays reachable through Cells.
			_cells = new List<CellDefinition>(cellDefinitions);
		}
		#endregion

		#region Properties
		internal IList<CellDefinition> Cells
		{
			get { return _cells; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Creates a predefined RecordSet which contains the possiblities for a DropDown-Menu.
		/// </summary>
		/// <returns>The RecordSet.</returns>
		public static RecordDataDefinition CreateDropDownMenu()
		{
			// Image cell first, then Rawtext; callers comparing against this definition must use
			// the same order.
			List<CellDefinition> cells = new List<CellDefinition>();
			CellDefinition imageCell = new CellDefinition(CellType.Image);
			CellDefinition rawCell = new CellDefinition(CellType.Rawtext);
			cells.Add(imageCell);
			cells.Add(rawCell);
			return new RecordDataDefinition(cells);
		}

		/// <summary>
		/// Creates a predefined RecordSet which contains a key (Word-type) and a value (Rawtext-type).
		/// </summary>
		/// <returns>The RecordSet.</returns>
		public static RecordDataDefinition CreateStringTable()
		{
			// Key at index 0 as Word, value at index 1 as Rawtext.
			List<CellDefinition> cells = new List<CellDefinition>();
			CellDefinition wordCell = new CellDefinition(CellType.Word);
			CellDefinition rawCell = new CellDefinition(CellType.Rawtext);
			cells.Add(wordCell);
			cells.Add(rawCell);
			return new RecordDataDefinition(cells);
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Compares two RecordDataDefinition-instances to determine equality of their values.
		/// </summary>
		/// <param name="left">Left object.</param>
		/// <param name="right">Right object.</param>
		/// <returns>True if object values are equal; otherwise false.</returns>
		public static bool operator ==(RecordDataDefinition left, RecordDataDefinition right)
		{
			// Also covers both sides being null, which counts as equal.
			if (Object.ReferenceEquals(left, right))
				return true;

			// Casting to object avoids calling this operator again and recursing forever.
			if ((object)left == null || (object)right == null)
				return false;

			if (left._cells.Count != right._cells.Count)
				return false;

			for (int i = 0; i < left._cells.Count; i++)
			{
				// Uses the CellDefinition inequality operator, so cells compare by value as far as
				// that operator does.
				if (left._cells[i] != right._cells[i])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Tests to see if two RecordDataDefinition-instances are not equal.
		/// </summary>
		/// <param name="left">Left object.</param>
		/// <param name="right">Right object.</param>
		/// <returns>True if object values are not equal; otherwise false.</returns>
		public static bool operator !=(RecordDataDefinition left, RecordDataDefinition right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Tests whether the specified object is equal to the RecordDataDefinition.
		/// </summary>
		/// <param name="obj">The Object to test.</param>
		/// <returns>True if the specified object is equal to the RecordDataDefinition; otherwise false.</returns>
		public override bool Equals(object obj)
		{
			return (obj is RecordDataDefinition) && this == (RecordDataDefinition)obj;
		}

		/// <summary>
		/// Generates a hash code for the object since we override <see cref="Equals"/>.
		/// </summary>
		/// <returns>A hash code based on the values of the instance.</returns>
		public override int GetHashCode()
		{
			int hash = 0;
			foreach (CellDefinition c in this._cells)
			{
				// Rotates the hash left by 2 bits before mixing in each cell, so the same cells in
				// a different order give a different hash, matching the order-sensitive equality.
				hash = ((hash << 2) | (hash >> 30)) ^ c.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Returns the string-representation of this record-definition.
		/// </summary>
		/// <returns>The string-representation.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{ ");
			bool first = true;
			foreach (CellDefinition definition in _cells)
			{
				// Separator goes before every cell except the first, e.g. "{ a, b }".
				if (!first)
				{
					sb.Append(", ");
				}
				first = false;
				sb.Append(definition);
			}
			sb.Append(" }");
			return sb.ToString();
		}
		#endregion
	}
}
