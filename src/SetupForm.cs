/*
 * Runs setup in a window: on first show it starts the session and reads the manifest on a worker
 * thread. It then shows version, notes, serial and licence or trial details and enables Install.
 * Install downloads the package, launches it and closes the window. Both handlers go through Step
 * and share the reply and manifest fields.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Ixdavo.Setup
{
    public sealed class SetupForm : Form
    {
        private readonly Label status = new Label { Dock = DockStyle.Fill };
        private readonly Button install = new Button { Dock = DockStyle.Bottom, Enabled = false, Text = Lang.T("نصب", "Install") };
        private StartResponse reply;
        private Manifest manifest;

        public SetupForm(SetupEngine engine)
        {
            Text = Lang.T("نصب پدیدبان", "Ixdavo Setup");
            RightToLeftLayout = Lang.Code == "fa";
            RightToLeft = RightToLeftLayout ? RightToLeft.Yes : RightToLeft.No;
            Controls.Add(status);
            Controls.Add(install);

            Shown += async (s, e) =>
            {
                // reply is assigned inside the worker lambda, so it is set whenever Start
                // succeeds, even if ReadManifest then fails.
                manifest = await Step(Lang.T("در حال اتصال…", "Connecting…"), () => engine.ReadManifest(reply = engine.Start()));
                if (manifest == null) return;
                // Licence details take precedence; trial days show only when there is no licence.
                status.Text = Lang.T("نسخه ", "Version ") + manifest.Version + "\n" + manifest.Notes + "\n\n" + Lang.T("شناسه: ", "Serial: ") + reply.Serial + "\n"
                    + (reply.License != null ? Lang.T("مجوز: ", "Licence: ") + reply.Edition + " (" + reply.Expires + ")"
                    : reply.TrialDaysLeft != null ? Lang.T("روزهای آزمایشی مانده: ", "Trial days left: ") + reply.TrialDaysLeft : "");
                install.Enabled = true;
            };
            install.Click += async (s, e) =>
            {
                var path = await Step(Lang.T("در حال دریافت…", "Downloading…"), () => engine.Download(reply, manifest));
                if (path == null) return;
                Process.Start(path);
                Close();
            };
        }

        /// <summary>
        /// Shows a SetupException to the user and returns default, which is null for the reference
        /// results used here, and callers treat that as failure. Install is re-enabled only once a
        /// manifest exists, so a failed download can be retried. Other exceptions propagate.
        /// </summary>
        private async Task<T> Step<T>(string doing, Func<T> work)
        {
            install.Enabled = false;
            status.Text = doing;
            try
            {
                return await Task.Run(work);
            }
            catch (SetupException e)
            {
                // Trim drops the trailing newline when Tech is null or empty.
                status.Text = (e.Message + "\n" + e.Tech).Trim();
                MessageBox.Show(status.Text, Text, MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, Lang.BoxOptions);
                install.Enabled = manifest != null;
                return default;
            }
        }
    }
}
