/*
 * Applies, reads back and persists signature-pad button bars. Each button is routed by device
 * capability: with SSP messaging, buttons are configuration variables written through
 * PadConfigVar; without it, they are set as D4 buttons. When SSP support cannot be determined, the
 * code treats the device as lacking SSP. SetButtonBar writes every button first, then refreshes
 * the pad if the bar belongs to the current mode, then optionally persists, all under one device
 * lock.
 */
using System;
using LanguageExt;
using Sig.DeviceCom;
using Sig.DeviceAPI.Helper;
using static Sig.DeviceAPI.Internal.ButtonState;
using static LanguageExt.List;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class PadButtons
    {
        static Seq<ButtonConfig> GetConfigs(this ButtonBar bar) => 
            bar.Configs.Values.ToSeq();

        /// <summary>
        /// A button kind with no D4 equivalent sends nothing, and the call still returns unit.
        /// </summary>
        internal static Unit SetD4Button(Sig.DeviceCom.Device device, ButtonKind kind, bool enabled) =>
            ButtonState.ToD4Button(kind)
                .Map(d4 => SetD4Button(device, d4, enabled))
                .Match(_ => unit, unit);

        static Unit SspRefresh(Sig.DeviceCom.Device device, PadMode mode)
        {
            lock (device.GetLock())
            {
                // The mode is sent only when both the sign-pad component index and the mode index
                // are found. Otherwise, and whatever SendMode returns, the result is dropped and
                // unit is returned.
                device.ComponentIndex(TComponentType.CT_SIGNPAD)
                    .SelectMany(
                        signPadComponentIndex =>
                            device.SignPadModeIndex(mode),
                        (signPadComponentIndex, modeIndex) =>
                            new { signPadComponentIndex, modeIndex })
                    .SelectMany(
                        a =>
                            TWelrarenComSSPCommander.SendMode(device, a.signPadComponentIndex, a.modeIndex, mode),
                        (a, r) =>
                            r);

                return unit;
            }
        }

        /// <summary>
        /// Only SSP-capable pads get a refresh, so on other devices a changed bar takes effect
        /// without this step.
        /// </summary>
        static Unit Refresh(Sig.DeviceCom.Device device, PadMode mode)
        {
            var isSspSupported = device.IsSspMessagingSupported().IfNone(false);
            if (!isSspSupported)
                return unit;

            return SspRefresh(device, mode);
        }

        /// <summary>
        /// Persisting only applies to SSP configuration variables, so D4-only devices return unit
        /// without doing anything.
        /// </summary>
        static Unit Persist(this ButtonConfig b, Sig.DeviceCom.Device device) 
        {
            var isSspSupported = device.IsSspMessagingSupported().IfNone(false);
            if (!isSspSupported)
                return unit;

            return PadConfigVar.Persist(device, b.ConfigVariable);
        }

        /// <summary>
        /// The fold's accumulator is ignored; the fold is only a way to persist each button in the
        /// order of Configs.Values.
        /// </summary>
        static Unit Persist(Sig.DeviceCom.Device device, ButtonBar buttonBar) =>
            buttonBar.GetConfigs()
                .Fold(unit, (s, c) => c.Persist(device));

        /// <summary>
        /// Every path returns success, including failures while reading the mode or refreshing. The
        /// persist flag controls whether the volatile settings are also made permanent.
        /// </summary>
        internal static Either<Error, Unit> SetButtonBar(Sig.DeviceCom.Device devInfo, ButtonBar buttonBar, bool persist = false)
        {
            void SetBar(Sig.DeviceCom.Device device, ButtonBar g)
            {
                g.GetConfigs()
                    .Fold(unit, (s, c) => SetButtonConfig(device, c));
            }

            lock (devInfo.GetLock())
            {
                // Buttons are written before the refresh, so the pad redraws with the new
                // settings.
                SetBar(devInfo, buttonBar);

                var modeOrError = ModeState.GetMode(devInfo);

                // The refresh runs only when the current pad mode maps to a ButtonBarMode and the
                // bar was built for that mode. This way, setting a bar for another mode does not
                // disturb the active screen.
                modeOrError
                    .Bind(m => 
                        ToButtonBarMode(m)
                        .ToEither(Error.GENERAL_FAILURE))
                    .Map(mode => //intentionally ignoring errors occurence
                    {
                        if (IsBarOfMode(buttonBar, mode))
                            Refresh(devInfo, (PadMode)mode);
                        return unit;
                    });

                if (persist)
                    Persist(devInfo, buttonBar);

                return unit;
            }
        }

        /// <summary>
        /// Builds a fresh bar for the given mode from the values the device currently holds. A
        /// button is written into it only when its configuration variable can be read; entries with
        /// the same Kind overwrite one another.
        /// </summary>
        static ButtonBar GetSspButtonConfigs(Sig.DeviceCom.Device device, ButtonBarMode mode, ButtonBar bar)
        {
            return 
                bar.GetConfigs()
                    .Fold(new ButtonBar(mode), (newBar, c) =>
                    {
                        PadConfigVar.Get(device, c.ConfigVariable)
                            .Do(cfg =>
                            {
                                newBar.Configs[c.Kind] = new ButtonConfig(c.ConfigVariable, cfg, c.Kind);
                            });

                        return newBar;
                    });
        }

        /// <summary>
        /// Returns None when SSP support is unknown or no standard bar is given. With SSP, the live
        /// values are read from the device; without it, the standard bar is returned unchanged.
        /// </summary>
        internal static Option<ButtonBar> GetButtonBar(this Sig.DeviceCom.Device device, Option<ButtonBar> standardBar) =>
            device.IsSspMessagingSupported()
               .SelectMany(hasSsp => standardBar, (hasSsp, bar) => new { hasSsp, bar })
               .Select(a => new { a, currentBar = a.hasSsp ? GetSspButtonConfigs(device, a.bar.ButtonBarMode, a.bar) : a.bar })
               .Select(a => a.currentBar);

        /// <summary>
        /// Without SSP, only the Enabled flag reaches the device. With SSP, the full config string
        /// goes into volatile memory and survives only if it is persisted later.
        /// </summary>
        internal static Unit SetButtonConfig(Sig.DeviceCom.Device device, ButtonConfig b)
        {
            var isSspSupported = device.IsSspMessagingSupported().IfNone(false);
            if (!isSspSupported)
                return SetD4Button(device, b.Kind, b.Enabled);

            return PadConfigVar.Set(device, b.ConfigVariable, b.ConfigString);
        }

        internal static bool IsBarOfMode(ButtonBar buttonBar, ButtonBarMode mode) =>
            buttonBar.ButtonBarMode == mode;

        internal static Option<ButtonBarMode> ToButtonBarMode(PadMode mode)
        {
            // PadMode is cast by numeric value, so any PadMode whose number is not a defined
            // ButtonBarMode yields None.
            if (!Enum.IsDefined(typeof(ButtonBarMode), (ButtonBarMode)mode))
                return None;

            return Some((ButtonBarMode)mode);
        }
    }
}
