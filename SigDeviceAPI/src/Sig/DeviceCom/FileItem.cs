/*
 * Pairs a file name with a size, which is a UInt32 like TPadResponseFileDirectory.Size.
 */
namespace Sig.DeviceCom;

internal struct FileItem
{
    internal UInt32 Size;
    internal String Name;
}
