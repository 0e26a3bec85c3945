/*
 * Uploads promo screens to a signature pad and rewrites the device's text timer config, then
 * collects biometric pen frames and encodes them as text or as a packed integer byte stream, and
 * also holds small helpers for sign-rectangle resizing, hash length checks and decryption
 * arguments. A promo upload runs in config mode: validate inputs, switch the pad mode, download or
 * build the config, patch one timing slot, upload the config, upload the image, switch the mode
 * back. Report processing turns raw HID reports into BioBlocks and passes each one, with a running
 * report counter, to caller-supplied callbacks.
 */
using CodeCapabilities = System.Collections.Generic.Dictionary<uint, byte>;
using LanguageExt;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using NLog;
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Sig.DeviceCom;
using Sig.CustomExtensions;
using Sig.Crypto;
using Sig.Crypto.BioBlocks;
using ProcessBioFrame = System.Action<Sig.Crypto.BioBlocks.BioBlock, int>;
using ProcessReport3Image = System.Action<Sig.DeviceAPI.Internal.THIDReport03>;
using ProcessReport2Image = System.Action<Sig.Crypto.BioBlocks.BioBlock>;
using System.Linq;
using SkiaSharp;
using System.Collections.Generic;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;


namespace Sig.DeviceAPI.Internal;


internal static class PromoScreen {
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// The byte values are the ASCII tag letters written into the config, so (char)LandScape gives
    /// 'L' and (char)Portrait gives 'P'.
    /// </summary>
    private enum PageOrientation : byte { Portrait = 0x50, LandScape = 0x4c }
    private const int MAX_NO_OF_PROMOSCREENS = 10;
    private const int MIN_NO_OF_PROMOSCREENS = 1;
    /// <summary>
    /// Screen times are stored in milliseconds but validated as plain ints with no unit conversion,
    /// so 20 minutes is 1200000.
    /// </summary>
    private const int MAX_SCREENTIME = 1200000; //maximum screentime is 20 minutes; the value is in milliseconds
    const int MIN_SCREENTIME = 1;
    const string configFileName = "PromoScreen.cfg";
    const string configFileHeader =
@"#Promoscreen timer config file for PriraVo devices with coloured displays

#Use comma-separated values for every picture

#L: is the tag to define the display times in seconds in the default orientation (landscape)
#P: is used to define the display times for the duraSign 10.0 portrait mode

";
    const string promoScreenSuffix = ".soi";


    /// <summary>
    /// Builds a filler list of time slots, each set to MIN_SCREENTIME; for example, 3 gives
    /// ["1","1","1"].
    /// </summary>
    private static string[] BuildTextualScreenTimeArray(int number) {
        return Enumerable.Repeat(MIN_SCREENTIME.ToString(), number).ToArray();
    }

    /// <summary>
    /// Produces a complete config from scratch: the header followed by one tag line in which every
    /// slot before the target is the minimum time. For example, number 3, landscape and time 5 give
    /// header + "L:1,1,5\n\n". number must be at least 1, otherwise the index below is -1; Upload
    /// ensures this through CheckNumber.
    /// </summary>
    private static string BuildConfigText(int number, PageOrientation pageOrientation, int screenTime) {
        string[] tstr = BuildTextualScreenTimeArray(number);
        tstr[number - 1] = screenTime.ToString();
        return configFileHeader + ((char)pageOrientation) + ":" + string.Join(",", tstr) + "\n\n";
    }
    /// <summary>
    /// extends the string by the needed comma-separated timings
    /// trusts blindly in order of promoscreens...
    /// </summary>
    private static string? FindString(char findChar, string ASCIIString, int number, int screenTime) {
        // Works line by line and patches only the first line whose trimmed text starts with the
        // tag letter; header lines start with '#', so they never match an 'L' or 'P' tag.
        var listStr = ASCIIString.Split('\n');
        for (int i = 0; i < listStr.Length; i++) {
            var trimmedStr = listStr[i].Trim();
            if (trimmedStr.Length > 0 && trimmedStr[0] == findChar) {
                // Takes the part after the first ':' as the comma-separated slot list.
                var timeList = trimmedStr.Split(':')[1].Split(',');
                if (number > timeList.Length) {
                    // The list grows to the screen number when it is too short; new slots get the
                    // minimum time, e.g. "L:3" with number 3 becomes "L:3,1,value".
                    timeList = timeList.Concat(BuildTextualScreenTimeArray(number - timeList.Length)).ToArray();
                }
                // Overwrites just the 1-based slot; a list longer than number keeps its extra
                // slots unchanged, e.g. "L:4,4,4" with number 2 and time 9 becomes "L:4,9,4".
                timeList[number - 1] = screenTime.ToString();
                listStr[i] = findChar.ToString() + ":" + string.Join(",", timeList);
                // Rejoins all lines and appends a newline, so every other line in the file
                // survives unchanged.
                return string.Join("\n", listStr) + "\n";
            }
        };
        // null tells CheckAndAddString that no line carries this tag yet.
        return null;
    }
    private static string CheckAndAddString(char findChar, string ASCIIString, int number, int screenTime) {
        var result = FindString(findChar, ASCIIString, number, screenTime);

        // No tag line exists yet, so a new line is appended after the existing text, e.g. tag 'P',
        // number 2, time 7 appends "\nP:1,7\n".
        if (result == null) {
            // Filler slots use the minimum time, as when an existing line is resized.
            var tstr = BuildTextualScreenTimeArray(number);
            tstr[number - 1] = screenTime.ToString();
            return ASCIIString + "\n" + findChar + ":" + string.Join(",", tstr) + "\n";
        }
        return result;
    }

