/*
 * Maps integer ids to strings from an embedded resource that is loaded once, on the first
 * GetString call. The resource name comes from DecodeString(0).
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
    private sealed class ResourceTable
    {
        private static readonly StringResources.StringDecoder decoder;

        public static readonly StringResources.ResourceTable Instance;

        private Dictionary<int, string> strings;

        static ResourceTable()
        {
            decoder = new StringResources.StringDecoder(StringResources.DecodeString);
            Instance = new StringResources.ResourceTable();
        }

        private ResourceTable()
        {
            Stream stream = ao.lp(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder.Invoke(0)));
            this.strings = new Dictionary<int, string>();
            BinaryReader reader = new BinaryReader(stream);
            long length = stream.Length;
            while (stream.Position < length)
            {
                // Each string is keyed by its byte offset plus 19, XORed with 4460; the first
                // string, at offset 0, gets (0+19)^4460 = 4479.
                this.strings.Add(((int)stream.Position + 19) ^ 4460, reader.ReadString());
            }
        }

        public string Lookup(int id)
        {
            // An id that is not the key of a string's start throws KeyNotFoundException.
            return this.strings[id];
        }
    }

    private delegate string StringDecoder(int key);

    public static string GetString(int id)
    {
        return StringResources.ResourceTable.Instance.Lookup(id);
    }

    /// <summary>
    /// The key is XORed into every character along with the fixed mask, so key 0 leaves only the
    /// mask.
    /// </summary>
    public static string DecodeString(int key)
    {
        char[] array = "åçøÿÜ".ToCharArray();
        int index = array.Length;
        while ((index = index - 1) >= 0)
        {
            array[index] = (char)(array[index] ^ 150 ^ key);
        }
        return new string(array);
    }
}
