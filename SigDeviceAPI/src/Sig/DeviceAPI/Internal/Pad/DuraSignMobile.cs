/*
 * Simulates a signature-capture screen on a DuraSign Mobile pad by running it in simple-dialog
 * mode. A background image goes to the shadow buffer, and a vertical button bar drawn with
 * SkiaSharp is uploaded at x = 424. A palette region is set over the bar, and signature mode is
 * entered on the area to its left. Pen events passed to DoPenevents are hit-tested against the
 * button geometry that ButtonsRendered recorded while the bar was drawn. All state is static and
 * shared, so devinfo, the cached layout and the host delegates must be set before the flows that
 * read them run.
 */
using LanguageExt;
using LanguageExt.UnsafeValueAccess;
using NLog;
using SkiaSharp;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using System;
using System.Collections.Generic;
using System.Linq;
using C = Sig.DeviceAPI.Internal.Properties.Resources;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static class DuraSignMobile
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Index in ButtonsRendered of the first Cancel or Ok button, or -1 when neither was drawn;
        /// that button's Y is the start of the palette region.
        /// </summary>
        private static int paletteSwitchindex;
        /// <summary>
        /// Name, Y and height of each button of the last drawn bar, in drawing order; every
        /// createButtonBar call clears and refills it, and pen-up hit testing reads it.
        /// </summary>
        private static List<ButtonRendered> ButtonsRendered = new List<ButtonRendered>();
        private const int MaxNoOfButtons = 6;
        /// <summary>
        /// Used as the bar's total height when sizing the last button, so that button stretches
        /// toward the bottom of the 272-pixel strip.
        /// </summary>
        private static int LastButtonStartLocation = 272;
        private const int ButtonSize = 52;
        private const int ButtonSpace = 2;
        /// <summary>
        /// Layout fetched from ButtonBarBuilder on first use unless SetCachedButtonBar supplied
        /// one; every bar is filtered from its enabled entries.
        /// </summary>
        private static Option<ButtonBar> CachedButtonBar { get; set; } = None;
        /// <summary>
        /// Device of the latest start call; pen handling and the post-start bar update act on it,
        /// and a null value switches simulated mode off.
        /// </summary>
        private static Device devinfo = null;
        private static bool IsSimulatedSignMode { get; set; } = false;
        /// <summary>
        /// Position of the last press inside the button column, or (0,0) after a press or release
        /// on the signing side, which no button's span contains.
        /// </summary>
        private static PenEventArgs PrevPenEvent;
        private static Action<ButtonKind> OnDuraSignMobileButtonEvent;



        /// <summary>
        /// StartDuraSign invokes this hook right after entering signature mode, so the host must
        /// set it first.
        /// </summary>
        internal static System.Action EnablePenListenerInSimpleDialogMode { get; set; } = null;
        /// <summary>
        /// Called on a non-Rotate button release to stop capture before the hourglass is shown.
        /// </summary>
        internal static System.Func<Error> StopSignatureCapture { get; set; } = null;
        internal static System.Action StartTimeout { get; set; } = null;


        /// <summary>
        /// Returns a deferred starter: nothing is sent to the device until the returned function is
        /// invoked.
        /// </summary>
        internal static System.Func<Error> StartDuraSignMobile(this Device device, SKImage image) => () => StartDuraSignMobileWithImage(device, image);

        /// <summary>
        /// Uses the embedded default background. A failure switching to simple-dialog mode aborts
        /// early, but an upload failure is only logged and StartDuraSign still runs.
        /// </summary>
        internal static Error StartDuraSignMobile(this Device device)
        {
            devinfo = device;
            logger.Debug(" Simulating Signature Mode using Simpledialog mode");
            var err = ModeSwitch.ToSimpleDialog(device);
            if (err != Error.SUCCESS)
            {
                logger.Error("Failed with Error = {err}", err.ToString());
                return err;
            }

            SKImage image = SKImage.FromEncodedData(C.DuraSignMobileBackGround);
            err = SimpleDialog.UploadImage(device, image, 0, 0, SelectBuf.ShadowBuffer);
            logger.Info("SimpleDialog.UploadImage returned Error = {err}", err.ToString());
            return StartDuraSign(device);
        }

        /// <summary>
        /// Falls back to the default background only when the image exceeds 480 wide and 272 high
        /// together; a 500×300 image falls back, while a 500×200 image is uploaded as is.
        /// </summary>
        private static Error StartDuraSignMobileWithImage(this Device device, SKImage image)
        {
            devinfo = device;
            if (image.Width > 480 && image.Height > 272)
            {
                logger.Error("Image Size too big width = {width}, Height = {Height}", image.Width.ToString(), image.Height.ToString());
                logger.Debug("Using Default BackGround");
                return StartDuraSignMobile(device);
            }

            logger.Debug("Uploading user defined Background image of size({width}, {height})", image.Width.ToString(), image.Height.ToString());
            var err = ModeSwitch.ToSimpleDialog(device);

            err = SimpleDialog.UploadImage(device, image, 0, 0, SelectBuf.ShadowBuffer);
            logger.Info("SimpleDialog.UploadImage returned Error = {err}", err.ToString());
            // On this path an upload failure returns before the button bar is drawn.
            if (err != Error.SUCCESS)
            {
                return err;
            }

            return StartDuraSign(device);
        }

        /// <summary>
        /// The bar, palette and signature mode are all prepared before UpdateDisplay copies shadow
        /// to current, so background and bar appear together. IsSimulatedSignMode is set first
        /// because DoPenevents and SetSignSarted ignore events until it is true.
        /// </summary>
        private static Error StartDuraSign(Device device)
        {
            logger.Info("StartDuraSign enter");
            IsSimulatedSignMode = true;
            // Clears palette regions on both buffers so a region from an earlier bar layout does
            // not remain.
            _ = Palette.DeletePalette(device, SelectBuf.Both);
            // The 56-pixel-wide bar placed at x = 424 covers columns 424–479.
            var err = SimpleDialog.UploadImage(device, createButtonBar(device), 424, 0, SelectBuf.ShadowBuffer);
            logger.Info("Error Uploading image {err}", err.ToString());
            _ = Palette.UpdatePaletteColors(device, SelectBuf.Both, new byte[]
                {
                    16, 0, 31, 11,
                    16, 3, 31, 12,
                    16, 3, 31, 12
                });
            // The region starts at the first Cancel/Ok button's Y; the fixed 271, 425 and 479
            // match the bar's last row and x span, so that button and all below it are covered.
            if (ButtonsRendered.Count() > 0 && paletteSwitchindex > -1)
            {
                _ = Palette.SetPalette(device, SelectBuf.Both, (ushort)ButtonsRendered.ElementAt(paletteSwitchindex).Y, 271, 425, 479);
            }
            // The signature rectangle is bounded by 425 and 271, which keeps the bar's columns out
            // of the signing area.
            Option<SetSignRectangle> sig = Some(new SetSignRectangle(0, 0, 425, 271, false, 0, 0, SignRectOption.ScrollXCenterY, SignRectScrollCorrect.FromTop));
            err = SignatureDevice.EnterSignatureMode(device, PadMode.SimpleDialog, sig, None, None);
            logger.Info("SimpleDialog.EnterSignatureMode returned Error = {err}", err.ToString());
            EnablePenListenerInSimpleDialogMode.Invoke();
            err = SimpleDialog.UpdateDisplay(device, CopyBufOption.CopyShadowToCurrent);
            logger.Info("SimpleDialog.UpdateDisplay returned Error = {err}", err.ToString());
            return err;
        }

        /// <summary>
        /// Builds the pre-signing bar from the enabled buttons. When Rotate is enabled, Repeat and
        /// Ok are removed; UpdateButtonbarAfterStartSignature later restores them and drops Rotate.
        /// </summary>
        private static SKImage createButtonBar(Device device)
        {
            logger.Info("Creating buttonbar");
            if (CachedButtonBar.IsNone)
            {
                CachedButtonBar = ButtonBarBuilder.GetStandardButtonBar(ButtonBarMode.DocSign, device.Generation().Value());
            }
            List<KeyValuePair<ButtonKind, ButtonConfig>> buttonsToRender = (CachedButtonBar.Bind(x => x.Configs).Where(y => y.Value.Enabled)).ToList();
            // Buttons are matched by enum name as strings, the same names used for icon lookup and
            // for Enum.Parse on release.
            if (buttonsToRender.FindIndex(x => x.Key.ToString() == "Rotate") > -1)
            {
                _ = buttonsToRender.RemoveAll(x => x.Key.ToString() == "Repeat");
                _ = buttonsToRender.RemoveAll(x => x.Key.ToString() == "Ok");
            }
            return createButtonBar(device, buttonsToRender);
        }

        /// <summary>
        /// Draws a 56×272 white strip with buttons stacked from the top. Every button except the
        /// last is 52 px high at Y = 2 + i·54. The last starts after them and fills to 4 px short
        /// of 272. With three buttons, Y is 2 and 56, and the last starts at 110 with height 272 −
        /// 108 − 4 = 160. An empty list yields a blank strip and an empty ButtonsRendered.
        /// </summary>
        private static SKImage createButtonBar(Device device, List<KeyValuePair<ButtonKind, ButtonConfig>> ButtonsToBeRendered)
        {
            // Found before drawing, in the same order that buttons are added to ButtonsRendered,
            // so the index addresses the matching entry.
            paletteSwitchindex = ButtonsToBeRendered.ToList().FindIndex(x => (x.Key.ToString() == "Cancel" || x.Key.ToString() == "Ok"));
            SKImageInfo imageInfo = new SKImageInfo(56, 272);
            var surface = SKSurface.Create(imageInfo);
            // Loads the icon from the resource named "ico" plus the key. Cancel is drawn on black,
            // Repeat and Ok on orange, and every other kind on blue.
            void updatebuttonbar(string key, int buttonHeight, int y)
            {
                SKImage Icon = SKImage.FromEncodedData((byte[])C.ResourceManager.GetObject("ico" + key));
                SKColor SKColorButtonColor = SKColors.Blue;
                if (key == "Repeat")
                {
                    SKColorButtonColor = SKColors.Orange;
                }
                if (key == "Cancel")
                {
                    SKColorButtonColor = SKColors.Black;
                }
                if (key == "Ok")
                {
                    SKColorButtonColor = SKColors.Orange;
                }
                SKImage button = CreateButtonImage(ButtonSize, buttonHeight, SKColorButtonColor, Icon);
                // A 2-pixel left inset centers each 52-wide button in the 56-wide strip.
                surface.Canvas.DrawImage(button, new SKPoint(ButtonSpace, y));
                ButtonsRendered.Add(new ButtonRendered(key, y, buttonHeight));
            }
            try
            {
                surface.Canvas.DrawRect(imageInfo.Rect, new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill });
                // Cleared before drawing so hit testing sees only this layout.
                ButtonsRendered.Clear();
                for (int i = 0; i < ButtonsToBeRendered.Count() - 1; i++)
                {
                    updatebuttonbar(ButtonsToBeRendered.ElementAt(i).Key.ToString(), 52, 2 + (i * 54));
                }
                if (ButtonsToBeRendered.Count() > 0)
                {
                    int buttonSpaceRemaining = LastButtonStartLocation - ((ButtonsToBeRendered.Count() - 1) * 54) - 4;
                    int start_loc = 2 + (ButtonsToBeRendered.Count() - 1) * 54;
                    updatebuttonbar(ButtonsToBeRendered.ElementAt(ButtonsToBeRendered.Count() - 1).Key.ToString(), buttonSpaceRemaining, start_loc);
                    logger.Info("Buttonbar created successfully");
                }
                return surface.Snapshot();
            }
            finally
            {
                // Runs whether or not drawing throws; only the snapshot leaves this method.
                surface?.Dispose();
            }
        }
        /// <summary>
        /// Fills the rectangle with the color, then draws the icon at its own size, centered by
        /// integer division. A 32-pixel icon in a 52×52 button lands at (10, 10). An icon larger
        /// than the button gets a negative offset and is clipped by the surface.
        /// </summary>
        public static SKImage CreateButtonImage(int width, int height, SKColor color, SKImage icon)
        {
            var imageInfo = new SKImageInfo(width, height);
            using var surface = SKSurface.Create(imageInfo);
            SKRect rect = imageInfo.Rect;
            int x = (width - icon.Info.Width) / 2;
            int y = (height - icon.Info.Height) / 2;
            SKRect r = new SKRect(x, y, x + icon.Info.Width, y + icon.Info.Height);
            surface.Canvas.DrawRect(rect, new SKPaint { Color = color, Style = SKPaintStyle.Fill });
            surface.Canvas.DrawImage(icon, r);
            return surface.Snapshot();
        }

        /// <summary>
        /// Passing None makes the next start fetch the standard layout again.
        /// </summary>
        internal static void SetCachedButtonBar(Option<ButtonBar> buttonBar) => CachedButtonBar = buttonBar;

        /// <summary>
        /// Host entry point for pen events. Simulated mode is turned off when devinfo is missing or
        /// not a DuraSign Mobile, and events are ignored until StartDuraSign turns it on again. Any
        /// type other than PenDown is handled as a release.
        /// </summary>
        internal static void DoPenevents(PenEventArgs e)
        {
            logger.Debug("X = {x}, y = {y}, penEvent = {penevent}", e.X, e.Y, e.PenEventType);
            if (devinfo == null || !devinfo.IsDuraSignMobile())
            {
                IsSimulatedSignMode = false;
            }
            if (!IsSimulatedSignMode)
            {
                return;
            }
            if (e.PenEventType == PenEventType.PenDown)
            {
                HandlePenDownEvent(e);
            }
            else
            {
                HandlePenUpEvent(e);
            }
        }

        /// <summary>
        /// A button fires only when this release is at X ≥ 426 and both it and the stored press lie
        /// within the button's inclusive span Y to Y + height. With buttons at 2–54 and 56–108,
        /// pressing at Y 50 and releasing at 60 hits neither.
        /// </summary>
        private static void HandlePenUpEvent(PenEventArgs pen)
        {
            if (pen.X < 426)
            {
                PrevPenEvent = new PenEventArgs(0, 0, PenEventType.PenUp);
                return;
            }
            ButtonsRendered.ToList().ForEach(btn =>
            {
                int end_loc = btn.Y + btn.Height;
                if ((pen.Y >= btn.Y) && (pen.Y <= end_loc) && (PrevPenEvent.Y >= btn.Y) && (PrevPenEvent.Y <= end_loc))
                {
                    // Rotate toggles between 0° and 180°, then deletes the palette and sets it
                    // again at the same region; capture is not stopped.
                    if (btn.Name == "Rotate")
                    {
                        if (DisplayOrientation.DEG_0 == devinfo.GetOrientation())
                        {
                            _ = devinfo.SetOrientation(DisplayOrientation.DEG_180);
                        }
                        else
                        {
                            _ = devinfo.SetOrientation(DisplayOrientation.DEG_0);
                        }
                        _ = Palette.DeletePalette(devinfo, SelectBuf.Both);
                        _ = Palette.SetPalette(devinfo, SelectBuf.Both, (ushort)ButtonsRendered.ElementAt(paletteSwitchindex).Y, 271, 425, 479);
                    }
                    else
                    {
                        // Other buttons stop capture and center the hourglass in the 426×272 area
                        // left of the bar. Only then is the host callback raised, with the kind
                        // parsed from the button's name.
                        _ = StopSignatureCapture();
                        SKImage image = SKImage.FromEncodedData(C.hourGlass);
                        _ = SimpleDialog.UploadImage(devinfo, image, (ushort)((426 - image.Width) / 2), (ushort)((272 - image.Height) / 2), SelectBuf.ShadowBuffer);
                        _ = SimpleDialog.UpdateDisplay(devinfo, CopyBufOption.CopyShadowToCurrent);
                        OnDuraSignMobileButtonEvent((ButtonKind)Enum.Parse(typeof(ButtonKind), btn.Name));
                        logger.Debug("Button {name} is triggered", btn.Name);
                    }
                }
            });

        }

        private static void HandlePenDownEvent(PenEventArgs pen)
        {
            if (pen.X < 426)
            {
                PrevPenEvent = new PenEventArgs(0, 0, PenEventType.PenDown);
                return;
            }
            PrevPenEvent = pen;
        }

        /// <summary>
        /// Applies the same device check as DoPenevents and, while simulated mode is on, redraws
        /// the bar for the signing state.
        /// </summary>
        internal static void SetSignSarted()
        {
            if (devinfo == null || !devinfo.IsDuraSignMobile())
            {
                IsSimulatedSignMode = false;
            }
            if (!IsSimulatedSignMode)
            {
                return;
            }
            UpdateButtonbarAfterStartSignature();
        }

        /// <summary>
        /// Rebuilds the bar from all enabled buttons except Rotate, so Repeat and Ok return. An
        /// upload failure is only logged, and the display is still updated before the palette
        /// colors and region are reapplied.
        /// </summary>
        internal static void UpdateButtonbarAfterStartSignature()
        {
            List<KeyValuePair<ButtonKind, ButtonConfig>> buttonsToRender = (CachedButtonBar.Bind(x => x.Configs).Where(y => y.Value.Enabled)).ToList();
            if (buttonsToRender.FindIndex(x => x.Key.ToString() == "Rotate") > -1)
            {
                _ = buttonsToRender.RemoveAll(x => x.Key.ToString() == "Rotate");
            }
            _ = Palette.DeletePalette(devinfo, SelectBuf.Both);
            Error err = SimpleDialog.UploadImage(devinfo, createButtonBar(devinfo, buttonsToRender), 424, 0, SelectBuf.ShadowBuffer);
            if (err != Error.SUCCESS)
            {
                logger.Error("Error Uploading image {err}", err.ToString());
            }
            err = SimpleDialog.UpdateDisplay(devinfo, CopyBufOption.CopyShadowToCurrent);
            _ = Palette.UpdatePaletteColors(devinfo, SelectBuf.Both, new byte[]
            {
                16, 0, 31, 11,
                16, 3, 31, 12,
                16, 3, 31, 12
            });
            if (ButtonsRendered.Count() > 0)
            {
                _ = Palette.SetPalette(devinfo, SelectBuf.Both, (ushort)ButtonsRendered.ElementAt(paletteSwitchindex).Y, 271, 425, 479);
            }

        }

        /// <summary>
        /// Reports the fixed value 200 for any device without querying it.
        /// </summary>
        internal static Option<int> GetButtonStatus(Device device)
        {
            return Some(200);
        }

        /// <summary>
        /// Stores the callback raised on non-Rotate button releases; a later call replaces the
        /// earlier one.
        /// </summary>
        internal static void SetButtonInvokeEvent(Action<ButtonKind> OnButtonEvent)
        {
            OnDuraSignMobileButtonEvent = OnButtonEvent;
        }
    }
}