    /// <summary>
    /// Resource names depend on device generation: generation 13 adds the orientation letter,
    /// giving e.g. "PromoScreen3L.soi", and any other generation gives "PromoScreen3.soi". If the
    /// generation is unknown the Option is empty, and callers turn that into GENERAL_FAILURE.
    /// </summary>
    private static Option<string> BuildPromoResourceName(Device device, int number, PageOrientation pageOrientation) {
        return DeviceEx.Generation(device).Map(gen => {
            if (gen == 13) {
                // PromoScreen1L.SOI, PromoScreen1P.SOI,
                return "PromoScreen" + number + ((char)pageOrientation).ToString() + promoScreenSuffix;
            } else {
                // PromoScreen1.SOI
                return "PromoScreen" + number + promoScreenSuffix;
            }
        });
    }
    /// <summary>
    /// Valid promo slots are 1 to 10 inclusive; anything else is logged and rejected before the
    /// device is touched.
    /// </summary>
    private static Error CheckNumber(int number) {
        if (number < MIN_NO_OF_PROMOSCREENS || number > MAX_NO_OF_PROMOSCREENS) {
            logger.Error("The promoscreen number should be in the interval [{minimum}, {maximum}], but {number} was passed.", MIN_NO_OF_PROMOSCREENS, MAX_NO_OF_PROMOSCREENS, number);
            return Error.INVALID_VALUE;
        }

        return Error.SUCCESS;
    }
    /// <summary>
    /// Accepts 1 to 1200000 inclusive, so 0 and negative times are rejected.
    /// </summary>
    private static Error CheckTime(int screenTime) {
        if (screenTime < MIN_SCREENTIME || screenTime > MAX_SCREENTIME) {
            logger.Error("The screentime should be in the interval [{minimum}, {maximum}], but {screentime} was passed.", MIN_SCREENTIME, MAX_SCREENTIME, screenTime);
            return Error.INVALID_VALUE;
        }

        return Error.SUCCESS;
    }
    /// <summary>
    /// Rejects a null or zero-length config before it is uploaded, so an empty download or encoding
    /// never overwrites the device file.
    /// </summary>
    private static Either<Error, byte[]> CheckEncodedConfig(byte[] asciiEncodedConfig) {
        if (asciiEncodedConfig == null || asciiEncodedConfig.Length == 0) {
            logger.Error("The promoscreen configuration file seems to be broken.");
            return Error.INVALID_VALUE;
        } else {
            return asciiEncodedConfig;
        }
    }
    private static byte[] ChangeNewlyCreatedConfig(int number, int screenTime, PageOrientation pageOrientation) {
        return ToAscii(BuildConfigText(number, pageOrientation, screenTime));
    }
    /// <summary>
    /// Runs under the device lock so the existence check, the download and the rewrite form one
    /// step. If the file exists it is downloaded, patched for this orientation and slot, and
    /// re-encoded; a failed download stays on the Left side. Otherwise a fresh file is built.
    /// </summary>
    private static Either<Error, byte[]> ChangeConfig(this Device device, int number, int screenTime, PageOrientation pageOrientation) {
        return device.Lock(() => {
            if (device.ConfigFileExists()) {
                return Pad.FileSystem.Download(device, configFileName).Map(configFile => {
                    var fileString = FromAscii(configFile);
                    var modifiedFileString = CheckAndAddString((char)pageOrientation, fileString, number, screenTime);
                    return ToAscii(modifiedFileString);
                });
            }
            return ChangeNewlyCreatedConfig(number, screenTime, pageOrientation);
        });
    }
    /// <summary>
    /// Holds the device lock while naming and uploading the image resource; an unresolvable name
    /// yields GENERAL_FAILURE without any upload.
    /// </summary>
    private static Error UploadResource(this Device devInfo, string fileName, int number, PageOrientation pageOrientation) {
        lock (devInfo.GetLock()) {
            return BuildPromoResourceName(devInfo, number, pageOrientation).Map(resourceName => {
                return UploadPromoScreenResourceFromFile(devInfo, fileName, resourceName);
            }).IfNone(Error.GENERAL_FAILURE);
        }
    }

