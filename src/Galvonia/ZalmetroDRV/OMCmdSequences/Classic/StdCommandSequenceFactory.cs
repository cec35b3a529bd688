/*
 * Creates the command builders for each device family and the feature sub-builders that attach to
 * a base builder. The DON, LEO, LEO_2, MAX and OMT methods each return a new CommandBuilder seen
 * through a different interface, while the SOL method returns a HermesCommandBuilder. Every method
 * is virtual, so a derived factory can substitute other implementations.
 */
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Files;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.List;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Legic;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IsoTXP;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
	/// <summary>
	/// Summary description for StdCommandSequenceFactory.
	/// </summary>
	internal class StdCommandSequenceFactory
	{
		public virtual IDonCommands CreateDONCommandBuilder() { return new CommandBuilder(); }
		public virtual ILeoCommands CreateLEOCommandBuilder() { return new CommandBuilder(); }
		public virtual ILeo2Commands CreateLEO2CommandBuilder() { return new CommandBuilder(); }
		public virtual IMaxCommands CreateMAXCommandBuilder() { return new CommandBuilder(); }
		public virtual IOmtCommands CreateOMTCommandBuilder() { return new CommandBuilder(); }
        public virtual IHermes CreateSolCommandBuilder() { return new HermesCommandBuilder(); }

        /// <summary>
        /// Each feature builder receives the base CommandBuilder it belongs to. These methods only
        /// construct it; the caller assigns it to the matching property on that base builder.
        /// </summary>
        public virtual IFileCommands CreateFileCommands(CommandBuilder baseCmdBuilder) { return new FileCommandBuilder(baseCmdBuilder); }
        public virtual IDrawingCommands CreateDrawingCommands(CommandBuilder baseCmdBuilder) { return new DrawingCommandBuilder(baseCmdBuilder); }
        public virtual IListCommands CreateListCommands(CommandBuilder baseCmdBuilder) { return new ListCommandBuilder(baseCmdBuilder); }
        public virtual ILegicCommands CreateLegicCommands(CommandBuilder baseCmdBuilder) { return new LegicCommandBuilder(baseCmdBuilder); }
        public virtual IIsoTxpCommands CreateIsoTxpCommands(CommandBuilder baseCmdBuilder) { return new IsoTxpCommandBuilder(baseCmdBuilder); }
        public virtual IBeltPrinterCommands CreateBeltPrinterCommands(CommandBuilder baseCmdBuilder) { return new BeltPrinterCommandBuilder(baseCmdBuilder); }
	}
}
