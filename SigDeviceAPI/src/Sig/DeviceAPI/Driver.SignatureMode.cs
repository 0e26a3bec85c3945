using LanguageExt;
using System.Diagnostics;
using TabletPc;
using System.Drawing.Imaging;
using Sig.DeviceAPI.Internal;
using Sig.DeviceAPI.Helper;
using Sig.DeviceCom;
using Sig.DeviceAPI.Internal.Pad;
using SkiaSharp;
using LanguageExt.Common;
using SkiaSharp.Views.Desktop;
using System.Drawing;
using System.Runtime.InteropServices;
using static SkiaSharp.SKPath;
using static LanguageExt.Prelude;
using Microsoft.Win32;
using System.Resources;
using System.Text.RegularExpressions;
using Sig.DeviceAPI.Internal.License;
using Sig.DeviceAPI.Internal.Config;
using Sig.DeviceAPI.Internal.Config.Pad;
using Sig.DeviceAPI.Internal.DV;

namespace Sig.DeviceAPI;

public partial class Driver : IDriver, IDisposable
{
    public Error SetSignBackground(byte[] image, int page, int numberOfPages)
    {
        // The page number string is set even when the image later fails to decode.
        optDevice.Do(d => DocView.SetDocViewPageNumStr(d, page, numberOfPages));

        // A byte array that SkiaSharp cannot decode returns GENERAL_FAILURE without changing the
        // current background.
        return Prelude.Optional(SKImage.FromEncodedData(image))
            .Map(SetSignBackground)
            .IfNone(Error.GENERAL_FAILURE);
    }

