/*
 * Installs a per-user copy of a launcher program, its icon and a readme from embedded resources
 * into a folder under local application data. It can add desktop and Start menu shortcuts and
 * writes an uninstall entry under the current user's registry hive. Setup.Main picks a mode from
 * the command line. With no arguments it opens SetupForm, whose button calls Setup.Install. With
 * --uninstall it confirms, copies the running exe to a fresh temp folder and starts that copy with
 * --remove and its own process id; the copy waits for it to exit, then deletes only the files,
 * shortcuts and registry key tied to this installation. A marker file with fixed text is the proof
 * of ownership that both reinstalling over a non-empty folder and removal require.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class Product
{
    public const string Name = "مشروع"; public const string Version = "1.0.0";
    public const string Url = "https://projects-portal.example/project";
    /// <summary>
    /// The marker text is compared exactly, trailing CRLF included, so changing it makes every
    /// existing installation fail RequireOwnedInstallation.
    /// </summary>
    public const string Marker = "Mashroo desktop installation v1\r\n"; public const string MarkerName = "mashroo-installation.txt";
    /// <summary>
    /// Relative path under HKEY_CURRENT_USER, used both to write the entry and to find and delete
    /// it on removal.
    /// </summary>
    public const string RegistryPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Mashroo.Desktop";
    public const string ShortcutName = "Mashroo - مشروع.lnk";
    /// <summary>
    /// Recomputed on each access and normalized with GetFullPath, so SamePath comparisons and the
    /// marker path are built from the same form.
    /// </summary>
    public static string InstallDirectory { get { return Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Mashroo")); } }
    /// <summary>
    /// Tries three fixed install locations in order, then the App Paths registration in the user
    /// hive before the machine hive; returns null when nothing is found, which every caller treats
    /// as the browser being absent.
    /// </summary>
    public static string FindEdge()
    {
        string[] candidates = {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Microsoft\Edge\Application\msedge.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Microsoft\Edge\Application\msedge.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Edge\Application\msedge.exe")
        };
        foreach (string candidate in candidates) if (File.Exists(candidate)) return candidate;
        var keys = new[] { Registry.CurrentUser, Registry.LocalMachine };
        foreach (var root in keys)
        using (RegistryKey key = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\msedge.exe"))
        {
            // A missing subkey gives a null key; GetValue(null) reads the key's default value,
            // which holds the executable path.
            string value = key == null ? null : key.GetValue(null) as string;
            // A registered value is accepted only if its file name is msedge.exe and that file
            // currently exists.
            if (!string.IsNullOrEmpty(value) && string.Equals(Path.GetFileName(value), "msedge.exe", StringComparison.OrdinalIgnoreCase) && File.Exists(value)) return value;
        }
        return null;
    }
    /// <summary>
    /// SelfTest compares against this exact output, so a change to Url or Quote must be matched
    /// there.
    /// </summary>
    public static string EdgeArguments() { return "--app=" + Quote(Url); }
    public static void Launch()
    {
        string edge = FindEdge();
        // Thrown as a file-not-found error so InstallClick can show its Arabic message to the
        // user.
        if (edge == null) throw new FileNotFoundException("يتطلب مشروع وجود Microsoft Edge. ثبّت Edge ثم أعد المحاولة.");
        var start = new ProcessStartInfo(edge, EdgeArguments()) { UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Normal };
        Process.Start(start);
    }
    /// <summary>
    /// Rejects values containing a double quote or ending in a backslash, since under the usual
    /// Windows argument parsing a trailing backslash before the closing quote is read as an escaped
    /// quote; for example C:\dir\ would become "C:\dir\" and swallow the closing quote.
    /// </summary>
    public static string Quote(string value) { if (value.IndexOf('"') >= 0 || value.EndsWith("\\", StringComparison.Ordinal)) throw new ArgumentException("Invalid quoted argument"); return "\"" + value + "\""; }
    /// <summary>
    /// Reads an embedded manifest resource by its exact name into a byte array; throws
    /// InvalidDataException when no resource has that name.
    /// </summary>
    public static byte[] Resource(string name)
    {
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
        {
            if (stream == null) throw new InvalidDataException("Missing application resource: " + name);
            using (var buffer = new MemoryStream()) { stream.CopyTo(buffer); return buffer.ToArray(); }
        }
    }
    public static string Hash(byte[] bytes) { using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant(); }
    /// <summary>
    /// Each path is normalized and one trailing separator is trimmed before a case-insensitive
    /// compare, so C:\Apps\Mashroo\ and c:\apps\mashroo match; GetFullPath throws on malformed
    /// input.
    /// </summary>
    public static bool SamePath(string one, string two) { string a = Path.GetFullPath(one).TrimEnd(Path.DirectorySeparatorChar), b = Path.GetFullPath(two).TrimEnd(Path.DirectorySeparatorChar); return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    public static void RequireOwnedInstallation()
    {
        string directory = InstallDirectory, marker = Path.Combine(directory, MarkerName);
        // Throws unless the marker exists with exactly the expected text; Install calls this only
        // for a non-empty folder, removal always calls it.
        if (!File.Exists(marker) || File.ReadAllText(marker) != Marker) throw new InvalidOperationException("لم يتم العثور على تثبيت مشروع الذي يمكن إزالته بأمان.");
    }
    public static string DesktopShortcut { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ShortcutName); } }
    public static string StartMenuDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Mashroo"); } }
    public static string StartMenuShortcut { get { return Path.Combine(StartMenuDirectory, ShortcutName); } }
    /// <summary>
    /// Returns null when the shortcut file does not exist; otherwise reads its TargetPath through
    /// the WScript.Shell COM object.
    /// </summary>
    public static string ShortcutTarget(string shortcut)
    {
        if (!File.Exists(shortcut)) return null;
        Type shellType = Type.GetTypeFromProgID("WScript.Shell"); object shell = Activator.CreateInstance(shellType); object link = null;
        try
        {
            // CreateShortcut on WScript.Shell opens or prepares a shortcut object in memory;
            // nothing is written to disk unless Save is called.
            link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { shortcut });
            return link.GetType().InvokeMember("TargetPath", BindingFlags.GetProperty, null, link, null) as string;
        }
        finally { if (link != null) Marshal.FinalReleaseComObject(link); Marshal.FinalReleaseComObject(shell); }
    }
    /// <summary>
    /// Refuses to replace a same-named shortcut that points elsewhere; one already pointing at the
    /// launcher is rewritten in place, which lets reinstalls succeed.
    /// </summary>
    public static void CreateShortcut(string path, string launcher, string icon)
    {
        string existing = ShortcutTarget(path);
        if (existing != null && !SamePath(existing, launcher)) throw new IOException("يوجد اختصار آخر بهذا الاسم: " + path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        Type shellType = Type.GetTypeFromProgID("WScript.Shell"); object shell = Activator.CreateInstance(shellType); object link = null;
        try
        {
            link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path });
            Type t = link.GetType();
            t.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { launcher });
            t.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { Path.GetDirectoryName(launcher) });
            // The ",0" suffix selects the first icon inside the icon file.
            t.InvokeMember("IconLocation", BindingFlags.SetProperty, null, link, new object[] { icon + ",0" });
            t.InvokeMember("Description", BindingFlags.SetProperty, null, link, new object[] { "مشروع — البوابة التعليمية" });
            t.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
        }
        finally { if (link != null) Marshal.FinalReleaseComObject(link); Marshal.FinalReleaseComObject(shell); }
    }
    /// <summary>
    /// Deletes the shortcut only when its target matches the launcher; missing shortcuts and
    /// shortcuts pointing elsewhere are left alone.
    /// </summary>
    public static void RemoveOwnedShortcut(string path, string launcher)
    {
        string target = ShortcutTarget(path);
        if (target != null && SamePath(target, launcher)) File.Delete(path);
    }
    /// <summary>
    /// Checks the fixed URL parts, the exact browser arguments, the install path and that the
    /// embedded icon is over 100 bytes.
    /// </summary>
    public static bool SelfTest()
    {
        Uri uri;
        return Uri.TryCreate(Url, UriKind.Absolute, out uri) && uri.Scheme == "https" && uri.Host == "projects-portal.example" && uri.AbsolutePath == "/project" && EdgeArguments() == "--app=\"https://projects-portal.example/project\"" && SamePath(InstallDirectory, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Mashroo")) && Resource("app.ico").Length > 100;
    }
}

internal static class Setup
{
    /// <summary>
    /// Single-threaded apartment is required by Windows Forms and by the WScript.Shell COM calls
    /// made on this thread.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            // Non-interactive check of the embedded payloads: exit code 0 on success, 10 on any
            // failed check.
            if (args.Length == 1 && args[0] == "--self-test")
            {
                byte[] app = Product.Resource("Mashroo.exe"), readme = Product.Resource("Readme-Arabic.txt");
                // The program payload must exceed 1024 bytes and start with two fixed byte values;
                // the readme must exceed 100 bytes.
                return Product.SelfTest() && app.Length > 1024 && app[0] == 77 && app[1] == 90 && readme.Length > 100 ? 0 : 10;
            }
            // Exit code 20 when the browser is not found, 0 when it is; no UI is shown.
            if (args.Length == 1 && args[0] == "--check") return Product.FindEdge() == null ? 20 : 0;
            // Visual styles must be enabled before the first form or message box is created, which
            // is why the UI-free switches are handled above.
            Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 1 && args[0] == "--uninstall") return BeginUninstall();
            if (args.Length == 2 && args[0] == "--remove") return RemoveInstallation(args[1]);
            // Lays out the form invisibly (opacity 0, DoEvents to let it paint) and saves it as a
            // PNG at the given path.
            if (args.Length == 2 && args[0] == "--render-preview")
            {
                using (var form = new SetupForm())
                {
                    form.ShowInTaskbar = false; form.Opacity = 0; form.Show(); Application.DoEvents();
                    using (Bitmap bitmap = new Bitmap(form.Width, form.Height)) { form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size)); bitmap.Save(Path.GetFullPath(args[1]), System.Drawing.Imaging.ImageFormat.Png); }
                    form.Close();
                }
                return 0;
            }
            // Unknown argument combinations exit with code 2 and show nothing.
            if (args.Length != 0) return 2;
            Application.Run(new SetupForm());
            return 0;
        }
        catch (Exception ex)
        {
            // In preview mode the full exception is written beside the requested image as a
            // .error.txt file.
            if (args.Length == 2 && args[0] == "--render-preview") File.WriteAllText(Path.GetFullPath(args[1]) + ".error.txt", ex.ToString());
            // Only the interactive modes show an error dialog; --remove, --check and --self-test
            // report failure through exit code 1 alone.
            if (args.Length == 0 || (args.Length == 1 && args[0] == "--uninstall")) Show(ex.Message, true);
            return 1;
        }
    }
    public static void Show(string text, bool error)
    {
        // Right alignment and RTL reading make the Arabic messages display in their natural
        // direction.
        MessageBox.Show(text, "مشروع", MessageBoxButtons.OK, error ? MessageBoxIcon.Error : MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
    }
    private static void CheckWritableFile(string path)
    {
        // Refuses to write or delete an existing file that is a reparse point, so these operations
        // never go through a link to another location.
        if (File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0) throw new IOException("يوجد رابط غير متوقع في مجلد التثبيت.");
    }
    /// <summary>
    /// Every check (browser present, folder not a link, ownership of a non-empty folder, chosen
    /// shortcut names free, managed files not links) runs before the first write, so a rejected
    /// install changes nothing.
    /// </summary>
    public static void Install(bool desktop, bool startMenu)
    {
        if (Product.FindEdge() == null) throw new FileNotFoundException("ثبّت Microsoft Edge أولًا، ثم أعد تشغيل المثبّت.");
        string directory = Product.InstallDirectory;
        if (Directory.Exists(directory) && (File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0) throw new IOException("مجلد التثبيت رابط إلى مسار آخر؛ تعذر التثبيت بأمان.");
        // An absent or empty folder needs no marker; any content requires the marker, so a folder
        // with unrelated files is never taken over.
        if (Directory.Exists(directory) && Directory.GetFileSystemEntries(directory).Length > 0) Product.RequireOwnedInstallation();
        string target = Path.Combine(directory, "Mashroo.exe");
        if (desktop) ValidateShortcut(Product.DesktopShortcut, target);
        if (startMenu) ValidateShortcut(Product.StartMenuShortcut, target);
        string[] managedFiles = { "Mashroo.exe", "app.ico", "Readme-Arabic.txt", "Mashroo-Setup.exe", Product.MarkerName };
        foreach (string name in managedFiles) CheckWritableFile(Path.Combine(directory, name));
        // The running exe is read before any writes; these bytes feed both the uninstaller copy
        // and the size estimate.
        byte[] self = File.ReadAllBytes(Assembly.GetExecutingAssembly().Location);
        Directory.CreateDirectory(directory);
        // The marker is written before the payloads, so a folder left by an interrupted install
        // still passes RequireOwnedInstallation for a retry or removal.
        File.WriteAllText(Path.Combine(directory, Product.MarkerName), Product.Marker);
        File.WriteAllBytes(target, Product.Resource("Mashroo.exe"));
        File.WriteAllBytes(Path.Combine(directory, "app.ico"), Product.Resource("app.ico"));
        File.WriteAllBytes(Path.Combine(directory, "Readme-Arabic.txt"), Product.Resource("Readme-Arabic.txt"));
        string uninstaller = Path.Combine(directory, "Mashroo-Setup.exe");
        // When the installed uninstaller itself is running, the copy is skipped rather than
        // written over the running file.
        if (!Product.SamePath(uninstaller, Assembly.GetExecutingAssembly().Location)) File.WriteAllBytes(uninstaller, self);
        if (desktop) Product.CreateShortcut(Product.DesktopShortcut, target, Path.Combine(directory, "app.ico"));
        if (startMenu) Product.CreateShortcut(Product.StartMenuShortcut, target, Path.Combine(directory, "app.ico"));
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Product.RegistryPath))
        {
            key.SetValue("DisplayName", "مشروع — Mashroo");
            key.SetValue("DisplayVersion", Product.Version);
            key.SetValue("Publisher", "welvidex");
            key.SetValue("InstallLocation", directory);
            key.SetValue("DisplayIcon", Path.Combine(directory, "app.ico"));
            // Quote throws if the install path contains a quote or ends with a backslash, before
            // this value is saved.
            key.SetValue("UninstallString", Product.Quote(uninstaller) + " --uninstall");
			key.SetValue("URLInfoAbout", Product.Url);
            key.SetValue("NoModify", 1, RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            // Size in kilobytes: this exe's length divided by 1024 plus 32, at least 1; for
            // example 600,000 bytes gives 585 + 32 = 617.
            key.SetValue("EstimatedSize", Math.Max(1, self.Length / 1024 + 32), RegistryValueKind.DWord);
        }
    }
    /// <summary>
    /// Same target test as CreateShortcut, run earlier so a conflicting shortcut stops the install
    /// before any file is written.
    /// </summary>
    private static void ValidateShortcut(string path, string launcher)
    {
        string target = Product.ShortcutTarget(path);
        if (target != null && !Product.SamePath(target, launcher)) throw new IOException("يوجد اختصار آخر باسم مشروع. أزل تحديد ذلك الاختصار من خيارات التثبيت.");
    }
    private static int BeginUninstall()
    {
        Product.RequireOwnedInstallation();
        // The default button is No, so pressing Enter cancels the removal.
        DialogResult result = MessageBox.Show("هل تريد إزالة تطبيق مشروع واختصاراته من هذا المستخدم؟\n\nتبقى بيانات حسابك ومشاريعك على الموقع.", "إزالة مشروع", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
        if (result != DialogResult.Yes) return 0;
        // A new GUID gives each removal its own temp folder, which RemoveInstallation later checks
        // by its name prefix.
        string temp = Path.Combine(Path.GetTempPath(), "Mashroo-remove-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        string copy = Path.Combine(temp, "Mashroo-Remove.exe");
        // The uninstaller runs from the install folder and a running exe cannot be deleted, so a
        // copy outside it does the removal.
        File.Copy(Assembly.GetExecutingAssembly().Location, copy, false);
        // Passes this process's id so the copy can wait until this process has exited and released
        // the files.
        ProcessStartInfo start = new ProcessStartInfo(copy, "--remove " + Process.GetCurrentProcess().Id) { UseShellExecute = false, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden };
        Process.Start(start);
        return 0;
    }
    private static int RemoveInstallation(string parentArgument)
    {
        int parent;
        // Returns 2 for a non-numeric id or an id equal to its own.
        if (!int.TryParse(parentArgument, out parent) || parent == Process.GetCurrentProcess().Id) return 2;
        string source = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string tempRoot = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // Returns 2 unless it runs from a folder directly under the temp path whose name starts
        // with the prefix BeginUninstall uses.
        if (!source.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase) || !Path.GetFileName(source).StartsWith("Mashroo-remove-", StringComparison.Ordinal)) return 2;
        // Waits up to 30 seconds for the parent and returns 3 if it is still running;
        // GetProcessById throws ArgumentException when the process has already exited, which is
        // treated as gone.
        try { using (Process original = Process.GetProcessById(parent)) if (!original.WaitForExit(30000)) return 3; }
        catch (ArgumentException) { }
        Product.RequireOwnedInstallation();
        string directory = Product.InstallDirectory;
        // Returns 4 when the install folder itself is a link.
        if ((File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0) return 4;
        string target = Path.Combine(directory, "Mashroo.exe");
        Product.RemoveOwnedShortcut(Product.DesktopShortcut, target);
        Product.RemoveOwnedShortcut(Product.StartMenuShortcut, target);
        // The Start menu folder is deleted only when empty, non-recursively, so other entries keep
        // it alive.
        if (Directory.Exists(Product.StartMenuDirectory) && Directory.GetFileSystemEntries(Product.StartMenuDirectory).Length == 0) Directory.Delete(Product.StartMenuDirectory, false);
        // The marker is last in the list, so if an earlier delete fails the marker stays and
        // removal can be run again.
        string[] managedFiles = { "Mashroo.exe", "app.ico", "Readme-Arabic.txt", "Mashroo-Setup.exe", Product.MarkerName };
        foreach (string name in managedFiles)
        {
            string path = Path.Combine(directory, name);
            CheckWritableFile(path);
            if (File.Exists(path)) File.Delete(path);
        }
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Product.RegistryPath))
            if (key != null && Product.SamePath((string)key.GetValue("InstallLocation", ""), directory)) Registry.CurrentUser.DeleteSubKeyTree(Product.RegistryPath, false);
        // Non-recursive and only when empty, so files the user added to the folder are kept along
        // with the folder.
        if (Directory.GetFileSystemEntries(directory).Length == 0) Directory.Delete(directory, false);
        Show("تمت إزالة مشروع من هذا المستخدم.", false);
        return 0;
    }
}

/// <summary>
/// Builds the right-to-left install dialog in fixed pixel positions, gathers the three options and
/// hands them to Setup.Install.
/// </summary>
internal sealed class SetupForm : Form
{
    private readonly CheckBox desktop, startMenu, launch;
    private readonly Button install;
    private readonly Label status;
    private readonly Color teal = Color.FromArgb(18, 134, 115);
    public SetupForm()
    {
        // Dpi auto-scaling enlarges the fixed layout on high-DPI displays.
        Text = "تثبيت مشروع"; ClientSize = new Size(620, 545); AutoScaleMode = AutoScaleMode.Dpi; Font = new Font("Segoe UI", 10);
        FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; StartPosition = FormStartPosition.CenterScreen;
        // With RightToLeftLayout the form mirrors coordinates, so the x offsets below are measured
        // from the right edge.
        BackColor = Color.FromArgb(247, 249, 247); RightToLeft = RightToLeft.Yes; RightToLeftLayout = true;
        using (MemoryStream iconStream = new MemoryStream(Product.Resource("app.ico"))) Icon = new Icon(iconStream);
        using (MemoryStream logoStream = new MemoryStream(Product.Resource("logo.png")))
        using (Image png = Image.FromStream(logoStream))
        {
            // The image is copied into a new Bitmap because GDI+ images made from a stream need
            // that stream to stay open, and both the stream and the source image are disposed when
            // this block ends.
            PictureBox logo = new PictureBox { Location = new Point(30, 30), Size = new Size(64, 64), SizeMode = PictureBoxSizeMode.Zoom, Image = new Bitmap(png) };
            Controls.Add(logo);
        }
        AddLabel("مشروع", 110, 14, 460, 64, 22, teal, true);
        AddLabel("البوابة التعليمية على جهازك", 110, 82, 460, 30, 11, Color.FromArgb(97, 115, 110), false);
        AddLabel("تسليم مشاريعك ومتابعة ملاحظات المعلم والدرجات\nفي نافذة مستقلة باستخدام Microsoft Edge.", 30, 123, 560, 62, 12, Color.FromArgb(23, 45, 58), false);
        AddLabel("يتطلب اتصالًا بالإنترنت وMicrosoft Edge.\nيستخدم ملف Edge المعتاد لتسجيل الدخول ورفع الملفات.", 30, 196, 560, 53, 10, Color.FromArgb(97, 115, 110), false);
        desktop = AddCheck("إضافة اختصار إلى سطح المكتب", 266, true);
        startMenu = AddCheck("إضافة اختصار إلى قائمة ابدأ", 302, true);
        launch = AddCheck("فتح مشروع بعد التثبيت", 338, true);
        // The status label is kept in a field because it is reused for the missing-browser notice
        // and for progress and failure text.
        status = AddLabel("التثبيت لهذا المستخدم — دون صلاحيات المسؤول", 30, 389, 560, 27, 9, Color.FromArgb(97, 115, 110), false);
        install = new Button { Text = "تثبيت مشروع", Location = new Point(30, 446), Size = new Size(350, 49), FlatStyle = FlatStyle.Flat, BackColor = teal, ForeColor = Color.White, Font = new Font("Segoe UI", 11, FontStyle.Bold), Cursor = Cursors.Hand };
        install.FlatAppearance.BorderSize = 0; install.Click += InstallClick; Controls.Add(install);
        Button cancel = new Button { Text = "إلغاء", Location = new Point(396, 446), Size = new Size(194, 49), FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = Color.FromArgb(23, 45, 58), DialogResult = DialogResult.Cancel };
        // Cancel closes the dialog through its Click handler, since Main shows it with
        // Application.Run and not modally, and Escape clicks it; Enter triggers install through
        // AcceptButton.
        cancel.Click += delegate { Close(); };
        cancel.FlatAppearance.BorderColor = Color.FromArgb(220, 230, 225); Controls.Add(cancel); CancelButton = cancel; AcceptButton = install;
        AddLabel("welvidex  •  الإصدار 1.0.0", 30, 508, 560, 21, 8, Color.FromArgb(117, 130, 138), false);
        // Without the browser the install button stays disabled; Install repeats the same check in
        // case the browser is removed while the dialog is open.
        if (Product.FindEdge() == null) { status.Text = "Microsoft Edge غير موجود. ثبّته أولًا ثم أعد المحاولة."; status.ForeColor = Color.Firebrick; install.Enabled = false; }
    }
    private Label AddLabel(string text, int x, int y, int width, int height, float size, Color color, bool bold)
    {
        Label label = new Label { Text = text, Location = new Point(x, y), Size = new Size(width, height), TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Segoe UI", size, bold ? FontStyle.Bold : FontStyle.Regular), ForeColor = color };
        Controls.Add(label); return label;
    }
    private CheckBox AddCheck(string text, int y, bool selected)
    {
        CheckBox box = new CheckBox { Text = text, Checked = selected, Location = new Point(30, y), Size = new Size(560, 30), ForeColor = Color.FromArgb(23, 45, 58), Cursor = Cursors.Hand };
        Controls.Add(box); return box;
    }
    private void InstallClick(object sender, EventArgs args)
    {
        // The button is disabled while installing so a second click cannot start an overlapping
        // install.
        install.Enabled = false; UseWaitCursor = true; status.Text = "جارٍ تثبيت مشروع...";
        try
        {
            Setup.Install(desktop.Checked, startMenu.Checked);
            if (launch.Checked) Product.Launch();
            Setup.Show("تم تثبيت مشروع بنجاح.\nيمكنك فتحه من الاختصارات التي اخترتها.", false);
            Close();
        }
        catch (Exception ex)
        {
            // On any failure the message is shown and the button re-enabled so the user can change
            // the options and try again.
            Setup.Show(ex.Message, true); status.Text = "تعذر إكمال التثبيت. يمكنك المحاولة مجددًا."; install.Enabled = true;
        }
        finally { UseWaitCursor = false; }
    }
}
