/*
 * Loads typed constant tables from an embedded resource the first time any getter runs, then hands
 * out values by index. The nested store's static constructor sets the resource-name supplier and
 * creates the single instance. Its private constructor opens that resource and passes it to Load,
 * which reads four counted sections in a fixed order: ints, longs, floats, doubles. The getters
 * index straight into those arrays. A bad index throws IndexOutOfRangeException, and a section
 * whose count is not positive leaves its array null. DeserializeArray is a separate path that
 * rebuilds one typed array from a byte buffer.
 */
using System;
using System.IO;
using System.Reflection;

internal class ConstantTables
{
    private sealed class ConstantStore
    {
        /// <summary>
        /// Holds a delegate rather than the name, so the name is built only when the instance
        /// constructor invokes it.
        /// </summary>
        private static readonly ConstantTables.StringSupplier resourceName;

        public static readonly ConstantTables.ConstantStore Instance;

        internal int[] Ints;

        internal long[] Longs;

        internal float[] Floats;

        internal double[] Doubles;

        /// <summary>
        /// The order matters: resourceName must be set before Instance is created, because the
        /// constructor calls it; swapped, the call would throw NullReferenceException.
        /// </summary>
        static ConstantStore()
        {
            resourceName = new ConstantTables.StringSupplier(ConstantTables.DecodeText);
            Instance = new ConstantTables.ConstantStore();
        }

        private ConstantStore()
        {
            // GetManifestResourceStream returns null if no embedded resource has the supplied
            // name.
            Stream stream = ao.lp(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName.Invoke()));
            this.Load(stream);
        }

        private void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            // Each section's count is stored XORed with its own mask, and int values use a further
            // mask.
            int count = reader.ReadInt32() ^ 868848299;
            if (count > 0)
            {
                this.Ints = new int[count];
                // Fills the array from the last index down, so the file stores values in reverse;
                // a count of 3 reads into [2], then [1], then [0].
                while ((count = count - 1) >= 0)
                {
                    this.Ints[count] = reader.ReadInt32() ^ 1656223228;
                }
            }

            count = reader.ReadInt32() ^ 509624658;
            if (count > 0)
            {
                this.Longs = new long[count];
                while ((count = count - 1) >= 0)
                {
                    // The int mask is positive, so widening it to long leaves the upper 32 bits of
                    // each value unmasked.
                    this.Longs[count] = reader.ReadInt64() ^ 366906276;
                }
            }

            count = reader.ReadInt32() ^ 1198433594;
            if (count > 0)
            {
                this.Floats = new float[count];
                while ((count = count - 1) >= 0)
                {
                    // Floats and doubles are read raw, with no mask.
                    this.Floats[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 359829226;
            if (count > 0)
            {
                this.Doubles = new double[count];
                while ((count = count - 1) >= 0)
                {
                    this.Doubles[count] = reader.ReadDouble();
                }
            }
        }

        /// <summary>
        /// Format: masked length, type name, then a type code; code 1 yields bytes, code 2 yields
        /// chars, and any other code builds an array of the named type.
        /// </summary>
        internal static Array ReadArray(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            int length = reader.ReadInt32() ^ 1787536556;
            string typeName = reader.ReadString();
            byte typeCode = reader.ReadByte();
            if (typeCode == 1)
            {
                byte[] bytes = new byte[length];
                reader.Read(bytes, 0, length);
                return bytes;
            }
            if (typeCode == 2)
            {
                // ReadChars counts characters decoded with the reader's UTF-8 encoding, not bytes.
                return reader.ReadChars(length);
            }
            // Type.GetType with throwOnError true throws if the name does not resolve.
            Array array = Array.CreateInstance(Type.GetType(typeName, true), length);
            FillArray(typeCode, array, length, reader);
            return array;
        }

        /// <summary>
        /// The type code picks the reader method for every element, and SetValue must accept that
        /// boxed value for the array's element type. A code outside 3–13 throws on the first
        /// element, but a zero length skips the loop and never checks the code.
        /// </summary>
        private static void FillArray(byte typeCode, Array array, int length, BinaryReader reader)
        {
            for (int i = 0; i < length; i++)
            {
                object value;
                switch (typeCode)
                {
                    case 3:
                        value = reader.ReadBoolean();
                        break;
                    case 4:
                        value = reader.ReadDouble();
                        break;
                    case 5:
                        value = reader.ReadInt16();
                        break;
                    case 6:
                        value = reader.ReadInt32();
                        break;
                    case 7:
                        value = reader.ReadInt64();
                        break;
                    case 8:
                        value = reader.ReadSByte();
                        break;
                    case 9:
                        value = reader.ReadSingle();
                        break;
                    case 10:
                        value = reader.ReadUInt16();
                        break;
                    case 11:
                        value = reader.ReadUInt32();
                        break;
                    case 12:
                        value = reader.ReadUInt64();
                        break;
                    case 13:
                        value = reader.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                array.SetValue(value, i);
            }
        }
    }

    private delegate string StringSupplier();

    /// <summary>
    /// The first call to any getter triggers the whole load through the store's static constructor.
    /// </summary>
    public static int GetInt(int index)
    {
        return ConstantTables.ConstantStore.Instance.Ints[index];
    }

    public static long GetLong(int index)
    {
        return ConstantTables.ConstantStore.Instance.Longs[index];
    }

    public static float GetFloat(int index)
    {
        return ConstantTables.ConstantStore.Instance.Floats[index];
    }

    public static double GetDouble(int index)
    {
        return ConstantTables.ConstantStore.Instance.Doubles[index];
    }

    public static Array DeserializeArray(byte[] data)
    {
        // The wrapped stream is disposed once ReadArray has returned the array.
        using (Stream stream = ao.lp(new MemoryStream(data)))
        {
            return ConstantTables.ConstantStore.ReadArray(stream);
        }
    }

    /// <summary>
    /// Builds the resource name at run time by XORing each character of a literal with a fixed
    /// mask, walking from the end.
    /// </summary>
    public static string DecodeText()
    {
        char[] array = "ôûõÛ".ToCharArray();
        int index = array.Length;
        while ((index = index - 1) >= 0)
        {
            array[index] = (char)(array[index] ^ 130);
        }
        return new string(array);
    }
}
