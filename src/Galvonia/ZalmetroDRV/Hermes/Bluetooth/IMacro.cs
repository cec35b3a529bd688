namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// A command set that is written to the SOL as a macro file with the given id.
    /// </summary>
    internal interface IMacro<CMD_TYPE>
	{
		/// <summary>
		/// Macro command interface
		/// </summary>
		CMD_TYPE Commands { get; }

		/// <summary>
		/// write macro commands to macro file on SOL
		/// </summary>
		/// <param name="macroId">id of macro</param>
		void Write(int macroId);
	}
}
