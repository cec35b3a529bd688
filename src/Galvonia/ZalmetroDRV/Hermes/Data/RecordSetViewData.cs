namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
	/// <summary>
	/// Represents an object which contains RecordSet-definition and RecordSet for one RecordSetView.
	/// </summary>
	class RecordSetViewData
	{
		#region Fields
		/// <summary>
		/// Pairs a record set with the definition used to display it in one RecordSetView; both are
		/// fixed at construction.
		/// </summary>
		private readonly RecordSet _recordSet;
		private readonly RecordDefinition _recordDefinition;
		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of <see cref="RecordSetViewData"/>.
		/// </summary>
		/// <param name="recordSet">The <see cref="RecordSet"/> to use.</param>
		/// <param name="recordDefinition">The <see cref="RecordDefinition"/> to use.</param>
		public RecordSetViewData(RecordSet recordSet, RecordDefinition recordDefinition)
		{
			this._recordSet = recordSet;
			this._recordDefinition = recordDefinition;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns the used <see cref="RecordDefinition"/>.
		/// </summary>
		public RecordDefinition RecordDefinition
		{
			get { return this._recordDefinition; }
		}

		/// <summary>
		/// Returns the used <see cref="RecordSet"/>.
		/// </summary>
		public RecordSet RecordSet
		{
			get { return this._recordSet; }
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Returns the string-representation of the current object, which only contains the definition-IDs.
		/// </summary>
		/// <returns>The string-representation.</returns>
		public override string ToString()
		{
			// Shows only the two IDs, e.g. "Record-Set: 3 -Def: 161".
			return "Record-Set: " + this._recordSet.Id.ToString() + " -Def: " + this._recordDefinition.ID.ToString();
		}
		#endregion
	}
}
