/*
 * A generic delegate that takes one struct message and returns a bool.
 */
namespace Sig.DeviceCom;

internal delegate bool Send<T>(T message) where T : struct;
