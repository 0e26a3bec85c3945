/*
 * Configures and tears down the pad connection, converts between image files and SOI files,
 * uploads continuous-scroll tiles, and passes palette, license and tablet-window calls through to
 * the device layer. Device work goes through the two Call helpers, which map over eitDevice so
 * that a missing device comes back as its stored Error instead of throwing. The public methods
 * that talk to the pad catch exceptions and turn them into Error codes. FromCommunicationType
 * reads an optional config.ini and writes the chosen transport into the static HidCommander
 * fields. Dispose later reads those same fields to decide whether the TCP link must be released.
 */
using System;
using System.IO;
using System.Linq;
using LanguageExt;
using NLog;
using SkiaSharp;
using Sig.DeviceCom;
using Sig.DeviceAPI.Helper;
using Sig.DeviceAPI.Internal;
using Sig.DeviceAPI.Internal.Helper;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceAPI.Internal.RLE;
using TabletPc;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI
{
    public partial class Driver : IDriver, IDisposable
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static readonly TimeSpan _signImgChangedThrottleMinimum = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// Deferred form: on the Right branch it returns the device call's thunk unrun, and on the
        /// Left branch it returns a thunk that yields the stored Error. Nothing reaches the device
        /// until the caller invokes the result.
        /// </summary>
        Func<Error> Call(Func<Sig.DeviceCom.Device, Func<Error>> func)
        {
            var result = eitDevice.Map(d => func(d));

            return result.Match<Func<Error>>(f => f, e => () => e);
        }

        /// <summary>
        /// Immediate form: both Match arms already produce an Error, the Left arm being the error
        /// stored when no device is available.
        /// </summary>
        Error Call(Func<Sig.DeviceCom.Device, Error> func)
        {
            return eitDevice
                .Map(d => func(d))
                .Match(e => e, e => e);
        }

        /// <summary>
        /// Both a failed decode and an empty Option end as GENERAL_FAILURE. The int arguments are
        /// cast to ushort; in the default unchecked context, 70000 becomes 4464 and -1 becomes
        /// 65535.
        /// </summary>
        public Error UploadContinuousScrollTile(string path, int tileNumber, int pageNumber, int maxTileNumber)
        {
            logger.Debug("Input = {inputs}", new { path, tileNumber, pageNumber, maxTileNumber });
            try
            {
                var result = Optional(SKImage.FromEncodedData(path))
                    .Map(image => Call(d => ContinuousScrollEx.UploadTile(d, image, CSResourceName, (ushort) tileNumber, (ushort) pageNumber, (ushort) maxTileNumber)))
                    .IfNone(Error.GENERAL_FAILURE);

                logger.Debug("Returns {return}({asInt})", result, (int) result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                // Only these two exact exception messages count as a lost connection; any other
                // exception, including one from decoding, returns ExceptionCaught.
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                    return Error.ConnectionLost;
                return Error.ExceptionCaught;
            }
        }

        public Error SetContinuousScrollTileNumber(int tileNo, int maxTileNo, int offset)
        {
            logger.Debug("Input = {inputs}", new { tileNo, offset, maxTileNo });
            try
            {
                // The offset is passed before maxTileNo, which is not the order of this method's
                // parameters.
                var result = Call(d => ContinuousScrollEx.SetTileNumber(d, (ushort) tileNo, (ushort) offset, (ushort) maxTileNo));

                logger.Debug("Returns {return}({asInt})", result, (int) result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                    return Error.ConnectionLost;
                return Error.ExceptionCaught;
            }
        }

        public Error SetCustomerLogoMode()
        {
            try
            {
                // Runs before the mode switch, inside the try, so an exception from stopping is
                // mapped to an Error code the same way as one from the switch.
                StopEverything();
                var result = Call(d => ModeSwitch.ToCustomerLogo(d));

                logger.Debug("Returns {return}({asInt})", result, (int) result);
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                    return Error.ConnectionLost;
                return Error.ExceptionCaught;
            }
        }

        public Error LoadLicense(string path)
        {
            // Loads the certificate from a file path. LoadLicensestring below takes the product
            // license as a string instead.
            var result = driverLicense.LoadDriverCert(path);
            logger.Debug("Returns {return}({asInt})", result, (int) result);
            logger.Debug("Path {path}", path);
            return result;
        }

        public Error LoadLicensestring(string productLicense)
        {
            var result = driverLicense.LoadProductLicense(productLicense);
            logger.Debug("Returns {return}({asInt})", result, (int) result);
            return result;
        }

        public Error ConvertImageToSoi(string ImageFile, string SOIFile)
        {
            return ConvertImageFileToSOIFile(ImageFile, SOIFile);
        }

        public Error ConvertSoiToImage(string SOIFile, string imageFile)
        {
            return ConvertSOIFileToImageFile(SOIFile, imageFile);
        }

        static Error ConvertImageFileToSOIFile(string ImageFile, string SOIFile)
        {
            // A missing input file is reported as FileNotFound before any decoding is attempted.
            if (!File.Exists(ImageFile))
                return Error.FileNotFound;

            // Optional turns a null decode result into None, and that None ends as
            // GENERAL_FAILURE.
            var image = Optional(SKImage.FromEncodedData(ImageFile));

            return image
                .Map(x =>
                {
                    // Encodes with no extra options (None) and no rotation (DEG_0).
                    var stream = SOI16.SoiEncode(x, None, DisplayOrientation.DEG_0);
                    stream.Seek(0, SeekOrigin.Begin);
                    return stream;
                })
                .Bind(s => Try(() =>
                {
                    File.WriteAllBytes(SOIFile, s.ToArray());
                    return Error.SUCCESS;
                }).ToOption())
                .IfNone(Error.GENERAL_FAILURE);
        }

        static Error ConvertSOIFileToImageFile(string SOIFile, string imageFile)
        {
            if (!File.Exists(SOIFile))
                return Error.FileNotFound;

            // The whole SOI file is read into memory. Exceptions from reading or decoding are not
            // caught here and reach the caller.
            var soiStream = new MemoryStream(File.ReadAllBytes(SOIFile));
            var image = SOI16.Decode(soiStream);

            Func<SKEncodedImageFormat, bool> save = format => SaveImage(image, format, imageFile);

            bool saved;
            // The output extension picks the format, ignoring case. Anything other than .jpeg,
            // .jpg or .bmp, including no extension, is written as PNG, so "out.tiff" gets PNG
            // bytes.
            switch (Path.GetExtension(imageFile).ToLower())
            {
                case ".jpeg":
                    saved = save(SKEncodedImageFormat.Jpeg);
                    break;
                case ".jpg":
                    saved = save(SKEncodedImageFormat.Jpeg);
                    break;
                case ".bmp":
                    saved = save(SKEncodedImageFormat.Bmp);
                    break;
                default:
                    saved = save(SKEncodedImageFormat.Png);
                    break;
            }

            return saved ? Error.SUCCESS : Error.GENERAL_FAILURE;
        }

        public Error SetPalette(SelectBuf buffer, int startLineNo, int endLineNo, int xStartPosPalette0, int xStartPosPalette1)
        {
            // Uses the device field directly, not the Call helper, so no Either check happens on
            // this path.
            return Palette.SetPalette(device, buffer, startLineNo, endLineNo, xStartPosPalette0, xStartPosPalette1);
        }

        public Error UpdatePaletteColors(SelectBuf buffer, SKColor[] colors)
        {
            // Each color is reduced to one byte by GetRGB221, so the byte array has the same
            // length as the input. An empty array passes an empty array on.
            var rgb = new byte[colors.Length];
            for (int i = 0; i < colors.Length; i++)
                rgb[i] = SOILoResBPP.GetRGB221(colors[i]);

            return Palette.UpdatePaletteColors(device, buffer, rgb);
        }

        public Error DeletePalette(SelectBuf buffer, int startLineNo)
        {
            return Palette.DeletePalette(device, buffer, startLineNo);
        }

        public bool IsColorPad()
        {
            return DeviceEx.IsColorPad(device);
        }

        public Error EnableTabletPcSignRectangle(bool flag)
        {
            // The form is toggled only when one exists. SUCCESS is returned either way.
            _signatureRectangleForm.Do(form =>
            {
                if (flag)
                    form.Enable();
                else
                    form.Disable();
            });
            return Error.SUCCESS;
        }

        public Error CloseTabletPcSignRectangle()
        {
            // Clearing the runner after Exit makes a second call do nothing, and that call still
            // returns SUCCESS.
            _tabletRunner.Do(TabletPc.Runner.Exit);
            _tabletRunner = None;
            return Error.SUCCESS;
        }

        public static Driver FromCommunicationType(CommunicationType comType, string IPADDR = "127.0.0.1", string PORTNO = "8888")
        {
            var driver = new Driver();
            var (ipAddr, portNo, configComType, forceGetInputReport) = VerifyConfigFile();

            if (configComType != CommunicationType.USB)
            {
                driver.tcpWrapper.IPAddr = ipAddr ?? IPADDR;
                driver.tcpWrapper.PortNo = portNo ?? PORTNO;
                // These fields are static, so they apply to the whole process and are what Dispose
                // consults later.
                HidCommander.communicationType = configComType;
                HidCommander.forceGetinputReport = forceGetInputReport;
            }
            else
            {
                driver.tcpWrapper.IPAddr = IPADDR;
                driver.tcpWrapper.PortNo = PORTNO;
                HidCommander.communicationType = comType;
                HidCommander.forceGetinputReport = forceGetInputReport;
            }

            // Only the TCPIP and CITRIX transports need setup here. USB needs none.
            if (HidCommander.communicationType == CommunicationType.TCPIP && !driver.tcpWrapper.Initialize())
            {
                logger.Error("Tcp Initialization failed");
                return null;
            }

            if (HidCommander.communicationType == CommunicationType.CITRIX && !CitrixCom.Initialize(driver.tcpWrapper))
            {
                logger.Error("Citrix Initialization failed");
                return null;
            }

            return driver;
        }

        /// <summary>
        /// The config.ini beside the application takes precedence over the one in the roaming
        /// app-data folder. When neither exists, the result is USB, null address and port, and
        /// false.
        /// </summary>
        static (string ipAddr, string portNo, CommunicationType comType, bool forceGetInputReport) VerifyConfigFile()
        {
            string ipAddr = null;
            string portNo = null;
            var comType = CommunicationType.USB;
            bool forceGetInputReport = false;

            var separator = Path.DirectorySeparatorChar.ToString();
            // DoNotVerify returns the folder path even if the folder does not exist. File.Exists
            // below decides whether it is used.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            var extensionDir = appData + separator + "PriraVo" + separator + "TCPIpExtension";
            var localConfig = AppDomain.CurrentDomain.BaseDirectory + "config.ini";
            var extensionConfig = extensionDir + separator + "config.ini";

            logger.Debug($"Checking {localConfig} and {extensionConfig}.");

            if (File.Exists(localConfig))
            {
                logger.Info(" Found Config.ini in location {str}", localConfig);
                (ipAddr, portNo, comType, forceGetInputReport) = GetIP_PortNo(localConfig);
            }
            else if (File.Exists(extensionConfig))
            {
                logger.Info(" Found Config.ini in location {str}", extensionDir);
                (ipAddr, portNo, comType, forceGetInputReport) = GetIP_PortNo(extensionConfig);
            }
            else
            {
                logger.Info(" Did not find Config.ini. Setting communication as USB");
            }

            return (ipAddr, portNo, comType, forceGetInputReport);
        }

        static (string ipAddr, string portNo, CommunicationType comType, bool forceGetInputReport) GetIP_PortNo(string Filepath)
        {
            var comType = CommunicationType.TCPIP;
            try
            {
                var lines = File.ReadAllLines(Filepath);

                logger.Debug("--------- config file ----------");
                foreach (var line in lines)
                    logger.Debug(line);
                logger.Debug("--------------------------------");

                string ipAddr = null;
                string portNo = null;
                string comTypeText = null;
                bool forceGetInputReport = false;

                foreach (var line in lines)
                {
                    if (line.Contains("ip="))
                    {
                        var parts = line.Split(new[] { '=' }, StringSplitOptions.None);
                        if (parts.Length > 1)
                        {
                            ipAddr = parts[1];
                            logger.Debug("ipaddr = " + parts[1]);
                        }
                    }

                    if (line.Contains("port="))
                    {
                        var parts = line.Split(new[] { '=' }, StringSplitOptions.None);
                        if (parts.Length > 1)
                        {
                            portNo = parts[1];
                            logger.Debug("Port = " + parts[1]);
                        }
                    }

                    if (line.Contains("commtype="))
                    {
                        var parts = line.Split(new[] { '=' }, StringSplitOptions.None);
                        if (parts.Length > 1)
                        {
                            comTypeText = parts[1];
                            logger.Debug("CommType = " + parts[1]);
                        }
                    }

                    if (line.Contains("ForceGetinputReport="))
                    {
                        var parts = line.Split(new[] { '=' }, StringSplitOptions.None);
                        if (parts.Length > 1)
                        {
                            // bool.Parse ignores case and surrounding whitespace. Any other text
                            // throws, and the outer catch then discards every value read so far.
                            forceGetInputReport = bool.Parse(parts[1]);
                            logger.Debug("ForceGetinputReport = " + forceGetInputReport);
                        }
                    }
                }

                if (comTypeText != null)
                {
                    try
                    {
                        // The text is trimmed and parsed ignoring case, so " citrix" becomes
                        // CITRIX. A value that does not parse leaves the TCPIP default in place.
                        comType = (CommunicationType) Enum.Parse(typeof(CommunicationType), comTypeText.Trim().ToUpper(), true);
                    }
                    catch (Exception)
                    {
                        logger.Error(" Invalid commtype chosen in config.ini, Restoring commtype to TCPIP");
                    }
                }

                return (ipAddr, portNo, comType, forceGetInputReport);
            }
            catch (Exception ex)
            {
                logger.Error(" Error occured => " + ex.Message);
                // Because this stays TCPIP rather than USB, FromCommunicationType still chooses a
                // network transport and falls back to its IP and port arguments.
                return (null, null, comType, false);
            }
        }

        static void DefaultPenHandler(object sender, PenEventArgs e)
        {
            // Forwards the pen event to DuraSignMobile, then logs its coordinates and type.
            DuraSignMobile.DoPenevents(e);
            logger.Debug("Pen event triggered. Args = {args}", new { e.X, e.Y, e.PenEventType });
        }

        protected virtual void Dispose(bool disposing)
        {
            // Logged before the guard, so a repeated Dispose still writes this line.
            logger.Info("Driver is being freed ");
            if (disposed)
                return;

            GC.SuppressFinalize(this);
            // A pad that is gone makes its commands throw; the transport is still released below.
            try { StopEverything(); } catch (Exception ex) { logger.Error(ex, ExceptionCaughtLogMessage); }
            // The painter is disposed only if one exists.
            _padImagePainter.Do(x => x.Dispose());

            // Decided by the static HidCommander type, which holds the last transport configured
            // in the process.
            if (CommunicationType.TCPIP == HidCommander.communicationType || CommunicationType.CITRIX == HidCommander.communicationType)
                tcpWrapper.DeinitializeTCP();

            logger.Info("Driver freeing scuccessful");
            // Set only after every step succeeds, so if painter disposal or TCP teardown throws, a
            // later Dispose runs the steps again.
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        static void WaitForValidPadMode(Sig.DeviceCom.Device nextDevice)
        {
            if (nextDevice is Sig.DeviceCom.Pad padModel)
            {
                // Only Pad devices are waited on, for at most 20 seconds. A failure is only logged
                // as a warning, and the caller carries on.
                var eitResult = ModeState.WaitForValidMode(padModel, TimeSpan.FromSeconds(20));

                eitResult
                    .IfLeft(e => logger.Warn("Pad state is unknown, {e}.", e));
            }
        }

        static Func<Seq<FileItem>, Seq<PadFileInfo>> ToPadFileInfos()
        {
            // Returns a mapping function rather than a result, so it can be passed to Map on a
            // sequence of file items.
            return x => x.Map(resourcesFile => new PadFileInfo(resourcesFile.Name, (int) resourcesFile.Size));
        }

        static SKEncodedImageFormat GetImageFormat(string fileName)
        {
            // Lowercased here because IsJpeg and IsBmp match lowercase suffixes only, so
            // "PHOTO.JPG" is Jpeg. The mapping matches the extension switch used for SOI
            // conversion.
            fileName = fileName.ToLower();
            if (!IsJpeg(fileName))
            {
                if (!IsBmp(fileName))
                    return SKEncodedImageFormat.Png;
                return SKEncodedImageFormat.Bmp;
            }

            return SKEncodedImageFormat.Jpeg;
        }

        static bool IsJpeg(string fileName)
        {
            return fileName.EndsWith(".jpeg") || fileName.EndsWith(".jpg");
        }

        static bool IsBmp(string fileName)
        {
            return fileName.EndsWith(".bmp");
        }

        static Option<Unit> EnsureSimpleDialogMode(PadMode mode)
        {
            // Returning Option<Unit> lets this act as a guard inside LINQ query chains, where None
            // ends the chain.
            if (PadMode.SimpleDialog != mode)
            {
                logger.Error("Pad not in simpledialog mode");
                return None;
            }

            return Some(unit);
        }

        Option<byte[]> GetPreHashEncryptedRandomNumber(byte[] x)
        {
            // Gives None when no bio data frames are held.
            return
                from b in _bioDataFrames

                select b.GetPreHashEncryptedRandomNumber(x);
        }

        Option<SKImage> GetResizedSignBackground()
        {
            var tmp1 = signBackground;

            // Gives None when either the background or the display size without the bar is
            // missing.
            var tmp2 =
                from image in tmp1
                from sz in DisplayHelper.GetDisplaySizeSansBarOpt(this)
                select image.SmartResize(sz.Item1, sz.Item2);

            return tmp2;
        }

        static (double fromTop, double fromLeft, double width, double height) GetSignAreaOffsets((int Width, int Height) areaAboveOrFullDisplaySize, Option<(double Width, double Height)> pixelSize, double fromTop_mm, double fromLeft_mm)
        {
            // Millimetres are divided by the per-pixel size to get pixels. For example, 10 mm from
            // the top with a pixel height of 0.25 gives 40, and 5 mm from the left with a width of
            // 0.25 gives 20, so an 800x480 area returns (40, 20, 780, 440). Without a pixel size,
            // the offsets are 0 and the full area is returned.
            double _y = pixelSize.Map(p => fromTop_mm / p.Height).IfNone(0);
            double _x = pixelSize.Map(p => fromLeft_mm / p.Width).IfNone(0);

            var t = areaAboveOrFullDisplaySize;

            return (_y, _x, t.Width - _x, t.Height - _y);
        }

        static SKSizeI ToSKSize((int width, int height) s)
        {
            return new SKSizeI(s.width, s.height);
        }

        static bool SaveImage(SKImage image, SKEncodedImageFormat format, string imageFile) =>
            format == SKEncodedImageFormat.Bmp ? image.SaveTo(format, imageFile) : Try(() =>
            {
                // FileMode.Create replaces any existing file at that path.
                using var fs = new FileStream(imageFile, FileMode.Create);
                image.Encode(format, 50).SaveTo(fs);
                
                return unit;
            }).Match(_ => true, false);
    }
}
