using System;

namespace Sig.DeviceAPI
{
 /// <summary>
 /// Defines positions in space as a bit mask
 /// </summary>
 [Flags]
 public enum Alignments {
  /// <summary>
  /// Values are single bits, so they can be combined with |.
  /// </summary>
  None = 0,
  Left = 1,
  Right = 2,
  Top = 4,
  Bottom = 8,
  Centered = 16,
  LeftTop = Left | Top,
  RightTop = Right | Top,
  LeftBottom = Left | Bottom,
  RightBottom = Right | Bottom,
  /// <summary>
  /// These are aliases for the combined values above and have equal numeric values.
  /// </summary>
  TopRight = RightTop,
  TopLeft = LeftTop,
  BottomLeft = LeftBottom,
  BottomRight = RightBottom,
 }
}
