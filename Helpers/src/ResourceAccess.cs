/*
 * Serves numeric constants and typed arrays from encoded embedded data. Tables is built once, on
 * its first use. It opens a manifest resource whose name comes from DecodeString, passes the
 * stream through w.dm, and fills int, long, float and double tables, which the public accessors
 * index. LoadArray sends a byte array through the same w.dm call and rebuilds an array from a
 * header made of a count, a type name and a kind byte.
 */
using System;
using System.IO;
using System.Reflection;

internal class ResourceAccess
{
	private delegate string StringDecoder();

	private sealed class Tables
	{
		private static readonly StringDecoder nameDecoder;

		public static readonly Tables Instance;

		internal int[] ints;

		internal long[] longs;

		internal float[] floats;

		internal double[] doubles;

		static Tables()
		{
			// nameDecoder is assigned before Instance because the Tables constructor calls it.
			nameDecoder = DecodeString;
			Instance = new Tables();
		}

		private Tables()
		{
			Stream input = w.dm(Assembly.GetExecutingAssembly().GetManifestResourceStream(nameDecoder()));
			Load(input);
		}

		private void Load(Stream e)
		{
			BinaryReader binaryReader = new BinaryReader(e);
			// Each count is XORed with its own constant, and a result of zero or less leaves that
			// table null.
			int count = binaryReader.ReadInt32() ^ 0x71CA7100;
			if (count > 0)
			{
				ints = new int[count];
				// Entries are filled from the last index down, so with count 3 the first value
				// read lands in index 2.
				while (--count >= 0)
				{
					ints[count] = binaryReader.ReadInt32() ^ 0x65836233;
				}
			}
			count = binaryReader.ReadInt32() ^ 0x1DCD20D5;
			if (count > 0)
			{
				longs = new long[count];
				while (--count >= 0)
				{
					// The int constant is widened to long, so only the low 32 bits are flipped.
					longs[count] = binaryReader.ReadInt64() ^ 0x1BEF838C;
				}
			}
			count = binaryReader.ReadInt32() ^ 0x10240103;
			if (count > 0)
			{
				floats = new float[count];
				while (--count >= 0)
				{
					// Floats and doubles are read without any XOR.
					floats[count] = binaryReader.ReadSingle();
				}
			}
			count = binaryReader.ReadInt32() ^ 0x49A4226F;
			if (count > 0)
			{
				doubles = new double[count];
				while (--count >= 0)
				{
					doubles[count] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream e)
		{
			BinaryReader binaryReader = new BinaryReader(e);
			int count = binaryReader.ReadInt32() ^ 640706958;
			string typeName = binaryReader.ReadString();
			// Kinds 1 and 2 read bytes or chars in bulk, while every other kind builds an array of
			// typeName and reads it element by element.
			byte kind = binaryReader.ReadByte();
			if (kind == 1)
			{
				byte[] bytes = new byte[count];
				binaryReader.Read(bytes, 0, count);
				return bytes;
			}
			if (kind == 2)
			{
				return binaryReader.ReadChars(count);
			}
			// Passing true makes GetType throw if typeName cannot be resolved.
			Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
			ReadElements(kind, array, count, binaryReader);
			return array;
		}

		private static void ReadElements(byte e, Array array, int count, BinaryReader binaryReader)
		{
			for (int i = 0; i < count; i++)
			{
				object value;
				switch (e)
				{
				case 3:
					value = binaryReader.ReadBoolean();
					break;
				case 4:
					value = binaryReader.ReadDouble();
					break;
				case 5:
					value = binaryReader.ReadInt16();
					break;
				case 6:
					value = binaryReader.ReadInt32();
					break;
				case 7:
					value = binaryReader.ReadInt64();
					break;
				case 8:
					value = binaryReader.ReadSByte();
					break;
				case 9:
					value = binaryReader.ReadSingle();
					break;
				case 10:
					value = binaryReader.ReadUInt16();
					break;
				case 11:
					value = binaryReader.ReadUInt32();
					break;
				case 12:
					value = binaryReader.ReadUInt64();
					break;
				case 13:
					value = binaryReader.ReadDecimal();
					break;
				default:
					throw new InvalidOperationException();
				}
				// SetValue throws unless the value read fits the element type that typeName
				// created.
				array.SetValue(value, i);
			}
		}
	}

	public static int IntAt(int e)
	{
		// The first call to any accessor loads all four tables.
		return Tables.Instance.ints[e];
	}

	public static long LongAt(int e)
	{
		return Tables.Instance.longs[e];
	}

	public static float FloatAt(int e)
	{
		return Tables.Instance.floats[e];
	}

	public static double DoubleAt(int e)
	{
		return Tables.Instance.doubles[e];
	}

	public static Array LoadArray(byte[] e)
	{
		// The finally block disposes the stream returned by w.dm even when ReadArray throws.
		Stream input = w.dm(new MemoryStream(e));
		try
		{
			return Tables.ReadArray(input);
		}
		finally
		{
			if (input != null)
			{
				((IDisposable)input).Dispose();
			}
		}
	}

	public static string DecodeString()
	{
		// Each character is XORed with 139 to form the resource name used by Tables.
		char[] obj = "ÝòÎþ".ToCharArray();
		int num = obj.Length - 1;
		while (num >= 0)
		{
			obj[num] = (char)(obj[num] ^ 139);
			num--;
		}
		return new string(obj);
	}
}
