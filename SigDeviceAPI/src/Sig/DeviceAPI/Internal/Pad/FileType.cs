/*
 * Two pad file kinds with implicit numbering: Image is 0 and SOFont is 1.
 */
namespace Sig.DeviceAPI.Internal.Pad;

enum FileType
{
  Image,
  SOFont
}
