/*
 * A delegate with no arguments that returns an optional byte array as a LanguageExt Option.
 */
namespace Sig.DeviceCom;

using LanguageExt;

internal delegate Option<byte[]> GetFeature();