    /// <summary>
    /// ASCII encoding turns any non-ASCII character into '?', so the config text is expected to
    /// stay plain ASCII.
    /// </summary>
    private static byte[] ToAscii(string text) {
        return Encoding.ASCII.GetBytes(text);
    }
    private static string FromAscii(byte[] encodedText) {
        return Encoding.ASCII.GetString(encodedText, 0, encodedText.Length);
    }

    /// <summary>
    /// Checks the device file list for an exact, case-sensitive match of the config file name.
    /// </summary>
    private static bool ConfigFileExists(this Device devInfo) {
        return Pad.FileSystem.GetFileList(devInfo).Any(item => item.Name.Equals(configFileName));
    }

    /// <summary>
    /// Whole upload sequence inside config mode; each step returns at its first non-SUCCESS result,
    /// so later steps never run after a failure. The config is written before the image, so a
    /// failed image upload leaves the new timing already on the device. The final switch back to
    /// customer-logo mode happens only on full success.
    /// </summary>
    internal static Error Upload(this Device devInfo, string fileName, int number, DisplayOrientation displayOrientation, int screenTime, bool canPortraitMode) {
        return Pad.ConfigMode.RunInConfigMode(devInfo, () => {
            logger.Debug("Inputs = {input}", (fileName, number, displayOrientation, screenTime));
            var result = CheckNumber(number);
            if (result != Error.SUCCESS) return result;

            result = CheckTime(screenTime);
            if (result != Error.SUCCESS) return result;

            result = Pad.ModeSwitch.ToConfigurationWithBackground(devInfo);
            if (result != Error.SUCCESS) return result;

            // Must be computed before the config change and the resource upload, because both the
            // tag letter and the generation-13 resource name depend on it.
            var pageOrientation = DeterminePageOrientation(displayOrientation, canPortraitMode);

            // A Left error from the download or from the empty-config check passes straight
            // through identity as the result; a Right payload is uploaded as the config file.
            result = ChangeConfig(devInfo, number, screenTime, pageOrientation)
                .Bind(CheckEncodedConfig)
                .Match(file => Pad.FileSystem.Upload(devInfo, configFileName, file),
                       Prelude.identity);

            if (result != Error.SUCCESS) {
                return result;
            }

            result = UploadResource(devInfo, fileName, number, pageOrientation);
            if (result != Error.SUCCESS) {
                return result;
            }

            result = Pad.ModeSwitch.ToCustomerLogo(devInfo);

            return result;
        });
    }
    /// <summary>
    /// Image files with a bmp, jpg or png extension (case-insensitive) are decoded and re-encoded
    /// to the device format; every other file, including other image types, is sent byte for byte.
    /// </summary>
    private static Error UploadPromoScreenResourceFromFile(this Device devInfo, string path, string resourceName) {
        bool IsBmpPngJpg(string path) {
            var ext = Path.GetExtension(path).ToLower();
            return ext == ".bmp" || ext == ".jpg" || ext == ".png";
        }
        Error UploadDecoded(Device devInfo, string fileName, string resourceName) {
            // A null image from SkiaSharp becomes None and ends as GENERAL_FAILURE. Otherwise the
            // image is encoded with no extra option at 0 degrees, and the stream is rewound,
            // because the encoder leaves its position at the end and an unrewound upload would
            // read nothing.
            return Prelude.Optional(SKImage.FromEncodedData(fileName)).Map(x => {
                var strm = RLE.SOI16.SoiEncode(x, Prelude.None, DisplayOrientation.DEG_0);
                strm.Seek(0, SeekOrigin.Begin);
                return strm;
            }).Map(x => Pad.FileSystem.Upload(devInfo, resourceName, x)).IfNone(Error.GENERAL_FAILURE);
        }

        if (IsBmpPngJpg(path))
            return UploadDecoded(devInfo, path, resourceName);
        else
            return UploadRaw(devInfo, path, resourceName);
    }

