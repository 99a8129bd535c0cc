/*
 * Tests the Bluebeam Revu document lookup. A helper writes a binary RecentSessions file, and the
 * tests read it back directly through DocumentReader, through BluebeamRevuRetriever and through
 * the job of ExampleHost. Before each lookup, XDG_CONFIG_HOME points at a temporary folder, which
 * .NET on Unix uses as the application-data folder. Inside it, a subfolder named after the
 * product's major version holds the file.
 */
using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.BluebeamRevu;

namespace Tests;

public class DocumentTests
{
    private static readonly DateTime January = new(2026, 1, 5), March = new(2026, 3, 5);

    /// <summary>Writes a RecentSessions file in the layout DocumentReader reads.</summary>
    private static void WriteSession(Stream stream, params (string Folder, string File, DateTime Written, int Revision)[] documents)
    {
        using var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, leaveOpen: true);
        // The header is a long, the entry count as a uint and another uint. The position check in
        // DocumentReaderReadsEveryEntryAndTrimsTitles shows the reader consumes exactly these
        // bytes plus every entry.
        writer.Write(0L);
        writer.Write((uint)documents.Length);
        writer.Write(0u);
        foreach (var d in documents)
        {
            writer.Write(0L);
            writer.Write(true);
            // BinaryWriter writes each string as UTF-8 with a length prefix. The title is padded
            // on both sides so trimming is tested: revision 7 gives " Title 7 ".
            writer.Write(d.Folder);
            writer.Write(d.File);
            writer.Write(d.Written.Ticks);
            writer.Write(d.Revision);
            writer.Write("Drawings");
            writer.Write(" Title " + d.Revision + " ");
        }
    }

    private static ApplicationInfo Revu(string title, int? major = 21) =>
        new() { ProcessName = "BluebeamRevu", WindowTitle = title, ProductMajorPart = major };

    [Fact]
    public void BluebeamJobFindsNewestRevisionThroughRegistrator()
    {
        // The session file goes in the subfolder for major version 21, which is the version the
        // Revu helper reports by default.
        var config = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        var folder = Directory.CreateDirectory(Path.Combine(config, "Bluebeam Software\\Bluebeam Revu\\21"));
        using (var file = File.Create(Path.Combine(folder.FullName, "RecentSessions")))
            WriteSession(file, ("/old", "Plan.pdf", January, 1), ("/new", "Plan.pdf", March, 2), ("/specs", "Spec Book.pdf", January, 1));

        var host = new ExampleHost();

        // Two entries are named Plan.pdf. The one in /new, written in March with revision 2, is
        // expected rather than the January one in /old.
        var plan = host.FindDocument(Revu("Plan.pdf {Bluebeam}"));
        Assert.Equal(("Plan.pdf", "/new/Plan.pdf", "Bluebeam Revu document"), (plan.DocumentGroupName, plan.DocumentName, plan.DocumentType));
        // A title with a trailing asterisk and the " - Bluebeam Revu x64 {21}" suffix still
        // resolves to the Spec Book.pdf entry.
        Assert.Equal("/specs/Spec Book.pdf", host.FindDocument(Revu("Spec Book* - Bluebeam Revu x64 {21}")).DocumentName);
        Assert.Null(host.FindDocument(Revu("Other.pdf {Bluebeam}")));
        // Version 20 has no session folder, so nothing is found; a missing version or another
        // process also gives null.
        Assert.Null(host.FindDocument(Revu("Plan.pdf {Bluebeam}", major: 20)));
        Assert.Null(host.FindDocument(Revu("Plan.pdf {Bluebeam}", major: null)));
        Assert.Null(host.FindDocument(new ApplicationInfo { ProcessName = "notepad", WindowTitle = "Plan.pdf {x}", ProductMajorPart = 21 }));
    }

    [Fact]
    public void DocumentReaderReadsEveryEntryAndTrimsTitles()
    {
        using var stream = new MemoryStream();
        WriteSession(stream, ("/a", "A.pdf", January, 3), ("/b", "B.pdf", March, 7));
        // Rewind so the reader starts at the header just written.
        stream.Position = 0;

        var entries = DocumentReader.ReadDocumentEntries(new BinaryReader(stream));

        Assert.Equal(2, entries.Length);
        var b = entries[1];
        Assert.Equal(("/b", "B.pdf", March, 7, "Drawings", "Title 7"), (b.FolderPath, b.FileName, b.LastWriteTimeUtc, b.Revision, b.Category, b.Title));
        Assert.Equal(stream.Length, stream.Position);
    }

    [Theory]
    [InlineData("Plan.pdf {Bluebeam Revu}", true)]
    [InlineData("Plan - Bluebeam Revu x64 {21}", true)]
    [InlineData("Plan* - Bluebeam Revu x64 {21}", true)]
    [InlineData("Plan — Bluebeam Revu {21}", true)]
    [InlineData("Plan.pdf", false)]
    [InlineData("Plan - Bluebeam Revu", false)]
    [InlineData("", false)]
    public void TitleRulesOfExtractFileName(string title, bool found)
    {
        var config = Directory.CreateTempSubdirectory().FullName;
        var folder = Directory.CreateDirectory(Path.Combine(config, "Bluebeam Software\\Bluebeam Revu\\30"));
        using (var file = File.Create(Path.Combine(folder.FullName, "RecentSessions")))
            WriteSession(file, ("/p", "Plan.pdf", January, 1));
        // The variable needs setting only before the lookup. Major version 30 selects the folder
        // written above.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);

        Assert.Equal(found, new BluebeamRevuRetriever().GetDocument(Revu(title, 30)) != null);
    }
}
