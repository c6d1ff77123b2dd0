using System;
using System.IO;
using System.Windows.Forms;

namespace CryptoClient
{
  static class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MainForm.Form());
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
