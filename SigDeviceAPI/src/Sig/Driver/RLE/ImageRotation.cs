/*
 * Rotation steps whose members take implicit values 0 through 3.
 */
namespace Sig.Driver.RLE;

internal enum ImageRotation
{
    DEG_0,
    DEG_90,
    DEG_180,
    DEG_270
}
