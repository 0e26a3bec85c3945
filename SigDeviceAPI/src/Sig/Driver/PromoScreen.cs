/*
 * Uploads and removes promo screen images on a signature device and keeps the device's config file
 * of per-screen display times in step. Upload runs inside config mode: it checks the screen number
 * and time, switches the device to configuration with background, and picks landscape or portrait.
 * It then downloads and edits the existing config file or builds a new one, uploads that file,
 * uploads the image under a resource name built from the number, and finally switches to the
 * customer logo. Each step returns an Error, and the first one other than SUCCESS ends the
 * sequence. Remove only deletes the image resource.
 */
using Sig.Driver;
using Sig.DeviceAPI;
using LanguageExt;
using NLog;
using System;
using System.Linq;
using System.Text;
using System.IO;
using static LanguageExt.Prelude;
using static Sig.Driver.Pad;

namespace Sig.Driver
{
    static class PromoScreen
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const int MAX_NO_OF_PROMOSCREENS = 10;
        private const int MIN_NO_OF_PROMOSCREENS = 1;

        private const int MAX_SCREENTIME = 1200000;
        private const int MIN_SCREENTIME = 1;

        private const string configFileName = "PromoScreen.cfg";

        /// <summary>
        /// The header is written only when a new config file is built; the L: and P: lines below it
        /// hold comma-separated times, one per screen position.
        /// </summary>
        private const string configFileHeader = "#Promoscreen timer config file for PriraVo devices with coloured displays\n\n#Use comma-separated values for every picture\n\n#L: is the tag to define the display times in seconds in the default orientation (landscape)\n#P: is used to define the display times for the duraSign 10.0 portrait mode\n\n";
        private const string promoScreenSuffix = ".soi";

        /// <summary>
        /// The byte values are the letters used as line tags in the config file and as the suffix
        /// in resource names.
        /// </summary>
        private enum PageOrientation : byte
        {
            Portrait = (byte)'P',
            LandScape = (byte)'L'
        }

        private static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        private static object ComLock => State.ComLock;

        /// <summary>
        /// Every slot starts as "1", the smallest allowed time, so positions below the requested
        /// number get a default.
        /// </summary>
        private static string[] BuildTextualScreenTimeArray(int number)
        {
            return Enumerable.Repeat(1.ToString(), number).ToArray();
        }

        /// <summary>
        /// For number 3, landscape and time 30, the text is the header followed by "L:1,1,30" and
        /// two newlines. The number must be at least 1, which CheckNumber ensures before this runs.
        /// </summary>
        private static string BuildConfigText(int number, PageOrientation pageOrientation, int screenTime)
        {
            string[] config = BuildTextualScreenTimeArray(number);
            config[number - 1] = screenTime.ToString();
            char pageChar = (char)(byte)pageOrientation;

            return string.Concat(configFileHeader, pageChar, ':', string.Join(",", config), "\n\n");
        }
        
        /// <summary>
        /// Edits the first line whose trimmed text starts with findChar and returns the whole text,
        /// or returns null when no such line exists. The slot for number is overwritten and the
        /// other slots keep their values; for example, "L:5,7,9" with number 2 and time 30 becomes
        /// "L:5,30,9".
        /// </summary>
        private static string? FindString(char findChar, string ASCIIString, int number, int screenTime)
        {
            // Lines are split on "\n" only; Trim strips a trailing "\r" just from the line being
            // checked and rewritten.
            string[] listOfString = ASCIIString.Split("\n");
            for (int i = 0; i < listOfString.Length; i++)
            {
                string lineString = listOfString[i].Trim();
                if (lineString.Length > 0 && lineString[0] == findChar)
                {
                    string[] propertyString = lineString.Split(":")[1].Split(",");

                    if (number > propertyString.Length)
                    {
                        // Growing the array fills the new slots with "1", the smallest allowed
                        // time. For example, "L:5,7" with number 4 and time 30
                        // becomes "L:5,7,1,30".
                        int oldLength = propertyString.Length;
                        Array.Resize(ref propertyString, number);
                        Array.Fill(propertyString, 1.ToString(), oldLength, number - oldLength);
                    }
                    propertyString[number - 1] = screenTime.ToString(); ;
                    listOfString[i] = string.Concat(findChar, ':', string.Join(",", propertyString));
                    return string.Join("\n", listOfString) + "\n";
                }
            }
            return null;
        }

