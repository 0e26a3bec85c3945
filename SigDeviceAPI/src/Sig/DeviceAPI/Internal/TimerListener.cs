/*
 * Starts polling timers for pen, button and continuous-scroll events, each firing immediately and
 * then at a fixed period. The caller owns the returned Timer and stops polling by disposing it.
 * Callbacks run on thread-pool threads.
 */
using System;
using System.Threading;
using LanguageExt;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceCom.ContinuousScroll;
using static Sig.DeviceAPI.Internal.LockedCall;

namespace Sig.DeviceAPI.Internal;

using DeviceCom;

internal static class TimerListener
{
    internal static Timer StartPenListener(Device device, Action<PenEventArgs> onPenEvent)
    {
        // Polls every 100 ms and invokes the callback once for each event read in that tick.
        return new Timer(_ =>
            PenListener.ListenOnce(device).Do(onPenEvent), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
    }
    internal static Timer StartButtonListener(Device device, PadMode mode, Action<ButtonKind> onButton)
    {
        return StartButtonListener<ButtonKind>(device, mode, i => i.ToButtonKind(), onButton);
    }

    /// <summary>
    /// A tick can wait up to 500 ms for the lock while ticks start every 200 ms, so several ticks
    /// may run at once on different pool threads. Values that do not parse are dropped.
    /// </summary>
    private static Timer StartButtonListener<T>(Device device, PadMode mode, Func<int, Option<T>> parseButtonState, Action<T> a)
    {
        return new Timer(_ => ButtonListener.GetButtonState(mode, device, TimeSpan.FromMilliseconds(500)).Bind(parseButtonState).IfSome(a), null, TimeSpan.Zero,
            TimeSpan.FromMilliseconds(200));
    }
    internal static Timer StartContinuousScrollListener(this Device device, Action<ScrollEventArgs> onScrollEvent, Action onStartButton)
    {
        // The last state seen is shared by all ticks and starts at the default value, so a first
        // state equal to the default raises nothing.
        var lastState = default(CSModeState);
        return new (_ =>
        {
            device.ListenForScroll(state =>
            {
                // A repeated identical status is ignored, so each change fires at most once.
                if (lastState != state)
                {
                    lastState = state;
                    if (0 < state.ButtonEvent)
                        onStartButton();

                    // The sign of the tile number selects the flag: -2 gives ScrollEventArgs(-2,
                    // true), 3 gives (3, false), and 0 gives no scroll event. A button event fires
                    // onStartButton first.
                    if (state.RequestedTileNumber < 0)
                        onScrollEvent(new ScrollEventArgs(state.RequestedTileNumber, true));

                    if (0 < state.RequestedTileNumber)
                        onScrollEvent(new ScrollEventArgs(state.RequestedTileNumber, false));
                }

            });
        }, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(200));
    }

}
