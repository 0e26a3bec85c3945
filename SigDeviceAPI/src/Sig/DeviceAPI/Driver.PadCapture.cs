using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using LanguageExt;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using Sig.Crypto.BioBlocks;
using Sig.DeviceAPI.Helper;
using Sig.DeviceAPI.Internal;
using Sig.DeviceAPI.Internal.Helper;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI;

public partial class Driver : IDriver, IDisposable
{
    private readonly Stopwatch sinceLastPen = new();
    private volatile bool penIsDown;
    private CancellationTokenSource? signStartedFor;
    private Task penEvents = Task.CompletedTask;

    /// <inheritdoc cref="IDriver.SetSignatureRectangle(int,int,int,int,object)"/>
    public Error SetSignatureRectangle(int column, int row, int width, int height, object? Handle = null)
    {
        logger.Debug("Input = {inputs}", new { column, row, width, height });
        signRectangle = Internal.SetSignRectangle.Of(column, row, width, height);
        // A Tablet PC shows its sign form when signing starts.
        _showSignatureRectangleForm = () => ShowSignatureRectangleForm(column, row, width, height, ToPointer(Handle));
        return Error.SUCCESS;
    }

    /// <summary>
    /// A newly selected pad gets a readable mode and shows its customer logo.
    /// </summary>
    private void ResetDevice(Device nextDevice)
    {
        if (nextDevice is not Sig.DeviceCom.Pad) return;
        WaitForValidPadMode(nextDevice);
        ModeSwitch.ToCustomerLogo(nextDevice);
    }

    /// <summary>
    /// The names SetDevice(string) matches.
    /// </summary>
    private static IEnumerable<string> DeviceNamesOf(Device device) => device.Description().AsEnumerable();

    private static SKEncodedImageFormat SignatureFormat(string path) => GetImageFormat(path);

    private Option<byte[]> EncryptInMemory(byte[] prelimHash) => GetPreHashEncryptedRandomNumber(prelimHash);

    /// <summary>
    /// The sign text in the area above the signature rectangle (or on the whole display), on a
    /// display-sized image; for document signing over the sign background.
    /// </summary>
    private Option<SKImage> SetSignTextAdaptively(Internal.SignText signText, bool forDocSign, Option<(double, double)> pixelSize,
        Option<(int, int)> areaAbove, double fromTop_mm, double fromLeft_mm, (int, int) displaySizePix)
    {
        var background = forDocSign ? signBackground : None;
        var textArea = GetSignAreaOffsets(areaAbove.IfNone(displaySizePix), pixelSize, fromTop_mm, fromLeft_mm);
        using var font = new Font(FontFamily.GenericSansSerif, signText.fontSize);
        using var stamped = StamperAgain.StampText(displaySizePix, textArea, signText.text, font, Brushes.Black,
            background.IsSome ? Color.Transparent : Color.White);
        var text = stamped.ToSKImage();
        return background.Map(b =>
        {
            using var surface = SKSurface.Create(new SKImageInfo(text.Width, text.Height));
            surface.Canvas.DrawImage(b, SKRect.Create(text.Width, text.Height));
            surface.Canvas.DrawImage(text, 0, 0);
            return surface.Snapshot();
        }).IfNone(text);
    }

    private StartSignatureModeLazy StartSignatureWithColorScreenPad(SignMode mode) => () =>
        eitDevice.Map(d => signPadStart(d, mode, GetSignBackground(mode == SignMode.DocumentSign).MatchUnsafe(x => x, () => null!)))
            .Match(identity, identity);

    /// <summary>
    /// Starts a capture on a pad: the background, the signature rectangle and mode, then the pen
    /// reports feed the biometric data, the image (the pad's bitmap, or the samples of a V1 pad)
    /// and the events; the buttons are polled.
    /// </summary>
    private Error signPadStart(Device device, SignMode mode, SKImage? image)
    {
        var padMode = mode == SignMode.DocumentSign ? PadMode.DocSign : PadMode.Signature;
        var duraSignMobile = mode == SignMode.DuraSignMobile;
        _signFinishedCts = new CancellationTokenSource();
        _receiveCts = new CancellationTokenSource();
        resizeFactors = None;
        penIsDown = false;

        if (!duraSignMobile && device.IsColorPad())
            LoadColourBackground(device, padMode, image);

        PenDrawing.Enable(device);
        var error = duraSignMobile
            ? StartDuraSignMobile(device, image)
            : SignatureDevice.EnterSignatureMode(device, padMode, signRectangle, resizeFactors, DisplayHelper.GetDisplaySizeOpt(this).Map(ToSKSize));
        if (error == Error.SUCCESS && !duraSignMobile && !device.IsColorPad() && image != null)
            error = BlackAndWhitePad.StartBwSignature(device, image)();
        if (error != Error.SUCCESS)
            return error;

        // The pad reports the bitmap of the rectangle and mode it now holds.
        var painting =
            from size in device.QueryBitmapSize().ToOption()
            from points in PointSmoother.Of(size.Width, size.Height)
            let canvas = signRectangle.Map(r => (r.ResizedWidth(resizeFactors), r.ResizedHeight(resizeFactors))).IfNone((0, 0))
            from sizes in PadImageSizes.Of(size.Width, size.Height, canvas.Item1, canvas.Item2) | PadImageSizes.Of(size.Width, size.Height, size.Width, size.Height)
            select (points, new PadImagePainter(sizes, points.GetPoints, _readSignatureImageOptions.skLineColor,
                _readSignatureImageOptions.LineWidth, _readSignatureImageOptions.ResizeOptions.HasFlag(ResizeOptions.Crop)));
        if (painting.IsNone)
            return Error.GENERAL_FAILURE;
        var (smoother, painter) = painting.IfNoneUnsafe(() => default);
        _padImagePainter.Do(p => p.Dispose());
        _padImagePainter = painter;
        _getSignatureImage = new GetSignatureImage(painter.GetImage);

        var frames = BioDataFrames.Of(SignatureDevice.GetDecryptTransform(device, device.CannotEncrypt() ? None
                : _RealTimeDecryption.privateNotaryKey.Map(key => DecryptArgs.Of(GetCryptoId(), key)))
            .IfNone(() => device.CannotEncrypt() ? new BioBlockEncryptor() : new BioBlockReturn()));
        _bioDataFrames = frames;
        var processor = new PadReportProcessor(
            (block, count) => frames.ProcessBiometricFrames(block, count),
            r => OnPenReport(smoother, smoother.DecompressBitmapData(r),
                new BioBlock(r.LineNum1, r.XPos1, r.YPos1, r.ZPressure1, r.LineNum2, r.XPos2, r.YPos2, r.ZPressure2)),
            block => OnPenReport(smoother, smoother.DrawDecryptedBioBlock(block), block));
        _reportProcessor = processor;

        // The listener's new token lets pen events through; the first report may come at once.
        if (!duraSignMobile)
            SetTimer(TimerListener.StartButtonListener(device, padMode, InvokeButtonEvent));
        SignatureDevice.StartReceiver(device, processor, _receiveCts.Token, tcpWrapper);
        StartTimeout();
        return Error.SUCCESS;
    }

