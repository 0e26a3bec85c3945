/*
 * The enum is int-based; Ok 1, Repeat 2 and Cancel 3 match the UserInput codes documented for
 * GetUserInput, and UNKNOWN is 0.
 */
namespace Sig.DeviceCom;

  internal enum HashDialogButton : int
  {
    UNKNOWN,
    Ok,
    Repeat,
    Cancel
  }
