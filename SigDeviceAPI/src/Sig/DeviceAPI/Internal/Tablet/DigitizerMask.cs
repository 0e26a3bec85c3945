/*
 * Turns a digitizer's name into a Digitizer flag value by testing its prefix. Pen adds 1, mouse
 * cursor adds 2 and touch adds 4.
 */
using TabletPc;

namespace Sig.DeviceAPI.Internal.Tablet
{
    /// <summary>
    /// digitizing tablet - bits mask to specify the input technology
    /// </summary>
    internal static class DigitizerMask {
        
        /// <summary>
        /// The three prefixes differ right after "TabletPC - ", so at most one flag is set and the
        /// result is 0, 1, 2 or 4. A null name throws at the first StartsWith call.
        /// </summary>
        internal static Digitizer Get(string digitizerName) {
            int mask = 0;
            mask = MayTogglePenBit(digitizerName, mask);
            mask = MayToggleMouseBit(digitizerName, mask);
            mask = MayToggleTouchBit(digitizerName, mask);
            return (Digitizer) mask;
        }

        static int MayToggleTouchBit(string digitizerName, int mask) {
            return IsTouchDigitizer(digitizerName) ? mask | 4 : mask;
        }

        static int MayToggleMouseBit(string digitizerName, int mask) {
            return IsMouseDigitizer(digitizerName) ? mask | 2 : mask;
        }
        
        static int MayTogglePenBit(string digitizerName, int mask) {
            return IsPenDigitizer(digitizerName) ? mask | 1 : mask;
        }

        static bool IsTouchDigitizer(string digitizerName) {
            return digitizerName.StartsWith("TabletPC - Touch");
        }

        static bool IsPenDigitizer(string digitizerName) {
            return digitizerName.StartsWith("TabletPC - Pen");
        }
        
        static bool IsMouseDigitizer(string digitizerName) {
            return digitizerName.StartsWith("TabletPC - Mouse Cursor");
        }
    }
}
