/// <summary>
/// Decodes a binary session file: a header that holds a record count, then that many records, each
/// a skipped prefix followed by the length-prefixed strings and numbers of one DocumentEntry.
/// </summary>
internal static class DocumentReader
{
    public static DocumentEntry[] ReadDocumentEntries(BinaryReader reader)
    {
        reader.ReadInt64();
        var count = reader.ReadUInt32();
        reader.ReadUInt32();

        // ToArray makes the lazy Select read every record now, while the caller's reader is still
        // open; a count of zero gives an empty array.
        return Enumerable.Range(1, (int)count).Select(_ =>
        {
            reader.ReadInt64();
            reader.ReadBoolean();

            return ParseDocument(reader);
        })
                                              .ToArray();
    }

    private static DocumentEntry ParseDocument(BinaryReader reader)
    {
        var folderPath = reader.ReadString();
        var fileName = reader.ReadString();
        var lastWriteTimeUtc = new DateTime(reader.ReadInt64());
        var revision = reader.ReadInt32();
        var category = reader.ReadString();
        var title = reader.ReadString().Trim();

        return new DocumentEntry(folderPath, fileName, lastWriteTimeUtc, revision, category, title);
    }
}
