/*
 * Keeps one selected signature device and the state tied to it: its open stream, cached sign text
 * and background, button bars and device properties. Public operations return Error codes, and
 * most wrap their work in try/catch so exceptions also become codes. EnumerateDevices collects
 * descriptors, and CheckConnectedDevice and DeviceSearch build on that list. SetDevice(string)
 * turns a descriptor into a device and hands it to the private SetDevice(Device), which swaps the
 * device and clears the per-device state. Button bar queries go through a cache keyed by mode, and
 * the cached bar is merged with the standard bar for the device's generation.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Sig.DeviceCom;
using BioDataFrames = Sig.DeviceAPI.Internal.BioDataFrames;
using ButtonBarEx = Sig.DeviceAPI.Internal.ButtonBarEx;
using ButtonBarBuilder = Sig.DeviceAPI.Internal.ButtonBarBuilder;
using DeviceProperties = Sig.DeviceAPI.Internal.DeviceProperties;
using Finder = Sig.DeviceAPI.Internal.Finder;
using GetSignatureImage = Sig.DeviceAPI.Internal.GetSignatureImage;
using uint8 = System.Byte;
using TabletPc;
using System.Diagnostics;
using LanguageExt;
using NLog;
using Org.BouncyCastle.Crypto.Prng;
using PadImagePainter = Sig.DeviceAPI.Internal.PadImagePainter;
using PadReportProcessor = Sig.DeviceAPI.Internal.PadReportProcessor;
using SignatureDevice = Sig.DeviceAPI.Internal.SignatureDevice;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceAPI.Internal.RLE;
using SkiaSharp;
using CancellationTokenSource = System.Threading.CancellationTokenSource;
using File = System.IO.File;
using Timer = System.Threading.Timer;
using static LanguageExt.Prelude;
using Listing = Sig.DeviceAPI.Internal.Listing;
using Stopwatch = System.Diagnostics.Stopwatch;
using TimeSpan = System.TimeSpan;

namespace Sig.DeviceAPI {
    /// <summary>
    ///     <para>
    ///         The primary class used for client interaction with a signature device, also referred to as a signature pad.
    ///     </para>
    ///     <para>
    ///         Devices are found on USB, on the network or as Tablet PC devices.
    ///     </para>
    ///     <para>
    ///         Multiple devices can be connected at any time, but this library allows only one device to be *the* device
    ///         at any time.
    ///     </para>
    /// </summary>
    public partial class Driver : IDriver, IDisposable {
        /// <summary>
        /// Shared log text for every catch block in this class.
        /// </summary>
        private const string ExceptionCaughtLogMessage = "Caught exception.";
        /// <summary>
        /// The selected device, or null when none is set; optDevice and eitDevice wrap it so
        /// callers can handle the missing case.
        /// </summary>
        internal Sig.DeviceCom.Device? device;
        private Option<SKImage> signBackground;
        private Option<Sig.DeviceAPI.Internal.SignText> signText;
        private Option<Sig.DeviceAPI.Internal.ResizeFactors> resizeFactors;
        private Option<Sig.DeviceAPI.Internal.SetSignRectangle> signRectangle;
        /// <summary>
        /// Holds the stream opened on the current device so SetDevice can dispose it before it
        /// opens a stream on the next device.
        /// </summary>
        private Option<IDisposable> disposeAnOpenStream;
        private Option<SignatureDevice.SignedDocHash> signedDocHash;
        private Option<SignatureDevice.EncryptedAesKey> encryptedAesKey;
        private Option<Sig.DeviceAPI.Internal.DeviceProperties> _deviceProperties;
        private Option<PadImagePainter> _padImagePainter;
        private Option<GetSignatureImage> _getSignatureImage;
        private Option<PadReportProcessor> _reportProcessor;
        private Option<BioDataFrames> _bioDataFrames;
        /// <summary>
        /// Static, so every Driver instance shares one tablet runner; _signatureRectangleForm reads
        /// its form from here.
        /// </summary>
        internal static Option<TabletPc.Runner> _tabletRunner;
        private Option<Timer> signImgChangedTimer;
        /// <summary>
        /// Passed as an int to the Listing dialog in DeviceSearch.
        /// </summary>
        private Language language;
        private CancellationTokenSource _receiveCts;
        private bool disposed;

        internal Sig.DeviceCom.TCPWrapper tcpWrapper = new Sig.DeviceCom.TCPWrapper();
        internal Finder finder = new Finder();
        /// <summary>
        /// Placeholder whose getter only yields GENERAL_FAILURE; the constructor replaces it right
        /// away.
        /// </summary>
        private PublicNotaryKey publicNotaryKey = new PublicNotaryKey(() => Error.GENERAL_FAILURE);
        /// <summary>
        /// Defaults to allowing the demo stamp until SetShallStamp supplies another function.
        /// </summary>
        private Func<bool> shallStamp = () => true;
        private readonly Sig.DeviceAPI.Internal.RealTimeDecryption _RealTimeDecryption = new Sig.DeviceAPI.Internal.RealTimeDecryption();
        internal Sig.DeviceAPI.Internal.License.DriverCertAndLicense driverLicense = new Sig.DeviceAPI.Internal.License.DriverCertAndLicense();
        private readonly Sig.DeviceAPI.Internal.SetCertificate _setCertificate = new Sig.DeviceAPI.Internal.SetCertificate();
        private Sig.DeviceAPI.Internal.ReadSignatureImageOptions _readSignatureImageOptions = Sig.DeviceAPI.Internal.ReadSignatureImageOptions.Of();
        private Func<Error> _showSignatureRectangleForm = () => Error.SUCCESS;
        private CancellationTokenSource _signTimeoutCts = new CancellationTokenSource();
        private CancellationTokenSource _signFinishedCts = new CancellationTokenSource();
        private CancellationTokenSource _hashDialogCts = new CancellationTokenSource();
        /// <summary>
        /// SetTimer registers each timer's disposal on this source, so cancelling it disposes the
        /// current timer.
        /// </summary>
        private CancellationTokenSource _timerCts = new CancellationTokenSource();
        /// <summary>
        /// Immutable map; each lookup yields a new map that must be stored back, and SetDevice
        /// replaces it with an empty one.
        /// </summary>
        private Map<ButtonBarMode, ButtonBar> buttonBarCache = Map<ButtonBarMode, ButtonBar>();
        private object signEventLock = new object();
        private int _signFinishedMillisecondsTimeout = 3000;
        private TimeSpan _signTimeout = TimeSpan.FromSeconds(-1d);
        private bool _isSignFinishedEnabled = true;
        private TimeSpan _signImgChangedThrottle = TimeSpan.FromMilliseconds(67d);
        private readonly Atom<int> signImgChangedCount = Atom(0);
        private readonly string CSResourceName = "CSTile_soi";
        
        /// <summary>
        /// <para>
        /// You should subscribe to this event if the pad calls you back by this event. If you don't
        /// the disconnect event is lost.
        /// </para>
        /// <para>
        /// This event is fired from a thread pool thread.
        /// </para>
        /// </summary>
        public event Action? Disconnect;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event Action SignHasTimedOut = () => { };

        /// <summary>
        /// Starts with DefaultPenHandler subscribed.
        /// </summary>
        public event EventHandler<PenEventArgs> PenEvent = DefaultPenHandler;
        
        /// <summary>
        /// Makes nextDevice the current device. The order matters: the old stream is disposed
        /// before a new one opens, the old device's disconnect callback is removed before the field
        /// is overwritten, and the per-device caches are cleared only after the new device is in
        /// place.
        /// </summary>
        void SetDevice(Sig.DeviceCom.Device nextDevice)
        {
            KeepOneStream(nextDevice);
            // Cancelling disposes any timer registered through SetTimer; a new source is created
            // only on the next SetTimer call.
            this._timerCts.Cancel();
            // Detaches the previous device so it can no longer raise Disconnect for this driver.
            device?.ResetDisconnect();
            device = nextDevice;
            // Task.Run lets the device's callback return without waiting for Disconnect
            // subscribers.
            device.SetDisconnect(() => Task.Run(() => Disconnect?.Invoke()));
            ResetDevice(device);
            SetSignatureRectangle();
            this.signText = None;
            this.signBackground = None;
            this.buttonBarCache = Map<ButtonBarMode, ButtonBar>();
            // optDevice now holds nextDevice, so the properties are rebuilt for the new device
            // here.
            this._deviceProperties = optDevice.Select((Sig.DeviceCom.Device theDevice) => new DeviceProperties(theDevice));
            // The lambda reads optDevice each time it runs, so it reports whichever device is
            // current at that moment.
            Helper.HardwareInfo.getLastHardware = () => optDevice.Map(Hardware.Of);

            // The parameter hides the device field; it is the incoming device, not the old one.
            void KeepOneStream(Sig.DeviceCom.Device device)
            {
                this.disposeAnOpenStream.IfSome(anOpenStream => anOpenStream.Dispose());

                this.disposeAnOpenStream = device.OpenStreamToDispose();
            }
        }
        
        /// <summary>
        /// None when device is null; eitDevice turns that case into Left(DeviceNotConnected) for
        /// the Either-based call chains.
        /// </summary>
        Option<Sig.DeviceCom.Device> optDevice => Optional(device);
        Either<Error, Sig.DeviceCom.Device> eitDevice => optDevice.ToEither(Error.DeviceNotConnected);

        /// <summary>
        /// Sets the function that tells whether images may get a demo stamp.
        /// </summary>
        /// <param name="shallStamp">Returns true if images may get a demo stamp.</param>
        void SetShallStamp(Func<bool> shallStamp)
        {
            this.shallStamp = shallStamp;
            Helper.DriverInfo._mayDemoStamp = shallStamp();
        }

        /// <summary>Gets the real-time decryption feature.</summary>
        /// <value>The real time decryption.</value>
        public IRealTimeDecryption RealTimeDecryption { get { return this._RealTimeDecryption; } }

        /// <summary>
        ///     Gets the device properties.
        /// </summary>
        /// <value>The device properties.</value>
        /// <remarks>
        /// If device is not connected, the returned value is null.
        /// </remarks>
        public IDeviceProperties DeviceProperties => _deviceProperties.IfNoneUnsafe(() => null!)!;

        /// <summary>
        /// Yields 0 when there are no device properties, no crypto id, or the id does not convert
        /// to a byte.
        /// </summary>
        internal uint8 GetCryptoId() =>
            this._deviceProperties
            .Bind(d => d.GetTheCryptoId())
            .Bind(id => id.ToByte())
            .IfNone((byte)0);

        /// <summary>Gets the certificate setter. Setting this property is obsolete and ignored.</summary>
        public ISetCertificate SetCertificate { get { return _setCertificate; } [Obsolete("Might be removed in a later version.")] set { logger.Warn("Ignored. This setter is obsolete"); } }

        /// <summary>
        /// None when there is no tablet runner or its Form is null.
        /// </summary>
        static Option<TabletPc.SignatureRectangleForm> _signatureRectangleForm => _tabletRunner.Bind((x) => Optional(x.Form));

        public IReadSignatureImageOptions ReadSignatureImageOptions => this._readSignatureImageOptions;
        
        /// <summary>
        /// Cancels the previous source, which disposes the timer registered on it, then ties the
        /// new timer to a fresh source; that source is cancelled by the next SetTimer or by
        /// SetDevice.
        /// </summary>
        void SetTimer(Timer timer)
        {
            _timerCts.Cancel();
            _timerCts = new CancellationTokenSource();
            _timerCts.Token.Register(() => timer.Dispose());
        }

        /// <summary>
        /// Replaces the placeholder notary key getter and gives the license object the same
        /// tcpWrapper that EnumerateDevices passes to finder.
        /// </summary>
        public Driver()
        {
            LoadedAssemblyLogger.Load();
            publicNotaryKey = GetPublicNotaryKeyGetter(true);
            driverLicense.SetTcpWrapperHandle(tcpWrapper);
        }

        private static string ByteArrayToString(byte[] hash)
        {
            // Dash-separated hex, e.g. {0x0A, 0xFF} gives "0A-FF"; a null array gives the text
            // "null".
            return hash != null ? BitConverter.ToString(hash) : "null";
        }

        public Error CalibrateSensor()
        {
            try
            {
                StopEverything();
                var result = Call(d => SensorCalibration.Start(d));
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                // Only these two exact messages become ConnectionLost; every other exception
                // becomes ExceptionCaught. The same mapping is repeated in the other public
                // methods.
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        public Error CheckConnectedDevice(string connectedPadString, out bool deviceStatus)
        {
            logger.Debug("Input = {inputs}", new { connectedPadString });
            // Set before the try so it stays false if enumeration throws.
            deviceStatus = false;
            try
            {
                var result = EnumerateDevices(out var padStrings, out _, FilterDeviceKind.dkPriraVo);
                // A pad counts as connected only when its descriptor exactly matches one of the
                // enumerated names. The search is limited to the dkPriraVo filter, so TabletPC
                // descriptors never match here.
                deviceStatus = padStrings != null && padStrings.Contains(connectedPadString);
                logger.Debug("Returns {return}({asInt}) and {output}", result, (int)result, new { deviceStatus });
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        public Error ClearLcd()
        {
            try
            {
                // Only the cached sign text and background are cleared; this method sends nothing
                // to the device.
                ResetSignTextAndBackground();
                return Error.SUCCESS;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        private void ResetSignTextAndBackground()
        {
            signBackground = None;
            signText = None;
        }

        public Error CopyFileFromDevice(string filename, string localSavePath)
        {
            logger.Info("Input = {inputs}", new { filename, localSavePath });
            // The download runs inside configuration mode. A Left error, such as
            // DeviceNotConnected, passes through unchanged, and a failed local write becomes
            // GENERAL_FAILURE.
            var result = eitDevice
                .Bind(d => ConfigMode.RunInConfigMode(d, () => FileSystem.Download(d, filename)))
                .Map(file => WriteFile(localSavePath, file))
                .Match(r => r, l => l);
            // Runs whatever the download result was, as long as a device is set.
            eitDevice.Map(d => ModeSwitch.ToCustomerLogo(d));
            logger.Debug("Returns {return}({asInt})", result, (int)result);
            return result;
        }

        /// <summary>
        /// Any exception from File.WriteAllBytes is caught by the Try and reported as
        /// GENERAL_FAILURE.
        /// </summary>
        private static Error WriteFile(string path, byte[] file) =>
            TryWriteFile(path, file).Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE);

        private static Try<Unit> TryWriteFile(string path, byte[] file) =>
            new Try<Unit>(() =>
            {
                File.WriteAllBytes(path, file);
                return unit;
            });

        public Error UnlockDevice(string adminKey)
        {
            // The admin key is replaced by a placeholder in the log.
            logger.Debug("Input = {inputs}", new { adminKey = "<hidden>" });
            try
            {
                // The device must be in configuration mode before unlocking; if the switch fails,
                // its code is returned and no unlock is tried.
                var result = Call(d => ModeSwitch.ToConfiguration(d));
                if (result != Error.SUCCESS)
                {
                    return result;
                }
                result = Call(d => UnlockPadEx.UnlockPad(d, adminKey));
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        public Error CopyFileToDevice(string filename, string saveAsFileName)
        {
            logger.Debug("Input = {inputs}", new { filename, saveAsFileName });
            try
            {
                Error result;
                // The extension is lower-cased, so "logo.PNG" also takes the image path.
                string extension = Path.GetExtension(filename).ToLower();
                // A missing or unreadable source file throws here and is reported as
                // ExceptionCaught.
                using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    if (extension == ".bmp" || extension == ".jpg" || extension == ".png")
                    {
                        // SKImage.FromEncodedData returns null for data it cannot decode, which
                        // Optional turns into None and then GENERAL_FAILURE. Images it can decode
                        // are SOI16-encoded with 0° orientation before upload.
                        result = Optional(SKImage.FromEncodedData(fileStream))
                            .Map(image =>
                            {
                                var encoded = SOI16.SoiEncode(image, None, Some(DisplayOrientation.DEG_0));
                                // Rewinds the encoded stream so the upload reads it from the
                                // start.
                                encoded.Seek(0L, SeekOrigin.Begin);
                                return encoded;
                            })
                            .Map(encoded => Call(d => FileSystem.Upload(d, saveAsFileName, encoded)))
                            .IfNone(Error.GENERAL_FAILURE);
                    }
                    else
                    {
                        // Other files are uploaded byte for byte from the open stream; with no
                        // device this yields DeviceNotConnected.
                        result = eitDevice
                            .Map(d => FileSystem.UploadWithHourGlass(d, saveAsFileName, fileStream))
                            .Match(r => r, l => l);
                    }
                    logger.Debug("Returns {return}({asInt})", result, (int)result);
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        public Error DeleteFileFromPad(string fileName)
        {
            logger.Debug("Input = {inputs}", new { fileName });
            try
            {
                var result = Call(d => FileSystem.DeleteWithHourGlass(d, fileName));
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        public Error DeviceSearch(out string[] padStrings, int guiOption, FilterDeviceKind DeviceFilter = FilterDeviceKind.dkPriraVo)
        {
            logger.Debug("Input = {inputs}", new { guiOption });
            padStrings = null!;
            try
            {
                var result = EnumerateDevices(out padStrings, out _, DeviceFilter);
                // Enumeration has already run before this check. It rejects 0 and anything above
                // 2, so guiOption 3 returns ArgumentOutOfRange without showing the dialog.
                if (guiOption == 0 || 2 < guiOption)
                {
                    logger.Error("Valid gui option values are 0, 1, 2.");
                    return Error.ArgumentOutOfRange;
                }
                // If the user picks an entry, the SetDevice(string) result replaces the
                // enumeration result; otherwise the current device is unchanged and the
                // enumeration result is returned.
                using (var listing = new Listing(padStrings, (int)language))
                {
                    listing.ShowDialog();
                    if (listing.Selection != null)
                    {
                        result = SetDevice(listing.Selection);
                    }
                    logger.Debug("Returns {return}({asInt}) and padStrings = {padStrings})", result, (int)result,
                        padStrings == null ? string.Empty : string.Join(", ", padStrings));
                    return result;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        public Error EnumerateDevices(out string[] deviceNames, out int count, FilterDeviceKind DeviceFilter = FilterDeviceKind.dkPriraVo)
        {
            logger.Debug("Enumerating...");
            deviceNames = null!;
            count = 0;
            try
            {
                var devices = Seq<Sig.DeviceCom.Device>();
                // Finder's USB and network search runs for every filter except dkTabletPC.
                if (DeviceFilter != FilterDeviceKind.dkTabletPC)
                {
                    devices = devices.Append(finder.Find(DeviceFilter, tcpWrapper));
                }
                // The enum's default value takes both branches, so it lists finder and tablet
                // devices together; dkTabletPC lists tablets only.
                if (DeviceFilter == default(FilterDeviceKind) || DeviceFilter == FilterDeviceKind.dkTabletPC)
                {
                    var tablets = Finder.FindTabletDevices();
                    devices = devices.Append(tablets.Map<Sig.DeviceCom.Device>(x => x));
                }
                // DeviceNamesOf may give any number of names per device; they are flattened, so
                // count is the number of names rather than the number of devices.
                deviceNames = devices.AsEnumerable().Bind(DeviceNamesOf).ToArray();
                count = deviceNames.Length;
                var result = Error.SUCCESS;
                logger.Debug("Returns {return}({asInt} and padStrings = {padStrings})", result, (int)result, string.Join(", ", deviceNames));
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        public Error SetDevice(string deviceDescriptor)
        {
            if (string.IsNullOrEmpty(deviceDescriptor))
            {
                logger.Error("Null or empty padString was given.", new { deviceDescriptor });
                return Error.INVALID_VALUE;
            }
            logger.Debug("Input = {inputs}", new { deviceDescriptor });
            try
            {
                // Descriptors containing "TabletPC" skip the connection check. SUCCESS is returned
                // whether or not TabletDevice.Of yields a tablet.
                if (deviceDescriptor.Contains("TabletPC"))
                {
                    Sig.DeviceCom.TabletDevice.Of(deviceDescriptor).IfSome(tablet => SetDevice(tablet));
                    return Error.SUCCESS;
                }
                // Any other descriptor must exactly match an entry in the dkPriraVo enumeration;
                // if not, DeviceNotConnected is returned before any device is opened.
                var result = CheckConnectedDevice(deviceDescriptor, out bool connected);
                if (!connected)
                {
                    result = Error.DeviceNotConnected;
                    logger.Debug("Returns {return}({asInt})", result, (int)result);
                    return result;
                }
                // A second, unfiltered Find runs under ImpersonateConsoleIfNtSystem, and the first
                // device whose Description equals the descriptor is selected. If the impersonation
                // helper yields None, the result is GENERAL_FAILURE.
                result = Sig.DeviceAPI.Internal.Impersonation.ImpersonateConsoleIfNtSystem(() =>
                {
                    var found = finder.Find()
                        .Where(candidate => candidate.Description().Map(x => deviceDescriptor == x).IfNone(false))
                        .HeadOrNone();
                    found.IfSome(d => SetDevice(d));
                    return found.IsSome ? Error.SUCCESS : Error.DeviceNotConnected;
                }).IfNone(Error.GENERAL_FAILURE);
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        /// <summary>
        /// Builds the bar for mode m from two sources: the standard bar for the device's
        /// generation, and the bar read from the pad, which is cached per mode. The first available
        /// of these is returned: both merged, the standard bar alone, or the pad bar alone.
        /// </summary>
        private Option<ButtonBar> getCachedButtonBar(ButtonBarMode m)
        {
            var mayStandardBar = optDevice
                .Bind(d => d.Generation())
                .Map(gen => ButtonBarBuilder.GetStandardButtonBar(m, gen));
            // The factory runs only when the mode has no cached entry, and it yields None when
            // there is no device, no generation, or the pad read fails.
            var (cache, mayBar) = buttonBarCache.FindOrMaybeAdd(m, () =>
                from d in optDevice
                from gen in d.Generation()
                from bar in PadButtons.GetButtonBar(d, mayStandardBar)
                select bar);
            // The map is immutable, so the updated map must be stored back or the new entry is
            // lost.
            buttonBarCache = cache;
            var merged = from bar in mayBar
                         from standardBar in mayStandardBar
                         select ButtonBarEx.Merge(standardBar, bar);
            // Example: with no device generation, mayStandardBar is None, so the merge fails and
            // the first BiBind yields None too; the second BiBind then falls back to whatever
            // mayBar holds, including an entry cached earlier for this mode.
            return merged
                .BiBind(bar => Some(bar), () => mayStandardBar)
                .BiBind(bar => Some(bar), () => mayBar)
                .Map(ButtonBarEx.Copy);
        }

        /// <summary>
        /// Uses the device's current mode, cast numerically to ButtonBarMode, as the cache key.
        /// </summary>
        public Error GetButtonConfig(out ButtonBar buttonBar)
        {
            buttonBar = null!;
            try
            {
                var mayBar = from d in optDevice
                             from mode in ModeState.GetModeOpt(d).Map(m => (ButtonBarMode)m)
                             from bar in getCachedButtonBar(mode)
                             select bar;
                // No device, no readable mode, or no bar gives GENERAL_FAILURE, and the out
                // parameter is left null.
                var result = mayBar.Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE);
                buttonBar = mayBar.IfNoneUnsafe(() => null!);
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }

        /// <summary>
        /// Same lookup as the parameterless overload, but with the caller's mode instead of the
        /// device's current mode.
        /// </summary>
        public Error GetButtonConfig(out ButtonBar buttonBar, ButtonBarMode buttonBarKind)
        {
            logger.Debug("Inputs = {inputs}", new { buttonBarKind });
            buttonBar = null!;
            try
            {
                var mayBar = getCachedButtonBar(buttonBarKind);
                var result = mayBar.Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE);
                buttonBar = mayBar.IfNoneUnsafe(() => null!);
                logger.Debug("Returns {return}({asInt})", result, (int)result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                return Error.ExceptionCaught;
            }
        }
    }
}
