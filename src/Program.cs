using System;
using System.IO;
using System.Windows.Forms;
using CryptoClient.Update;
using CryptoClient.UpdateService;

namespace CryptoClient
{
  static class Program
  {
    /// <summary>
    /// Запуск программы. С ключом -e и списком файлов (так программу перезапускает мастер подписи)
    /// открывается мастер шифрования с этими файлами.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      if (CheckForUpdates())
        return;

      if (args.Length > 0 && args[0] == "-e")
      {
        WizardContext<FileData_Encrypt> context = new WizardContext<FileData_Encrypt>();
        for (int i = 1; i < args.Length; i++)
          if (AllowAddFile(args[i]))
            context.Tasks.Add(new FileData_Encrypt(Guid.NewGuid(), Path.GetFullPath(args[i]), new FileInfo(args[i]).Length, null));

        FileData_Encrypt.Initialize(Settings.Load().Base64Encrypt, Settings.Load().DefaultCertificatesEncrypt);
        Application.Run(new Wizard<FileData_Encrypt>(Properties.Resources.WizardConfig_Encrypt, context,
          Settings.Load().ShowGreetingEncrypt ? 0 : 1, true, Properties.Resources.fj_logo));
        FileData_Encrypt.Save(out Settings.Load().Base64Encrypt);
        Settings.Save();
        return;
      }

      Application.Run(new MainForm.Form());
    }

    /// <summary>
    /// Автоматическая проверка обновлений, когда подошел срок по Settings.AutoUpdate. О новой версии
    /// сообщает окно обновления; true, если программа закрывается ради установки обновления.
    /// </summary>
    static bool CheckForUpdates()
    {
      Settings settings = Settings.Load();
      DateTime due;
      switch (settings.AutoUpdate)
      {
        case Settings.AutoUpdateMode.EveryDay: due = settings.LastUpdateCheck.AddDays(1); break;
        case Settings.AutoUpdateMode.EveryWeek: due = settings.LastUpdateCheck.AddDays(7); break;
        case Settings.AutoUpdateMode.EveryMonth: due = settings.LastUpdateCheck.AddMonths(1); break;
        default: return false;
      }
      if (DateTime.Now < due)
        return false;

      UpdateInfo info = SoftwareUpdateService.GetUpdateInfo();
      if (info == null)
        return false;
      if (SoftwareUpdateService.ApplicationVersion >= SoftwareUpdateService.GetSystemVersion(info.Version))
      {
        settings.LastUpdateCheck = DateTime.Now;
        Settings.Save();
        return false;
      }

      UpdateDialog dialog = new UpdateDialog(info);
      dialog.ShowDialog();
      Settings.Save();
      return dialog.Updating;
    }

    /// <summary>
    /// Файлы, которые программа принимает в работу: существующие файлы (не папки).
    /// </summary>
    public static bool AllowAddFile(string FileName)
    {
      return File.Exists(FileName);
    }
  }
}
