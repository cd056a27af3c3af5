/*
 * Checks the URL, mirror and language rules directly. It then runs the engine and the form against
 * a Python stub server, which is started per test and killed on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Ixdavo.Setup;
using Xunit;

public sealed class SetupTests : IDisposable
{
    private Process server;

    /// <summary>
    /// Writes a random 16-byte package; the stub's first output line becomes the server URL.
    /// </summary>
    private string Serve()
    {
        File.WriteAllBytes("package.bin", Guid.NewGuid().ToByteArray());
        server = Process.Start(new ProcessStartInfo("python3", "../../../../stubs/setup-server package.bin 0 1.2.3 Notes http://127.0.0.1:1/") { UseShellExecute = false, RedirectStandardOutput = true });
        return server.StandardOutput.ReadLine();
    }

    public void Dispose() => server?.Kill();

    [Fact]
    public void ServerAddressMirrorsAndLanguageRules()
    {
        Assert.False(SetupEngine.IsAllowedServer("setup"));
        Assert.False(SetupEngine.IsAllowedServer("ftp://example/"));
        Assert.True(SetupEngine.IsAllowedServer("http://127.0.0.1/"));
        // With an empty Downloads list, the single Download URL is expected to be used.
        Assert.Equal(new[] { "http://a/p" }, new StartResponse { Downloads = new string[0], Download = "http://a/p" }.DownloadUrls());
        Assert.Equal("en", Lang.Parse("EN"));
        Assert.Null(Lang.Parse("de"));
    }

    [Fact]
    public void EngineDownloadsTheVerifiedPackageOrFails()
    {
        var engine = new SetupEngine(Serve());
        var reply = engine.Start();
        Assert.Equal(File.ReadAllBytes("package.bin"), File.ReadAllBytes(engine.Download(reply, engine.ReadManifest(reply))));
        // A hash of "0" never matches, so every URL fails and the error kind is Download.
        Assert.Equal(SetupErrorKind.Download, Assert.Throws<SetupException>(() => engine.Download(reply, new Manifest { Sha256 = "0" })).Kind);

        // Without the package file, the stub is expected to answer Start with the error "No
        // package to offer.".
        File.Delete("package.bin");
        var e = Assert.Throws<SetupException>(() => engine.Start());
        Assert.Equal(SetupErrorKind.Server, e.Kind);
        Assert.Equal("No package to offer.", e.Message);
    }

    [Fact]
    public void WindowShowsTheServedVersion()
    {
        var form = new SetupForm(new SetupEngine(Serve()));
        var label = (Label)form.Controls[0];
        form.Show();
        // The Shown handler is async and its continuations run on the UI thread, so messages are
        // pumped for up to 30 seconds until the version appears.
        for (var until = DateTime.Now.AddSeconds(30); !label.Text.Contains("1.2.3") && DateTime.Now < until;)
            Application.DoEvents();
        Assert.Contains("1.2.3", label.Text);
    }
}
