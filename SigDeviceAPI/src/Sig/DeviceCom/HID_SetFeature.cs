/*
 * A delegate that takes one report buffer and returns a bool.
 */
namespace Sig.DeviceCom;

internal delegate bool SetFeature(byte[] buffer);