    private static Error UploadRaw(Device devInfo, string fileName, string resourceName) {
        // Reads the whole file into memory; a missing or unreadable path throws from
        // File.ReadAllBytes rather than returning an Error.
        return Pad.FileSystem.Upload(devInfo, resourceName, File.ReadAllBytes(fileName));
    }

    /// <summary>
    /// Only 90 and 270 degrees count as portrait, and only when the device supports it; unsupported
    /// portrait silently falls back to landscape with a debug log.
    /// </summary>
    private static PageOrientation DeterminePageOrientation(DisplayOrientation orientation, bool canPortraitMode) {
        PageOrientation pageOrientation = PageOrientation.LandScape;
        if (orientation == DisplayOrientation.DEG_90 || orientation == DisplayOrientation.DEG_270) {
            if (canPortraitMode) {
                pageOrientation = PageOrientation.Portrait;
            } else {
                logger.Debug("Sorry, this device does not support portrait orientation.");
            }
        }

        return pageOrientation;
    }

    /// <summary>
    /// Removes the resource for a slot; the config timings are left unchanged. Here 90 and 270
    /// degrees map to portrait with no capability check, and that choice only changes the resource
    /// name on generation-13 devices.
    /// </summary>
    internal static Error Remove(this Device devInfo, int number, DisplayOrientation Rotation) {
        var result = CheckNumber(number);
        if (result != Error.SUCCESS) return result;

        PageOrientation pageOrientation = PageOrientation.LandScape;
        if (Rotation == DisplayOrientation.DEG_90 || Rotation == DisplayOrientation.DEG_270) {
            pageOrientation = PageOrientation.Portrait;
        }

        lock (devInfo.GetLock()) {
            return BuildPromoResourceName(devInfo, number, pageOrientation).Map(resourceName => {
                return Pad.FileSystem.DeleteWithHourGlass(devInfo, resourceName);
            }).IfNone(Error.GENERAL_FAILURE);
        }
    }

}

/// <summary>
/// One transferred BioBlock carries two pen samples; F1/T1 and F2/T2 are the frame number and time
/// stamp for the first and second sample. The constructor takes them in f1, t1, f2, t2 order, which
/// differs from the field order.
/// </summary>
internal struct BioBlockFT {
    internal BioBlock biodata;
    internal int F1;
    internal int F2;
    internal int T1;
    internal int T2;

    internal BioBlockFT(BioBlock biodata, int f1, int t1, int f2, int t2) {
        this.biodata = biodata;
        F1 = f1;
        F2 = f2;
        T1 = t1;
        T2 = t2;
    }
}

/// <summary>
/// Accumulates transformed frame pairs in arrival order; ownership of the transform passes in
/// through Of, and the list only grows.
/// </summary>
internal class BioDataFrames {
    static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    private IBioBlockTransform bioBlockTransform;
    System.Collections.Generic.List<BioBlockFT> bioDataExFrames = new System.Collections.Generic.List<BioBlockFT>();
    /// <summary>
    /// Only an encrypting transform can produce the value; any other transform gets a new 32-byte
    /// array.
    /// </summary>
    internal byte[] GetPreHashEncryptedRandomNumber(byte[] preliminaryDocumentHash) {
        if (bioBlockTransform is BioBlockEncryptor encryptor) {
            return encryptor.GetPreHashEncryptedRandomNumber(preliminaryDocumentHash);
        }
        return new byte[32];
    }

    /// <summary>
    /// Returns a snapshot, so later frames added to the mutable list do not appear in an already
    /// taken copy.
    /// </summary>
    internal ImmutableList<BioBlockFT> BioDataExFrames => this.bioDataExFrames.ToImmutableList();

    private BioDataFrames(IBioBlockTransform bioBlockTransform) { this.bioBlockTransform = bioBlockTransform; }

    internal static BioDataFrames Of(IBioBlockTransform bioBlockTransform) => new BioDataFrames(bioBlockTransform);

