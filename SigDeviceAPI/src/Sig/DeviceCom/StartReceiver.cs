/*
 * A delegate that takes a device, a DataReceived callback and a CancellationToken, and returns a
 * bool.
 */
namespace Sig.DeviceCom;

using System.Threading;

internal delegate bool StartReceiver(Device device, DataReceived dataReceived, CancellationToken token);
