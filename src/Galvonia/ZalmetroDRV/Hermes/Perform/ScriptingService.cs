/*
 * Scripting service that owns a HermesLua instance and passes incoming command blocks with ID 1 to
 * its HandleSubsystemCommand. The handler is attached in the constructor and detached in Dispose.
 * TurnOffScripting queues a one-byte command holding 3.
 */
using System.Collections.Generic;
using GALVONIA.ZalmetroDRV.Hermes.Commands;

namespace GALVONIA.ZalmetroDRV.Hermes.Perform
{
	internal class ScriptingService : ServiceBase, IScripting
	{
		private HermesLua _hermesLua;

		public HermesLua Lua => _hermesLua;

		public ScriptingService(IHermesDevice target)
			: base(target, HermesService.SCRIPTING)
		{
			ReceivedCommandBlock += ScriptingService_ReceivedCommandBlock;
			_hermesLua = new HermesLua(target);
		}

		private void ScriptingService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
		{
			switch (e.Block.ID)
			{
			case 1:
				_hermesLua.HandleSubsystemCommand(e.Block.CommandData);
				break;
			}
		}

		internal void TurnOffScripting()
		{
			List<byte> list = new List<byte>(2);
			list.Add(3);
			AddCommand(list);
		}

		public override void Dispose()
		{
			base.Dispose();
			ReceivedCommandBlock -= ScriptingService_ReceivedCommandBlock;
		}
	}
}
