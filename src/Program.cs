/*
 * Starts the installer: narrows where native DLLs are loaded from, allows one running instance
 * machine-wide, reads optional --server= and --lang= arguments, checks the server address, then
 * runs the setup window around an engine bound to that address. Exit code 2 means another instance
 * holds the mutex, 3 means a rejected address, and 0 is returned once the window closes.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Ixdavo.Setup
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Any exception here, such as the export being absent, is swallowed so setup still
            // starts with the default search order.
            try
            {
                // Only search System32 for native dependencies. This avoids
                // DLL hijacking from user-writable download folders.
                SetDefaultDllDirectories(LoadLibrarySearchSystem32);
            }
            catch { }

            ServicePointManager.Expect100Continue = false;

            // The Global prefix makes the mutex visible across sessions; owned comes back false
            // when another process already holds it.
            using (var single = new Mutex(true, @"Global\Ixdavo.Setup", out bool owned))
            {
                if (!owned) return 2;

                // Substring(9) drops the nine-character prefix, so --server=abc yields abc;
                // without the argument the built-in address is used.
                var url = args.FirstOrDefault(a => a.StartsWith("--server=", StringComparison.OrdinalIgnoreCase))?.Substring(9)
                          ?? SetupEngine.BuiltInServerUrl();

                var lang = Lang.Parse(args.FirstOrDefault(a => a.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase))?.Substring(7));
                if (lang != null) Lang.Code = lang;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                if (!SetupEngine.IsAllowedServer(url))
                {
                    MessageBox.Show(
                        Lang.T("نشانی سرور نصب معتبر نیست: ", "Invalid setup server address: ") + url,
                        Lang.T("نصب پدیدبان", "Ixdavo Setup"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, Lang.BoxOptions);
                    return 3;
                }

                Application.Run(new SetupForm(new SetupEngine(url)));
                return 0;
            }
        }
        private const int LoadLibrarySearchSystem32 = 0x00000800;
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetDefaultDllDirectories(int directoryFlags);
    }
}