    internal Error SetSignBackground(SKImage image)
    {
        // Setting null clears the stored background and returns GENERAL_FAILURE.
        signBackground = Prelude.Optional(image);
        return LogReturn(signBackground.Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE));
    }

    public Error SetSignBackground(Bitmap bitmap, int page, int numberOfPages)
    {
        return eitDevice
            .Map(devInfo =>
            {
                DocView.SetDocViewPageNumStr(devInfo, page, numberOfPages);
                return SetSignBackground(bitmap);
            })
            .Match(identity, identity);
    }

    public Error SetSignBackground(string fileNameAndPath)
    {
        logger.Debug("{input}", new { fileNameAndPath });

        try
        {
            if (!File.Exists(fileNameAndPath))
            {
                logger.Error("File not found: {0}.", fileNameAndPath);
                return Error.FileNotFound;
            }

            var result = Prelude.Optional(SKImage.FromEncodedData(File.ReadAllBytes(fileNameAndPath)))
                .Match(
                   Some: SetSignBackground,
                   None: () =>
                   {
                       logger.Error("Failed to decode an image: {0}", fileNameAndPath);
                       return Error.GENERAL_FAILURE;
                   });

            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            // These two exception messages are treated as a lost device connection; any other
            // exception is reported as ExceptionCaught.
            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    public Error SetSignText(string text, int fontSize)
    {
        // An invalid text or font size leaves signText empty, so GetSignBackground falls back to
        // the background image.
        signText = Internal.SignText.Of(text, fontSize);
        var result = signText.Match(_ => Error.SUCCESS, () => Error.GENERAL_FAILURE);

        logger.Debug("Input = {inputs}", new { fontSize, text });
        return LogReturn(result);
    }

    /// <summary>
    /// SignText takes precedence over a background image; with no connected device the result is
    /// None.
    /// </summary>
    private LanguageExt.Option<SKImage> GetSignBackground(bool forDocSign) =>
        optDevice.Bind(d =>
            // SignText wins ...
            signText.Match(theSignText => SetSignTextAdaptively(d, theSignText, forDocSign),
                // ... lost, SignTextImage? ...
                () => GetResizedSignBackground(forDocSign)));

    // if signBackground is set w/o SignText and doc-signing mode, we shall return it
    private LanguageExt.Option<SKImage> GetResizedSignBackground(bool forDocSign) =>
        forDocSign ? signBackground : None;

    private LanguageExt.Option<SKImage> SetSignTextAdaptively(Device device, Internal.SignText signText, bool forDocSign)
    {

        // Only generation 7 devices with firmware major version 4 or higher count here; an unknown
        // generation or firmware version counts as false.
        bool IsBadG7(Device e) =>
            DeviceEx.Generation(e)
                .Match(gen =>
                {
                    if (7 == gen)
                    {
                        var fwVer = DeviceEx.FirmwareVersion(e);
                        return fwVer.Map(x => 4 <= x.Major).IfNone(false);
                    }

                    return false;
                }, false);


        // It loooks like newer hardware does not have any calibration artefact. Inital test of HD11 in grey scale
        // shows that SigText(signTextImage) displays center on display if rectangle is not overflowing, like without
        // PixelAdjust. Don't ask me why, it just works. Background image adjustment works as well.
        var pixelSize = DisplayHelper.GetPixelSizeOpt(this);
        LanguageExt.Option<(int, int)> displaySize = DisplayHelper.GetDisplaySizeSansBar(this);
        var areaAbove = StandardSignatureRectangle.GetAreaAboveStandardSignatureRectangle(device);

        // Both margins are in millimetres: colour pads and DuraSign Mobile get 2 mm on the left
        // and top, the generation-7 case gets 2 mm on top only, and other devices get no margin.
        double fromTop_mm = 0.0;
        // let's leave a margin(2mm) between the border to the drawing
        double fromLeft_mm = Sig.DeviceCom.DeviceEx.IsColorPad(device) ? 2
            : IsBadG7(device)
                ? 0
                : Sig.DeviceCom.DeviceEx.IsDuraSignMobile(device)
                    ? 2
                    : 0;

        fromTop_mm = Sig.DeviceCom.DeviceEx.IsColorPad(device) ? 2
            : IsBadG7(device)
                ? 2
                : Sig.DeviceCom.DeviceEx.IsDuraSignMobile(device)
                    ? 2
                    : 0;

        // With no known display size there is no sign-text image, so the background is None.
        return displaySize.Bind(displaySizePix => SetSignTextAdaptively(signText, forDocSign, pixelSize,
            areaAbove, fromTop_mm, fromLeft_mm, displaySizePix));
    }

    public Error StartSignatureMode(SignMode mode)
    {
        logger.Debug("Input = {inputs}", new { mode });

        // Any capture, timer or listener still running is stopped before a new mode starts, so two
        // captures never run at once.
        StopEverything();

        var ret = IsTablet()
            ? GetStartSignatureModeWithTablet()
            : optDevice.ToEither(Error.DeviceNotConnected)
                .Bind(devInfo => GetStartSignatureModeWithPad(devInfo, mode));

        // Building the start action only checks its preconditions; the hardware start happens when
        // the lazy action runs, impersonating the console user when running as NT SYSTEM.
        return ret.Bind(x => Impersonation.ImpersonateConsoleIfNtSystem(() => x())
                            .ToEither(Error.GENERAL_FAILURE))
                  .Match(LogReturn, LogReturn);
    }

    private static Error LogReturn(Error error)
    {
        if (error == Error.SUCCESS)
            logger.Debug(error);
        else
            logger.Error(error);

        return error;
    }

    private Either<Error, StartSignatureModeLazy> GetStartSignatureModeWithPad(Device device, SignMode mode)
    {
        const string mode2 = "MODE_KEY_PLACEHOLDER";

        // Mode selection and key opening run under the device lock, but the returned action starts
        // capture later, outside this lock.
        return device.Lock<Either<Error, StartSignatureModeLazy>>(() =>
        {
            StartSignatureModeLazy ret;
            switch (mode)
            {
                case SignMode.StandardSign:
                    ret = () => StartSignatureWithGrayPad(GetSignBackground(false))();
                    Decryption.OpenWithAes(mode2);
                    break;

                case SignMode.DuraSignMobile:
                    ret = () => StartSignatureWithDuraSignMobile(GetSignBackground(false))
                        .Match(start => start(), error => error);
                    Decryption.OpenWithAes(mode2);
                    break;

                case SignMode.ColorPad:
                    ret = () => StartSignModeWithStepOverColorScreenPad(device, SignMode.ColorPad);
                    break;

                case SignMode.DocumentSign:
                    ret = () => StartSignModeWithStepOverColorScreenPad(device, SignMode.DocumentSign);
                    driverLicense.OnDocuSignOn(device);
                    break;

                // An unknown mode returns ArgumentOutOfRange before any key is opened or stamping
                // is configured.
                default:
                    logger.Debug("Returns {0}", Error.ArgumentOutOfRange);
                    return Error.ArgumentOutOfRange;
            }

            // Stamping is configured only for a recognised mode, after the start action and key
            // are chosen.
            SetShallStamp(() => driverLicense.ShallStampWithPad(mode, DeviceProperties));
            return ret;
        });
    }

    #region SignTimeout

    /// <summary>
    /// Starts a new timeout.
    /// When the timeout has not been cancelled after the configured time span,
    /// the timeout event is invoked.
    /// </summary>
    private void StartTimeout()
    {
        // The previous token source is cancelled before it is replaced, so a pending delay task
        // from an earlier capture sees cancellation and never fires a stale timeout.
        _signTimeoutCts.Cancel();
        _signTimeoutCts = new CancellationTokenSource();
        var token = _signTimeoutCts.Token;

        // A zero or negative SignTimeout means no timeout; the old source is still cancelled and
        // replaced first.
        if (SignTimeout <= TimeSpan.Zero)
        {
            logger.Debug("No timeout started.");
            return;
        }

#pragma warning disable CS4014
        // start a thread to check whether timeout or not
        Task.Run(async () =>
        {
            await Task.Delay(SignTimeout);
            // The cancellation check and the timeout event run under signEventLock, so a stop or a
            // new start that cancels the token cannot interleave with raising the event.
            lock (signEventLock)
            {
                // This checks the token captured for this start, so after a restart an older delay
                // task sees its own cancelled token and does not raise the timeout.
                if (token.IsCancellationRequested == false)
                    InvokeTimeout();
            }
        }, _signTimeoutCts.Token);
#pragma warning restore CS4014
    }

    #endregion // SignTimeout

    private Either<Error, StartSignatureModeLazy> GetStartSignatureModeWithTablet()
    {
        // The signature rectangle form must be shown first; if that fails, nothing else is set up.
        var defaultError = _showSignatureRectangleForm();
        if (defaultError != Error.SUCCESS)
            return defaultError;

        SetShallStamp(driverLicense.ShallStampWithTabletPC);

        // A new set of bio data frames is created for each tablet capture, so points from an
        // earlier capture are not mixed in.
        _bioDataFrames = BioDataFrames.Of(new Sig.Crypto.BioBlocks.BioBlockEncryptor());

        var cts = new CancellationTokenSource();

        Stopwatch sw = Stopwatch.StartNew();
        Action newPoints = delegate { logger.Debug($"SW.ET_MS:{sw.ElapsedMilliseconds}"); sw.Restart(); };
        newPoints += () => logger.Debug($"T:{Thread.CurrentThread.Name} Id:{Thread.CurrentThread.ManagedThreadId}");
        var tabletImageProcessor = new TabletImagePainter(() => _signatureRectangleForm.IfSome(x => x.Invalidate()), () => IncrementSignImgChangedCount());

        Action<TabletPenArgs> setImageAndRaiseEvents = args =>
        {
            var f = _bioDataFrames.MatchUnsafe(
                Some: x => tabletImageProcessor.Draw(x, args.BioMatrix),
                None: () => Error.GENERAL_FAILURE);

            // If drawing fails, pen up/down and pressure events are not raised for that sample.
            if (f != Error.SUCCESS)
                return;
            switch (args.UpDown)
            {
                case TabletPenUpDown.Down:
                    InvokeDown(args.X2, args.Y2);
                    break;
                case TabletPenUpDown.Up:
                    InvokeUp(args.X2, args.Y2);
                    break;
                default:
                    break;
            }
            // Pressure above Runner.MaxPressure raises an over-pressure event that reports the
            // allowed range from PRESSURE_MIN to MaxPressure.
            if (Runner.MaxPressure < args.Pressure)
                InvokeOverPressure(
                    new OverPressureArgs(between: ".99999994",
                     wrongValue: args.BioMatrix.BioData[Runner.BioDataIndex.Pressure].ToString(),
                     rightRange: Runner.PRESSURE_MIN + "～" + Runner.MaxPressure)
                );
        };

        _getSignatureImage = Prelude.Some(new GetSignatureImage(tabletImageProcessor.GetImage));

        return _bioDataFrames.ToEither(Error.GENERAL_FAILURE)
            .SelectMany(theFrames => _signatureRectangleForm.ToEither(Error.SignatureRectangleNotSet),
                            (theFrames, theForm) => new { theFrames, theForm })
            .SelectMany(x =>
            {
                void runSig()
                {
                    try
                    {
                        // StartPolling's task is not awaited here; polling runs in the background
                        // until cts is cancelled.
                        _tabletRunner.Match(runner =>
                        {
                            var temp = runner.StartPolling(cts.Token, setImageAndRaiseEvents);
                            return temp;
                        },
                        () => { return Task.CompletedTask; });
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                }

                StartSignatureModeLazy startSignature = () =>
                {
                    Debug.Assert(x.theFrames != null);

                    _signFinishedCts = new CancellationTokenSource();
                    _timerCts = new CancellationTokenSource();
                    penIsDown = false;
                    StartTimeout();
                    runSig();

                    // The start reports SUCCESS only when a tablet runner exists, even though
                    // polling errors are only logged.
                    return _tabletRunner.Map(_ => Error.SUCCESS).IfNone(Error.GENERAL_FAILURE);
                };

                return Prelude.Right(startSignature);
            }, (x, theEnter) => theEnter);
    }

    private StartSignatureModeLazy StartSignatureWithGrayPad(LanguageExt.Option<SKImage> image) =>
    eitDevice.Map(
        devInfo => new StartSignatureModeLazy(() =>
        {
            // A missing image becomes null, so signPadStart receives null when no background
            // applies.
            var img = image.MatchUnsafe(
                                x => x,
                                () =>
                                {
                                    return null;
                                }
                                );
            return signPadStart(devInfo, SignMode.StandardSign, img);
        }
    )
).IfLeft(error => () => error);

    private Either<Error, StartSignatureModeLazy> StartSignatureWithDuraSignMobile(LanguageExt.Option<SKImage> image) =>
        eitDevice.Map(
            devInfo => new StartSignatureModeLazy(() =>
            {
                var img = image.MatchUnsafe(
                                    x => x,
                                    () => null
                                    );
                return signPadStart(devInfo, SignMode.DuraSignMobile, img);
            }
        )
    ).IfLeft(error => () => error);

    private Error StartSignModeWithStepOverColorScreenPad(Device device, SignMode mode)
    {
        // The key list is tried in order under the device lock; the loop stops at the first key
        // whose start returns SUCCESS, and if none succeeds the last attempt's error is returned.
        return device.Lock(() =>
        {
            var ary = device switch
            {
                DeviceSPW100 _ =>
                    new[]
                    {
                            "KEY_PLACEHOLDER_1",
                            "KEY_PLACEHOLDER_2",
                            "KEY_PLACEHOLDER_3",
                            "KEY_PLACEHOLDER_4"
                    },
                _ =>
                    new[]
                    {
                            "KEY_PLACEHOLDER_5",
                            "KEY_PLACEHOLDER_6",
                            "KEY_PLACEHOLDER_7",
                            "KEY_PLACEHOLDER_8"
                    },
            };

            var result = Error.GENERAL_FAILURE;

            foreach (var item in ary)
            {
                // The check runs before opening the next key, so a successful start is never
                // followed by another OpenWithAes call that would replace the working key.
                if (result is Error.SUCCESS)
                    break;

                Decryption.OpenWithAes(item);
                var f = StartSignatureWithColorScreenPad(mode);
                result = f();
            }

            if (result is not Error.SUCCESS)
            {
                return result;
            }

            // When the doc-sign mode says to stop at the first page, capture is stopped about 100
            // ms later on a separate thread, so this method still returns SUCCESS and releases the
            // device lock first.
            if (DocuSign.StopAtFirstPage.Is(mode))
            {
                new Thread(() =>
                {
                    Thread.Sleep(100);
                    StopEverything();
                }).Start();
            }

            return Error.SUCCESS;
        });
    }

    private static Error LogError(Error error)
    {
        if (error != Error.SUCCESS)
            logger.Error("Returns {return}({asInt})", error, (int)error);

        return error;
    }

    /// <summary>
    /// Stop signature caputure forcely.
    /// </summary>
    /// <returns>SUCCESS if succeed</returns>
    public Error StopSignatureCapture()
    {
        return StopEverything();
    }

    private Error StopEverything()
    {
        // Every pending timeout, finish, hash dialog, timer and receive token is cancelled first,
        // so no background task raises an event after capture has stopped.
        _signTimeoutCts.Cancel();
        _signFinishedCts.Cancel();
        _hashDialogCts.Cancel();
        _timerCts.Cancel();
        _receiveCts?.Cancel();
        StopSignImgChangedTimer();

        if (IsTablet())
        {
            // On a tablet the pad path is skipped; without a tablet runner the result is
            // GENERAL_FAILURE.
            return _tabletRunner.Match(runner => CloseTabletPcSignRectangle(), Error.GENERAL_FAILURE);
        }

        bool inSimpleDialog()
        {
            var x = from d in optDevice
                    from mode in Internal.Pad.ModeState.GetModeOpt(d)
                    where mode == PadMode.SimpleDialog
                    select mode;

            return x.IsSome;
        }

        void EnableTouchOnPadAndPenListener()
        {
            Call(Internal.Pad.PenDrawing.Enable);

            optDevice.Map(d => TimerListener.StartPenListener(d, InvokePenEvent))
                .IfSome(SetTimer);
        }

        // Pen drawing must be disabled before anything else; if that fails, its error is returned
        // and the simple-dialog listener is not restarted.
        var result = Call(Internal.Pad.PenDrawing.Disable); // Required for Signtimeout
        if (result != Error.SUCCESS)
            return result;

        // A device left in simple-dialog mode gets touch drawing and its pen listener back,
        // because stopping capture must not leave the dialog unresponsive.
        if (inSimpleDialog())
            EnableTouchOnPadAndPenListener();

        logger.Debug("Returns {return}({asInt})", result, (int)result);
        return result;
    }

    /// <summary>
    /// Upload a screen available when the pad is powered off, a system error occured, or sig.apx is not running
    /// </summary>
    /// <param name="fileName">name of the file to upload</param>
    /// <param name="number">Screen number to save to.
    /// 0...Promotional screen when pad is powered off (Must be 100x100 pixel)
    /// 1...Customer logo screen when system error occurs
    /// 2...Customer logo screen when sig.apx is not running
    /// 3...Manual intervention screen when a firmware update fails
    /// </param>
    /// <param name="rotation">Display screen orientation</param>
    /// <param name="screenTime">0: no timeout, 1~255: screen time for pad to display the screen in seconds</param>
    /// <returns>SUCCESS if succeeded</returns>
    public Error UploadPromoScreen(string fileName, int number, DisplayOrientation rotation, int screenTime)
    {
        logger.Debug("Input = {inputs}", new { fileName, number, rotation, screenTime });

        try
        {
            // A device without properties, or with a feature value of zero or less, is treated as
            // unable to do portrait mode.
            bool canPortraitMode = 0 < (DeviceProperties?.Features.PortraitModeSupport ?? -1);
            var result = Call((d) => PromoScreen.Upload(d, fileName, number, rotation, screenTime, canPortraitMode));

            // The pad always come back to the "tag-on" screen when the promotional screen is setting. 
            // Two fingers touching  may keep the new promotional screen... 
            Call(d => ModeSwitch.ToCustomerLogo(d));

            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    /// <summary>
    /// A device shows the "ClearScreen" screen.
    /// One may want to call UploadPromoScreen(), CreateSimpleDialogText, or CreateSimpleDialogImage after calling
    /// this method.
    /// 
    /// SigPads alwayes shows the "ClearScreen" screen after each opertion even if it is called at the initialization, regardless that it's in the
    /// CustomLogo mode(a promotinal screen) If you don't need it at the initialization, don't call it.
    /// </summary>
    /// <returns></returns>
    public Error SetSimpleDialogMode()
    {
        try
        {
            StopEverything();
            // StopEverything already cancels this token; the call is repeated just before the
            // simple-dialog timer is started.
            _timerCts.Cancel();

            Either<Error, System.Threading.Timer> eithPadmode = eitDevice.Bind(d => Internal.Pad.SimpleDialog.Start(d, InvokePenEvent));
            var result = eithPadmode.Match<Error>(
                Right: x =>
                {
                    SetTimer(x);
                    return Error.SUCCESS;
                }, Left: identity, Bottom: null);
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    // SetResource() sets an image resource that can be referenced from simple dialog text resources

    public Error SetSimpleDialogResourceImage(Bitmap bitmap, int column, int row, SelectBuf drawbuf) =>
        SetSimpleDialogResourceImage(bitmap.ToSKImage(), column, row, drawbuf);

    public Error SetSimpleDialogResourceImage(byte[] image, int column, int row, SelectBuf drawbuf) =>
        Prelude.Optional(SKImage.FromEncodedData(image))
            .Map(x => SetSimpleDialogResourceImage(x, column, row, drawbuf))
            .IfNone(Error.GENERAL_FAILURE);

    // SetResource() sets an image resource that can be referenced from simple dialog text resources
    internal Error SetSimpleDialogResourceImage(SKImage image, int column, int row, SelectBuf drawbuf)
    {
        logger.Debug("Input = {inputs}", new { image, column, row, drawbuf });

        try
        {
            // Column and row are cast to ushort, so negative or too-large values wrap around and
            // are not rejected.
            var result = Call(d => Internal.Pad.SimpleDialog.UploadImage(d, image, (ushort)column, (ushort)row, drawbuf));
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    // SetResource() set an image or font resource that can be referenced from simple dialog text resources. The file must be PNG or Shadowfont format.
    public Error SetSimpleDialogResourceImage(string fileName, int posX, int posY,
        SelectBuf drawbuf, SimpleDialogFileLoadOptions fileuploadOption)
    {
        logger.Debug("Input = {inputs}", new { fileName, posX, posY, drawbuf });

        try
        {
            var result = Call(d => Internal.Pad.SimpleDialog.UploadImage(d, fileName, Internal.Pad.FileType.Image,
                (ushort)posX, (ushort)posY, drawbuf, fileuploadOption));
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    // SetResource() set an image or font resource that can be referenced from simple dialog text resources. The file must be PNG or Shadowfont format.
    public Error SetSimpleDialogResourceFont(string fileName, SimpleDialogFileLoadOptions loadOption)
    {
        logger.Debug("Input = {inputs}", new { fileName, loadOption });

        try
        {
            return Call(d => Internal.Pad.SimpleDialog.UploadImage(d, fileName, Internal.Pad.FileType.SOFont,
                (ushort)0, (ushort)0, SelectBuf.ShadowBuffer, loadOption));
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    // ClearDisplay() writes "black" in a specified screen buffer(s). 
    public Error SetSimpleDialogClearDisplay(SelectBufClearOption buf)
    {
        logger.Debug("Input = {inputs}", new { buf });

        try
        {
            var result = Call(d => Internal.Pad.SimpleDialog.FillScreen(d, Prelude.Some(SKColors.Black), buf));
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    // UpdateDisplay() short-hand commands for updating display buffer contents
    public Error UpdateSimpleDialogDisplay(CopyBufOption bufOption)
    {
        logger.Debug("Input = {inputs}", new { bufOption });

        try
        {
            var result = Call(d => Internal.Pad.SimpleDialog.UpdateDisplay(d, bufOption));
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    // CreateText() creates a text resource that can be referenced from COMMAND_CUSTOM_DIALOG.
    private Error CreateSimpleDialogResourceText(string text, int posX, int posY,
                                         SKColor textColor, SKColor bgmColor)
    {
        logger.Debug("Input = {inputs}", new { posX, posY, textColor, bgmColor, text });

        try
        {
            var result = Call(d => Internal.Pad.SimpleDialog.CreateText(d, text, (ushort)posX, (ushort)posY, textColor, bgmColor));
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    // CreateText() creates a text resource that can be referenced from COMMAND_CUSTOM_DIALOG.
    public Error CreateSimpleDialogText(string text, int posX, int posY,
                                         System.Drawing.Color textColor, System.Drawing.Color bgmColor)
    {
        return CreateSimpleDialogResourceText(text, posX, posY, textColor.ToSKColor(), bgmColor.ToSKColor());
    }

    // CreateText() creates a text resource that can be referenced from COMMAND_CUSTOM_DIALOG.
    public Error CreateSimpleDialogText(string text, int posX, int posY,
                                         int textColor32, int bgmColor32)
    {
        // The ints are read as raw 32-bit ARGB values, for example 0xFFFF0000 is opaque red.
        return CreateSimpleDialogResourceText(text, posX, posY, new SKColor((uint)textColor32), new SKColor((uint)bgmColor32));
    }

    // SetModeContinuousScroll() sets the display mode to continuous scroll with pinch button
    // tileWidth: must me one of 320, 640, 960, 1280 or 1344
    // numberOfPages: set the number of full pages of the document without the cover page.
    // numberOfTiles: set the number of tiles created from the document excluding the last half page.
    // startTileNumber
    // startTileOffset: set the lower half page offset of the starting tile relative to the screen from top to bottom in pixels.
    // buttonText: set the text label to display on the Sign button.
    public Error SetContinuousScrollMode(int numberOfPages, int numberOfTiles, int startTileNumber, int startTileOffset, string buttonText, int tileWidth, int tileHeight = 702)
    {
        logger.Debug("Input = {inputs}", new { tileWidth, tileHeight, startTileNumber, numberOfPages, startTileOffset, numberOfTiles, buttonText });


        try
        {
            var result = Error.SUCCESS;
            ContinuousScrollParameters modeParameters;

            modeParameters = new ContinuousScrollParameters()
            {
                TileWidth = tileWidth,
                StartTileNumber = startTileNumber,
                StartTileOffset = startTileOffset,
                NumberOfPages = numberOfPages,
                NumberOfTiles = numberOfTiles,
                ButtonText = buttonText
            };

            result = eitDevice.Map(d => ContinuousScrollEx.StartContinuousScroll(d, modeParameters))
                .Match(identity, identity);

            // The scroll listener starts only after the device accepted scroll mode.
            if (Error.SUCCESS == result)
                StartContinuousScrollListener();

            logger.Debug("Returns {return}({asInt})", result, (int)result);

            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }

    private void StartContinuousScrollListener()
    {
        // StopEverything cancels the pen and timer listeners, so the scroll listener replaces
        // rather than runs alongside them.
        StopEverything();
        Action<ScrollEventArgs> onScroll = e =>
        {
            // Scroll events are raised on the thread pool with a null sender, so handlers may run
            // concurrently and out of order.
            Task.Run(() => ScrollEvent?.Invoke(null, e));
        };

        optDevice.Map(d => TimerListener.StartContinuousScrollListener(d, onScroll,
                    () => InvokeButtonEvent(Sig.DeviceAPI.ButtonKind.StartSignature)))
                .IfSome(SetTimer);
    }

    /// <summary>
    /// Uploads a Continuous Scroll tile to device
    /// </summary>
    /// <param name="image">Image to upload</param>
    /// <param name="tileNumber">Currently uploading tile</param>
    /// <param name="pageNumber">Currently uploading page number</param>
    /// <param name="maxTileNumber">Total number of tiles</param>
    /// <returns>SUCCESS if succeeded</returns>
    public Error UploadContinuousScrollTile(Bitmap image, int tileNumber, int pageNumber, int maxTileNumber) =>
        UploadContinuousScrollTile(image.ToSKImage(), tileNumber, pageNumber, maxTileNumber);

    public Error UploadContinuousScrollTile(byte[] image, int tileNumber, int pageNumber, int maxTileNumber) =>
        Prelude.Optional(SKImage.FromEncodedData(image))
            .Map(x => UploadContinuousScrollTile(x, tileNumber, pageNumber, maxTileNumber))
            .IfNone(Error.GENERAL_FAILURE);


    internal Error UploadContinuousScrollTile(SKImage image, int tileNumber, int pageNumber, int maxTileNumber)
    {
        logger.Debug("Input = {inputs}", new { image, tileNumber, pageNumber, maxTileNumber });

        try
        {
            // Tile, page and count are cast to ushort, so values outside 0 to 65535 wrap around.
            var result = Call(d => ContinuousScrollEx.UploadTile(d, image, CSResourceName,
                            (ushort)tileNumber, (ushort)pageNumber, (ushort)maxTileNumber));

            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);

            if (e.Message == "SetFeature failed." || e.Message == "GetFeature failed.")
                return Error.ConnectionLost;

            return Error.ExceptionCaught;
        }
    }
}