    /// <summary>
    /// Each pair passes through the transform before it is stored, so the stored list holds
    /// transformed data, not raw report data.
    /// </summary>
    internal Unit ProcessBiometricFrames(BioBlock twoFrames, int reportCounter) {
        AddBiometricFrames(bioBlockTransform.Transform(twoFrames), reportCounter);
        return Prelude.unit;
    }
    void AddBiometricFrames(BioBlock twoFrames, int reportCounter) {
        // Derives sample numbers and times from the report counter alone: counter 3 gives f1 6, f2
        // 7, t1 12, t2 14, so times advance by 2 per sample. A gap in the counter leaves a
        // matching gap in frame numbers.
        BioBlockFT FakeFrameAndTime(BioBlock biodata, int reportCounter) {
            int f1 = 2 * reportCounter;
            int f2 = f1 + 1;
            int t1 = f1 * 2;
            int t2 = f2 * 2;
            return new BioBlockFT(biodata,
                  f1, t1,
                  f2, t2);// but do mul 2 to stay compatible with NatulaSign since NS pad has 2 reports with separated ids and timestamps
        }

        logger.Trace("Frame processed. Infos = {infos}", (reportCounter, bioDataExFrames.Count, twoFrames.LineNumber1, twoFrames.X1, twoFrames.Y1, twoFrames.Z1,
                                                          twoFrames.LineNumber2, twoFrames.X2, twoFrames.Y2, twoFrames.Z2));

        bioDataExFrames.Add(FakeFrameAndTime(twoFrames, reportCounter));

    }

    internal string ToXYZFLTString() {
        return BioText.ToString(bioDataExFrames);
    }

}

/// <summary>
/// Derived from v1 v1 x,y,z,t[ms]
/// </summary>
internal static class NaturaSignV2Encoder {
    /// <summary>
    /// Encodes the current snapshot of collected frames.
    /// </summary>
    internal static byte[] ToNaturaSignV2(this BioDataFrames bioDataFrames) {
        return ToNaturaSignV2(bioDataFrames.BioDataExFrames);
    }
    /// <summary>
    /// Each BioBlockFT becomes 12 ints and each int 4 bytes, so n elements give 48*n bytes.
    /// </summary>
    internal static byte[] ToNaturaSignV2(this ImmutableList<BioBlockFT> bioDataExFrames) {
        return bioDataExFrames.ToInt32Sequence().ToByteSequence().ToArray();
    }

    /// <summary>
    /// BitConverter writes each int in the platform's byte order.
    /// </summary>
    internal static ImmutableList<byte> ToByteSequence(this ImmutableList<int> theList) =>
        theList.Aggregate(ImmutableList<byte>.Empty, (seq, next) => seq.AddRange(BitConverter.GetBytes(next)));

    /// <summary>
    /// Per element the int order is X1, Y1, Z1, F1, L1, T1, followed by the same six fields for the
    /// second sample; readers must use exactly this layout.
    /// </summary>
    internal static ImmutableList<int> ToInt32Sequence(this ImmutableList<BioBlockFT> bioDataExFrames) =>
        bioDataExFrames.Aggregate(ImmutableList<int>.Empty, (seq, next) => seq.AddRange(new[] {//NOTE: v1 used f2 instead of f1 so times were always in in pairs, here we use FST mode and THID v2
            (int)next.biodata.X1, (int)next.biodata.Y1, (int)next.biodata.Z1, (int)next.F1, (int)next.biodata.LineNumber1, (int)next.T1,
            (int)next.biodata.X2, (int)next.biodata.Y2, (int)next.biodata.Z2, (int)next.F2, (int)next.biodata.LineNumber2, (int)next.T2}));


}

internal class BioText {

    /// <summary>
    /// Matches one sample token such as "x12y34z5f6l1t12"; group 1 is the whole token and groups 2
    /// to 7 are x, y, z, f, l, t. Only digits are accepted, so negative values never match.
    /// </summary>
    private const string pattern = @"(x(\d+)y(\d+)z(\d+)f(\d+)l(\d+)t(\d+))";

    private static readonly Regex rx = new Regex(pattern);