    /// <summary>
    /// The sign text or background of a colour pad: the document page in document signing, else
    /// the sign info above the rectangle (the pad's own SignInfoFg file without an image).
    /// </summary>
    private Error LoadColourBackground(Device device, PadMode padMode, SKImage? image)
    {
        if (image == null)
        {
            if (padMode != PadMode.DocSign)
                FileSystem.LoadSignInfoFgFromDownloadedResource(device);
            return Error.SUCCESS;
        }
        return padMode == PadMode.DocSign
            ? device.LoadAsBmp_PdfPage(image, (x, y) => resizeFactors = ResizeFactors.Of(x, y))
            : device.LoadBitmap(image, "Bmp_SignInfoFg", None);
    }

    private Error StartDuraSignMobile(Device device, SKImage? image)
    {
        DuraSignMobile.EnablePenListenerInSimpleDialogMode = () => SetTimer(TimerListener.StartPenListener(device, InvokePenEvent));
        DuraSignMobile.StopSignatureCapture = StopEverything;
        DuraSignMobile.StartTimeout = StartTimeout;
        DuraSignMobile.SetButtonInvokeEvent(InvokeButtonEvent);
        DuraSignMobile.SetCachedButtonBar(getCachedButtonBar(ButtonBarMode.DocSign));
        return image == null ? device.StartDuraSignMobile() : device.StartDuraSignMobile(image)();
    }

    /// <summary>
    /// Runs on the receiving thread: new ink raises SignImgChanged; the samples give pen down and up.
    /// </summary>
    private Unit OnPenReport(PointSmoother smoother, bool newInk, BioBlock samples)
    {
        if (newInk)
        {
            smoother.SmoothPointList(false);
            IncrementSignImgChangedCount();
        }
        OnPenSample(samples.X1, samples.Y1, samples.Z1);
        OnPenSample(samples.X2, samples.Y2, samples.Z2);
        return unit;
    }

    private void OnPenSample(int x, int y, int pressure)
    {
        if (0 < pressure && !penIsDown)
            InvokeDown(x, y);
        else if (0 == pressure && penIsDown)
            InvokeUp(x, y);
        else if (0 < pressure)
            sinceLastPen.Restart();
    }

    /// <summary>
    /// The first pen down of a capture raises SignStarted and starts waiting for SignFinished: the
    /// pen up for SignFinishedMillisecondsTimeout.
    /// </summary>
    private void InvokeDown(int x = 0, int y = 0)
    {
        penIsDown = true;
        sinceLastPen.Restart();
        if (signStartedFor != _signFinishedCts)
        {
            signStartedFor = _signFinishedCts;
            Task.Run(InvokeSignStarted);
            if (IsSignFinishedEnabled)
                SignFinishedTask.StartSignFinishedTask(_signFinishedCts.Token, InvokeSignFinished,
                    () => !penIsDown && SignFinishedMillisecondsTimeout < sinceLastPen.ElapsedMilliseconds);
        }
        RaisePenEvent(new PenEventArgs(x, y, PenEventType.PenDown));
    }

    private void InvokeUp(int x = 0, int y = 0)
    {
        penIsDown = false;
        sinceLastPen.Restart();
        RaisePenEvent(new PenEventArgs(x, y, PenEventType.PenUp));
    }

    /// <summary>
    /// In order, but off the receiving thread: it must not wait for signEventLock while a button
    /// or sign-finished handler holding that lock waits for the pad's reply.
    /// </summary>
    private void RaisePenEvent(PenEventArgs e) => penEvents = penEvents.ContinueWith(_ => InvokePenEvent(e));

    /// <summary>
    /// No event reports it; it is logged.
    /// </summary>
    private void InvokeOverPressure(OverPressureArgs args) =>
        logger.Warn("Pen pressure {wrongValue} is out of the range {rightRange} ({between}).", args.wrongValue, args.rightRange, args.between);

    private sealed class OverPressureArgs
    {
        internal readonly string between, wrongValue, rightRange;

        internal OverPressureArgs(string between, string wrongValue, string rightRange) =>
            (this.between, this.wrongValue, this.rightRange) = (between, wrongValue, rightRange);
    }
}
