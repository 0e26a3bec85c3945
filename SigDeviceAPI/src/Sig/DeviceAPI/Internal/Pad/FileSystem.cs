/*
 * Wraps file operations on the pad (free space, open, download, upload, delete, rename, directory
 * listing) and loads the sign-info foreground bitmap, either from a file on the device or from a
 * resource embedded in this assembly. Download and Upload open the file, transfer it and call
 * Close in a finally block. Most of them run inside RunInConfigMode or after a switch to
 * configuration mode. Rename chains Download, Upload and Delete. The resource helpers find a
 * manifest resource by a name predicate, open it and read all its bytes. LoadSignInfoFg then frees
 * device RAM, writes those bytes to RAM and reloads them as a bitmap.
 */
using static Sig.DeviceAPI.Error;
using static Sig.DeviceCom.HidCommander;
using static Sig.DeviceAPI.Internal.Pad.ConfigMode;
using static LanguageExt.Prelude;
using System;
using System.IO;
using LanguageExt;
using LanguageExt.UnsafeValueAccess;
using LanguageExt.SomeHelp;
using Sig.DeviceCom;
using System.Threading.Tasks;
using System.Reflection;
using Sig.DeviceAPI.Helper;
using Sig.CustomExtensions;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class FileSystem
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The mode is read first, and a failed mode query short-circuits the Either, so its Left
        /// is returned without asking for free space.
        /// </summary>
        internal static Either<Error, int> QueryFree(this Device devInfo) =>
            from mode in ModeState.GetMode(devInfo)
            from r in NewMethod(devInfo, mode)
            select r;

        /// <summary>
        /// Switches to configuration mode with background only when the pad is not already in
        /// Configuration, then reads the free file space; a None response becomes GENERAL_FAILURE.
        /// </summary>
        private static Either<Error, int> NewMethod(Device devInfo, PadMode? padMode)
        {
            if (PadMode.Configuration != padMode) ModeSwitch.ToConfigurationWithBackground(devInfo);
            return GetFreeFileSpace(devInfo).Map(x => x.FreeSpace).ToEither(GENERAL_FAILURE);
        }

        /// <summary>
        /// Download and Upload compare the result of both open helpers with SUCCESS before any
        /// transfer starts.
        /// </summary>
        internal static Error OpenForReading(this Device devInfo, string fileName) =>
            Access(devInfo, fileName, AcessFor.Reading);

        internal static Error OpenForWriting(this Device devInfo, string fileName) =>
            Access(devInfo, fileName, AcessFor.Writing);

        /// <summary>
        /// Any exception in open or download becomes TransferFailed, and a None from DownloadFile
        /// becomes GENERAL_FAILURE.
        /// </summary>
        internal static Either<Error, byte[]> Download(this Device device, string resourceName)
        {
            return RunInConfigMode(device, () =>
            {
                try
                {
                    // The name is passed through TakeAsciiMax20 once, and that result is used for
                    // both the open and the download so that they refer to the same file.
                    var fileName = resourceName.TakeAsciiMax20();
                    var openForReadingError = device.OpenForReading(fileName);
                    if (openForReadingError != SUCCESS)
                    {
                        logger.Error("Failed to open the file for reading.");
                        return openForReadingError;
                    }

                    return device.DownloadFile(fileName).ToEither(GENERAL_FAILURE) ;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return Error.TransferFailed;
                }
                finally
                {
                    // Runs whether the open succeeded, failed or threw.
                    Close(device);
                }
            });
        }

        /// <summary>
        /// Any Left, whatever its Error, becomes None.
        /// </summary>
        internal static Option<byte[]> DownloadOpt(this Device device, string resourceName) =>
            device.Download(resourceName).ToOption();

        /// <summary>
        /// Wraps the array in a MemoryStream so that both overloads share the stream path.
        /// </summary>
        internal static Error Upload(this Device devInfo, string destName, byte[] source) =>
            devInfo.Upload(destName, new MemoryStream(source));

        internal static Error Upload(this Device devInfo, string destName, Stream source)
        {
            return RunInConfigMode(devInfo, () =>
            {
                try
                {
                    // Copies the source from its current position to its end into memory, then
                    // rewinds to 0 so that UploadChunkWise reads the copy from the start.
                    using var mStream = new MemoryStream();
                    source.CopyTo(mStream);
                    mStream.Seek(0, SeekOrigin.Begin);

                    var openForWritingError = devInfo.OpenForWriting(destName);
                    // A chunk result of true maps to SUCCESS, and false or None maps to
                    // GENERAL_FAILURE; an open error is returned unchanged and no data is sent.
                    return
                        openForWritingError != SUCCESS ? openForWritingError :
                        ((Option<bool>)devInfo.UploadChunkWise(mStream))
                               .Map(x => x ? SUCCESS : GENERAL_FAILURE)
                               .IfNone(GENERAL_FAILURE);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return Error.TransferFailed;
                }
                finally
                {
                    Close(devInfo);
                }
            });
        }

        /// <summary>
        /// The device lock is held across all three steps, which stop at the first non-SUCCESS
        /// result. If Delete fails, the pad stays in configuration mode and is not switched back to
        /// the customer logo.
        /// </summary>
        internal static Error DeleteWithHourGlass(this Device device, string fileName)
        {
            lock (device.GetLock())
            {
                var result = ModeSwitch.ToConfigurationWithBackground(device);
                if (result != Error.SUCCESS) return result;

                result = Delete(device, fileName);
                if (result != Error.SUCCESS) return result;

                result = ModeSwitch.ToCustomerLogo(device);
                return result;
            }
        }

        internal static Error UploadWithHourGlass(this Device devInfo, string destName, byte[] source) =>
            UploadWithHourGlass(devInfo, destName, new MemoryStream(source));

        /// <summary>
        /// Same three-step sequence as the delete, but without taking the device lock; customer
        /// logo mode is entered only after a successful upload.
        /// </summary>
        internal static Error UploadWithHourGlass(this Device devInfo, string destName, Stream source)
        {
            var result = ModeSwitch.ToConfigurationWithBackground(devInfo);
            if (result != Error.SUCCESS) return result;

            result = Upload(devInfo, destName, source);
            if (result != Error.SUCCESS) return result;

            result = ModeSwitch.ToCustomerLogo(devInfo);
            return result;
        }

        /// <summary>
        /// Copies the file by downloading sourceName and uploading it as destName, and deletes the
        /// source only when the upload returns SUCCESS. An upload failure gives GENERAL_FAILURE,
        /// and a download error passes through unchanged via identity.
        /// </summary>
        internal static Error BrokenRename(this Device device, string sourceName, string destName) =>
            RunInConfigMode(device, () =>
                device.Download(sourceName).Match
                (
                    file =>
                        device.Upload(destName, file) is Error.SUCCESS ? Delete(device, sourceName) : GENERAL_FAILURE,
                    identity
                ));

        /// <summary>
        /// Example: if uploading destName fails, sourceName stays on the device and GENERAL_FAILURE
        /// is returned.
        /// </summary>
        internal static Error Rename(this Device devInfo, string sourceName, string destName) =>
            RunInConfigMode(devInfo, () =>
                Download(devInfo, sourceName).Match
                (
                    file =>
                        Upload(devInfo, destName, file) == SUCCESS ? Delete(devInfo, sourceName) : GENERAL_FAILURE,
                    identity
                ));

        /// <summary>
        /// When the switch to configuration mode fails, the result is an empty Seq, which looks the
        /// same as an empty directory.
        /// </summary>
        internal static Seq<FileItem> GetFileList(this Device device)
        {
            return RunInConfigMode(device, () =>
            {
                if (ModeSwitch.ToConfigurationWithBackground(device) != Error.SUCCESS)
                {
                    logger.Error("No or unsuitable device selected. EnumerateDevices, SetDevice.");
                    return new Seq<FileItem>();
                }

                return device.DirectoryList();
            });
        }

        /// <summary>
        /// A None file name and a failed download both end as None.
        /// </summary>
        internal static Option<byte[]> DownloadSignInfoFg(Device device) =>
            from x in GetSignInfoFgName(device)
            from file in device.Download(x).ToOption()
            select file;

        /// <summary>
        /// Generation 13 chooses the name by orientation: portrait gives "SignInfoFgP.soi" and any
        /// other orientation gives "SignInfoFgL.soi", while an unreadable orientation gives None.
        /// Other generations use "SignInfoFg.soi", and an unreadable generation gives None.
        /// </summary>
        static Option<string> GetSignInfoFgName(Device device) =>
            from gen in device.Generation()
            from suffix
                in gen == 13
                ? (from orientation in PadDisplay.GetOrientation(device)
                   select DisplayHelper.IsPortraitOrientation(orientation) ? "SignInfoFgP.soi" : "SignInfoFgL.soi")
                : Some("SignInfoFg.soi")
            select suffix;

        /// <summary>
        /// Naming convention of embedded resources in assembly Sig.DeviceAPI.
        /// </summary>
        internal static Option<string> GetSignInfoFgEmbeddedResourceName(Device device) =>
            from gen in device.Generation()
            from vid in device.VendorId()
            from prefix in gen.GetEmbeddedResourceNamePrefix((VendorId)vid)
            from suffix in GetSignInfoFgName(device)
            select prefix + suffix;

        /// <summary>
        /// A prefix exists only for generations 6, 12 and 13 and the two listed vendor ids. For
        /// example, generation 12 with PriraVo gives "g12Europe".
        /// </summary>
        internal static Option<string> GetEmbeddedResourceNamePrefix(this int gen, VendorId vid) =>
            gen is 6 or 12 or 13
            ? vid switch
            {
                VendorId.PriraVo => $"g{gen}Europe",
                VendorId.PriraVoInternational => $"g{gen}America",
                _ => None
            }
            : None;

        /// <summary>
        /// Returned as a function so that the resource name is applied later; a null stream from
        /// GetManifestResourceStream becomes None through Optional.
        /// </summary>
        internal static Func<string, Option<Stream>> OpenResource(Assembly assembly) =>
            resourceName => Optional(assembly.GetManifestResourceStream(resourceName));

        /// <summary>
        /// Matches only a resource whose full manifest name equals name.
        /// </summary>
        internal static Option<Stream> GetResourceStream(string name)
        {
            return GetResourceStream(resourceName => name == resourceName);
        }

        /// <summary>
        /// Matches any resource whose manifest name ends with name; EndsWith with a single string
        /// argument uses a culture-sensitive comparison.
        /// </summary>
        internal static Option<Stream> GetResourceStreamEndWithName(string name)
        {
            return GetResourceStream(resourceName => resourceName.EndsWith(name));
        }

        /// <summary>
        /// Searches the manifest of the assembly that contains Driver. Find returns the first match
        /// in manifest order, so when several names share a suffix only that first one is opened.
        /// </summary>
        private static Option<Stream> GetResourceStream(Func<string, bool> resourcePathPred)
        {
            var assembly = typeof(Driver).Assembly;

            return
                from name in assembly.GetManifestResourceNames().ToSeq().Find(resourcePathPred)
                from stream in OpenResource(assembly)(name)
                select stream;
        }

        private static Option<byte[]> GetResourceSync(Func<string, bool> resourcePathPred)
        {
            // A missing resource stays None, and no read is attempted.
            return GetResourceStream(resourcePathPred).Map(ReadAllBytesSync);
        }

        private static async Task<Option<byte[]>> GetResource(Func<string, bool> resourcePathPred)
        {
            // MapAsync reads the stream only when a resource was found; the awaited result is
            // converted back to an Option.
            return await GetResourceStream(resourcePathPred).MapAsync(ReadAllBytes).ToOption();
        }

        private static byte[] ReadAllBytesSync(Stream stream)
        {
            // Copies from the stream's current position to its end and returns a new array.
            MemoryStream mStream = new MemoryStream();
            stream.CopyTo(mStream);
            return mStream.ToArray();
        }

        private static async Task<byte[]> ReadAllBytes(Stream stream)
        {
            MemoryStream mStream = new MemoryStream();
            await stream.CopyToAsync(mStream);
            return mStream.ToArray();
        }

        /// <summary>
        /// Builds the embedded name from generation, vendor id and the orientation-dependent file
        /// name, finds a resource ending with it and loads it. A None at any step returns None, and
        /// then nothing is written to the device.
        /// </summary>
        internal static Option<Unit> LoadSignInfoFgFromEmbeddedResourceSync(Device device)
        {
            var option = FileSystem.GetSignInfoFgEmbeddedResourceName(device);

            return option
                .Bind(name => GetResourceSync(x => x.EndsWith(name)))
                .Map(x => LoadSignInfoFg(device, x));
        }

        /// <summary>
        /// Async form of the lookup; a missing name or resource returns unit without touching the
        /// device.
        /// </summary>
        internal static async Task<Unit> LoadSignInfoFgFromEmbeddedResource(Device device)
        {
            return await
               FileSystem
               .GetSignInfoFgEmbeddedResourceName(device)
               .BindAsync(name => GetResource(x => x.EndsWith(name)).ToAsync())
               .Map(x => LoadSignInfoFg(device, x))
               .IfNone(unit);
        }

        /// <summary>
        /// Loads the same bitmap from the file stored on the device instead; a failed download
        /// returns unit and leaves the device RAM unchanged.
        /// </summary>
        internal static Unit LoadSignInfoFgFromDownloadedResource(Device device)
        {
            return
                DownloadSignInfoFg(device)
                .Map(rle => LoadSignInfoFg(device, rle))
                .IfNone(unit);
        }

        /// <summary>
        /// The order is fixed: free RAM by allocating zero bytes, write the bytes into RAM, then
        /// reload "Bmp_SignInfoFg" with the full array length, which is the length of the bytes
        /// just written.
        /// </summary>
        internal static Unit LoadSignInfoFg(Device device, byte[] signInfoFg)
        {
            Memory.Free(device);
            DocView.WriteToRam(device, new MemoryStream(signInfoFg));
            var result = ReloadBitmapFromBuffer.Start(device, "Bmp_SignInfoFg",
                                  (uint)signInfoFg.Length);

            logger.Error("ReloadBitmapFromBuffer returned with error {value} ", result);
            return unit;
        }

        /// <summary>
        /// Byte values passed to Access to choose the direction of the open.
        /// </summary>
        private enum AcessFor : byte
        {
            Writing = 119,
            Reading = 114,
        }
    }
}
