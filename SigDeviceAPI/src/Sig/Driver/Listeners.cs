/*
 * Polls the pad on a background task and turns device state into button, scroll and pen events.
 * ListenerBase keeps the task and its cancellation source in static fields, so only one listener
 * runs at a time across all subclasses, and building any listener stops the one before it. Each
 * subclass constructor sets pollInterval and ListenAction and then calls SetupListenTask, which
 * starts ListenAction with Task.Run. Each loop runs until the shared token is cancelled by
 * StopAnyListener. The constructors taking an Action install an idle loop that only sleeps until
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using Sig.Driver.Pad;

namespace Sig.Driver
{
    internal class ButtonListener : ListenerBase
    {
        public event EventHandler<ButtonEventArgs> ButtonEvent;

        /// <summary>
        /// Takes the lock shared with other device communication so a button poll cannot interleave
        /// with another command on the same handle.
        /// </summary>
        private static object comLock => State.ComLock;
        private static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        internal ButtonListener(Action action) : base(action) { }

        public ButtonListener(PadMode mode)
        {
            // Forwards every raised button event to EventState, so its subscribers see them
            // without subscribing to this instance.
            ButtonEvent += (sender, e) => { EventState.InvokeButtonEvent(sender, e); };
            pollInterval = 500;       
            ListenAction = () => Listen(mode);
            // Starting this listener stops whichever listener was running before, because the task
            // and token are static.
            SetupListenTask();
        }

        private void Listen(PadMode mode)
        {
            logger.Debug("ButtonListener starts listening.");

            while (!IsCancellationRequested)
            {              
                ButtonKind buttonKind;

                // The lock covers the device checks and the query only; it is released before the
                // event is raised and before the sleep.
                lock (comLock)
                {
                    if (DevInfo is null)
                    {
                        logger.Error("Will not listen. Device not set. EnumerateDevices, SetDevice.");
                        // Breaking out ends the listener task for good, and IsListening turns
                        // false once the task completes.
                        break;
                    }

                    var signPadIndex = DevInfo.GetComponentIndex(TComponentType.CT_SIGNPAD);

                    if (signPadIndex is null)
                    {
                        logger.Error("Could not get the component index of the sign pad component.");
                        break;
                    }

                    var modeIndex = DevInfo.GetSignPadModeIndex(mode);

                    if (modeIndex is null)
                    {
                        logger.Error("Could not get mode index. ");
                        break;
                    }
                    var status = TWelrarenComSSPCommander.GetButtonStateByMode(DevInfo.DeviceHandle, signPadIndex.Value, modeIndex.Value, mode);

                    // Status codes 206 to 208, reported while the device sleeps, map onto the same
                    // kinds as 1 to 3, so callers see one kind per physical button.
                    buttonKind = status switch
                    {
                        1 => ButtonKind.Ok,
                        2 => ButtonKind.Repeat,
                        3 => ButtonKind.Cancel,
                        200 => ButtonKind.ZoomIn,
                        201 => ButtonKind.ZoomOut,
                        202 => ButtonKind.Next,
                        203 => ButtonKind.Prev,
                        204 => ButtonKind.StartSignature,
                        205 => ButtonKind.Rotate,
                        206 => ButtonKind.Ok,      // For white button while the device is in sleeping mode
                        207 => ButtonKind.Repeat,  // For  black button while the device is in sleeping mode
                        208 => ButtonKind.Cancel,  // For  red button while the device is in sleeping mode
                        209 => ButtonKind.Rotate90,
                        _ => ButtonKind.Unknown
                    };
                }

                // Only kinds with a positive enum value are raised, and they are raised on a
                // separate task so slow handlers do not delay the next poll.
                if (0 < buttonKind)    
                {
                    TaskCollection.StartNew(() => ButtonEvent?.Invoke(this, new ButtonEventArgs(buttonKind)));
                }
                Thread.Sleep(pollInterval);
            }
        }
    }
    
    internal class ContinuousScrollListener : ListenerBase
    {
        public event EventHandler<ButtonEventArgs> ButtonEvent;
        public event EventHandler<ScrollEventArgs> ScrollEvent;

        public ContinuousScrollListener()
        {
            pollInterval = 100;
            ListenAction = Listen;
            SetupListenTask();
        }

        internal ContinuousScrollListener(Action action) : base(action) { }

        private void Sleep() => Thread.Sleep(pollInterval);

        /// <summary>
        /// The checks are independent, so one state can raise both a button event and a scroll
        /// event. A negative tile number raises ScrollEvent with the flag true, a positive one with
        /// false, and zero raises none; for example, -2 gives ScrollEventArgs(-2, true).
        /// </summary>
        internal void TryRaiseEvent(DeviceCom.ContinuousScroll.CSModeState state)
        {
            if (0 < state.ButtonEvent)
            {
                TaskCollection.StartNew(() => ButtonEvent?.Invoke(this, new ButtonEventArgs(ButtonKind.StartSignature)));
            }

            // if zero no action requested

            if (state.RequestedTileNumber < 0)
            {
                TaskCollection.StartNew(() => ScrollEvent?.Invoke(this, new ScrollEventArgs(state.RequestedTileNumber, true)));
            }

            if (0 < state.RequestedTileNumber)
            {
                TaskCollection.StartNew(() => ScrollEvent?.Invoke(this, new ScrollEventArgs(state.RequestedTileNumber, false)));
            }
        }

        private void Listen()
        {
            while (!IsCancellationRequested)
            {
                    // Both branches sleep for pollInterval, so a failed status query is retried at
                    // the same 100 ms rate.
                    var (status, state) = Pad.ContinuousScroll.GetStatus();
                    if (status != Error.SUCCESS || state == null)
                    {
                        logger.Error("Could not get the CS mode status.");
                        Sleep();
                    }
                    else
                    {
                        TryRaiseEvent(state.Value);
                        Sleep();
                    }
            }         
        }
    }

    internal class ListenerBase
    {
        /// <summary>
        /// Static, so every listener type shares one running task.
        /// </summary>
        private static Task listenTask;
        internal Action ListenAction { get; set; }

        /// <summary>
        /// Replaced on each SetupListenTask, so loops must read it through IsCancellationRequested
        /// rather than keep a captured token.
        /// </summary>
        internal static CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        internal static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Any status other than RanToCompletion, including Faulted or Canceled, counts as
        /// listening, so StopAnyListener still waits on such a task and logs its error.
        /// </summary>
        internal static  bool IsListening => listenTask != null && !(TaskStatus.RanToCompletion == listenTask.Status);
        internal static  bool IsCancellationRequested => cancellationTokenSource.Token.IsCancellationRequested;

        /// <summary>
        /// Holds the type name of the most recently set up listener and is used only in log
        /// messages.
        /// </summary>
        private static string name = "Listener";
        internal int pollInterval = 100;

        internal ListenerBase()
        {
        }

        internal ListenerBase(Action action)
        {
            ListenAction = () =>
            {           
                while (!IsCancellationRequested)
                    Thread.Sleep(pollInterval);
            };
            SetupListenTask();
        }

        internal void SetupListenTask()
        {
            // The old listener must be stopped before the token source is replaced; otherwise its
            // loop would watch the new token and never stop.
            if (IsListening)
                StopAnyListener(); 

            cancellationTokenSource = new CancellationTokenSource();
            name = GetType().ToString();

            if (ListenAction == null)
            {
                logger.Warn("No listen action. {Name} will not listen.", name);
                return;
            }
            
            listenTask = Task.Run(ListenAction);
            logger.Debug(name + " starts listening.");              
        }

        internal static void StopAnyListener()
        {
            if (!IsListening)
            {
                logger.Debug("Listener was not listening.");
                return;
            }
            logger.Debug(name + " is about to stop listening.");
            cancellationTokenSource.Cancel();
            try
            {
                // Blocks until the loop sees cancellation, which can take up to one poll interval
                // plus any device call in progress.
                listenTask?.Wait();
            }
            catch (AggregateException ex)
            {
                logger.Error(ex, name + " ended with an error.");
            }
            logger.Debug(name + " stopped listening.");
        }
    }

    internal class PenListener : ListenerBase
    {
        internal PenListener(Action action) : base(action) { }

        public PenListener()
        {
            pollInterval = 100;
            ListenAction = Listen;
            SetupListenTask();
        }

        public void Listen()
        {
            logger.Debug("PenListener starts listening.");

            while (!IsCancellationRequested)
            {
                var (status, state) = SimpleDialog.GetPenEvents();

                if (status != Error.SUCCESS || state == null)
                {
                    logger.Error("Could not get the pen events: {error}", status);
                    Thread.Sleep(pollInterval);
                    continue;
                }

                var penEvents = state.Value;

                for (int i = 0; i < penEvents.numberOfTouchEvents; i++)
                {
                        var te = penEvents.touchEvents[i];
                        // The raw coordinates are cast to int, and z is cast to PenEventType
                        // without validation.
                        var eventArgs = new PenEventArgs((int)te.x, (int)te.y, (PenEventType)te.z);

                        // Raised synchronously on the listener task, unlike the other listeners,
                        // so a slow handler delays the next poll.
                        EventState.InvokePenEvent(this, eventArgs);                      
                }

                if (0 < penEvents.numberOfTouchEvents)
                {
                    logger.Debug("______ The number of pen events is {number}", penEvents.numberOfTouchEvents);
                }

                Thread.Sleep(pollInterval);
            }
        }
    }
}
