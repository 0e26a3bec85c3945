/*
 * Builds the default button bar for a pad, choosing the button set by pad generation (12 or 13)
 * and by button-bar mode. Each button gets a ButtonConfig that pairs a configuration variable name
 * with the same default hex value. Names follow "so.pad.mode.N.button.<kind>.config", where N is 0
 * for Signature, 6 for DocSign and 5 for DocView. Generation 13 adds a separate Rotate90 button
 * and gives the rotate variables ".180" and ".90" suffixes. Any other generation, and any mode
 * outside the three cases, yields a bar with no buttons.
 */
namespace Sig.Driver
{
    internal static class ButtonBarBuilder
    {
        /// <summary>
        /// Default value for every button, in the 16-hex-digit layout that ButtonConfigParser
        /// reads. Traced through that parser, "03000000ff0000ff" gives a first byte of 0x03, which
        /// sets both Visible (0x01) and Enabled (0x02). It also gives A = 0xff, B = 0x00, G = 0x00
        /// and R = 0xff.
        /// </summary>
        private static string defaultCfg = "03000000ff0000ff";

        /// <summary>
        /// Creates a new ButtonBar on every call, so the Configs of one returned bar are not shared
        /// with any other bar. The button set depends on both arguments.
        /// </summary>
        public static DeviceAPI.ButtonBar GetDummyButtonConfiguration(DeviceAPI.ButtonBarMode modeWithButtonBar,
            int padGeneration)
        {
            // Generation 12: Signature and DocSign get Rotate, Next, Prev, Ok, Repeat and Cancel.
            // DocView swaps Ok, Repeat and Cancel for ZoomIn, ZoomOut and StartSignature.
            if(12 == padGeneration)  //Gen 1.2
            {
                DeviceAPI.ButtonBar buttonBarObject = new DeviceAPI.ButtonBar(modeWithButtonBar);

                // A mode other than these three matches no case, and the bar is returned empty.
                switch (modeWithButtonBar)
                {
                    case DeviceAPI.ButtonBarMode.Signature:
                        {
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate, "so.pad.mode.0.button.rotate.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Next, "so.pad.mode.0.button.next.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Prev, "so.pad.mode.0.button.prev.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Ok, "so.pad.mode.0.button.ok.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Repeat, "so.pad.mode.0.button.repeat.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Cancel, "so.pad.mode.0.button.cancel.config");
                            break;
                        }

                    case DeviceAPI.ButtonBarMode.DocSign:
                        {
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate, "so.pad.mode.6.button.rotate.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Next, "so.pad.mode.6.button.next.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Prev, "so.pad.mode.6.button.prev.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Ok, "so.pad.mode.6.button.ok.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Repeat, "so.pad.mode.6.button.repeat.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Cancel, "so.pad.mode.6.button.cancel.config");
                            break;
                        }

                    case DeviceAPI.ButtonBarMode.DocView:
                        {
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate, "so.pad.mode.5.button.rotate.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Next, "so.pad.mode.5.button.next.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Prev, "so.pad.mode.5.button.prev.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.ZoomIn, "so.pad.mode.5.button.zoom.in.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.ZoomOut, "so.pad.mode.5.button.zoom.out.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.StartSignature, "so.pad.mode.5.button.ssig.config");
                            break;
                        }
                }

                return buttonBarObject;
            }
            else if (13 == padGeneration)   //Gen 1.3
            {
                // Generation 13 sets match generation 12, except that each mode also gets Rotate90
                // and the Rotate button reads its ".rotate.180" variable.
                DeviceAPI.ButtonBar buttonBarObject = new DeviceAPI.ButtonBar(modeWithButtonBar);

                // As in the generation 12 branch, an unlisted mode leaves the bar without buttons.
                switch (modeWithButtonBar)
                {  
                    case DeviceAPI.ButtonBarMode.Signature:
                        {
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate, "so.pad.mode.0.button.rotate.180.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate90, "so.pad.mode.0.button.rotate.90.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Next, "so.pad.mode.0.button.next.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Prev, "so.pad.mode.0.button.prev.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Ok, "so.pad.mode.0.button.ok.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Repeat, "so.pad.mode.0.button.repeat.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Cancel, "so.pad.mode.0.button.cancel.config");
                            break;
                        }

                    case DeviceAPI.ButtonBarMode.DocSign:
                        {
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate, "so.pad.mode.6.button.rotate.180.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate90, "so.pad.mode.6.button.rotate.90.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Next, "so.pad.mode.6.button.next.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Prev, "so.pad.mode.6.button.prev.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Ok, "so.pad.mode.6.button.ok.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Repeat, "so.pad.mode.6.button.repeat.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Cancel, "so.pad.mode.6.button.cancel.config");
                            break;
                        }

                    case DeviceAPI.ButtonBarMode.DocView:
                        {
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate, "so.pad.mode.5.button.rotate.180.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Rotate90, "so.pad.mode.5.button.rotate.90.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Next, "so.pad.mode.5.button.next.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.Prev, "so.pad.mode.5.button.prev.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.ZoomIn, "so.pad.mode.5.button.zoom.in.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.ZoomOut, "so.pad.mode.5.button.zoom.out.config");
                            AddButton(buttonBarObject, DeviceAPI.ButtonKind.StartSignature, "so.pad.mode.5.button.ssig.config");
                            break;
                        }
                }

                return buttonBarObject;
            }
            else
            {
                // Unknown generations get a bar for the mode with no configured buttons.
                return new DeviceAPI.ButtonBar(modeWithButtonBar);
            }
        }

        /// <summary>
        /// Files one button under its kind. Each switch case adds every kind only once, so within
        /// one bar the keys do not repeat.
        /// </summary>
        private static void AddButton(DeviceAPI.ButtonBar buttonBar, DeviceAPI.ButtonKind buttonKind, string configVar)
        {
            // The variable name says which pad setting backs this button; defaultCfg is its
            // starting value.
            var value = new DeviceAPI.ButtonConfig(configVar, defaultCfg, buttonKind);
            buttonBar.Configs.Add(buttonKind, value);
        }
    }
}