        /// <summary>
        /// When the config has no line for this orientation, a new line is appended, with defaults
        /// of "1" before the given position; the other orientation's line is left as it is.
        /// </summary>
        private static string CheckAndAddString(char findChar, string ASCIIString, int number, int screenTime)
        {
            string? found = FindString(findChar, ASCIIString, number, screenTime);
            if (found != null)
            {
                return found;
            }
            string[] config = BuildTextualScreenTimeArray(number);
            config[number - 1] = screenTime.ToString();
            return ASCIIString + "\n" + findChar + ":" + string.Join(",", config) + "\n";
        }

        /// <summary>
        /// Only devices reporting generation 13 get the orientation letter in the name, as in
        /// "PromoScreen3P.soi"; others get "PromoScreen3.soi", so both orientations share one
        /// resource. Without device info, the generation counts as 0.
        /// </summary>
        private static string BuildPromoResourceName(int number, PageOrientation pageOrientation)
        {
            var generation = DevInfo?.Generation ?? 0;
            return (13 == generation)
                ? "PromoScreen" + number.ToString() + ((char)(byte)pageOrientation).ToString() + promoScreenSuffix
                : "PromoScreen" + number.ToString() + promoScreenSuffix;
        }

        private static Error CheckNumber(int number)
        {
            if (number < MIN_NO_OF_PROMOSCREENS || MAX_NO_OF_PROMOSCREENS < number)
            {
                logger.Error("The promoscreen number should be in the interval [{minimum}, {maximum}], but {number} was passed.", MIN_NO_OF_PROMOSCREENS, MAX_NO_OF_PROMOSCREENS, number);
                return Error.INVALID_VALUE;
            }
            return Error.SUCCESS;
        }

        private static Error CheckTime(int screenTime)
        {
            if (screenTime < MIN_SCREENTIME || MAX_SCREENTIME < screenTime)
            {
                logger.Error("The screentime should be in the interval [{minimum}, {maximum}], but {screentime} was passed.", MIN_SCREENTIME, MAX_SCREENTIME, screenTime);
                return Error.INVALID_VALUE;
            }
            return Error.SUCCESS;
        }

        /// <summary>
        /// Turns a missing or empty encoded config into a Left, so the upload step is skipped and
        /// INVALID_VALUE is returned.
        /// </summary>
        private static Either<Error, byte[]> CheckEncodedConfig(byte[] asciiEncodedConfig)
        {
            if (asciiEncodedConfig == null || asciiEncodedConfig.Length < 1)
            {
                logger.Error("The promoscreen configuration file seems to be broken.");
                return Either<Error, byte[]>.Left(Error.INVALID_VALUE);
            }
            return asciiEncodedConfig;
        }

        private static byte[] ToAscii(string text) => Encoding.ASCII.GetBytes(text);

        private static string FromAscii(byte[] encodedText) => Encoding.ASCII.GetString(encodedText, 0, encodedText.Length);

        /// <summary>
        /// Matches the name exactly and case-sensitively against the listing of the device file
        /// system.
        /// </summary>
        private static bool ConfigFileExists() => (from item in FileSystem.GetList() where item.Name.Equals(configFileName) select item).Any();

        private static byte[] ChangeNewlyCreatedConfig(int number, int screenTime, PageOrientation pageOrientation) => ToAscii(BuildConfigText(number, pageOrientation, screenTime));

        /// <summary>
        /// The existence check, download and edit run under one Pad.ComLock lock. A failed download
        /// stays a Left, and Upload returns its error without uploading anything.
        /// </summary>
        private static Either<Error, byte[]> ChangeConfig(int number, int screenTime, PageOrientation pageOrientation) => Pad.ComLock.Lock<Either<Error, byte[]>>(() =>
        {
            if (ConfigFileExists())
            {
                Either<Error, byte[]> newStuff = FileSystem.Download(configFileName);
                return newStuff.Map(configFile =>
                {
                    string config = FromAscii(configFile);
                    return ToAscii(CheckAndAddString((char)(byte)pageOrientation, config, number, screenTime));
                });
            }
            else
            {
                return ChangeNewlyCreatedConfig(number, screenTime, pageOrientation);
            }
        });

        /// <summary>
        /// The resource name is built and the image uploaded while State.ComLock is held.
        /// </summary>
        private static Error UploadResource(string fileName, int number, PageOrientation pageOrientation)
        {
            lock (ComLock)
            {
                string resourceName = BuildPromoResourceName(number, pageOrientation);
                return UploadPromoScreenResourceFromFile(fileName, resourceName);
            }
        }

