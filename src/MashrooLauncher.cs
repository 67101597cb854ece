/*
 * The installed program, Mashroo.exe, that both shortcuts point at: opens Product.Url in Edge's
 * app mode through Product.Launch, and shows a failure's message the way the setup dialog does.
 */
using System;
using System.Windows.Forms;

internal static class Launcher
{
    [STAThread]
    private static int Main()
    {
        try { Product.Launch(); return 0; }
        catch (Exception ex)
        {
            Application.EnableVisualStyles(); Setup.Show(ex.Message, true);
            return 1;
        }
    }
}
