/*
 * Moves files to and from the pad and lists its directory. Both transfers go through the pad's
 * transfer RAM and act on the file the pad has open, so Access comes first and Close after. A
 * download reads the RAM block by block at the offset reached so far. An upload fills the RAM and
 * appends it to the file, one chunk at a time.
 */
using System.IO;
using LanguageExt;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class FileSystem
    {
        /// <summary>
        /// Bytes written per transfer-RAM round: allocate, direct write, append to the open file.
        /// </summary>
        const int UploadChunkSize = 64 * 1024;

        /// <summary>
        /// Sends the AcessFor value as the access mode byte and gives back the pad's result code.
        /// </summary>
        static Error Access(Device device, string fileName, AcessFor accessFor) =>
            HidCommander.SendAndGetError(device, new TPadCommandFileOpen
                { Command = (byte)TPadCommand.FsOpenFile, ResourceName = fileName.ToAsciiMax20(), AccessMode = (byte)accessFor });

        /// <summary>
        /// Takes no name, so it closes whichever file the pad has open.
        /// </summary>
        static Error Close(Device device) =>
            HidCommander.SendAndGetError(device, new TPadDefaultCommand { Command = (byte)TPadCommand.FsCloseFile });

        static Error Delete(Device device, string fileName) =>
            HidCommander.SendAndGetError(device, new TPadCommandFileDelete { Command = (byte)TPadCommand.FsDeleteFile, ResourceName = fileName.ToAsciiMax20() });

        /// <summary>
        /// The pad copies the file open for reading into its transfer RAM, which is then read in
        /// blocks.
        /// </summary>
        static Option<byte[]> DownloadFile(this Device device, string fileName)
        {
            // The first four payload bytes give the file length, and a failed reply makes the
            // whole download None. A length of 0 skips the loop and gives an empty array.
            var length = HidCommander.SendAndWaitForCommandResponse(device, new TPadDefaultCommand { Command = (byte)TPadCommand.FsReadFile })
                .Filter(r => r.CmdParam == RETVAL.SUCCESS)
                .Map(r => (int)System.BitConverter.ToUInt32(r.PayLoad, 0));
            return length.Bind(total =>
            {
                var file = new MemoryStream();
                while (file.Length < total)
                {
                    // Each request asks for data at the offset read so far. A block with length 0,
                    // or longer than its array, ends the download.
                    var block = HidCommander.Query<TPadCommandCopyToTransfer, TPadTransferBlock>(device,
                            new TPadCommandCopyToTransfer { Command = (byte)TPadCommand.ReadTransferRam, BytesProcessed = (uint)file.Length })
                        .Filter(b => b.CmdParam == RETVAL.SUCCESS && 0 < b.CurrentLength && b.CurrentLength <= b.DataByteArray.Length);
                    if (block.IsNone)
                    {
                        logger.Error("Reading {file} stopped at {offset} of {total} bytes.", fileName, file.Length, total);
                        return None;
                    }
                    // Only the bytes still missing are kept: for a 100-byte file read in blocks of
                    // 60, the second block adds only 40.
                    block.Iter(b => file.Write(b.DataByteArray, 0, (int)System.Math.Min(b.CurrentLength, total - file.Length)));
                }
                return Some(file.ToArray());
            });
        }

        static Option<bool> UploadChunkWise(this Device device, MemoryStream source)
        {
            var chunk = new byte[UploadChunkSize];
            int n;
            // Reads from the stream's current position, so 150,000 bytes go as 65,536, 65,536 and
            // 18,928. An empty stream sends nothing and gives true.
            while ((n = source.Read(chunk, 0, chunk.Length)) > 0)
            {
                // The && stops at the first failing step, so a chunk is never appended when
                // allocating or writing it failed.
                var ok = device.Allocate((uint)n) == Error.SUCCESS
                    && device.Write(DirectWriteToBufferBlocks.ToTransferBlocks(new MemoryStream(chunk, 0, n)).ToArray()) == Error.SUCCESS
                    && HidCommander.SendAndGetError(device, new TPadCommandCopyToTransfer { Command = (byte)TPadCommand.FsWriteFile, BytesProcessed = (uint)n }) == Error.SUCCESS;
                if (!ok) return false;
            }
            return true;
        }

        /// <summary>
        /// Asks for entries until the pad answers NO_DIRECTORY_ENTRY.
        /// </summary>
        static Seq<FileItem> DirectoryList(this Device device)
        {
            var items = Seq<FileItem>();
            while (true)
            {
                var entry = HidCommander.Query<TPadCommandFileDirectory, TPadResponseFileDirectory>(device,
                    new TPadCommandFileDirectory { Command = (byte)TPadCommand.FsDirectory }).Filter(r => r.Result == RETVAL.SUCCESS);
                // Any result other than SUCCESS, or no reply at all, ends the list with the
                // entries gathered so far.
                if (entry.IsNone) return items;
                // The name is read as ASCII up to the first NUL byte.
                entry.Iter(r => items = items.Add(new FileItem { Size = r.Size, Name = System.Text.Encoding.ASCII.GetString(r.Name).Split('\0')[0] }));
            }
        }
    }
}
