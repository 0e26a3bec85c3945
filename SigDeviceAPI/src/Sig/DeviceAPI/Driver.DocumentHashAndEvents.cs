/*
 * Implements the document-view, signing-hash, signature-area and event-dispatch part of the
 * Driver. Document images are drawn on the pad after a configuration switch, and hashes are signed
 * either on the pad or in memory with an RSA key. The outcomes are stored in fields such as
 * encryptedAesKey, signedDocHash, publicNotaryKey, signRectangle and signBackground. Button and
 * pen events are dropped while _timerCts is cancelled, and SignFinished is dropped while
 * _signFinishedCts is cancelled. signEventLock serialises these checks. Signature-image changes
 * are counted and turned into throttled SignImgChanged events by a lazily started timer.
 */
using LanguageExt;
using LanguageExt.Common;
using static LanguageExt.Prelude;
using SigInternal = Sig . DeviceAPI . Internal;
using Sig.DeviceCom;
using Sig.CryptoLibrary;
using System;
using System . Collections . Generic;
using System . Diagnostics;
using System . Drawing;
using System . Linq;
using System . Text . RegularExpressions;
using Microsoft.Win32;
using System . Threading;
using System . Threading . Tasks;
using System.Drawing.Imaging;
using NLog;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SigPad = Sig . DeviceAPI . Internal . Pad;
using System . Security . Cryptography;
using System.Security.Cryptography.X509Certificates;
using static Sig . DeviceAPI . Internal . Extensions;
using static Sig.DeviceAPI.Internal.HashValidation;
using static TabletPc . Runner;

// IDriver documentation is available in the child README.
#pragma warning disable 1570
namespace Sig.DeviceAPI;

/// <seealso cref="Sig.DeviceAPI"/>
/// <seealso cref="IDriver"/>
/// <seealso cref="Sig.DeviceAPI.SW"/>
/// <seealso cref="Sig.DeviceAPI.TCP"/>
/// <seealso cref="Sig.DeviceAPI.USB"/>
/// <seealso cref="Sig.DeviceAPI.ICC"/>
/// <seealso cref="Sig.DeviceAPI.Soft"/>
/// <!-- Please do not change this comment without reading the README "Versions"-section. -->
/// <version>3.3.6.0</version>
/// <revision>51</revision>
public partial class Driver : IDriver, IDisposable
{
    /// <summary>
    /// Match(identity, identity) collapses both sides into one Error. With no device, the Left
    /// error from eitDevice is returned. Otherwise the pad's reset result is returned.
    /// </summary>
    public Error ResetDevice() => 
        eitDevice.Map(SigPad.PadReset.Start).Match(identity, identity);

    /// <summary>
    /// Any ResetStrategy value outside the three listed cases yields GENERAL_FAILURE, and no device
    /// call is made.
    /// </summary>
    public Error ResetDevice(ResetStrategy strategy)
    {
        // If there is no device, the Left is treated as false and reported as GENERAL_FAILURE.
        // Soft passes 0 as the timeout argument and SoftFast passes 1.
        Error ResetDeviceSoft(uint timeout) =>
            eitDevice.Map(d => d.SoftReset(timeout)).IfLeft(false) ? Error.SUCCESS : Error.GENERAL_FAILURE;

        return strategy switch
        {
            ResetStrategy.Soft => ResetDeviceSoft(0),
            ResetStrategy.SoftFast => ResetDeviceSoft(1),
            ResetStrategy.Hard => ResetDevice(),
            _ => Error.GENERAL_FAILURE
        };
    }
    
    /// <summary>
    /// Sets the DocView-style button bar only when IsSspMessagingSupported returns Some(false). A
    /// None counts as supported, so the bar is skipped. The SetButtonBar result is discarded and
    /// unit is always returned.
    /// </summary>
    private Unit MaySetD4Buttons(ButtonBarMode mode)
    {
        optDevice
            .Filter(d => !d.IsSspMessagingSupported().IfNone(true))
            .SelectMany(nonSspPad => getCachedButtonBar(mode), (nonSspPad, bar) => SigPad.PadButtons.SetButtonBar(nonSspPad, bar, persist: false)); // Throws away result.
        return unit;
    }