    /// <summary>
    /// Pairs consecutive tokens into one BioBlockFT each and ignores any text between tokens. With
    /// an odd count the last token is dropped, e.g. 5 matches give pairs (0,1) and (2,3). A digit
    /// run beyond int range makes int.Parse throw.
    /// </summary>
    internal static ImmutableList<BioBlockFT> Parse(string biodataXYZFLT) {
        var matches = rx.Matches(biodataXYZFLT);
        var biodataExFrames = new System.Collections.Generic.List<BioBlockFT>();


        for (int index = 0; index < matches.Count - matches.Count % 2; index += 2) {

            var firstFrame = matches[index];
            int x1 = int.Parse(firstFrame.Groups[2].Value);
            int y1 = int.Parse(firstFrame.Groups[3].Value);
            int z1 = int.Parse(firstFrame.Groups[4].Value);
            int f1 = int.Parse(firstFrame.Groups[5].Value);
            int l1 = int.Parse(firstFrame.Groups[6].Value);
            int t1 = int.Parse(firstFrame.Groups[7].Value);

            var secondFrame = matches[index + 1];
            int x2 = int.Parse(secondFrame.Groups[2].Value);
            int y2 = int.Parse(secondFrame.Groups[3].Value);
            int z2 = int.Parse(secondFrame.Groups[4].Value);
            int f2 = int.Parse(secondFrame.Groups[5].Value);
            int l2 = int.Parse(secondFrame.Groups[6].Value);
            int t2 = int.Parse(secondFrame.Groups[7].Value);

            // The BioBlock constructor takes line, x, y, z per sample, which differs from the
            // token order.
            var biodata = new BioBlock(l1, x1, y1, z1, l2, x2, y2, z2);
            var biodataEx = new BioBlockFT(biodata, f1, t1, f2, t2);

            biodataExFrames.Add(biodataEx);
        }

        return ImmutableList.ToImmutableList(biodataExFrames);
    }

    internal static string ToString(System.Collections.Generic.List<BioBlockFT> listToEncode) {
        return ToString(listToEncode.ToImmutableList());
    }

    /// <summary>
    /// Inverse of Parse: each element writes two tokens, first sample then second, so
    /// Parse(ToString(list)) restores the list when all values are non-negative.
    /// </summary>
    internal static string ToString(ImmutableList<BioBlockFT> listToEncode) {
        var nListToEncode = listToEncode.Count; //number of data, where each intexes a pair of data FST
        // Initial capacity guess of 84 characters per element, two tokens of six fields at about
        // seven characters each; it only presizes the buffer.
        var sb = new System.Text.StringBuilder(nListToEncode * 2 * 6 * 7);
        for (var ix = 0; ix < nListToEncode; ++ix) {
            var e = listToEncode[ix];

            var biodata = e.biodata;
            var X = biodata.X1;
            var Y = biodata.Y1;
            var Z = biodata.Z1;
            var i = biodata.LineNumber1;
            var F = e.F1;
            var T = e.T1;

            sb.Append($"x{X}y{Y}z{Z}f{F}l{i}t{T}");

            X = biodata.X2;
            Y = biodata.Y2;
            Z = biodata.Z2;
            i = biodata.LineNumber2;
            F = e.F2;
            T = e.T2;

            sb.Append($"x{X}y{Y}z{Z}f{F}l{i}t{T}");
        }
        return sb.ToString();
    }
}

/// <summary>
/// Converts raw HID reports into BioBlocks and dispatches them to callbacks. One counter is shared
/// by both report kinds and advances for every converted report, valid or not.
/// </summary>
internal class PadReportProcessor {
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    private readonly ProcessBioFrame processBioFrame;
    private readonly ProcessReport3Image processReport3Image;
    private readonly ProcessReport2Image processReport2Image;

    private int reportCounter = 0;
    internal PadReportProcessor(ProcessBioFrame processBioFrame, ProcessReport3Image processReport3Image, ProcessReport2Image processReport2Image) {
        this.processBioFrame = processBioFrame;
        this.processReport2Image = processReport2Image;
        this.processReport3Image = processReport3Image;
    }

    /// <summary>
    /// Report 3 path: the image callback sees every converted report, even invalid ones, while the
    /// frame callback gets only reports that pass isValid.
    /// </summary>
    internal void ProcessReport(Predicate<THIDReport03> isValid, byte[] report3Data) {
        logger.Trace("Biodata_InReport: {biodata}", BitConverter.ToString(report3Data));
        report3Data.ToStructure2<THIDReport03>().Do(report3 => {
            processReport3Image(report3);
            if (isValid(report3)) {
                processBioFrame(BioBlockFromReport(report3), reportCounter);
            } else {
                logger.Trace("Dropped an invalid frame.");
            }
            // Incremented after dispatch, so the first frame gets counter 0 and a dropped frame
            // still uses up a number.
            ++reportCounter;
        });
    }

