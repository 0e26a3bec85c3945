/*
 * Packs a data stream into 65-byte transfer blocks for a direct write to the device buffer, and
 * reads the address and length fields back out of such blocks. Each block is a zero byte, command
 * 0x37, a three-byte target address, a one-byte length and 59 data bytes, which puts the address
 * at offset 2 and the length at offset 5. The readers find the current block from the stream
 * position and seek within it, so they move the position as a side effect.
 */
using System;
using System.IO;

namespace Sig.DeviceAPI.Internal
{
    internal class TransferBlocks
    {
        private const byte CMD_DIRECT_WRITE_TO_BUF = 0x37;
        private const int blockSize = 65;
        private const int maxBlockPayload = blockSize - 0x06;
        private const int addressOffset = 0x02;
        private const int lengthOffset = 0x05;

        private static long GetRemaining(MemoryStream stream)
        {
            return stream.Length - stream.Position;
        }

        public static MemoryStream ToTransferBlocks(MemoryStream dataStream)
        {
            dataStream.Seek(0, SeekOrigin.Begin);
            var transferStream = new MemoryStream();

            while (0 < GetRemaining(dataStream))
            {
                transferStream.WriteByte(0x00);
                transferStream.WriteByte((byte)CMD_DIRECT_WRITE_TO_BUF);

                // The address is the data offset. Only the first three of the eight BitConverter
                // bytes are kept, which on little-endian machines is the low 24 bits.
                var address = BitConverter.GetBytes(dataStream.Position);
                transferStream.Write(address, 0, 3);

                var length = Math.Min(maxBlockPayload, GetRemaining(dataStream));
                transferStream.WriteByte((byte)length);

                // The data field is always a full 59 bytes, and the last block is zero-padded. For
                // example, 100 input bytes give blocks with 59 and 41 used bytes, 130 bytes in
                // all.
                var data = new byte[59];
                dataStream.Read(data, 0, (int)length);
                transferStream.Write(data, 0, data.Length);
            }

            return transferStream;
        }

        private static long GetOffset(long blockIndex)
        {
            return blockIndex * blockSize;
        }

        private static long GetAddressOffset(long blockIndex)
        {
            return addressOffset + GetOffset(blockIndex);
        }

        private static long GetLengthOffset(long blockIndex)
        {
            return lengthOffset + GetOffset(blockIndex);
        }

        private static uint ReadU24(MemoryStream transferStream)
        {
            // Only three of the four buffer bytes are filled, so the top byte stays zero and the
            // 24-bit address decodes as a uint.
            var data = new byte[4];
            transferStream.Read(data, 0, 3);
            return BitConverter.ToUInt32(data, 0);
        }

        public static long GetBlockIndex(MemoryStream transferStream)
        {
            return transferStream.Position / blockSize;
        }

        public static uint ReadAddress(MemoryStream transferStream)
        {
            var blockIndex = GetBlockIndex(transferStream);
            transferStream.Seek(GetAddressOffset(blockIndex), SeekOrigin.Begin);
            return ReadU24(transferStream);
        }

        public static long GetNumberOfBlocks(MemoryStream transferStream)
        {
            return transferStream.Length / blockSize;
        }

        public static bool IsLastBlock(MemoryStream transferStream)
        {
            var numberOfBlocks = GetNumberOfBlocks(transferStream);
            var blockIndex = GetBlockIndex(transferStream);
            return numberOfBlocks == 1 + blockIndex;
        }

        public static uint ReadLength(MemoryStream transferStream)
        {
            // Only the last block can be short, so any other block returns 59 without reading. For
            // the last block, the stored length byte is read instead.
            if (IsLastBlock(transferStream))
            {
                var blockIndex = GetBlockIndex(transferStream);
                transferStream.Seek(GetLengthOffset(blockIndex), SeekOrigin.Begin);
                return (uint)transferStream.ReadByte();
            }

            return (uint)TransferBlocks.maxBlockPayload;
        }
    }
}