    /// <inheritdoc cref="IDriver.SetDocumentViewing( Bitmap, int, int )"/>
    public Error SetDocumentViewing(Bitmap bitmap, int CurpageNo, int MaxpageNo) => 
        SetDocumentViewing(bitmap.ToSKImage(), CurpageNo, MaxpageNo);

    /// <inheritdoc cref="IDriver.SetDocumentViewing( byte[], int, int )"/>
    public Error SetDocumentViewing(byte[] image, int CurpageNo, int MaxpageNo) =>
        Optional(SKImage.FromEncodedData(image))
            .Map(x => SetDocumentViewing(x, CurpageNo, MaxpageNo))
            .IfNone(Error.GENERAL_FAILURE);

    internal Error SetDocumentViewing(SKImage image, int CurpageNo, int MaxpageNo)
    {
        // Unlike the file-path overload, this one checks for a missing device before anything else
        // runs.
        if (device == null)
        {
            return LogReturn(Error.DeviceNotConnected);
        }

        Error result;
        try
        {
            StopEverything();

            // The configuration-switch result is ignored here. The file-path overload returns
            // early when the same switch fails.
            Call(SigPad.ModeSwitch.ToConfigurationWithBackground);
            MaySetD4Buttons(ButtonBarMode.DocView);
            
            result = eitDevice
                .Map(d => SigPad.DocView.LoadBitmapAndSwitchMode(d, CurpageNo, MaxpageNo, image))
                .Match(identity, identity);
            
            // The button listener is started even when loading the bitmap failed. It is an Option
            // because there may be no device.
            Option<System.Threading.Timer> timer = optDevice.Map(d => SigInternal.TimerListener.StartButtonListener(d, PadMode.SimpleDialog, InvokeButtonEvent));
            
            // Cancelling the old source runs disposals registered on it, such as the timer from a
            // previous call of this method. The new, uncancelled source lets InvokeButtonEvent
            // pass events again, and it disposes this call's timer on its next cancellation.
            _timerCts.Cancel();
            _timerCts = new CancellationTokenSource();
            _timerCts.Token.Register(() => timer.Do(x => x.Dispose()));
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);
            // Errors from the HID feature calls, identified by their exact messages, are reported
            // as ConnectionLost. Every other exception becomes ExceptionCaught.
            return e.Message is "SetFeature failed." or "GetFeature failed."
                ? Error.ConnectionLost
                : Error.ExceptionCaught;
        }

