/*
 * Turns a digitizer name into a TabletPc.Digitizer flag value by prefix matching. Get starts from
 * Undefined and ORs in the pen, mouse and touch bits in turn. Since no prefix begins another, a
 * name sets at most one bit.
 */
using System;

namespace Sig.Driver.Tablet
{
	static class DigitizerMask
	{
		/// <summary>
		/// A name matching none of the prefixes returns Undefined, and a null name throws when
		/// StartsWith is called.
		/// </summary>
		internal static TabletPc.Digitizer Get(string digitizerName)
		{
			int mask = Convert.ToInt32(TabletPc.Digitizer.Undefined); // 0

			mask = MayTogglePenBit(digitizerName, mask);
			mask = MayToggleMouseBit(digitizerName, mask);
			mask = MayToggleTouchBit(digitizerName, mask);

			return (TabletPc.Digitizer) mask;
		}


		/// <summary>
		/// Each MayToggle helper only sets its bit with OR, so a bit already in mask is kept and
		/// never cleared.
		/// </summary>
		static int MayToggleTouchBit(string digitizerName, int mask)
		{
			if (!IsTouchDigitizer(digitizerName))
			{
				return mask;
			}

			return mask |= Convert.ToInt32(TabletPc.Digitizer.DigitizerDevice_DIGITIZER_TOUCH); // 4
		}


		static int MayToggleMouseBit(string digitizerName, int mask)
		{
			if (!IsMouseDigitizer(digitizerName))
			{
				return mask;
			}

			return mask |= Convert.ToInt32(TabletPc.Digitizer.DigitizerDevice_MOUSE_TOUCH); // 2
		}


		static int MayTogglePenBit(string digitizerName, int mask)
		{
			if (!IsPenDigitizer(digitizerName))
			{
				return mask;
			}

			return mask |= Convert.ToInt32(TabletPc.Digitizer.DigitizerDevice_PEN_TOUCH); // 1
		}


		static bool IsTouchDigitizer(string digitizerName)
		{
			var is_TABLETPC_TOUCH = digitizerName.StartsWith("TabletPC - Touch");
			var result = is_TABLETPC_TOUCH;

			return result;
		}


		static bool IsPenDigitizer(string digitizerName)
		{
			var is_TABLETPC_PEN = digitizerName.StartsWith("TabletPC - Pen");
			var result = is_TABLETPC_PEN;             

			return result;
		}


		static bool IsMouseDigitizer(string digitizerName)
		{
			var is_TABLETPC_MOUSE = digitizerName.StartsWith("TabletPC - Mouse Cursor");
			var result = is_TABLETPC_MOUSE;

			return result;
		}
	}
}
