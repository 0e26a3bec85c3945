/*
 * Builds the default button bar for a signature pad, choosing the buttons from the pad generation
 * number and the bar mode. Generation 6 adds buttons through D4ButtonConfig.Of, while generations
 * 12, 13 and 15 add them through AddButton, which pairs each button kind with a config variable
 * name and the shared default config string. GetDummyButtonConfiguration fixes the generation in a
 * closure so that a caller can later ask for a bar per mode. A generation without its own branch,
 * or a mode that a branch does not list, yields a bar with no buttons.
 */
using System;
using static Sig.DeviceAPI.ButtonKind;

namespace Sig.DeviceAPI.Internal;

internal static class ButtonBarBuilder
{
    /// <summary>
    /// Default config given to every button that AddButton creates; it is 16 hex characters, the
    /// length ButtonConfigParser accepts.
    /// </summary>
    private static readonly string defaultCfg = "03000000ff0000ff";

    /// <summary>
    /// The returned function captures padGeneration, so each call builds a fresh ButtonBar for the
    /// mode it is given; for example, a function made with 13 and called with DocView yields the
    /// seven generation-13 DocView buttons.
    /// </summary>
    internal static Func<ButtonBarMode, ButtonBar> GetDummyButtonConfiguration(int padGeneration)
    {
        return (ButtonBarMode m) => GetStandardButtonBar(m, padGeneration);
    }

