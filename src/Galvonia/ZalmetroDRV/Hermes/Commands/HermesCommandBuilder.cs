using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.ProtocolLayer;
using GALVONIA.ZalmetroDRV.OMCmdSequences;

namespace GALVONIA.ZalmetroDRV.Hermes.Commands
{
	internal class HermesCommandBuilder : CommandBuilderBase, IHermes
	{
		public HermesCommandBuilder()
			: base()
		{
		}

		/// <summary>
		/// Creates a block for the command before being sent
		/// </summary>
		/// <param name="serviceID">the Service for this command</param>
		/// <param name="targetID">Scale id (e.g. Hermes = 1)</param>
		/// <param name="data">the Data before Block construction</param>
		/// <returns>the complete data, ready to be sent over the net...</returns>
		public static ICommand CreateCMDBlock(HermesService serviceID, int targetID, IList<byte> data)
		{
			ICommand cmdData = ProtocolFactory.CreateCommand(data);
			return CreateCMDBlock(serviceID, targetID, cmdData);
		}


		public static ICommand CreateCMDBlock(HermesService serviceID, int targetID, ICommand cmd)
		{
			ICommandList cmdBlocks = ProtocolFactory.CreateCommandList();
			cmdBlocks.Add(cmd);
			return CreateCMDBlock((int)serviceID, targetID, cmdBlocks);
		}


		public static ICommand CreateCMDBlock(int serviceID, int targetID, ICommand cmd)
		{
			ICommandList cmdBlocks = ProtocolFactory.CreateCommandList();
			cmdBlocks.Add(cmd);
			return CreateCMDBlock(serviceID, targetID, cmdBlocks);
		}
		
		public static ICommand CreateCMDBlock(int serviceID, int targetID, ICommandList commands)
		{
			// Lists whose total raw length fits in 233 bytes go into a single block; anything
			// larger is spread over as many blocks as needed.
			if (commands.RawDataLength > 233)
			{	
				// we have more data as one command block can transport
				// split it into several command blocks

				ICommandList result = ProtocolFactory.CreateCommandList();

				// The first block is created before the loop, so an oversized list always yields
				// at least one block.
				CommandBlock cb = new CommandBlock();
				cb.ServiceByVal = serviceID;
				cb.ID = targetID;
				result.Add(cb);
				
				// Nested lists are flattened so that each single command is measured and placed on
				// its own; a command is never split across blocks.
				ICommandList flatCommands = CommandListImpl.FlattenCommandList(commands);
				for (int i=0; i<flatCommands.Count; i++)
				{
					ICommand cmd = flatCommands[i];
					
					// One command over 233 bytes can never fit any block, so it fails here instead
					// of producing a block over the limit.
					if (cmd.RawDataLength > 233)
						throw new System.ArgumentOutOfRangeException("The max. command length in the commandlist is " + 233 + "!");
					
					// Starts a new block when the next command would push the current one past
					// 233. Example: with 200 bytes already in the block, a 40-byte command goes
					// into a fresh block.
					if ((cb.Commands.RawDataLength + cmd.RawDataLength) > 233)
					{
						cb = new CommandBlock();
						cb.ServiceByVal = serviceID;
						cb.ID = targetID;
						result.Add(cb);
					}
					cb.Commands.Add(cmd);
				}
				// The result is a list of blocks that share the same service and target id.
				return result;
			}
			else
				return new CommandBlock(serviceID, targetID, commands);
		}
		/// <summary>
		/// Construct the Command Block, before SCTC Transfer
		/// </summary>
		/// <param name="serviceID">the Service for this command</param>
		/// <param name="targetID">Scale id (e.g. Hermes = 1)</param>
		/// <param name="sensitive">is the cmd sensitive?</param>
		/// <param name="data">the data, which will be placed in the command block</param>
		public ICommand AddCMDBlock(int serviceID, int targetID, bool sensitive, ICommand data)
		{
			ICommand block = null;
			// A list argument takes the splitting path; a single command is wrapped in a
			// one-element list by the other overload.
			if (data is ICommandList)
				block = CreateCMDBlock(serviceID, targetID, (ICommandList)data);
			else
				block = CreateCMDBlock(serviceID, targetID, data);
			// The flag is set on whatever came back, which is the list of blocks when the data was
			// split.
			block.Sensitive = sensitive;
			CommandCreated(block);
			return block;
		}

		/// <summary>
		/// Construct the Command Block, before SCTC Transfer
		/// </summary>
		/// <param name="serviceID">the Service for this command</param>
		/// <param name="targetID">Scale id (e.g. Hermes = 1)</param>
		/// <param name="data">the data, which will be placed in the command block</param>
		public ICommand AddCMDBlock(int serviceID, int targetID, ICommand data)
		{
			return AddCMDBlock(serviceID, targetID, false, data);
		}
	}
}
