using System;
using System.Runtime.InteropServices;

namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography.Crypto
{
	/// <summary>
	/// Helper class to create byte array with pinned memory
	/// </summary>
	internal class PinnedByteArray : IDisposable
	{
		/// <summary>
		/// The handle pins _data from construction until Destroy, so the key bytes stay at a single
		/// address.
		/// </summary>
		private GCHandle _handle;
		private byte[] _data;

		public PinnedByteArray(int size)
		{
			_data = new byte[size];
			_handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~PinnedByteArray()
		{
			// Runs only when Dispose was not called, and still wipes the bytes before they are
			// released.
			Destroy();
		}

		private void Destroy()
		{
			// IsAllocated makes Destroy run only once: after the first call the handle is freed,
			// so a second Dispose or the finalizer does nothing.
			if (_handle.IsAllocated)
			{
				//Need to zero out key material to make sure
				//sensitive data is erased for security reasons
				Array.Clear(_data, 0, _data.Length);
				_handle.Free();
			}
		}

		/// <summary>
		/// Gets or sets a byte at a specified index
		/// </summary>
		public byte this[ int ind ] {
			get {
				if( ind < 0 || ind >= _data.Length ) {
					throw new IndexOutOfRangeException( "PinnedByteArray.GetByte()" );
				}
				return _data[ind];
			}
			set {
				if( ind < 0 || ind >= _data.Length ) {
					throw new IndexOutOfRangeException( "PinnedByteArray.SetByte()" );
				}
				 _data[ind] = value;
			}
		}

		/// <summary>
		/// Gets the encapsulated byte array
		/// </summary>
		public byte[] ByteArray {
			get {
				// Returns the live buffer, not a copy; writes through it reach the key material,
				// and it reads all zero after Dispose.
				return _data;
			}
		}

		/// <summary>
		/// Gets length of the encapsulated byte array
		/// </summary>
		public int Length {
			get {
				return _data.Length;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="PinnedByteArray"/> and optionally releases
		/// the managed resources.
		/// </summary>
		public void Dispose()
		{
			Destroy();
			// The bytes are already wiped, so the finalizer is skipped.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
	}
