/*
 * Tests the manual update check, the download and the automatic check against an update server
 * started in this process. The static constructor starts the server on a free loopback port,
 * serving a folder with a small update.exe. Each test calls Serve to write the version the server
 * reports and to point SoftwareUpdateService's private updateURL at the server or at another URL.
 * Field reads the dialog's private controls by reflection, and WithUpdateDialog runs each check on
 * the UI thread. The folder and the URL are shared by all tests, so each test sets them again
 * through Serve before it runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Update;
using Xunit;

namespace CryptoClient.Tests
{
  public class UpdateTests
  {
    /// <summary>
    /// A fixed folder in the temp path, shared by every test of the class.
    /// </summary>
    static readonly string folder = Path.Combine(Path.GetTempPath(), "CryptoClient.UpdateTests");
    static readonly string serverUrl;

    static UpdateTests()
    {
      // The stand-in update server, in this process, serving a folder whose version the tests set.
      Directory.CreateDirectory(folder);
      // Three bytes that the server offers as the update file.
      File.WriteAllBytes(Path.Combine(folder, "update.exe"), new byte[] { 1, 2, 3 });
      // A listener bound to port 0 gets a free port from the system; the port is read and then
      // released so the server can take it.
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      serverUrl = "http://127.0.0.1:" + port + "/TORDALOR.Update.Services/UpdateService/";
      // The server runs on a background thread, so it does not keep the test process alive; the
      // half-second sleep gives it time to start listening before the first request.
      new Thread(() => UpdateServer.Program.Main(new[] { port.ToString(), folder })) { IsBackground = true }.Start();
      Thread.Sleep(500);
    }

    static void Serve(string version, string url = null)
    {
      File.WriteAllText(Path.Combine(folder, "version.txt"), version);
      // updateURL is a private static field, set by reflection; a null url means the in-process
      // server.
      typeof(SoftwareUpdateService).GetField("updateURL", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, url ?? serverUrl);
    }

    static T Field<T>(object owner, string name)
    {
      // Reads a private instance field declared on the owner's own type, such as a designer
      // control; a wrong name gives a null FieldInfo and the call throws.
      return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    /// <summary>
    /// The dialog as Help, Update creates it (manual mode), shown without a modal loop so that the
    /// service's answers, posted back to this thread, are handled while the test waits.
    /// </summary>
    static void WithUpdateDialog(Action<UpdateDialog> check)
    {
      Ui.Run(() =>
      {
        UpdateDialog dialog = new UpdateDialog(null);
        dialog.Show();
        try
        {
          check(dialog);
        }
        finally
        {
          // The dialog is disposed even when check throws.
          dialog.Dispose();
        }
      });
    }

    [Fact]
    public void CheckNowShowsTheNewerVersion()
    {
      Serve("9.9.9.9");
      WithUpdateDialog(dialog =>
      {
        // Check starts the service call; the update panel becomes visible once its answer is
        // handled on this thread.
        Ui.Click(Field<Button>(dialog, "button_Check"));
        Ui.WaitFor(() => Field<Panel>(dialog, "panel_Update").Visible);
        Assert.Equal("9.9.9.9", Field<Label>(dialog, "label_NewVersionNumber").Text);
        Assert.Equal(SoftwareUpdateService.ApplicationVersion.ToString(), Field<Label>(dialog, "label_CurrentVersionNumber").Text);
      });
    }

    [Fact]
    public void NoUpdateWhenTheServerVersionIsNotNewer()
    {
      // The server reports exactly the running version, which must give the no-updates text and
      // keep the update panel hidden.
      Serve(SoftwareUpdateService.ApplicationVersion.ToString());
      WithUpdateDialog(dialog =>
      {
        Ui.Click(Field<Button>(dialog, "button_Check"));
        Ui.WaitFor(() => Field<Label>(dialog, "label_Checking").Text == Resources.Text_NoUpdates);
        Assert.False(Field<Panel>(dialog, "panel_Update").Visible);
      });
    }

    [Fact]
    public void CheckErrorWhenNoServerAnswers()
    {
      // This URL is not the in-process server's, so the check gets no answer and must end in the
      // error message box.
      Serve("9.9.9.9", "http://127.0.0.1:9/TORDALOR.Update.Services/UpdateService/");
      WithUpdateDialog(dialog =>
      {
        string message = Ui.MessageText(() =>
        {
          Ui.Click(Field<Button>(dialog, "button_Check"));
          Ui.WaitFor(() => Field<Panel>(dialog, "panel_LastCheck").Visible);
        });
        // Only the text before the first placeholder of the error format is compared, because the
        // rest is filled in at run time.
        Assert.StartsWith(Resources.Text_CheckUpdateError.Substring(0, Resources.Text_CheckUpdateError.IndexOf('{')), message);
      });
    }

    [Fact]
    public void DownloadedFileThatIsNoInstallerIsRefusedAndTheDialogStaysUsable()
    {
      // The served file becomes update.msi for this test only; the finally block renames it back
      // for the others.
      File.Move(Path.Combine(folder, "update.exe"), Path.Combine(folder, "update.msi"));
      try
      {
        Serve("9.9.9.9");
        WithUpdateDialog(dialog =>
        {
          Ui.Click(Field<Button>(dialog, "button_Check"));
          Ui.WaitFor(() => Field<Panel>(dialog, "panel_Update").Visible);
          string message = Ui.MessageText(() =>
          {
            Ui.Click(Field<Button>(dialog, "button_Update"));
            // The Update button is enabled again once the failed install has been handled.
            Ui.WaitFor(() => Field<Button>(dialog, "button_Update").Enabled);
          });
          Assert.StartsWith(Resources.Text_InstallUpdateError.Substring(0, Resources.Text_InstallUpdateError.IndexOf('{')), message);
          Assert.False(dialog.Updating);
        });
      }
      finally
      {
        File.Move(Path.Combine(folder, "update.msi"), Path.Combine(folder, "update.exe"));
      }
    }

    [Fact]
    public void AutomaticCheckRunsOnlyWhenDue()
    {
      Serve("9.9.9.9");
      Settings settings = Settings.Load();
      Settings.AutoUpdateMode mode = settings.AutoUpdate;
      DateTime last = settings.LastUpdateCheck;
      // CheckForUpdates is a private static method of CryptoClient.Program, found by reflection;
      // it returns false when no check is due.
      MethodInfo check = typeof(Settings).Assembly.GetType("CryptoClient.Program").GetMethod("CheckForUpdates", BindingFlags.Static | BindingFlags.NonPublic);
      try
      {
        settings.AutoUpdate = Settings.AutoUpdateMode.EveryWeek;
        // In weekly mode, six days since the last check is not yet due, so the call returns false
        // and no dialog opens.
        settings.LastUpdateCheck = DateTime.Now.AddDays(-6);
        Ui.Run(() => Assert.False((bool)check.Invoke(null, null)));

        // Eight days is due, so the call opens the update dialog modally with the served version.
        settings.LastUpdateCheck = DateTime.Now.AddDays(-8);
        Ui.Run(() => Ui.Modal<UpdateDialog>(() => check.Invoke(null, null),
          dialog => Assert.Equal("9.9.9.9", Field<Label>(dialog, "label_NewVersionNumber").Text)));
      }
      finally
      {
        // The user's real settings are restored and saved whatever the outcome.
        settings.AutoUpdate = mode;
        settings.LastUpdateCheck = last;
        Settings.Save();
      }
    }
  }
}
