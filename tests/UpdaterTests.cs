using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

public class UpdaterTests
{
    // Makes a fresh folder the current directory, with the updater's files in it and a file:// server
    // beside them whose archive (archive/master.zip unless named otherwise) holds App-master/new.txt and
    // App-master/sub/deep.txt, then runs Main.
    static string RunProgram(string currentversion, string serverversion, string archive = "master.zip")
    {
        string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string server = Path.Combine(root, "server");
        Directory.CreateDirectory(Path.Combine(server, "repo", "App-master", "sub"));
        Directory.CreateDirectory(Path.Combine(server, "archive"));
        File.WriteAllText(Path.Combine(server, "repo", "App-master", "new.txt"), "new");
        File.WriteAllText(Path.Combine(server, "repo", "App-master", "sub", "deep.txt"), "deep");
        // Without the base directory included, entries start at App-master/, the same folder name
        // as the stale copy below.
        ZipFile.CreateFromDirectory(Path.Combine(server, "repo"), Path.Combine(server, "archive", archive));
        File.WriteAllText(Path.Combine(server, "version.txt"), serverversion);

        string updater = Path.Combine(root, "Updater");
        // A stale App-master copy whose new.txt reads "earlier" sits under Program
        // Files/ExtractedFolder; the update test expects "new", so this content must not reach
        // App.
        string leftover = Path.Combine(updater, "Program Files", "ExtractedFolder", "App-master");
        Directory.CreateDirectory(leftover);
        Directory.CreateDirectory(Path.Combine(updater, "Configs"));
        Directory.CreateDirectory(Path.Combine(root, "App"));
        File.WriteAllText(Path.Combine(leftover, "new.txt"), "earlier");
        File.WriteAllText(Path.Combine(root, "App", "old.txt"), "old");
        File.WriteAllText(Path.Combine(updater, "CurrentVersion.txt"), currentversion);
        File.WriteAllText(Path.Combine(updater, "Configs", "Data.ini"), "[Data]\n");
        File.WriteAllText(Path.Combine(updater, "Configs", "Github-Settings.ini"), "[Github Settings]\n"
            + "GithubURL = " + new Uri(server) + "\nServerversionURL = " + new Uri(server) + "/version.txt\nProgramName = App\n");

        Directory.SetCurrentDirectory(root);
        // Main runs through reflection, so any exception it throws surfaces wrapped in a
        // TargetInvocationException.
        Assembly.Load("Program").EntryPoint.Invoke(null, new object[] { new string[0] });
        return root;
    }

    [Fact]
    public void AlreadyUpToDateLeavesTheProgramAsItWas()
    {
        string root = RunProgram("1.0", "1.0");
        Assert.Equal(new[] { "old.txt" }, Array.ConvertAll(Directory.GetFileSystemEntries(Path.Combine(root, "App")), Path.GetFileName));
    }

    [Fact]
    public void NewerServerVersionReplacesTheProgramFiles()
    {
        string root = RunProgram("1.0", "2.0");
        Assert.False(File.Exists(Path.Combine(root, "App", "old.txt")));
        Assert.Equal("new", File.ReadAllText(Path.Combine(root, "App", "new.txt")));
        Assert.Equal("deep", File.ReadAllText(Path.Combine(root, "App", "sub", "deep.txt")));
        Assert.Equal("2.0", File.ReadAllText(Path.Combine(root, "Updater", "CurrentVersion.txt")));
    }

    [Fact]
    public void FailedDownloadKeepsTheProgramFiles()
    {
        // Naming the archive other.zip leaves no master.zip on the server, so the download fails.
        Assert.Throws<TargetInvocationException>(() => RunProgram("1.0", "2.0", "other.zip"));
        // RunProgram never returned, so the root is read back from the current directory it set
        // before invoking Main.
        Assert.Equal("old", File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "App", "old.txt")));
    }
}