        logger.Debug("Returns {return}({asInt})", result, (int)result);
        return result;
    }

    public Error SetDocumentViewing(string filepath, int CurpageNo, int MaxpageNo)
    {
        Error result;
        try
        {
            StopEverything();

            // Returns early when the configuration switch fails or no device is set. Nothing is
            // loaded or listened for in that case.
            result = Call(SigPad.ModeSwitch.ToConfigurationWithBackground);
            if (result != Error.SUCCESS || device is null)
            {
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }

            // SKImage.FromEncodedData returns null when the file cannot be read or decoded.
            // Optional turns that into None, and the ToEither below reports it as GENERAL_FAILURE.
            Option<SKImage> image = Optional(SKImage.FromEncodedData(filepath));
            // No new source is created here, unlike the SKImage overload. The listener timer is
            // handed to SetTimer instead.
            _timerCts.Cancel();

            result = eitDevice
                .SelectMany(d => image.ToEither(Error.GENERAL_FAILURE), (d, theImage) => SigPad.DocView.LoadBitmapAndSwitchMode(d, CurpageNo, MaxpageNo, theImage))
                .Match(identity, identity);
            // The listener is started before the load result is checked, so it also runs after a
            // failed load.
            optDevice.Map(d => SigInternal.TimerListener.StartButtonListener(d, PadMode.SimpleDialog, InvokeButtonEvent)).IfSome(SetTimer);
            if (result != Error.SUCCESS)
            {
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }
        }
        catch (Exception e)
        {
            logger.Error(e, ExceptionCaughtLogMessage);
            return e.Message is "SetFeature failed." or "GetFeature failed."
                ? Error.ConnectionLost
                : Error.ExceptionCaught;
        }

        logger.Debug("Returns {return}({asInt})", result, (int)result);
        return result;
    }

    /// <inheritdoc cref="IDriver.SetFinalDocumentHash(byte[], bool)"/>
    public Error SetFinalDocumentHash(byte[] hash, bool swSign = true)
    {
        // Runs the dialog on the thread pool and raises ButtonEvent when the result reports a
        // click. The method waits only when swSign is true. With swSign false it returns SUCCESS
        // at once, whatever the eventual outcome.
        var task = Task.Run(async () =>
        {
            SetFinalDocHashResult result = await SetFinalDocumentHashAsync(hash, swSign).ConfigureAwait(false);
            if (result.ButtonClicked)
            {
                InvokeButtonEvent(result.ButtonKind);
            }
        });

        // Some races are avoided by waiting for the signed hash to be available from the pad.
        if (swSign)
        {
            task.ConfigureAwait(false);
            task.Wait();
        }
        
        return Error.SUCCESS;
    }

    public SetFinalDocHashResult SetFinalDocumentHashBlocking(byte[] hash, bool swSign = true)
    {
        // Blocks on Result. A fault therefore surfaces as an AggregateException rather than an
        // Error.
        Task<SetFinalDocHashResult> task = SetFinalDocumentHashAsync(hash, swSign);
        task.ConfigureAwait(false);
        return task.Result;
    }

    // Signing dialog.
    public async Task<SetFinalDocHashResult> SetFinalDocumentHashAsync(byte[] hash, bool swSign = true)
    {
        // Any running hash dialog is cancelled and replaced before a new one starts, so only the
        // latest dialog keeps a live token.
        logger.Debug("Input = {inputs}", new { swSign, hash = ByteArrayToString(hash) });
        StopEverything();
        _hashDialogCts.Cancel();
        _hashDialogCts = new CancellationTokenSource();
        // The hash dialog is the running session: its button is not a stale event.
        _timerCts = new CancellationTokenSource();

        // If the hash fails validation, the process stops with a result carrying that error. Its
        // signed-hash getter returns None.
        SetFinalDocHashResult result = await ValidateSha256(hash).ToAsync()
            .Bind(h => (EitherAsync<Error, SetFinalDocHashResult>)SetFinalDocHashAsync(h, swSign, _hashDialogCts.Token))
            .IfLeft(e => SetFinalDocHashResult.Of(e, new(() => None)))
            .ConfigureAwait(false);
        // Both fields are overwritten after every call, including failed ones. The notary key
        // getter follows the same pad-or-memory choice as the signing step.
        publicNotaryKey = GetPublicNotaryKeyGetter(swSign);
        signedDocHash = result.SignedDocHash;
        EnablePenListenerInSimpleDialogMode();

        return result;
    }

    /// <summary>
    /// Starts the pen listener only when the pad reports SimpleDialog mode. A Left from GetMode and
    /// any other mode are both ignored silently.
    /// </summary>
    private void EnablePenListenerInSimpleDialogMode()
    {
        eitDevice
            .Bind(SigPad.ModeState.GetMode)
            .Bind(x => (x is PadMode.SimpleDialog ? Some(unit) : None).ToEither(Error.GENERAL_FAILURE)).Do(_ =>
            {
                logger.Debug("Enabling PenEvents when the device is in SimpleDialog mode.");
                optDevice
                    .Map(d => SigInternal.TimerListener.StartPenListener(d, InvokePenEvent))
                    .IfSome(SetTimer);
            });
    }

    internal Task<SetFinalDocHashResult> SetFinalDocHashAsync(byte[] hash, bool swSign, CancellationToken token)
    {
        // The pad signs only when swSign is false and the device is not a tablet. Example: swSign
        // false on a USB pad goes to the pad. swSign false on a TabletDevice, or swSign true
        // anywhere, signs in memory synchronously and wraps the result in a completed task.
        return !swSign && !IsTablet()
            ? SetFinalDocHashWithPadAsync(hash, token)
            : Task.FromResult(SetFinalDocHashInMemory(hash));
    }

    /// <summary>
    /// With no device, the result is DeviceNotConnected, paired with a getter that yields None.
    /// </summary>
    internal Task<SetFinalDocHashResult> SetFinalDocHashWithPadAsync(byte[] hash, CancellationToken token) =>
        eitDevice
            .Map(d => SetFinalDocHashWithPadAsync(d, hash, token))
            .IfLeft(() => Task.FromResult(SetFinalDocHashResult.Of(Error.DeviceNotConnected, new(() => None))));

    private async Task<SetFinalDocHashResult> SetFinalDocHashWithPadAsync(Device d, byte[] hash, CancellationToken token)
    {
        // The pad dialog is given five minutes before SetFinalDocHashWithPad gives up.
        TimeSpan timeout = TimeSpan.FromMinutes(5);
        Either<Error, HashDialogButton> result = await SigInternal.SignatureDevice
            .SetFinalDocHashWithPad(d, GetCryptoId(), hash, timeout, token)
            .ConfigureAwait(false);

        // The signed hash is not read here. The getter queries the pad each time it is invoked,
        // and it is attached to both successful and failed results.
        SigInternal.SignatureDevice.SignedDocHash getWithPad = new(() =>
            SigInternal.SignatureDevice.GetSignedDocHashWithPadNow(d, GetCryptoId()));

        // A button that ToButtonKind cannot map turns the result into that error, which is passed
        // on along with the getter.
        return result
            .Bind(x => SigInternal.ButtonState.ToButtonKind(x))
            .Match(a => SetFinalDocHashResult.Of(Error.SUCCESS, a, getWithPad),
                b => SetFinalDocHashResult.Of(b, getWithPad));
    }

    private PublicNotaryKey GetPublicNotaryKeyGetter(bool swSign)
    {
        // Both branches return a deferred getter. Nothing is read from the pad or the certificate
        // store until it is invoked, and a None from either source becomes GENERAL_FAILURE.
        return !swSign && !IsTablet()
            ? new(() => eitDevice.Bind(d => DeviceEx.GetNotaryPublicKey(d, GetCryptoId()).ToEither(Error.GENERAL_FAILURE)))
            : new(() => CertHelper.GetPublicNotaryKey().ToEither(Error.GENERAL_FAILURE));
    }

    private SetFinalDocHashResult SetFinalDocHashInMemory(byte[] hash)
    {
        // A custom RSA key from _setCertificate takes precedence. BiBind keeps a Some and falls
        // back to the certificate named by the device only on None. Any None along the way gives
        // GENERAL_FAILURE.
        var result = _setCertificate.customRsa
            .BiBind(Some, () => optDevice
                .Bind(d => d.GetNameForSoftSignCert())
                .Bind(GetDerivedCertKey))
            .Bind(rsa => SigInternal.SignatureDevice.SetFinalDocumentHashInMemory(hash, rsa));

        return result.Match(x => SetFinalDocHashResult.Of(Error.SUCCESS, x),
            () => SetFinalDocHashResult.Of(Error.GENERAL_FAILURE, new(() => None))
        );
    }

    private static Option<RSA> GetDerivedCertKey(string serialNumber)
    {
        Option<X509Certificate2> result = CertHelper.GetDerivedCert(serialNumber);
        // GetRSAPrivateKey returns null when the certificate has no RSA private key, and Optional
        // maps that to None.
        return result.Bind(x => Optional(x.GetRSAPrivateKey()));
    }

    /// <inheritdoc cref="IDriver.SignStarted"/>
    public event EventHandler? SignStarted;

    private void InvokeSignStarted()
    {
        // The mobile sign-started state is set before subscribers are notified.
        SigInternal.Pad.DuraSignMobile.SetSignSarted();

        logger.Debug("Sign started event triggered.");
        SignStarted?.Invoke( null , EventArgs.Empty);
    }

    /// <inheritdoc cref="IDriver.SignFinishedMillisecondsTimeout"/>
    public int SignFinishedMillisecondsTimeout
    {
        get => _signFinishedMillisecondsTimeout;
        // Negative values are stored as their absolute value, so -500 becomes 500. int.MinValue
        // makes Math.Abs throw OverflowException.
        set => _signFinishedMillisecondsTimeout = Math.Abs(value);
    }

    /// <inheritdoc cref="IDriver.SignTimeout"/>
    public TimeSpan SignTimeout
    {
        get => _signTimeout;
        set => _signTimeout = value;
    }

    private void InvokeTimeout()
    {
        logger.Debug("Sign timeout triggered.");
        SignHasTimedOut?.Invoke();
    }

    /// <inheritdoc cref="IDriver.IsSignFinishedEnabled"/>
    public bool IsSignFinishedEnabled
    {
        get => _isSignFinishedEnabled;
        set => _isSignFinishedEnabled = value;
    }

    /// <inheritdoc cref="IDriver.SignFinished"/>
    public event EventHandler? SignFinished;

    private void InvokeSignFinished()
    {
        // The cancellation check and StopEverything run under signEventLock, so they cannot
        // interleave with button or pen dispatch. The handlers are also invoked synchronously
        // inside the lock.
        lock (signEventLock)
        {
            if (_signFinishedCts.IsCancellationRequested)
            {
                logger.Debug("Sign finished event suppressed.");
                return;
            }
            logger.Debug("Sign finished event triggered.");
            StopEverything();
            SignFinished?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <inheritdoc cref="IDriver.SignImgChanged"/>
    public event EventHandler? SignImgChanged;

    /// <inheritdoc cref="IDriver.SignImgChangedThrottle"/>
    public TimeSpan SignImgChangedThrottle
    {
        get => _signImgChangedThrottle;
        // Values below _signImgChangedThrottleMinimum are raised to that minimum. A timer that is
        // already running keeps its old period.
        set => _signImgChangedThrottle = value < _signImgChangedThrottleMinimum 
            ? _signImgChangedThrottleMinimum 
            : value;
    }

    /// <summary>
    /// The first tick is immediate, and after that the timer fires once per throttle period.
    /// </summary>
    private Timer StartSignImgChangedTimer() => new(TimerCallback, null, TimeSpan.Zero, _signImgChangedThrottle);

    private void TimerCallback(object? state)
    {
        // Coalesces changes. Five increments between ticks produce one event and reset the count
        // to 0, while ticks with a count of 0 do nothing.
        if (0 >= signImgChangedCount.Value) return;

        logger.Debug("SignImgCount = {0}", signImgChangedCount.Value);
        signImgChangedCount.Swap(_ => 0);
        InvokeSignImgChanged();

        // LANGEXT Seems like Swap lacks a consuming overload.
        void InvokeSignImgChanged()
        {
            logger.Debug("Sign image changed event triggered.");
            SignImgChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    private void StopSignImgChangedTimer()
    {
        // The timer is disposed and cleared first. The caller then blocks for one throttle period,
        // and a final manual tick flushes any count left over so the last changes still raise an
        // event.
        signImgChangedTimer.Do(x =>
        {
            x.Dispose();
            signImgChangedTimer = None;
            // Allow some time for events to settle.
            Thread.Sleep(_signImgChangedThrottle);
            TimerCallback(null);
        });
    }

    private void IncrementSignImgChangedCount()
    {
        signImgChangedCount.Swap(x => 1 + x);
        // The timer starts lazily on the first increment. An existing timer is kept.
        signImgChangedTimer = signImgChangedTimer.Match(identity, StartSignImgChangedTimer);
    }

   /// <inheritdoc cref="IDriver.ButtonEvent"/>
    public event EventHandler<ButtonEventArgs>? ButtonEvent;

    internal void InvokeButtonEvent(ButtonKind b)
    {
        lock (signEventLock)
        {
            // A cancelled _timerCts means no session is listening, so the event is dropped without
            // stopping anything.
            if (_timerCts.IsCancellationRequested)
            {
                logger.Debug("Button event suppressed. Args = {args}", new { b });
                return;
            }
            
            logger.Debug("Button event triggered. Args = {args}", new { b });

            // For Ok over TCP/IP, this polls every 100 ms while the first remote device reports
            // pending packets. An empty device list gives handle default and count 0, which ends
            // the loop at once.
            if (ButtonKind.Ok == b && HidCommander.communicationType == CommunicationType.TCPIP)
            {
                var currentHandle = (from d in tcpWrapper.GetRemoteUsbDevices() select d.handle).FirstOrDefault();

                while ((from n in tcpWrapper.GetDataPacketsAvailablecount(currentHandle, 0) select n).FirstOrDefault() > 0)
                {
                    Thread.Sleep(100);
                }
            }
            // Rotate leaves the current session running. Every other button stops it before
            // subscribers are notified.
            if (ButtonKind.Rotate != b)
            {
                StopEverything();
            }
            // Handlers run on the thread pool outside the lock, so a slow subscriber cannot hold
            // signEventLock.
            Task.Run(() => ButtonEvent?.Invoke( null , new(b)));
        }
    }

    internal void InvokePenEvent(PenEventArgs e)
    {
        // Uses the same _timerCts gate as button events. PenEvent subscribers are invoked on the
        // thread pool.
        lock (signEventLock)
        {
            if (_timerCts.IsCancellationRequested)
            {
                logger.Debug("Pen event suppressed. Args = {args}", new { e });
                return;
            }

            Task.Run(() => PenEvent?.Invoke( null , e));
        }
    }

    /// <inheritdoc cref="IDriver.ScrollEvent"/>
    public event EventHandler<ScrollEventArgs>? ScrollEvent;

    /// <inheritdoc cref="IDriver.SetLanguage(string)"/>
    public Error SetLanguage(string shortLangName)
    {
        logger.Debug("Input = {inputs}", new { shortLangName });
        // Enum.TryParse is case-sensitive here and also accepts numeric strings. For example "1"
        // parses to value 1 even if no Language member has that value.
        if (Enum.TryParse(shortLangName, out Language lang))
        {
            Error result = SetLanguage(lang);
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }

        logger.Error("Sorry, this language string could not be parsed.");
        Error error = Error.ArgumentOutOfRange;
        logger.Debug("Returns {return}({asInt})", error, (int)error);
        return error;
    }

    /// <inheritdoc cref="IDriver.SetLanguage(Language)"/>
    public Error SetLanguage(Language lang)
    {
        logger.Debug("Input = {inputs}", new { lang });
        // Only stores the language, so this overload always reports SUCCESS.
        language = lang;
        const Error result = Error.SUCCESS;
        logger.Debug("Returns {return}({asInt})", result, (int)result);
        return result;
    }

    /// <inheritdoc cref="IDriver.SetPreliminaryDocumentHash"/>
    public Error SetPreliminaryDocumentHash(byte[] hash)
    {
        // Cancelling _timerCts first suppresses button and pen events. A failure sets
        // encryptedAesKey to None, and exceptions are logged and returned as ExceptionCaught
        // through TryLog.
        return TryLog(() =>
        {
            logger.Debug("Input = {inputs}", new { hash = ByteArrayToString(hash) });
            _timerCts.Cancel();
            Either<Error, SigInternal.SignatureDevice.EncryptedAesKey> result = GetPrelimDocHashSetter()(hash);
            encryptedAesKey = result.ToOption();
            Error r = result.IfRight(Error.SUCCESS);
            logger.Debug("Returns {return}({asInt})", r, (int)r);
            return r;
        });
    }

    private static Error TryLog(Func<Error> f) => Try(f).Match(identity, LogException());

    /// <remarks>Schedules "encryptedAesKey" to be set.</remarks>
    /// <returns>A function which sets the Preliminary Document Hash.</returns>
    private SigInternal.SignatureDevice.SetPrelimDocHash GetPrelimDocHashSetter()
    {
        // The in-memory path is used for tablets and whenever CannotEncrypt is not false. With no
        // device, null != false is true, so the hash is also handled in memory.
        if (IsTablet() || device?.CannotEncrypt() != false)
        {
            return x =>
                SigInternal.SignatureDevice.SetPrelimDocHashInMemory(EncryptInMemory, x);
        }

        // These steps run when the setter is created, before any hash is passed to it.
        StopEverything();
        Call(SigPad.PenDrawing.Disable);
        return x =>
            eitDevice
                .Bind(d => SigInternal.SignatureDevice.SetPrelimDocHashWithPad(d, GetCryptoId(), x));
    }

    private static Func<System.Exception, Error> LogException() => e =>
    {
        logger.Error(e);
        return Error.ExceptionCaught;
    };

    private bool IsTablet() => device is TabletDevice;

    /// <inheritdoc cref="IDriver.SetSignatureRectangle()"/>
    public Error SetSignatureRectangle()
    {
        // A Left from eitDevice or a None rectangle both end as a Left. signRectangle is then
        // cleared to None.
        Either<Error, SigInternal.SetSignRectangle> result = eitDevice
            .Map(SigInternal.Pad.StandardSignatureRectangle.GetStandardSignatureRectangle)
            .Map(x => x.ToEither(Error.GENERAL_FAILURE))
            .Flatten();
        signRectangle = result.ToOption();
        Error r = result.IfRight(Error.SUCCESS);
        logger.Debug("Returns {return}({asInt})", r, (int)r);
        return r;
    }

    private static IntPtr ToPointer(object? x)
    {
        try
        {
            // Unboxes an IntPtr. A non-IntPtr value throws on the cast and yields IntPtr.Zero, as
            // null does.
            return x == null ? IntPtr.Zero : (IntPtr)x;
        }
        catch
        {
            return IntPtr.Zero;
        }
    }

    private Error ShowSignatureRectangleForm(int column, int row, int width, int height, IntPtr handle)
    {
        // Works only for TabletDevice. It refuses when a sign form already exists, and otherwise
        // starts the runner with the tablet's digitizer mask and the given area.
        if (device is TabletDevice tablet)
        {
            if (_signatureRectangleForm.IsSome)
            {
                return Error.TabletPcSignFormAlreadyDefined;
            }

            _tabletRunner = Run(SigInternal.Tablet.DigitizerMask.Get(tablet.name),
                column, row, width, height, handle);
            return Error.SUCCESS;
        }
        logger.Error("This requires a \"{prefix}\"-device to be set with SetDevice.", "TabletPC");
        return Error.GENERAL_FAILURE;
    }

    /// <inheritdoc cref="IDriver.SetSignatureRectangle(int,int,int,int,int,int,SignRectOption,SignRectScrollCorrect)"/>
    public Error SetSignatureRectangle(int column, int row, int width, int height, int posX, int posY, SignRectOption option, SignRectScrollCorrect scrollCorrect = SignRectScrollCorrect.None)
    {
        const bool isPixels = true;
        // Coordinates are stored as pixels without validation, and SUCCESS is always returned.
        signRectangle = new SigInternal.SetSignRectangle(column, row, width, height, 
            isPixels, posX, posY, option, scrollCorrect);
        return Error.SUCCESS;
    }

    /// <inheritdoc cref="IDriver.SetSignBackground(System.Drawing.Bitmap)"/>
    public Error SetSignBackground(Bitmap bitmap)
    {
        // A null bitmap clears any earlier background and returns GENERAL_FAILURE.
        signBackground = Optional(bitmap).Map(x => x.ToSKImage());
        return LogReturn(signBackground.Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE));
    }

    /// <inheritdoc cref="IDriver.SetSignBackground(byte[])"/>
    public Error SetSignBackground(byte[] image) =>
        Optional(SKImage.FromEncodedData(image))
            .Map(SetSignBackground)
            .IfNone(Error.GENERAL_FAILURE);
}
