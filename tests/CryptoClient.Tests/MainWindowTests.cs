/*
 * Checks the main window's left panel and About box on the UI thread. ClickLink finds an item
 * inside LeftPanel and clicks its LinkLabel_Command. The first test follows which of the three
 * sections is visible as the links are clicked, and expects Exit to dispose the form. The About
 * test compares the dialog's labels with the assembly's product and file-version attributes.
 */
using System.Reflection;
using System.Windows.Forms;
using CryptoClient.MainForm;
using Xunit;

namespace CryptoClient.Tests
{
  public class MainWindowTests
  {
    static void ClickLink(Control parent, string item)
    {
      Ui.Click(Ui.Find<Control>(Ui.Find<Control>(Ui.Find<LeftPanel>(parent, "LeftPanel"), item), "LinkLabel_Command"));
    }

    [Fact]
    public void LeftPanelSwitchesSectionsAndExitCloses()
    {
      Ui.Run(() =>
      {
        MainForm.Form form = new MainForm.Form();
        form.Show();
        Control crypt = Ui.Find<Control>(form, "Section_Crypt"), sign = Ui.Find<Control>(form, "Section_Sign"), help = Ui.Find<Control>(form, "Section_Help");
        // Crypt is the section shown at start.
        Assert.True(crypt.Visible && !sign.Visible && !help.Visible);

        ClickLink(form, "Sign");
        Assert.True(!crypt.Visible && sign.Visible && !help.Visible);
        // CoSign is found inside the Sign section.
        Assert.NotNull(Ui.Find<Item>(sign, "CoSign"));

        ClickLink(form, "Help");
        Assert.True(!crypt.Visible && !sign.Visible && help.Visible);

        ClickLink(form, "Crypt");
        Assert.True(crypt.Visible && !sign.Visible && !help.Visible);

        ClickLink(form, "Exit");
        // Exit closes the window, which disposes it.
        Assert.True(form.IsDisposed);
      });
    }

    [Fact]
    public void AboutShowsProductAndVersion()
    {
      Ui.Run(() =>
      {
        MainForm.Form form = new MainForm.Form();
        form.Show();
        Ui.Modal<About>(() => Ui.Click(Ui.Find<Item>(form, "About")), about =>
        {
          Assembly assembly = typeof(About).Assembly;
          Assert.Equal(assembly.GetCustomAttribute<AssemblyProductAttribute>().Product, Ui.Find<Label>(about, "label_AssemblyProduct").Text);
          Assert.Equal(assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version, Ui.Find<Label>(about, "label_AssemblyFileVersion").Text);
        });
        form.Close();
      });
    }
  }
}
