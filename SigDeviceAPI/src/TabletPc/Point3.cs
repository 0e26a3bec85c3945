namespace TabletPc
{
  /// <summary>
  /// A pen point on the signature rectangle: X and Y in pixels, Z the pressure.
  /// </summary>
  internal readonly struct Point3
  {
    internal readonly int X, Y, Z;

    internal Point3(int x, int y, int z)
    {
      X = x;
      Y = y;
      Z = z;
    }
  }
}
