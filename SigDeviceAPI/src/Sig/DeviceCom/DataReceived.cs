/*
 * A callback delegate that receives one byte array and returns nothing.
 */
namespace Sig.DeviceCom;

internal delegate void DataReceived(Byte[] data);
