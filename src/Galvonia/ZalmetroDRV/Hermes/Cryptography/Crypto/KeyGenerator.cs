using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography.Crypto
{
	/// <summary>
	/// Helper class to calculate session keys
	/// </summary>
	internal class KeyGenerator
	{
		public static void CalculateEncryptionKeys(PinnedByteArray masterSecret, byte[] sessionId, byte[] sessionStartDate, PinnedByteArray authKey, PinnedByteArray dataKey)
		{
			// The pad is exactly 8 bytes, the session id followed by the start date, so both parts
			// must be 4 bytes long.
			if (sessionId.Length != 4)
				throw new CryptographyException("Array size, sessionId, must be 4 bytes.");
			if (sessionStartDate.Length != 4)
				throw new CryptographyException("Array size, sessionStartDate, must be 4 bytes.");

			byte[] pad = new byte[8];
			// Pinning keeps the garbage collector from moving the pad, so no stray copy survives
			// once it is cleared in finally.
			GCHandle padHandle = GCHandle.Alloc(pad, GCHandleType.Pinned);
			try
			{
				Array.Copy( sessionId, 0, pad, 0, 4);
				Array.Copy( sessionStartDate, 0, pad, 4, 4);

				// Create the key expansion object
				using( Prf prf = new Prf( masterSecret, Encoding.ASCII.GetBytes("key expansion"), pad ))
				{
					// Both keys come from one output stream in this order, so the auth key is read
					// first; swapping the calls or changing the length of authKey changes the
					// dataKey.
					prf.GetBytes(authKey);
					prf.GetBytes(dataKey);
				}
			}
			finally
			{
				// Need to zero out key material to make sure sensitive data is erased for security reasons
				Array.Clear( pad, 0, pad.Length );
				padHandle.Free();
			}
		}

		/// <summary>
		/// Calculates data encryption key
		/// </summary>
		public static void CalculateDataEncryptionKey(PinnedByteArray dataKey, byte[] random, PinnedByteArray dataEncryptionKey)
		{
			// Create the key expansion object
			using( Prf prf = new Prf( dataKey, Encoding.ASCII.GetBytes("data key"), random ))
			{
				// Fills the whole of dataEncryptionKey, so its length decides how many bytes are
				// derived.
				prf.GetBytes(dataEncryptionKey);
			}		
		}
	}
}
