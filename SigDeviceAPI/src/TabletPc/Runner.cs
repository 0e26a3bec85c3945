using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanguageExt;
using NLog;
using static LanguageExt.Prelude;

namespace TabletPc
{
  /// <summary>
  /// Runs a SignatureRectangleForm on its own STA thread with a message loop and queues its pen
  /// reports for StartPolling.
  /// </summary>
  internal class Runner
  {
    static readonly Logger logger = LogManager.GetCurrentClassLogger();

    internal const int PRESSURE_MIN = 0;

    /// <summary>
    /// Pressures are a byte below 255, the value pad frames reject.
    /// </summary>
    internal static readonly int MaxPressure = 254;

    internal static class BioDataIndex
    {
      internal const int Pressure = 7;
    }

    internal SignatureRectangleForm? Form;
    Thread thread = null!;
    readonly BlockingCollection<TabletPenArgs> reports = new BlockingCollection<TabletPenArgs>();

    /// <summary>
    /// column and row are inside the client area of the window with the given handle, or on the
    /// screen when there is none. None when the digitizer mask names no input. The form is made
    /// on its own thread, so the caller's thread gets no WinForms synchronization context.
    /// </summary>
    internal static Option<Runner> Run(Digitizer digitizer, int column, int row, int width, int height, IntPtr handle)
    {
      if (digitizer == Digitizer.None)
        return None;
      var location = new Point(column, row);
      var window = handle == IntPtr.Zero ? null : Control.FromHandle(handle);
      if (window != null)
        location = window.PointToScreen(location);

      var runner = new Runner();
      var shown = new ManualResetEventSlim();
      runner.thread = new Thread(() =>
      {
        try
        {
          var form = new SignatureRectangleForm(new Rectangle(location, new Size(width, height)));
          form.TabletPcPenEventsReceived += (_, e) => runner.reports.Add(e);
          form.Shown += delegate { shown.Set(); };
          runner.Form = form;
          Application.Run(form);
          // Under Mono the closed window stays on screen until its X request queue is flushed.
          Application.DoEvents();
        }
        catch (Exception e)
        {
          logger.Error(e);
        }
        finally
        {
          shown.Set();
        }
      }) { IsBackground = true, Name = "TabletPc" };
      runner.thread.SetApartmentState(ApartmentState.STA);
      runner.thread.Start();
      shown.Wait();
      return runner.Form is { IsDisposed: false } ? Some(runner) : None;
    }

    /// <summary>
    /// Hands every pen report to onReport on a pool thread until the token is cancelled or Exit.
    /// </summary>
    internal Task StartPolling(CancellationToken token, Action<TabletPenArgs> onReport) =>
      Task.Run(() =>
      {
        try
        {
          foreach (var report in reports.GetConsumingEnumerable(token))
            try
            {
              onReport(report);
            }
            catch (Exception e)
            {
              logger.Error(e);
            }
        }
        catch (OperationCanceledException)
        {
        }
      });

    internal static void Exit(Runner runner)
    {
      var form = runner.Form!;
      if (runner.thread == Thread.CurrentThread)
        form.Close();
      else
      {
        if (form.IsHandleCreated)
          form.BeginInvoke(new Action(form.Close));
        runner.thread.Join();
      }
      runner.reports.CompleteAdding();
    }
  }
}
