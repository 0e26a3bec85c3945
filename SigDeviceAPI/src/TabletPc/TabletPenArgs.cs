using System;

namespace TabletPc
{
  /// <summary>
  /// One pen report: the segment from the previous point of the line to the new one
  /// (on pen down both are the down point). Pressure is that of the new point.
  /// </summary>
  internal class TabletPenArgs : EventArgs
  {
    internal readonly int LineNumber1, X1, Y1, Z1, LineNumber2, X2, Y2, Z2, Pressure;
    internal readonly TabletPenUpDown UpDown;
    internal readonly BioMatrix BioMatrix;

    internal TabletPenArgs(int lineNumber, Point3 first, Point3 second, TabletPenUpDown upDown)
    {
      LineNumber1 = LineNumber2 = lineNumber;
      (X1, Y1, Z1) = (first.X, first.Y, first.Z);
      (X2, Y2, Z2) = (second.X, second.Y, second.Z);
      Pressure = second.Z;
      UpDown = upDown;
      BioMatrix = new BioMatrix(lineNumber, first, second);
    }
  }
}
