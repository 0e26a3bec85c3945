/*
 * Declares small delegates and enums for tablet input: point calculation, pen up/down state,
 * drawing between two points and a digitizer set.
 */
using System;

using static LanguageExt.Prelude;

namespace TabletPc
{
  internal delegate  Point3 Calc(int x, int y, int z);
  /// <summary>
  /// Flags lets values combine: Pen | Touch gives 5.
  /// </summary>
  [Flags]
  internal enum Digitizer
  {
    None  = 0x00000000,
    Pen   = 0x00000001,
    Mouse = 0x00000002,
    Touch = 0x00000004
  }
  /// <summary>
  /// None: the pen moved while it stays down.
  /// </summary>
  internal enum TabletPenUpDown
  {
    None,
    Down,
    Up
  }
  internal delegate void Draw(Point3 firstPoint, Point3 secondPoint);
  internal delegate void Invoke(int lineNumber, Point3 firstPoint, Point3 secondPoint);

}