    /// <summary>
    /// Tests the generation against 6, 12, 13 and 15 in turn and returns from the first match; each
    /// branch creates its own ButtonBar, so no two calls share a bar.
    /// </summary>
    internal static ButtonBar GetStandardButtonBar(ButtonBarMode modeWithButtonBar, int padGeneration)
    {
        if (6 == padGeneration)
        {
            var buttonBar = new ButtonBar(modeWithButtonBar);
            // add keys the bar's Configs by the config's own Kind, and live wraps add so that each
            // mode case below is just a list of button kinds.
            Action<ButtonConfig> add = (ButtonConfig c) => buttonBar.Configs.Add(c.Kind, c);
            Action<ButtonKind> live = (kind) => add(D4ButtonConfig.Of(kind, true));

            switch (modeWithButtonBar)
            {
                case ButtonBarMode.DocView:
                    live(ButtonKind.Next);
                    live(ButtonKind.Prev);
                    live(ButtonKind.ZoomIn);
                    live(ButtonKind.ZoomOut);
                    live(ButtonKind.Rotate);
                    break;

                // Signature and DocSign fall through to one list, so on this generation both modes
                // get the same four buttons, while only DocView gets the zoom buttons.
                case ButtonBarMode.Signature:
                case ButtonBarMode.DocSign:
                    live(ButtonKind.Rotate);
                    live(ButtonKind.Ok);
                    live(ButtonKind.Repeat);
                    live(ButtonKind.Cancel);
                    break;
                default:
                    break;
            }

            return buttonBar;
        }

        if (12 == padGeneration)
        {
            var buttonBar = new ButtonBar(modeWithButtonBar);
            switch (modeWithButtonBar)
            {
                // Signature reads its button configs from the "so.pad.mode.0" variables, DocSign
                // from "mode.6" and DocView from "mode.5"; the switch has no default, so any other
                // mode returns an empty bar.
                case ButtonBarMode.Signature:
                    AddButton(buttonBar, Rotate, "so.pad.mode.0.button.rotate.config");
                    AddButton(buttonBar, Next, "so.pad.mode.0.button.next.config");
                    AddButton(buttonBar, Prev, "so.pad.mode.0.button.prev.config");
                    AddButton(buttonBar, Ok, "so.pad.mode.0.button.ok.config");
                    AddButton(buttonBar, Repeat, "so.pad.mode.0.button.repeat.config");
                    AddButton(buttonBar, Cancel, "so.pad.mode.0.button.cancel.config");
                    break;

                case ButtonBarMode.DocSign:
                    AddButton(buttonBar, Rotate, "so.pad.mode.6.button.rotate.config");
                    AddButton(buttonBar, Next, "so.pad.mode.6.button.next.config");
                    AddButton(buttonBar, Prev, "so.pad.mode.6.button.prev.config");
                    AddButton(buttonBar, Ok, "so.pad.mode.6.button.ok.config");
                    AddButton(buttonBar, Repeat, "so.pad.mode.6.button.repeat.config");
                    AddButton(buttonBar, Cancel, "so.pad.mode.6.button.cancel.config");
                    break;

                // Unlike the signing modes, DocView has no Ok, Repeat or Cancel and adds ZoomIn,
                // ZoomOut and StartSignature instead.
                case ButtonBarMode.DocView:
                    AddButton(buttonBar, Rotate, "so.pad.mode.5.button.rotate.config");
                    AddButton(buttonBar, Next, "so.pad.mode.5.button.next.config");
                    AddButton(buttonBar, Prev, "so.pad.mode.5.button.prev.config");
                    AddButton(buttonBar, ZoomIn, "so.pad.mode.5.button.zoom.in.config");
                    AddButton(buttonBar, ZoomOut, "so.pad.mode.5.button.zoom.out.config");
                    AddButton(buttonBar, StartSignature, "so.pad.mode.5.button.ssig.config");
                    break;
            }

            return buttonBar;
        }

        if (13 == padGeneration)
        {
            var buttonBar = new ButtonBar(modeWithButtonBar);
            switch (modeWithButtonBar)
            {
                // Repeats the generation-12 layout for each mode, but Rotate moves to the
                // "rotate.180" variable and a separate Rotate90 button is added, giving seven
                // buttons in every listed mode.
                case ButtonBarMode.Signature:
                    AddButton(buttonBar, Rotate, "so.pad.mode.0.button.rotate.180.config");
                    AddButton(buttonBar, Rotate90, "so.pad.mode.0.button.rotate.90.config");
                    AddButton(buttonBar, Next, "so.pad.mode.0.button.next.config");
                    AddButton(buttonBar, Prev, "so.pad.mode.0.button.prev.config");
                    AddButton(buttonBar, Ok, "so.pad.mode.0.button.ok.config");
                    AddButton(buttonBar, Repeat, "so.pad.mode.0.button.repeat.config");
                    AddButton(buttonBar, Cancel, "so.pad.mode.0.button.cancel.config");
                    break;

                case ButtonBarMode.DocSign:
                    AddButton(buttonBar, Rotate, "so.pad.mode.6.button.rotate.180.config");
                    AddButton(buttonBar, Rotate90, "so.pad.mode.6.button.rotate.90.config");
                    AddButton(buttonBar, Next, "so.pad.mode.6.button.next.config");
                    AddButton(buttonBar, Prev, "so.pad.mode.6.button.prev.config");
                    AddButton(buttonBar, Ok, "so.pad.mode.6.button.ok.config");
                    AddButton(buttonBar, Repeat, "so.pad.mode.6.button.repeat.config");
                    AddButton(buttonBar, Cancel, "so.pad.mode.6.button.cancel.config");
                    break;

                case ButtonBarMode.DocView:
                    AddButton(buttonBar, Rotate, "so.pad.mode.5.button.rotate.180.config");
                    AddButton(buttonBar, Rotate90, "so.pad.mode.5.button.rotate.90.config");
                    AddButton(buttonBar, Next, "so.pad.mode.5.button.next.config");
                    AddButton(buttonBar, Prev, "so.pad.mode.5.button.prev.config");
                    AddButton(buttonBar, ZoomIn, "so.pad.mode.5.button.zoom.in.config");
                    AddButton(buttonBar, ZoomOut, "so.pad.mode.5.button.zoom.out.config");
                    AddButton(buttonBar, StartSignature, "so.pad.mode.5.button.ssig.config");
                    break;
            }

            return buttonBar;
        }

        // Generation 15 ignores the mode: every mode gets the same six buttons, all read from the
        // "so.pad.mode.6" variables.
        if (15 == padGeneration)
        {
            var buttonBar = new ButtonBar(modeWithButtonBar);
            AddButton(buttonBar, Rotate, "so.pad.mode.6.button.rotate.180.config");
            AddButton(buttonBar, Next, "so.pad.mode.6.button.next.config");
            AddButton(buttonBar, Prev, "so.pad.mode.6.button.prev.config");
            AddButton(buttonBar, Repeat, "so.pad.mode.6.button.repeat.config");
            AddButton(buttonBar, Cancel, "so.pad.mode.6.button.cancel.config");
            AddButton(buttonBar, Ok, "so.pad.mode.6.button.ok.config");
            return buttonBar;
        }

        // Any other generation gets an empty bar for the requested mode rather than an error.
        return new ButtonBar(modeWithButtonBar);
    }

    /// <summary>
    /// Only the variable name differs from button to button; every entry starts from defaultCfg.
    /// </summary>
    private static void AddButton(ButtonBar buttonBar, ButtonKind buttonKind, string configVar)
    {
        buttonBar.Configs.Add(buttonKind, new(configVar, defaultCfg, buttonKind));
    }
}
