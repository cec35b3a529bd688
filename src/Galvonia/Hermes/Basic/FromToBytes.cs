/*
 * Converts booleans, integers, strings, points, sizes and colors to and from byte sequences,
 * mostly low byte first. Each reader takes a buffer and a ref index, reads at that index and moves
 * the index past what it consumed, so a run of calls decodes one packed message field by field.
 * The writers return new arrays in the same layouts, with strings either length-prefixed or
 * zero-terminated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace GALVONIA.Hermes.Basic
{
	internal class FromToBytes
	{
		public static byte BooleanToByte(bool b)
		{
			return (byte)(b ? 1 : 0);
		}

		public static bool BytesToBoolean(byte[] command, ref int ind)
		{
			return command[ind++] > 0;
		}

		public static short BytesToInt16(byte[] command, ref int ind)
		{
			short num = (short)command[ind++];
			// The low byte comes first, so 0x34, 0x12 gives 0x1234, and 0xFF, 0xFF wraps to -1
			// through the short cast.
			return (short)(num + (command[ind++] << 8));
		}

		public static string BytesToString(byte[] command, ref int ind)
		{
			string empty = string.Empty;
			// The one-byte prefix limits the length to 0–255, which matches the limit in
			// StringToBytes.
			short num = (short)command[ind++];
			empty = Encoding.UTF8.GetString(command, ind, num);
			ind += num;
			return empty;
		}

		public static string BytesToStringTableText(byte[] command, ref int ind)
		{
			string empty = string.Empty;
			short num = 0;
			while (command[ind + num] != 0)
			{
				num++;
			}
			empty = Encoding.UTF8.GetString(command, ind, num);
			// The extra 1 skips the zero terminator so the next read starts after it.
			ind += num + 1;
			return empty;
		}

		public static int BytesToInt32(byte[] command, ref int ind)
		{
			int num = command[ind++];
			num += command[ind++] << 8;
			num += command[ind++] << 16;
			// The top byte shifted by 24 lands in the sign bit, so four 0xFF bytes give -1.
			return num + (command[ind++] << 24);
		}

		public static int Bytes2ToInt32(byte[] command, ref int ind)
		{
			// Unlike the other readers, the high byte comes first: 0x12, 0x34 gives 0x1234. The
			// result is always between 0 and 65535.
			return (command[ind++] << 8) | command[ind++];
		}

		public static Point BytesToLocation(byte[] commands, ref int ind)
		{
			Point result = Point.Empty;
			result.X = BytesToInt32(commands, ref ind);
			// X then Y, taking 8 bytes in all.
			result.Y = BytesToInt32(commands, ref ind);
			return result;
		}

		public static Size BytesToSize(byte[] commands, ref int ind)
		{
			Size result = Size.Empty;
			result.Width = BytesToInt32(commands, ref ind);
			result.Height = BytesToInt32(commands, ref ind);
			return result;
		}

		public static byte[] Int16ToBytes(short v)
		{
			return new byte[2]
			{
				(byte)(v & 0xFF),
				(byte)((v & 0xFF00) >> 8)
			};
		}

		public static byte[] Int32ToBytes(int v)
		{
			return new byte[4]
			{
				(byte)(v & 0xFF),
				(byte)((v & 0xFF00) >> 8),
				(byte)((v & 0xFF0000) >> 16),
				(byte)((v & 0xFF000000u) >> 24)
			};
		}

		public static byte[] Int32To2Bytes(int v)
		{
			if (v > 65535)
			{
				throw new ArgumentOutOfRangeException("Value is too big for 2 bytes!");
			}
			return new byte[2]
			{
				(byte)(v & 0xFF),
				(byte)((v & 0xFF00) >> 8)
			};
		}

		public static byte[] ColorToBytes(Color c)
		{
			// ARGB packed into four bytes, low byte first, which BytesToColor reads back.
			return Int32ToBytes(c.ToArgb());
		}

		public static Color BytesToColor(byte[] value, ref int ind)
		{
			return Color.FromArgb(BytesToInt32(value, ref ind));
		}

		public static byte[] StringToBytes(string text)
		{
			List<byte> list = new List<byte>();
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			// The limit applies to UTF-8 bytes, not characters, so a text with multi-byte
			// characters can fail with fewer than 255 characters.
			if (bytes.Length > 255)
			{
				ArgumentException ex = new ArgumentException("StringToBytes: Length of bytes for text <" + text + "> exceeds Int16!", "text");
				throw ex;
			}
			list.Add((byte)bytes.Length);
			list.AddRange(bytes);
			return list.ToArray();
		}

		public static byte[] StringTableTextToBytes(string text)
		{
			List<byte> list = new List<byte>();
			list.AddRange(Encoding.UTF8.GetBytes(text));
			list.Add(0);
			return list.ToArray();
		}
	}
}
