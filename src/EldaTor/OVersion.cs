/*
 * Holds a version number of two to four non-negative parts and parses, compares, hashes and prints
 * it. Build and Revision use -1 for an absent part, so a version made from two numbers reports -1
 * for both, and ToString prints only the parts that are set. Parse and TryParse share
 * TryParseVersion, which reports failures into a VersionResult struct. Init decides whether
 * SetFailure throws at once (Parse) or only records the failure, so the caller gets false and a
 * null result (TryParse).
 */
namespace EldaTor
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;

    internal sealed class OVersion : ICloneable,
											   IComparable,
											   IComparable<OVersion>,
											   IEquatable<OVersion>
	{
		private long _Major;
		private long _Minor;
		/// <summary>
		/// -1 means the part is absent; the public constructors store only values of 0 or more
		/// here.
		/// </summary>
		private long _Build = -1;
		private long _Revision = -1;

		public long Major { get { return _Major; } }
		public long Minor { get { return _Minor; } }
		public long Build { get { return _Build; } }
		public long Revision { get { return _Revision; } }

		/// <summary>
		/// Chains to the three-part and then the two-part constructor, so major, minor and build
		/// are checked first; any negative part throws ArgumentOutOfRangeException naming that
		/// part.
		/// </summary>
		public OVersion(long major, long minor, long build, long revision)
			: this(major, minor, build)
		{

			if (revision < 0)
			{
				throw new ArgumentOutOfRangeException("revision");
			}
            _Revision = revision;
		}

		public OVersion(long major, long minor, long build)
			: this(major, minor)
		{
			if (build < 0)
			{
				throw new ArgumentOutOfRangeException("build");
			}
            _Build = build;
		}

		public OVersion(long major, long minor)
		{
			if (major < 0)
			{
				throw new ArgumentOutOfRangeException("major");
			}
			if (minor < 0)
			{
				throw new ArgumentOutOfRangeException("minor");
			}
			this._Major = major;
			this._Minor = minor;
		}

		public OVersion(String version)
		{
			// Parse throws on null or malformed text, so a bad string fails here before any field
			// is set.
			OVersion v = Parse(version);
			this._Major = v.Major;
			this._Minor = v.Minor;
			this._Build = v.Build;
			this._Revision = v.Revision;
		}

		public OVersion()
		{
			this._Major = 0;
			this._Minor = 0;
		}

		public object Clone()
		{
            // The object initialiser sets the private fields directly, copying the -1 markers as
            // well, which the public constructors would reject.
            return new OVersion()
            {
                _Major = this._Major,
                _Minor = this._Minor,
                _Build = this._Build,
                _Revision = this._Revision
            };
		}

		public int CompareTo(object version)
		{
			// null sorts before any version, so every instance compares greater than it.
			if (version == null)
			{
				return 1;
			}
			OVersion v = version as OVersion;
			if (v == null)
			{
				throw new ArgumentException("MustBeVersion");
			}
			return CompareTo(v);
		}

		/// <summary>
		/// Compares part by part, most significant first, and returns at the first difference.
		/// Because an absent part is -1, 1.2 compares less than 1.2.0: Build -1 against 0 gives -1.
		/// </summary>
		public int CompareTo(OVersion value)
		{
			if (value == null)
			{
				return 1;
			}
			if (this._Major != value._Major)
			{
				if (this._Major > value._Major)
				{
					return 1;
				}
				return -1;
			}
			if (this._Minor != value._Minor)
			{
				if (this._Minor > value._Minor)
				{
					return 1;
				}
				return -1;
			}
			if (this._Build != value._Build)
			{
				if (this._Build > value._Build)
				{
					return 1;
				}
				return -1;
			}
			if (this._Revision == value._Revision)
			{
				return 0;
			}
			if (this._Revision > value._Revision)
			{
				return 1;
			}
			return -1;
		}

		public override bool Equals(object obj)
		{
			// A non-OVersion argument casts to null, and Equals(OVersion) gives false for null.
			OVersion v = obj as OVersion;
			return Equals(v);
		}

		public bool Equals(OVersion obj)
		{
			return (((obj != null) && ((this._Major == obj._Major) && (this._Minor == obj._Minor))) && ((this._Build == obj._Build) && (this._Revision == obj._Revision)));
		}

		public override int GetHashCode()
		{
			int num = 0;
			num |= (this._Major.GetHashCode() & 15) << 0x1c;
			num |= (this._Minor.GetHashCode() & 0xff) << 20;
			num |= (this._Build.GetHashCode() & 0xff) << 12;
			return (num | (this._Revision.GetHashCode() & 0xfff));
		}

		public override string ToString()
		{
			// Picks the field count from the optional parts that are present; Revision is checked
			// only when Build is set.
			if (this._Build == -1)
			{
				return ToString(2);
			}
			if (this._Revision == -1)
			{
				return ToString(3);
			}
			return ToString(4);
		}

		/// <summary>
		/// Counts outside 0 to 4 give an empty string. Fields are printed as stored, so asking for
		/// more fields than the version has prints -1 for them.
		/// </summary>
		public string ToString(int fieldCount)
		{
			switch (fieldCount)
			{
				case 0:
					return string.Empty;

				case 1:
					return this._Major.ToString();

				case 2:
					return (this._Major + "." + this._Minor);

				case 3:
					return (_Major + "." + _Minor + "." + _Build);

				case 4:
					return (Major + "." + _Minor + "." + _Build + "." + _Revision);
			}
			return string.Empty;
		}

        public static OVersion Parse(string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			// With canThrow true, SetFailure throws at the point of failure, before
			// TryParseVersion can return false.
			VersionResult result = new VersionResult();
            result.Init("input", true);
			if (!TryParseVersion(input, ref result))
			{
				throw result.GetVersionParseException();
			}
			return result.m_parsedVersion;
		}

		public static bool TryParse(string input, out OVersion result)
		{
			// With canThrow false, failures are only recorded, and result stays null unless
			// parsing succeeds.
			VersionResult result2 = new VersionResult();
			result2.Init("input", false);
			bool flag = TryParseVersion(input, ref result2);
			result = result2.m_parsedVersion;
			return flag;
		}


		public static bool operator ==(OVersion v1, OVersion v2)
		{
			// ReferenceEquals avoids recursing into this operator; two nulls are equal, and null
			// never equals an instance.
			if (ReferenceEquals(v1, null))
			{
				return ReferenceEquals(v2, null);
			}
			return v1.Equals(v2);
		}

		public static bool operator !=(OVersion v1, OVersion v2)
		{
			return !(v1 == v2);
		}

		public static bool operator <(OVersion v1, OVersion v2)
		{
			// Only the left operand must be non-null; a null right operand compares as smaller.
			if (v1 == null)
			{
				throw new ArgumentNullException("v1");
			}
			return (v1.CompareTo(v2) < 0);
		}

		public static bool operator <=(OVersion v1, OVersion v2)
		{
			if (v1 == null)
			{
				throw new ArgumentNullException("v1");
			}
			return (v1.CompareTo(v2) <= 0);
		}

		public static bool operator >(OVersion v1, OVersion v2)
		{
			// Swaps the operands, so here the null check applies to the right operand v2.
			return (v2 < v1);
		}

		public static bool operator >=(OVersion v1, OVersion v2)
		{
			return (v2 <= v1);
		}

		private static bool TryParseVersion(string version, ref VersionResult result)
		{
			if (version == null)
			{
				result.SetFailure(ParseFailureKind.ArgumentNullException);
				return false;
			}
			// Example: "1.2.3" splits into three parts, so length drops to 1 after major and
			// minor. Build is then parsed, length reaches 0, and the three-part constructor leaves
			// Revision at -1. "1" and "1.2.3.4.5" fail the count check.
			string[] strArray = version.Split(new char[] {'.' });
			int length = strArray.Length;
			if ((length < 2) || (length > 4))
			{
				result.SetFailure(ParseFailureKind.ArgumentException);
				return false;
			}
			long num2;
			// Major and minor both report under the name "version" when negative.
			if (!TryParseComponent(strArray[0], "version", ref result, out num2))
			{
				return false;
			}
			long num3;
			if (!TryParseComponent(strArray[1], "version", ref result, out num3))
			{
				return false;
			}
			length -= 2;
			if (length > 0)
			{
				long num4;
				if (!TryParseComponent(strArray[2], "build", ref result, out num4))
				{
					return false;
				}
				length--;
				if (length > 0)
				{
					long num5;
					if (!TryParseComponent(strArray[3], "revision", ref result, out num5))
					{
						return false;
					}
					result.m_parsedVersion = new OVersion(num2, num3, num4, num5);
				}
				else 
				{
					result.m_parsedVersion = new OVersion(num2, num3, num4); 
				}
			}
			else 
			{
				result.m_parsedVersion = new OVersion(num2, num3);                            
			}
			return true;
		}

		private static bool TryParseComponent(string component, string componentName, ref VersionResult result, out long parsedComponent)
		{
            // NumberStyles.Integer accepts surrounding white space and a sign. A negative part
            // such as "-2" parses here and is rejected just below as out of range, not as a bad
            // format.
            if(!long.TryParse(component, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedComponent))
			{
				result.SetFailure(ParseFailureKind.FormatException, component);
				return false;
			}
			if (parsedComponent < 0)
			{
				result.SetFailure(ParseFailureKind.ArgumentOutOfRangeException, componentName);
				return false;
			}
			return true;
		}


		internal enum ParseFailureKind
		{
			ArgumentNullException,
			ArgumentException,
			ArgumentOutOfRangeException,
			FormatException
		}

		/// <summary>
		/// A mutable struct passed by ref, so each helper writes into the caller's copy.
		/// </summary>
		internal struct VersionResult
		{
			internal OVersion m_parsedVersion;
			internal OVersion.ParseFailureKind m_failure;
			internal string m_exceptionArgument;
			internal string m_argumentName;
			internal bool m_canThrow;
			internal void Init(string argumentName, bool canThrow)
			{
				this.m_canThrow = canThrow;
				this.m_argumentName = argumentName;
			}

			internal void SetFailure(OVersion.ParseFailureKind failure)
			{
				SetFailure(failure, string.Empty);
			}

			internal void SetFailure(OVersion.ParseFailureKind failure, string argument)
			{
				this.m_failure = failure;
				this.m_exceptionArgument = argument;
				if (this.m_canThrow)
				{
                    throw GetVersionParseException();
				}
			}

			internal Exception GetVersionParseException()
			{
				switch (this.m_failure)
				{
					case OVersion.ParseFailureKind.ArgumentNullException:
						return new ArgumentNullException(this.m_argumentName);

					case OVersion.ParseFailureKind.ArgumentException:
						return new ArgumentException("Arg_VersionString");

					case OVersion.ParseFailureKind.ArgumentOutOfRangeException:
						return new ArgumentOutOfRangeException(this.m_exceptionArgument, "ArgumentOutOfRange_Version");

					case OVersion.ParseFailureKind.FormatException:
						// Parses the offending text again with int.Parse to get the framework's
						// own FormatException or OverflowException; if that parse succeeds, a
						// generic FormatException is returned.
						try
						{
                            int.Parse(this.m_exceptionArgument, CultureInfo.InvariantCulture);
						}
						catch (FormatException exception)
						{
							return exception;
						}
						catch (OverflowException exception2)
						{
							return exception2;
						}
						return new FormatException("Format_InvalidString");
				}
				return new ArgumentException("Arg_VersionString");
			}

		}
	}
}
