/*
 * Names the pad modes with explicit byte values from 0x00 to 0x0F, so each fits the one-byte Mode
 * field of TPadCommandChangeMode and TPadResponseModeState, and reordering the members does not
 * change their values.
 */
namespace Sig.DeviceCom;

internal enum PadMode : byte
{
  Signature               = 0x00,
  CustomerLogo            = 0x01,
  Calibration             = 0x02,
  SignatureBmpPrepare     = 0x03,
  SignatureBmpRun         = 0x04,
  DocView                 = 0x05,
  DocSign                 = 0x06,
  Configuration           = 0x07,
  PadOpenSign             = 0x08,
  PadOpenDirect           = 0x09,
  DifficultDialog         = 0x0A,
  Boot                    = 0x0B,
  Suspend                 = 0x0C,
  SignatureConfirmation   = 0x0D,
  SimpleDialog            = 0x0E,
  Unknown                 = 0x0F
}
