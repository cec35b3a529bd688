/*
 * Flags enum of protocols, where NONE is zero and HERMES_TCP is bit one.
 */
using System;

namespace GALVONIA.Ethernet
{

	[Flags]
	enum Protocol
	{
		NONE = 0,
		HERMES_TCP = 1,
  }
}