    /// <summary>
    /// Report 2 path: the block is decrypted first, validity is judged on the decrypted data, and
    /// both callbacks run only for valid blocks.
    /// </summary>
    internal void ProcessReport(Predicate<BioBlock> isValid, byte[] report2Data, BioBlockDecryptor decryptor) {
        logger.Trace("Biodata_InReport: {biodata}", BitConverter.ToString(report2Data));
        report2Data.ToStructure2<THIDReport02>().Do(report2 => {
            var rawBioBlock = BioBlockFromReport(report2);
            var decryptedBioblock = decryptor.Transform(rawBioBlock);
            if (isValid(decryptedBioblock)) {
                processReport2Image(decryptedBioblock);
                processBioFrame(decryptedBioblock, reportCounter);
            } else {
                logger.Trace("Dropped an invalid frame.");
            }
            ++reportCounter;
        });
    }

    /// <summary>
    /// Copies both samples field for field; the two overloads differ only in the report type.
    /// </summary>
    private static BioBlock BioBlockFromReport(THIDReport03 report) {
        return new BioBlock { LineNumber1 = report.LineNum1, X1 = report.XPos1, Y1 = report.YPos1, Z1 = report.ZPressure1, LineNumber2 = report.LineNum2, X2 = report.XPos2, Y2 = report.YPos2, Z2 = report.ZPressure2 };
    }
    private static BioBlock BioBlockFromReport(THIDReport02 report) {
        return new BioBlock() { LineNumber1 = report.LineNum1, X1 = report.XPos1, Y1 = report.YPos1, Z1 = report.ZPressure1, LineNumber2 = report.LineNum2, X2 = report.XPos2, Y2 = report.YPos2, Z2 = report.ZPressure2 };
    }
}



/// <summary>
/// Per-axis scale factors; One (1, 1) is used wherever an Option of factors is empty, leaving
/// geometry unscaled.
/// </summary>
internal struct ResizeFactors {
    internal static ResizeFactors One => Of(1, 1);
    internal readonly double X;
    internal readonly double Y;
    private ResizeFactors(double x, double y) { X = x; Y = y; }
    internal static ResizeFactors Of(double x, double y) => new ResizeFactors(x, y);
}
/// <summary>
/// Rectangle geometry plus scroll offsets, scaled by optional factors. Each scaled value is
/// truncated toward zero by the int cast, e.g. factor 1.5 on column 101 gives 151.
/// </summary>
internal class SetSignRectangle {

    internal int Column { get; }
    internal int Row { get; }
    internal int Width { get; }
    internal int Height { get; }
    internal bool Extended { get; }
    internal int ScrollX { get; }
    internal int ScrollY { get; }
    internal SignRectOption SignRectOption { get; }
    internal int ResizedColumn(double factorX) => (int)(factorX * this.Column);
    internal int ResizedColumn(Option<ResizeFactors> factors) => ResizedColumn(factors.IfNone(ResizeFactors.One).X);

    internal int ResizedRow(double factorY) => (int)(factorY * this.Row); //This is absolute without implementing relative addressing or collective transformation
    internal int ResizedRow(Option<ResizeFactors> factors) => ResizedRow(factors.IfNone(ResizeFactors.One).Y);

    internal int ResizedWidth(double factorX) => (int)(factorX * this.Width);
    internal int ResizedWidth(Option<ResizeFactors> factors) => ResizedWidth(factors.IfNone(ResizeFactors.One).X);

    internal int ResizedHeight(double factorY) => (int)(factorY * this.Height);
    internal int ResizedHeight(Option<ResizeFactors> factors) => ResizedHeight(factors.IfNone(ResizeFactors.One).Y);

    private SignRectScrollCorrect SignRectScrollCorrect { get; }


    /// <summary>
    /// With the FromRight flag, the scroll offset moves left by the width growth: ScrollX 100,
    /// Width 200 and factor 1.5 give 100 - (300 - 200) = 0.
    /// </summary>
    private int ScrollCorrectScrollX(double factorX) {
        if (SignRectScrollCorrect.HasFlag(SignRectScrollCorrect.FromRight)) {
            return ScrollX - (ResizedWidth(factorX) - Width);
        } else {
            return ScrollX;
        }
    }
    private int ScrollCorrectScrollX(Option<ResizeFactors> factors) => ScrollCorrectScrollX(factors.IfNone(ResizeFactors.One).X);

