using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{

	/// <summary>
	/// Provides a data for the <see cref="ProtocolLayer.CryptographyServiceApplication.MasterSecretRenewalFinished"/> event.
	/// </summary>
	internal class MasterSecretRenewalFinishedEventArgs : System.EventArgs
	{
		/// <summary>
		/// The result of the master secret renewal operation.
		/// </summary>
		private MasterSecretRenewalResult _result;

		/// <summary>
		/// Data recorded by the thread that managed the renewal operation.
		/// </summary>
		private SecureByteArray _data;

		/// <summary>
		/// Both values are stored as given, so the handler sees the same SecureByteArray object the
		/// renewal thread recorded.
		/// </summary>
		internal MasterSecretRenewalFinishedEventArgs(MasterSecretRenewalResult result, SecureByteArray data)
		{
			_result = result;
			_data = data;
		}

		/// <summary>
		/// The result of the operation.
		/// </summary>
		public MasterSecretRenewalResult Result
		{
			get
			{
				return _result;
			}
		}

		/// <summary>
		/// Data gathered by recorder thread.
		/// </summary>
		public SecureByteArray Data
		{
			get
			{
				// Returns the shared instance; anything done to it here also affects every other
				// holder of that reference.
				return _data;
			}
		}
	}
}
