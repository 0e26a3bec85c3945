namespace Sig.DeviceCom;

/// <summary>
/// One selectable signature device (a USB pad, a pad behind the remote host, or a tablet
/// digitizer). It carries no state of its own: identity and transport I/O live in the subclasses
/// and in the DeviceEx extensions, which dispatch on the subtype.
/// </summary>
internal abstract class Device
{
}

/// <summary>
/// A pad of the SPW100 line, which starts colour signing with its own key list. No enumeration
/// path of this driver creates one; a transport that knows the line derives from it.
/// </summary>
internal abstract class DeviceSPW100 : Pad
{
}
