/// <summary>
/// Immutable record of one entry read from a session file: folder, file name, a timestamp built
/// from stored ticks, a revision number, a category and a trimmed title.
/// </summary>
internal class DocumentEntry
{
    public string FolderPath { get; }
    public string FileName { get; }
    public DateTime LastWriteTimeUtc { get; }
    public int Revision { get; }
    public string Category { get; }
    public string Title { get; }

    public DocumentEntry(string folderPath, string fileName, DateTime lastWriteTimeUtc, int revision, string category, string title)
    {
        FolderPath = folderPath;
        FileName = fileName;
        LastWriteTimeUtc = lastWriteTimeUtc;
        Revision = revision;
        Category = category;
        Title = title;
    }
}
