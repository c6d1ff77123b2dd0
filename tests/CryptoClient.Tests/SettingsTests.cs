/*
 * Tests the settings dialog and the Settings class against the current user's registry key.
 * Restoring wraps each test: it snapshots the shared instance's public fields and copies the
 * registry key aside, then puts both back. Changes are made through controls found by name, as a
 * user would make them. FreshLoad reads the saved key into a new instance through the non-public
 * Read, which proves the values were written. Other tests check that Cancel keeps old values, that
 * the connection dialog clears login fields for types that don't use them, and that TSA rows with
 * empty or repeated names are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CryptoClient.MainForm;
using CryptoClient.Properties;
using Microsoft.Win32;
using Routines20.SystemEx;
using Xunit;

namespace CryptoClient.Tests
{
  public class SettingsTests
  {
    /// <summary>
    /// The key is under HKEY_CURRENT_USER; a sibling with ".Tests" appended holds the saved copy
    /// during a test.
    /// </summary>
    const string KeyName = @"Software\CryptoClient";

    /// <summary>
    /// Runs body on the UI thread, then puts the user's settings back: the registry key (copied aside before) and
    /// the fields of the shared instance.
    /// </summary>
    static void Restoring(Action<Settings> body)
    {
      Ui.Run(() =>
      {
        // Load returns the shared instance, so changes made through the dialog are seen through s.
        Settings s = Settings.Load();
        FieldInfo[] fields = typeof(Settings).GetFields(BindingFlags.Instance | BindingFlags.Public);
        // Certificate collections are copied, because the restore clears and refills the live
        // collection; saving the same object would empty the saved copy too.
        object[] values = fields.Select(f => f.GetValue(s) is X509Certificate2Collection c ? new X509Certificate2Collection(c) : f.GetValue(s)).ToArray();
        bool existed;
        // Decides whether the saved copy is moved back afterwards or the key is only deleted.
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
          existed = key != null;
        if (existed)
          RegistryEx.CopyKey(Registry.CurrentUser, KeyName, Registry.CurrentUser, KeyName + ".Tests");
        try
        {
          body(s);
        }
        finally
        {
          // Collections are refilled in place, so the field keeps its own collection object; other
          // fields get their saved value back.
          for (int i = 0; i < fields.Length; i++)
            if (values[i] is X509Certificate2Collection saved)
            {
              ((X509Certificate2Collection)fields[i].GetValue(s)).Clear();
              ((X509Certificate2Collection)fields[i].GetValue(s)).AddRange(saved);
            }
            else
              fields[i].SetValue(s, values[i]);
          // Removes whatever the test wrote; false means no error when the key is absent.
          Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
          if (existed)
            RegistryEx.MoveKey(Registry.CurrentUser, KeyName + ".Tests", Registry.CurrentUser, KeyName);
        }
      });
    }

    /// <summary>
    /// A new instance read from the registry the way Settings.Load reads the shared one on its first call.
    /// </summary>
    static Settings FreshLoad()
    {
      Settings fresh = new Settings();
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
        typeof(Settings).GetMethod("Read", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fresh, new object[] { key });
      return fresh;
    }

    /// <summary>
    /// Opens the settings dialog from the Help tile and hands it to use (which closes it with OK or Cancel).
    /// </summary>
    static void InSettingsDialog(Action<SettingsForm> use)
    {
      MainForm.Form main = new MainForm.Form();
      main.Show();
      Ui.Modal<SettingsForm>(() => Ui.Click(Ui.Find<Item>(main, "Settings")), form =>
      {
        TabControl tabs = Ui.Find<TabControl>(form, "tabControl");
        // The TSA tab is selected so that its grid is on the visible page when the tests edit it.
        tabs.SelectedTab = tabs.TabPages["tabPage_TSA"];
        use(form);
      });
      main.Close();
    }

    static DataGridView TsaGrid(SettingsForm form)
    {
      return Ui.Find<DataGridView>(Ui.Find<TSA_View>(form, "tsa_View"), "dataGridView");
    }

    /// <summary>
    /// Types text into a cell as the user does: the cell becomes current, its editor gets the text.
    /// </summary>
    static void Type(DataGridView grid, DataGridViewCell cell, string text)
    {
      grid.CurrentCell = cell;
      // BeginEdit creates the editing control. The typed text stays pending until EndEdit or until
      // the current cell moves, and that is when the grid checks it.
      grid.BeginEdit(false);
      grid.EditingControl.Text = text;
    }

    static void ClickCell(DataGridView grid, DataGridViewCell cell)
    {
      // The protected OnCellContentClick is called by reflection, raising CellContentClick as a
      // click on the cell's content would.
      typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(grid, new object[] { new DataGridViewCellEventArgs(cell.ColumnIndex, cell.RowIndex) });
    }

    [Fact]
    public void ValuesSetInTheDialogAreSavedAndReadBackByAFreshLoad()
    {
      // Imported with its private key, and removed in the outer finally even if Restoring throws.
      X509Certificate2 signer = TestCertificates.ImportWithKey(TestCertificates.Make("Settings Signer"));
      try
      {
      Restoring(s =>
      {
        // Flipped so that the saved value differs from the stored one.
        bool greeting = !s.ShowGreetingSign;
        InSettingsDialog(form =>
        {
          Ui.Find<CheckBox>(form, "checkBox_Greeting2").Checked = greeting;
          Ui.Find<ChooseCertificate>(form, "chooseCertificate2").Certificates = new X509Certificate2Collection(signer);
          // The index is taken from the enum value EveryWeek.
          Ui.Find<ComboBox>(form, "comboBox_AutoUpdate").SelectedIndex = (int)Settings.AutoUpdateMode.EveryWeek;

          DataGridView grid = TsaGrid(form);
          Ui.Click(Ui.Find<Button>(form, "button_Add"));
          // Add appends the new row last.
          DataGridViewRow row = grid.Rows[grid.Rows.Count - 1];
          Type(grid, row.Cells["Column_Name"], "Служба Штампов");
          Type(grid, row.Cells["Column_Address"], "http://127.0.0.1:8318/tsp");
          // Commits the address still in the editor.
          grid.EndEdit();
          // The row's settings cell opens the connection dialog, where CertReq is turned off and
          // kept with OK.
          Ui.Modal<ConnectionSettingsUI>(() => ClickCell(grid, row.Cells["Column_Settings"]), connection =>
          {
            Ui.Find<CheckBox>(connection, "checkBox_CertReq").Checked = false;
            Ui.Click(Ui.Find<Button>(connection, "button_OK"));
          });

          Ui.Click(Ui.Find<Button>(form, "button_OK"));
        });

        // A new instance sees only what reached the registry, so the shared instance can't hide an
        // unsaved value.
        Settings fresh = FreshLoad();
        Assert.Equal(greeting, fresh.ShowGreetingSign);
        // Read back as the store's copy, with its private key, so it can sign.
        X509Certificate2 read = (X509Certificate2)Assert.Single(fresh.DefaultCertificatesSign);
        Assert.Equal(signer.Thumbprint, read.Thumbprint);
        Assert.True(read.HasPrivateKey);
        Assert.Equal(Settings.AutoUpdateMode.EveryWeek, fresh.AutoUpdate);
        ConnectionSettings tsa = fresh.TSA["Служба Штампов"];
        Assert.Equal("http://127.0.0.1:8318/tsp", tsa.Uri);
        Assert.False(tsa.CertReq);
        // UseNonce wasn't changed in the dialog, and it reads back true.
        Assert.True(tsa.UseNonce);
      });
      }
      finally
      {
        TestCertificates.Remove(StoreName.My, signer);
      }
    }

    [Fact]
    public void ConnectionDialogKeepsLoginOnlyForTypesThatNeedIt()
    {
      ConnectionSettings basic = new ConnectionSettings("http://127.0.0.1/cades")
        { AuthType = ConnectionSettings.AuthTypes.CADES_AUTH_BASIC, Username = "user", Password = "secret" };
      Ui.Run(() =>
      {
        // basic starts with BASIC authentication, a username and a password.
        Ui.Modal<ConnectionSettingsUI>(() => new ConnectionSettingsUI(false, false, basic).ShowDialog(), dialog =>
        {
          ComboBox tsp = Ui.Find<ComboBox>(dialog, "comboBox_Tsp_AuthType"), proxy = Ui.Find<ComboBox>(dialog, "comboBox_Proxy_AuthType");
          tsp.SelectedItem = EnumRoutines.GetVariantDescription(ConnectionSettings.AuthTypes.CADES_AUTH_DIGEST);
          Assert.True(Ui.Find<TextBox>(dialog, "textBox_Tsp_Username").Enabled);
          proxy.SelectedItem = EnumRoutines.GetVariantDescription(ConnectionSettings.AuthTypes.CADES_AUTH_NTLM);
          Assert.True(Ui.Find<TextBox>(dialog, "textBox_Proxy_Password").Enabled);

          // With NEGOTIATE for the TSP and OK, the username and password come back empty.
          tsp.SelectedItem = EnumRoutines.GetVariantDescription(ConnectionSettings.AuthTypes.CADES_AUTH_NEGOTIATE);
          Ui.Click(Ui.Find<Button>(dialog, "button_OK"));
          Assert.Equal(ConnectionSettings.AuthTypes.CADES_AUTH_NEGOTIATE, dialog.ConnectionSettings.AuthType);
          Assert.Equal("", dialog.ConnectionSettings.Username);
          Assert.Equal("", dialog.ConnectionSettings.Password);
        });
      });
    }

    [Fact]
    public void CancelKeepsTheOldValues()
    {
      X509Certificate2 recipient = TestCertificates.Make("Settings Recipient").Certificate;
      Restoring(s =>
      {
        // Set before the dialog opens, so row 0 of the grid is A.
        s.TSA = new Dictionary<string, ConnectionSettings> { { "A", new ConnectionSettings("http://127.0.0.1/a") } };
        bool greeting = s.ShowGreetingEncrypt;
        int recipients = s.DefaultCertificatesEncrypt.Count;
        InSettingsDialog(form =>
        {
          Ui.Find<CheckBox>(form, "checkBox_Greeting0").Checked = !greeting;
          Ui.Find<ChooseCertificate>(form, "chooseCertificate0").Certificates = new X509Certificate2Collection(recipient);
          DataGridView grid = TsaGrid(form);
          Type(grid, grid.Rows[0].Cells["Column_Address"], "http://127.0.0.1/b");
          grid.EndEdit();
          // Cancel after changing a checkbox, the recipients and A's address.
          Ui.Click(Ui.Find<Button>(form, "button_Cancel"));
        });
        Assert.Equal(greeting, s.ShowGreetingEncrypt);
        Assert.Equal(recipients, s.DefaultCertificatesEncrypt.Count);
        Assert.Equal("http://127.0.0.1/a", s.TSA["A"].Uri);
      });
    }

    [Fact]
    public void TsaWithAnEmptyOrRepeatedNameIsRefused()
    {
      Restoring(s =>
      {
        s.TSA = new Dictionary<string, ConnectionSettings> { { "A", new ConnectionSettings("http://127.0.0.1/a") } };
        InSettingsDialog(form =>
        {
          DataGridView grid = TsaGrid(form);
          Ui.Click(Ui.Find<Button>(form, "button_Add"));
          // Row 1 is the new row after A.
          DataGridViewRow row = grid.Rows[1];
          Type(grid, row.Cells["Column_Name"], "A");
          // Leaving the name cell with a repeated name shows the Text_TSA_Exists message and keeps
          // the name cell current.
          Assert.Contains(Resources.Text_TSA_Exists, Ui.MessageText(() => grid.CurrentCell = row.Cells["Column_Address"]));
          Assert.Same(row.Cells["Column_Name"], grid.CurrentCell);

          // The editor is still open, and the name is emptied.
          grid.EditingControl.Text = "";
          Type(grid, row.Cells["Column_Address"], "http://127.0.0.1/c");
          grid.EndEdit();
          // Add is refused while the new row's name is empty: the grid still has two rows, and the
          // empty name cell becomes current again.
          Ui.Click(Ui.Find<Button>(form, "button_Add"));
          Assert.Equal(2, grid.Rows.Count);
          Assert.Same(row.Cells["Column_Name"], grid.CurrentCell);
          Ui.Click(Ui.Find<Button>(form, "button_OK"));
        });
        // After OK only A is saved; the nameless row never reaches the settings.
        Assert.Equal(new[] { "A" }, s.TSA.Keys);
      });
    }
  }
}
