/*
 * A mutable value type that pairs a pad file's name with its size.
 */
namespace Sig.DeviceAPI;

public struct PadFileInfo
{
    public string Name;
    public int Size;

    public PadFileInfo(string name, int size)
    {
        Name = name;
        Size = size;
    }
}
