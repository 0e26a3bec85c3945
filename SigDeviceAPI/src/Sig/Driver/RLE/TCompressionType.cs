/*
 * Codes start at 1, so default(TCompressionType), 0, names no member.
 */
namespace Sig.Driver.RLE;

internal enum TCompressionType
{
    BI_RLE8 = 1,
    BI_RLE4 = 2
}
