using System;
namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
	/// <summary>
	/// Describes an error during cryptographic operations.
	/// </summary>
	internal class CryptographyException : Exception
	{
		/// <summary>
		/// Instantiate a CryptographyException
		/// </summary>
		public CryptographyException(string message) 
			: base(message)
		{
		}	
	}
}
