/*
 * Static helpers used across the UI: URL checking that shows an error message box, path and
 * extension helpers, mapping between enums and their descriptions, TimeSpan formatting, HRESULT
 * checks, and cursor and mouse control.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CryptoClient
{
  /// <summary>
  /// Проверка адресов служб.
  /// </summary>
  public static class NetRoutines
  {
    public static bool IsUriValid(string Text, out string Uri)
    {
      return IsUriValid(Text, out Uri, false);
    }

    /// <summary>
    /// Проверяет адрес http(s); при успехе Uri получает нормализованный адрес, иначе показывается сообщение.
    /// AllowEmpty разрешает пустой адрес.
    /// </summary>
    public static bool IsUriValid(string Text, out string Uri, bool AllowEmpty)
    {
      Uri = (Text ?? "").Trim();
      if (Uri.Length == 0 && AllowEmpty)
        return true;
      Uri result;
      if (System.Uri.TryCreate(Uri, UriKind.Absolute, out result) && (result.Scheme == System.Uri.UriSchemeHttp || result.Scheme == System.Uri.UriSchemeHttps))
      {
        Uri = result.AbsoluteUri;
        return true;
      }
      MessageBox.Show(String.Format("Неверный адрес: \"{0}\".", Uri), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
      return false;
    }
  }

  public static class FileRoutines
  {
    /// <summary>
    /// Папка файла (с завершающим разделителем).
    /// </summary>
    public static string GetFilePath(string Path)
    {
      string dir = System.IO.Path.GetDirectoryName(Path);
      // Examples: C:\dir\a.txt gives C:\dir\. A bare a.txt has no directory, so the input is
      // returned unchanged. A root C:\ yields null and is also returned as is.
      return String.IsNullOrEmpty(dir) ? Path : dir + System.IO.Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Returns false when GetExtension throws ArgumentException, leaving Extension as it was. A
    /// name without an extension yields an empty string.
    /// </summary>
    public static bool GetFileExtension(string Path, ref string Extension)
    {
      try
      {
        Extension = System.IO.Path.GetExtension(Path);
        return true;
      }
      catch (ArgumentException)
      {
        return false;
      }
    }

    /// <summary>
    /// Диалог оболочки "Открыть с помощью".
    /// </summary>
    public static void OpenWithDialog(string File)
    {
      Process.Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + File);
    }
  }

  public static class EnumRoutines
  {
    public static string GetVariantName(Enum Value)
    {
      return Value.ToString();
    }

    public static string GetVariantDescription(Enum Value)
    {
      // Value must be a named member: for a combined or undefined value GetField returns null and
      // this line throws.
      DescriptionAttribute[] attributes = (DescriptionAttribute[])Value.GetType().GetField(Value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
      return attributes.Length > 0 ? attributes[0].Description : Value.ToString();
    }

    /// <summary>
    /// Описания (или, при UseDescription = false, имена) всех значений перечисления.
    /// </summary>
    public static string[] GetVariantsDescription<T>(bool UseDescription)
    {
      Array values = Enum.GetValues(typeof(T));
      string[] result = new string[values.Length];
      for (int i = 0; i < values.Length; i++)
        result[i] = UseDescription ? GetVariantDescription((Enum)values.GetValue(i)) : values.GetValue(i).ToString();
      return result;
    }

    /// <summary>
    /// Значение по описанию; неизвестное описание дает значение по умолчанию (первое).
    /// </summary>
    public static T GetVariantFromDescription<T>(string Description, bool IgnoreCase)
    {
      foreach (Enum value in Enum.GetValues(typeof(T)))
        if (String.Compare(GetVariantDescription(value), Description, IgnoreCase) == 0)
          return (T)(object)value;
      // default(T) is the member with value zero, for example None for
      // ConnectionSettings.AuthTypes.
      return default(T);
    }
  }

  public static class TimeSpanRoutines
  {
    /// <summary>
    /// Форматирует интервал по шаблону даты, например "HH:mm:ss".
    /// </summary>
    public static string ToString(TimeSpan Value, string Format)
    {
      // Negative spans clamp to zero and whole days are dropped. With "HH:mm:ss", 25 hours gives
      // "01:00:00" and -5 seconds gives "00:00:00".
      return new DateTime(Math.Max(0, Value.Ticks) % TimeSpan.TicksPerDay).ToString(Format);
    }
  }

  public static class SystemRoutines
  {
    public static void ThrowIfFailed(int HResult)
    {
      // Throws only for a failure (negative) HRESULT; zero and positive codes return normally.
      Marshal.ThrowExceptionForHR(HResult);
    }
  }

  public static class MouseRoutines
  {
    /// <summary>
    /// Курсор ожидания на время блока using.
    /// </summary>
    public class WaitCursor : IDisposable
    {
      public WaitCursor()
      {
        Cursor.Current = Cursors.WaitCursor;
      }

      public void Dispose()
      {
        // Always resets to Default rather than to the cursor that was current before the block.
        Cursor.Current = Cursors.Default;
      }
    }

    public static class HourGlass
    {
      public static bool Enabled
      {
        set { Application.UseWaitCursor = value; }
      }
    }

    [DllImport("user32.dll")]
    static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);

    public static void MouseClick(Point Point)
    {
      // The cursor is moved first, so it stays moved even when the calls below are skipped because
      // user32 or its entry point is unavailable.
      SetCursorPosition(Point);
      try
      {
        mouse_event(0x0002, 0, 0, 0, IntPtr.Zero);
        mouse_event(0x0004, 0, 0, 0, IntPtr.Zero);
      }
      catch (DllNotFoundException)
      {
      }
      catch (EntryPointNotFoundException)
      {
      }
    }

    public static void SetCursorPosition(Point Point)
    {
      Cursor.Position = Point;
    }
  }
}
