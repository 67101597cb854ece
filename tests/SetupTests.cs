/*
 * Tests the setup logic in-process and runs the built installer and launcher as separate mono
 * processes. Each test works inside a Sandbox that points data folders at a fresh temp root and,
 * on dispose, deletes the product's and Edge's registry keys and the root. Tests run one at a time
 * because each Sandbox sets a process-wide environment variable and shares the current user's
 * registry keys. JobTests cover installing, removing, exit codes, the preview and launching;
 * RuleTests cover refusals and the path, quoting and Edge lookup helpers.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A throwaway profile for one test: XDG_DATA_HOME, Mono's local application data and so the
/// install folder and Edge's third candidate, points into it for this process and the processes it
/// starts. Mono reads HOME, and with it the registry's folder, once per process: the test run
/// gives the test host a throwaway HOME, which the processes started here share.
/// </summary>
internal sealed class Sandbox : IDisposable
{
    /// <summary>
    /// The built installer beside the test binaries; tests run it directly and copy it for removal
    /// runs.
    /// </summary>
    public static readonly string Installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mashroo-Setup.exe");
    public const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\msedge.exe";
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no dashes) gives every Sandbox its own root.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "Mashroo.Tests-" + Guid.NewGuid().ToString("N"));
    public Sandbox(bool edge)
    {
        // Guards that HOME is a throwaway folder under temp; if this throws, the using never gets
        // the object, so Dispose and its registry deletes never run.
        Assert.StartsWith(Path.GetTempPath(), Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        // Child processes see this too, because ProcessStartInfo copies the current environment
        // when it is created.
        Directory.CreateDirectory(Root); Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        // Only a Sandbox built with edge gets the msedge.exe shipped beside the tests at the Edge
        // path, so tests can have Edge found or missing.
        if (edge) { Directory.CreateDirectory(Path.GetDirectoryName(Edge)); File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "msedge.exe"), Edge); }
    }
    public string Edge { get { return Path.Combine(Root, "Microsoft", "Edge", "Application", "msedge.exe"); } }
    /// <summary>
    /// The launcher test waits for this file and expects it to hold exactly the --app argument.
    /// </summary>
    public string EdgeLog { get { return Path.Combine(Path.GetDirectoryName(Edge), "msedge.log"); } }
    public static Process Start(string exe, string arguments)
    {
        // The path is quoted but the arguments pass through raw, so callers quote their own;
        // UseShellExecute must be false to set environment variables.
        var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false };
        // Lets Mono match paths regardless of case and backslashes.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(start);
    }
    public static int Run(string exe, string arguments)
    {
        using (Process process = Start(exe, arguments))
        {
            // Fails after 60000 ms (60 s), naming the command that hung.
            Assert.True(process.WaitForExit(60000), exe + " " + arguments + " did not exit");
            return process.ExitCode;
        }
    }
    /// <summary>A copy of the installer where BeginUninstall puts one: Mashroo-remove-… under the temp path.</summary>
    public static string RemoveCopy()
    {
        // Each copy gets its own GUID folder so callers can delete the whole folder afterwards.
        string copy = Path.Combine(Path.GetTempPath(), "Mashroo-remove-" + Guid.NewGuid().ToString("N"), "Mashroo-Remove.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(copy)); File.Copy(Installer, copy);
        return copy;
    }
    public static bool Eventually(Func<bool> done)
    {
        // Polls up to 300 times at 100 ms, about 30 s, then checks once more and returns that last
        // result.
        for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
        return done();
    }
    public void Dispose()
    {
        // With false, a key that was never created does not throw.
        Registry.CurrentUser.DeleteSubKeyTree(Product.RegistryPath, false); Registry.CurrentUser.DeleteSubKeyTree(AppPaths, false);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        Directory.Delete(Root, true);
    }
}

public class JobTests
{
    private static readonly string[] Managed = { "Mashroo.exe", "app.ico", "Readme-Arabic.txt", "Mashroo-Setup.exe", Product.MarkerName };

    [Fact]
    public void InstallWritesFilesMarkerAndUninstallEntryAndRepeats()
    {
        using (new Sandbox(true))
        {
            Setup.Install(false, false);
            string directory = Product.InstallDirectory;
            // The marker must match exactly, CRLF included.
            Assert.Equal("Mashroo desktop installation v1\r\n", File.ReadAllText(Path.Combine(directory, Product.MarkerName)));
            foreach (string name in Managed) Assert.True(File.Exists(Path.Combine(directory, name)), name);
            // The installed setup must be a byte-for-byte copy of the installer.
            Assert.Equal(File.ReadAllBytes(Sandbox.Installer), File.ReadAllBytes(Path.Combine(directory, "Mashroo-Setup.exe")));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Product.RegistryPath))
                Assert.Equal("\"" + Path.Combine(directory, "Mashroo-Setup.exe") + "\" --uninstall", key.GetValue("UninstallString"));
            // A second install over the same marked folder must succeed.
            Setup.Install(false, false);
        }
    }

    [Fact]
    public void RemoveFromTempCopyDeletesManagedFilesAndEntryButKeepsUserFiles()
    {
        using (new Sandbox(true))
        {
            Setup.Install(false, false);
            // A user file that removal must leave alone.
            string directory = Product.InstallDirectory, added = Path.Combine(directory, "notes.txt");
            File.WriteAllText(added, "mine");
            string copy = Sandbox.RemoveCopy();
            int finished;
            // Runs true to completion and keeps its id, so --remove gets the id of a process known
            // to have exited.
            using (Process done = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false })) { done.WaitForExit(); finished = done.Id; }
            // The removal ends with a message box, so the test waits for its effect and then ends it.
            using (Process remove = Sandbox.Start(copy, "--remove " + finished))
            {
                // Done when only notes.txt is left in the folder and the uninstall key is gone.
                bool removed = Sandbox.Eventually(() => Directory.GetFileSystemEntries(directory).Length == 1 && Registry.CurrentUser.OpenSubKey(Product.RegistryPath) == null);
                if (!remove.HasExited) remove.Kill();
                // Deleted before the assertion so the copy is cleaned up even when the check
                // fails.
                Directory.Delete(Path.GetDirectoryName(copy), true);
                Assert.True(removed, string.Join(", ", Directory.GetFileSystemEntries(directory)));
            }
            Assert.Equal("mine", File.ReadAllText(added));
        }
    }

    [Fact]
    public void CommandLineModesGiveTheirExitCodes()
    {
        using (new Sandbox(false))
        {
            // Expected exit codes: 0 for --self-test, 20 for --check without Edge and 2 for an
            // unknown option.
            Assert.Equal(0, Sandbox.Run(Sandbox.Installer, "--self-test"));
            Assert.Equal(20, Sandbox.Run(Sandbox.Installer, "--check"));
            Assert.Equal(2, Sandbox.Run(Sandbox.Installer, "--unknown"));
        }
        // With Edge present, --check returns 0.
        using (new Sandbox(true)) Assert.Equal(0, Sandbox.Run(Sandbox.Installer, "--check"));
    }

    [Fact]
    public void RenderPreviewWritesThePngOfTheDialogAndCancelClosesIt()
    {
        using (var sandbox = new Sandbox(false))
        {
            string png = Path.Combine(sandbox.Root, "preview.png");
            Assert.Equal(0, Sandbox.Run(Sandbox.Installer, "--render-preview \"" + png + "\""));
            // The PNG must have the dialog's own size.
            using (var form = new SetupForm())
            using (Image image = Image.FromFile(png)) Assert.Equal(form.Size, image.Size);
            // Main shows the dialog with Application.Run, not modally, and Cancel still closes it.
            using (var form = new SetupForm()) { form.Show(); form.CancelButton.PerformClick(); Assert.True(form.IsDisposed); }
        }
    }

    [Fact]
    public void InstalledLauncherOpensThePortalInEdge()
    {
        using (var sandbox = new Sandbox(true))
        {
            Setup.Install(false, false);
            Assert.Equal(0, Sandbox.Run(Path.Combine(Product.InstallDirectory, "Mashroo.exe"), ""));
            Assert.True(Sandbox.Eventually(() => File.Exists(sandbox.EdgeLog)));
            // Exactly one line is expected: the portal URL in --app form.
            Assert.Equal(new[] { "--app=https://projects-portal.example/project" }, File.ReadAllLines(sandbox.EdgeLog));
        }
    }
}

public class RuleTests
{
    [Fact]
    public void InstallRefusesAFolderItDoesNotOwn()
    {
        using (new Sandbox(true))
        {
            string directory = Product.InstallDirectory;
            // A folder that already holds a file and no marker.
            Directory.CreateDirectory(directory); File.WriteAllText(Path.Combine(directory, "other.txt"), "x");
            Assert.Throws<InvalidOperationException>(() => Setup.Install(false, false));
            // The refusal must leave the folder exactly as found and create no registry key.
            Assert.Equal(new[] { Path.Combine(directory, "other.txt") }, Directory.GetFileSystemEntries(directory));
            Assert.Null(Registry.CurrentUser.OpenSubKey(Product.RegistryPath));
            // A marker ending in LF only instead of CRLF still does not count as owned.
            File.WriteAllText(Path.Combine(directory, Product.MarkerName), "Mashroo desktop installation v1\n");
            Assert.Throws<InvalidOperationException>(() => Product.RequireOwnedInstallation());
        }
    }

    [Fact]
    public void RemoveRefusesABadIdOrAFolderOutsideTemp()
    {
        using (new Sandbox(false))
        {
            string copy = Sandbox.RemoveCopy();
            // A non-numeric id is refused with 2; finally removes the copy's folder even on
            // failure.
            try { Assert.Equal(2, Sandbox.Run(copy, "--remove abc")); }
            finally { Directory.Delete(Path.GetDirectoryName(copy), true); }
            // The installer run from its build folder, not from a temp copy, is refused with 2
            // even with a numeric id.
            Assert.Equal(2, Sandbox.Run(Sandbox.Installer, "--remove 1"));
        }
    }

    [Fact]
    public void QuoteRejectsQuotesAndTrailingBackslash()
    {
        Assert.Equal("\"a b\"", Product.Quote("a b"));
        Assert.Throws<ArgumentException>(() => Product.Quote("a\"b"));
        // A trailing backslash is rejected.
        Assert.Throws<ArgumentException>(() => Product.Quote("a\\"));
    }

    [Fact]
    public void SamePathIgnoresCaseAndOneTrailingSeparator()
    {
        string sep = Path.DirectorySeparatorChar.ToString();
        // Case and a single trailing separator are ignored.
        Assert.True(Product.SamePath(sep + "Apps" + sep + "Mashroo" + sep, sep + "apps" + sep + "mashroo"));
        // One path that is a prefix of another is still a different path.
        Assert.False(Product.SamePath(sep + "apps" + sep + "mashroo", sep + "apps" + sep + "mashroo2"));
    }

    [Fact]
    public void FindEdgeTakesOnlyAnExistingRegisteredMsedge()
    {
        using (var sandbox = new Sandbox(false))
        {
            string edge = Path.Combine(sandbox.Root, "msedge.exe"), other = Path.Combine(sandbox.Root, "chrome.exe");
            File.WriteAllText(edge, ""); File.WriteAllText(other, "");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Sandbox.AppPaths))
            {
                // The registered file exists but is not named msedge.exe.
                key.SetValue(null, other); Assert.Null(Product.FindEdge());
                // Named msedge.exe, but the file does not exist.
                key.SetValue(null, Path.Combine(sandbox.Root, "gone", "msedge.exe")); Assert.Null(Product.FindEdge());
                key.SetValue(null, edge); Assert.Equal(edge, Product.FindEdge());
            }
        }
    }

    [Fact]
    public void LaunchWithoutEdgeThrowsFileNotFound()
    {
        // With no Edge copied or registered, Launch must throw FileNotFoundException.
        using (new Sandbox(false)) Assert.Throws<FileNotFoundException>(() => Product.Launch());
    }
}
