/*
 * Fetches the pen's pending touch events once, under the device lock with a 100 ms wait, and turns
 * the valid entries into PenEventArgs. A failed or timed-out read gives an empty sequence.
 */
using NLog;
using System;
using System.Linq;
using Sig.DeviceAPI.Internal.Pad;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

using DeviceCom;

internal class PenListener
{

    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    internal static Seq<PenEventArgs> ListenOnce(Device devInfo)
    {
        return GetPenState(devInfo).ToSeq().Bind(GetTouchEvents);
    }

    private static Seq<PenEventArgs> GetTouchEvents(TPadResponseSimpleDialogGetPenState penState)
    {
        var events = penState.touchEvents.ToSeq();
        // The touch event array can hold more slots than are filled; only the first
        // numberOfTouchEvents are kept. For example, 3 of 10 slots yields 3 events.
        events = events.TakeWhile((_, k) => k < penState.numberOfTouchEvents);
        return events.Map(NewPenEventArgs);
    }

    private static PenEventArgs NewPenEventArgs(SimpleDialogTouchEvent touchEvent)
    {
        // The z value is cast directly to the pen event type.
        return new PenEventArgs((int) touchEvent.x, (int) touchEvent.y, (PenEventType) touchEvent.z);
    }

    private static Option<TPadResponseSimpleDialogGetPenState> GetPenState(Device devInfo)
    {
        return LockedCall.Call(devInfo.GetLock(), TimeSpan.FromMilliseconds(100), () => SimpleDialog.GetPenEvents(devInfo));
    }
}