    /// <summary>
    /// Clamps into [0, dispWidth - Width] using the unscaled width, e.g. dispWidth 800 and Width
    /// 200 cap the result at 600. When the display is narrower than Width the result is 0.
    /// </summary>
    internal int GetResizedScrollX(int dispWidth, double factorX) {
        int sx = ScrollCorrectScrollX(factorX);
        return Math.Max(0, Math.Min(sx, dispWidth - Width));
    }
    internal int GetResizedScrollX(int dispWidth, Option<ResizeFactors> factors) => GetResizedScrollX(dispWidth, factors.IfNone(ResizeFactors.One).X);

    /// <summary>
    /// With the FromTop flag, the offset grows by the height growth: ScrollY 50, Height 100 and
    /// factor 2 give 50 + (200 - 100) = 150.
    /// </summary>
    private int ScrollCorrectScrollY(double factorY) {
        if (SignRectScrollCorrect.HasFlag(SignRectScrollCorrect.FromTop)) {
            return ScrollY + (ResizedHeight(factorY) - Height);
        } else {
            return ScrollY;
        }
    }
    private int ScrollCorrectScrollY(Option<ResizeFactors> factors) => ScrollCorrectScrollY(factors.IfNone(ResizeFactors.One).Y);
    /// <summary>
    /// Clamps into [Height, dispHeight], and the lower bound wins when dispHeight is smaller than
    /// Height, e.g. ScrollY 150 with dispHeight 480 stays 150.
    /// </summary>
    internal int GetResizedScrollY(int dispHeight, double factorY) {
        int sy = ScrollCorrectScrollY(factorY);
        return Math.Max(Height, Math.Min(sy, dispHeight));
    }
    internal int GetResizedScrollY(int dispHeight, Option<ResizeFactors> factors) => GetResizedScrollY(dispHeight, factors.IfNone(ResizeFactors.One).Y);

    internal SetSignRectangle(int column, int row, int width, int height, bool extended, int scrollX, int scrollY, SignRectOption option, SignRectScrollCorrect scrollCorrect) {
        this.Row = row;
        this.Column = column;
        this.Width = width;
        this.Height = height;
        this.Extended = extended;
        this.ScrollX = scrollX;
        this.ScrollY = scrollY;
        this.SignRectOption = option;
        this.SignRectScrollCorrect = scrollCorrect;
    }

    /// <summary>
    /// Defaults: not extended, zero scroll, CenterXY placement and no scroll correction.
    /// </summary>
    internal static SetSignRectangle Of(int column, int row, int width, int height) => new SetSignRectangle(column, row, width, height, false, 0, 0, SignRectOption.CenterXY, SignRectScrollCorrect.None);
    internal static SetSignRectangle Full() => Of(0, 0, 0, 0);

    /// <summary>
    /// Builds a left, top, width, height rectangle from the scaled values; empty factors give the
    /// stored geometry unchanged.
    /// </summary>
    internal SKRect GetRect(Option<ResizeFactors> factors) {
        var factor = factors.IfNone(ResizeFactors.One);
        return SKRect.Create(ResizedColumn(factor.X), ResizedRow(factor.Y), ResizedWidth(factor.X), ResizedHeight(factor.Y));
    }
}

internal static class HashValidation {
    /// <summary>
    /// Accepts any array of at least 32 bytes, the SHA-256 digest length, and passes it through
    /// unchanged, longer arrays included; null or shorter arrays give ArgumentOutOfRange.
    /// </summary>
    internal static Either<Error, byte[]> ValidateSha256(byte[] hash) {
        if (null == hash || hash.Length < 32) {
            return Error.ArgumentOutOfRange;
        }

        return hash;
    }
}

/// <summary>
/// Pairs a crypto identifier byte with RSA key parameters in one immutable value, built only
/// through Of.
/// </summary>
internal struct DecryptArgs {
    internal static DecryptArgs Of(byte cryptoId, System.Security.Cryptography.RSAParameters rsaParameters) => new DecryptArgs(cryptoId, rsaParameters);
    internal readonly byte cryptoId;
    internal readonly System.Security.Cryptography.RSAParameters rsaParameters;
    private DecryptArgs(byte cryptoId, System.Security.Cryptography.RSAParameters rsaParameters) {
        this.cryptoId = cryptoId;
        this.rsaParameters = rsaParameters;
    }
}
