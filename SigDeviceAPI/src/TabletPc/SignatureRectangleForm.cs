using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TabletPc
{
  /// <summary>
  /// A borderless form over the signature rectangle. The left button (a pen tip arrives the same
  /// way) is the pen: down starts a new line, moves while down and the release are reported with
  /// the line number; a mouse has no pressure, so a pressed button is MaxPressure and a lifted
  /// one PRESSURE_MIN.
  /// </summary>
  internal class SignatureRectangleForm : Form
  {
    internal event EventHandler<TabletPenArgs>? TabletPcPenEventsReceived;

    readonly Bitmap ink;
    int lineNumber;
    bool penDown;
    Point3 last;

    internal SignatureRectangleForm(Rectangle bounds)
    {
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      TopMost = true;
      StartPosition = FormStartPosition.Manual;
      Bounds = bounds;
      BackColor = Color.White;
      DoubleBuffered = true;
      ink = new Bitmap(bounds.Width, bounds.Height);
    }

    /// <summary>
    /// WinForms has no pen API; a pen shows up as the mouse.
    /// </summary>
    internal static IEnumerable<string> GetDigitizers() =>
      SystemInformation.MousePresent ? new[] { "TabletPC - Mouse Cursor" } : new string[0];

    internal void Enable() => Invoke(new Action(Show));

    internal void Disable() => Invoke(new Action(Hide));

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (e.Button != MouseButtons.Left)
        return;
      penDown = true;
      lineNumber++;
      last = new Point3(e.X, e.Y, Runner.MaxPressure);
      Report(last, TabletPenUpDown.Down);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (penDown)
        Report(new Point3(e.X, e.Y, Runner.MaxPressure), TabletPenUpDown.None);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (!penDown || e.Button != MouseButtons.Left)
        return;
      penDown = false;
      Report(new Point3(e.X, e.Y, Runner.PRESSURE_MIN), TabletPenUpDown.Up);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      e.Graphics.DrawImageUnscaled(ink, 0, 0);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        ink.Dispose();
      base.Dispose(disposing);
    }

    void Report(Point3 point, TabletPenUpDown upDown)
    {
      var first = upDown == TabletPenUpDown.Down ? point : last;
      using (var g = Graphics.FromImage(ink))
        g.DrawLine(Pens.Black, first.X, first.Y, point.X, point.Y);
      Invalidate();
      last = point;
      TabletPcPenEventsReceived?.Invoke(this, new TabletPenArgs(lineNumber, first, point, upDown));
    }
  }
}
