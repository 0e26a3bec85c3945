/*
 * Pad configuration values as read/write strings, reached through IDeviceProperties.ConfigVar.
 */
namespace Sig.DeviceAPI
{
    public interface IConfigVariable
    {
        string Orientation { get; set; }
        string Brightness { get; set; }
    }
}
