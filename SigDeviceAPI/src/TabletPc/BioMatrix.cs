namespace TabletPc
{
  /// <summary>
  /// The two frames of one pen report, one row each: line number, x, y, pressure
  /// (the order of a BioBlock; Runner.BioDataIndex names the columns used).
  /// </summary>
  internal class BioMatrix
  {
    internal readonly int[] BioData;

    internal BioMatrix(int lineNumber, Point3 first, Point3 second) =>
      BioData = new[] { lineNumber, first.X, first.Y, first.Z, lineNumber, second.X, second.Y, second.Z };
  }
}
