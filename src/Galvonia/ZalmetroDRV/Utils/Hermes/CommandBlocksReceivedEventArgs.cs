/*
 * Event data carrying the id of the sending source and the command blocks received from it.
 * ToString gives a text form for debug logs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.ZalmetroDRV.Utils.Hermes
{
	class CommandBlocksReceivedEventArgs : EventArgs
	{
		private readonly int _sourceId;
		private readonly IEnumerable<RawCommandBlock> _commandBlocks;

		public int SourceId
		{
			get { return _sourceId; }
		}

		public IEnumerable<RawCommandBlock> CommandBlocks
		{
			get { return _commandBlocks; }
		}

		public CommandBlocksReceivedEventArgs(int sourceId, IEnumerable<RawCommandBlock> commandBlocks)
		{
			_sourceId = sourceId;
			_commandBlocks = commandBlocks;
		}

		/// <summary>
		/// for Debug logging only.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("GALVONIA.ZalmetroDRV.Utils.Hermes.CommandBlocksReceivedEventArgs - ");
			sb.Append("sourceID(SNR)=");
			// X04 prints the id as at least four uppercase hex digits, so 42 becomes 002A.
			sb.Append(SourceId.ToString("X04"));
			sb.Append("; cmdBlocks={");

            // The block sequence is enumerated anew on each ToString call, and each block's own
            // text is wrapped in brackets.
            foreach (RawCommandBlock rawCommandBlock in _commandBlocks)
			{
                sb.Append("[");
				sb.Append(rawCommandBlock.ToString());
				sb.Append("]");
			}

			sb.Append("}");
			return sb.ToString();
		}
	}
}
