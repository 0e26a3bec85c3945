/*
 * File kinds with explicit codes: Image is 0, SOFont 1.
 */
namespace Sig.Driver.Pad;

internal enum FileType
{
    Image    = 0,
    SOFont   = 1
}