        /// <summary>
        /// Loads an image from disk, which will be sent to the signature device.
        /// If displayOrientation is DEG_90 or DEG_270 and the device supports portrait mode, the page variant 'P' (portrait) is used.
        /// Otherwise the default page variant 'L' (landscape) is used.
        /// screenTime is expected to take a value from 1 to MAX_SCREENTIME.
        /// The promoscreen will take its position in the promoscreen sequence in the ordinal place.
        /// </summary>
        public static Error Upload(string fileName, int number, DisplayOrientation displayOrientation, int screenTime) =>
            ConfigMode.RunInConfigMode(() =>
            {
                logger.Debug("Inputs = {input}", (fileName, number, displayOrientation, screenTime));
                Error error;
                if (Error.SUCCESS != (error = CheckNumber(number)))
                {
                    return error;
                }
                if (Error.SUCCESS != (error = CheckTime(screenTime)))
                {
                    return error;
                }
                if (Error.SUCCESS != (error = ModeSwitch.ToConfigurationWithBackground()))
                {
                    return error;
                }
                PageOrientation pageOrientation = DeterminePageOrientation(displayOrientation);
                // The config file is written before the image resource, so a failing image upload
                // does not undo the config change.
                var configNew = ChangeConfig(number, screenTime, pageOrientation);
                configNew = configNew.Bind(CheckEncodedConfig);
                // A Left error passes through identity unchanged; a Right config is uploaded, and
                // the upload's own Error becomes the result.
                error = configNew.Match(
                    file => FileSystem.Upload(configFileName, file),
                    identity
                );
                if (Error.SUCCESS != error)
                {
                    return error;
                }
                if (Error.SUCCESS != (error = UploadResource(fileName, number, pageOrientation)))
                {
                    return error;
                }
                return ModeSwitch.ToCustomerLogo();
            });

        /// <summary>
        /// The extension test ignores case. Only .bmp, .jpg and .png files are decoded, copied into
        /// a new Bitmap and run-length encoded for 0-degree orientation; any other file, such as
        /// .jpeg, is uploaded as its raw bytes.
        /// </summary>
        private static Error UploadPromoScreenResourceFromFile(string fileName, string resourceName)
        {
            var extension = Path.GetExtension(fileName).ToLower();
            const string imageBitmap = ".bmp";
            const string imageJpeg = ".jpg";
            const string imagePng = ".png";
            if (extension == imageBitmap || extension == imageJpeg || extension == imagePng)
            {
                var pic = System.Drawing.Image.FromFile(fileName);
                var correctedPic = new System.Drawing.Bitmap(new System.Drawing.Bitmap(pic));
                // Disposing the loaded image after copying releases the file that Image.FromFile
                // keeps open.
                pic.Dispose();
                var rlePic = new RLE.BitmapRLEEncoding().Encode(correctedPic, DisplayOrientation.DEG_0);
                // The encoded stream is rewound so the upload reads it from the start.
                rlePic.Seek(0, SeekOrigin.Begin);
                return FileSystem.Upload(resourceName, rlePic);
            }
            return FileSystem.Upload(resourceName, File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Portrait is chosen only for 90 or 270 degrees on a device whose PortraitModeSupport
        /// feature is above zero. With no device properties, the lifted comparison is false and
        /// landscape is used.
        /// </summary>
        private static PageOrientation DeterminePageOrientation(DisplayOrientation orientation)
        {
            PageOrientation pageOrientation = PageOrientation.LandScape;
            if (orientation == DisplayOrientation.DEG_90 || orientation == DisplayOrientation.DEG_270)
            {
                if (0 < DeviceState.DeviceProperties?.Features.PortraitModeSupport)
                {
                    pageOrientation = PageOrientation.Portrait;
                }
                else
                {
                    logger.Debug("Sorry, this device does not support portrait orientation.");
                }
            }
            return pageOrientation;
        }

        /// <summary>
        /// Removes a promoscreen from the device.
        /// If Rotation is DEG_90 or DEG_270 the page variant 'P' (portrait) is removed, otherwise the variant 'L' (landscape).
        /// The promoscreen number is expected to take a value from 1 to 10.
        /// </summary>
        /// <param name="number">the position of the promoscreen inside the promoscreen sequence.</param>
        /// <returns>SUCCESS or an error code</returns>
        public static Error Remove(int number, DisplayOrientation Rotation)
        {
            // Unlike Upload, Remove maps 90 and 270 degrees to portrait without checking device
            // support, and it leaves the config file's time entry in place.
            Error error = CheckNumber(number);
            if (Error.SUCCESS != error)
                return error;

            PageOrientation pageOrientation = PageOrientation.LandScape;

            if (Rotation == DisplayOrientation.DEG_90 || Rotation == DisplayOrientation.DEG_270)
                pageOrientation = PageOrientation.Portrait;

            string promoResource = BuildPromoResourceName(number, pageOrientation);

            lock (ComLock)
            {
                error = FileSystem.DeleteWithHourGlass(promoResource);
                return error;
            }
        }
    }
}
