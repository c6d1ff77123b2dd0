using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// The tests share the settings singleton, the user's registry and certificate store: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CryptoClient.Tests
{
  /// <summary>
  /// Runs WinForms code of the tests on one long-lived STA thread, and drives controls as a user would.
  /// </summary>
  static class Ui
  {
    static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

    static Ui()
    {
      Thread thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); });
      thread.SetApartmentState(ApartmentState.STA);
      thread.IsBackground = true;
      thread.Start();
    }

    public static void Run(Action action)
    {
      Exception error = null;
      using (ManualResetEventSlim done = new ManualResetEventSlim())
      {
        queue.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
        if (!done.Wait(TimeSpan.FromMinutes(2)))
          throw new TimeoutException();
      }
      if (error != null)
        throw new TargetInvocationException(error);
    }

    /// <summary>
    /// Raises Click on a control, as a mouse click does.
    /// </summary>
    public static void Click(Control control)
    {
      typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// Pumps the message loop until the condition holds (work on other threads posts back to this one).
    /// </summary>
    public static void WaitFor(Func<bool> condition)
    {
      DateTime end = DateTime.Now.AddSeconds(60);
      while (!condition())
      {
        if (DateTime.Now > end)
          throw new TimeoutException();
        Application.DoEvents();
        Thread.Sleep(20);
      }
    }

    public static T Find<T>(Control parent, string name) where T : Control
    {
      return (T)parent.Controls.Find(name, true).First();
    }

    /// <summary>
    /// Text of the message box that open shows (closed at once).
    /// </summary>
    public static string MessageText(Action open)
    {
      string text = null;
      // Mono's message box draws its text itself and keeps it in a private field.
      Modal<Form>(open, box => text = string.Join("\n", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
        .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box))));
      return text;
    }

    /// <summary>
    /// Runs open (which shows a modal form of type T), hands the form to check once it is shown, then closes it.
    /// </summary>
    public static void Modal<T>(Action open, Action<T> check) where T : Form
    {
      Exception error = null;
      bool seen = false;
      Form[] before = Application.OpenForms.Cast<Form>().ToArray();
      System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
      timer.Tick += delegate
      {
        T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !before.Contains(f));
        if (form == null) return;
        timer.Stop();
        seen = true;
        try { check(form); } catch (Exception e) { error = e; }
        form.Close();
      };
      timer.Start();
      open();
      timer.Stop();
      if (error != null) throw new TargetInvocationException(error);
      if (!seen) throw new InvalidOperationException(typeof(T).Name + " was not shown");
    }
  }
}
