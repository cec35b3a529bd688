using System;
using System.Text;

namespace GALVONIA.Utils.Statistics
{
	/// <summary>
	/// Observable subject that is able to communicate struct (value type) values whom changes it can notify to registered observers.
	/// (This subject is able to communicate <c>String</c>s as well due to its immutable nature.)
	/// 
	/// Thread safe.
	/// </summary>
	/// <typeparam name="KEY_TYPE">Type of this subjects unique key on which to be identified</typeparam>
	/// <typeparam name="VALUE_TYPE">Type of the value this subject communicates and observes</typeparam>
	class StatSubject<KEY_TYPE, VALUE_TYPE>
	{
		KEY_TYPE _key;
		VALUE_TYPE _value;
		
		/// <summary>
		/// Internally managed by the <c>StatManager</c> class
		/// </summary>
		/// <param name="key">Key by which this subject is to be identified</param>
		public StatSubject(KEY_TYPE key)
		{
			_key = key;
		}

		#region Event ValueChanged
		public event ValueChangedEventHandler ValueChanged;
		#endregion

		/// <summary>
		/// Provides access to this subjects key
		/// </summary>
		public KEY_TYPE Key
		{
			get { return _key; }
		}

		/// <summary>
		/// Provides access to this subjects value
		/// </summary>
		public VALUE_TYPE Value
		{
			get
			{
				VALUE_TYPE retVal;
				lock(this)
				{
					retVal  = _value;
				}
				return retVal;
			}

			set
			{
				bool changed = false;
				lock (this)
				{
					// Static object.Equals handles null on either side. Value types are boxed
					// here.
					if (false == Equals(_value, value))
					{
						changed = true;
						_value = value;
					}
				}
				
				// Notify outside of lock to prevent deadlocks.
				if (changed == true && ValueChanged != null)
				{
					ValueChanged(this, EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Provides a human readable representation of this subject
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(base.ToString());
			sb.Append(": key=");
			sb.Append(this.Key.ToString());
			sb.Append("; val=");
			// Throws when the value is a null reference.
			sb.Append (this.Value.ToString());

			return sb.ToString();
		}
	}
}
