using System.Collections;
using System.Collections.Generic;

using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.Serialization;

namespace GALVONIA.ZalmetroDRV.ProtocolLayer
{
	/// <summary>
	/// Represents a command. Commands are basic elements of Galvonia protocols and Hermes versions.
	/// </summary>
	internal sealed class BaseCommand : CommandImpl
	{
		#region Ctor

		/// <summary>
		/// Creates an empty command, which is initialized with empty <see cref="RawData"/> array
		/// </summary>
		public BaseCommand()
		{
		}

		/// <summary>
		/// Creates a command based on raw data in commandData.
		/// </summary>
		/// <param name="commandData"></param>
		public BaseCommand( IList<byte> commandData )
            : base( commandData )
		{
		}
		#endregion
	}
}
