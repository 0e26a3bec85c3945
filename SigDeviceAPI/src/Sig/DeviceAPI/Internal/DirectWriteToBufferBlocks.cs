/*
 * Splits a data buffer into fixed 65-byte transfer blocks for the direct write-to-buffer command,
 * each carrying a header with the data offset and payload length. Its other methods read those
 * header fields back from a block stream, using the stream position to find the current block.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Sig.DeviceAPI.Internal
{
    internal class DirectWriteToBufferBlocks
    {
        private const byte CMD_DIRECT_WRITE_TO_BUF = 0x37;

        // Each transfer block is 65 bytes long.
        private const int blockSize = 65;

        // Of those, 6 bytes are taken by the block header:
        // 1 byte: a leading zero byte
        // 1 byte: the command
        // 3 bytes: the address in the buffer
        // 1 byte: the length of the data following in the same block
        private const int maxBlockPayload = blockSize - 6;

        /// <summary>
        /// Offset of the address within a block, just after the zero byte and the command byte.
        /// </summary>
        private const int addressOffset = 2;
        private const int numberOfAddressOctets = 3;
        private const int lengthOffset = addressOffset + numberOfAddressOctets;

        /// <summary>
        /// Bytes still unread, from the current position to the end.
        /// </summary>
        private static long GetRemaining(MemoryStream stream) => stream.Length - stream.Position;
        
        /// <summary>
        /// The source is rewound first, so reading always starts at offset 0 whatever the caller's
        /// position was. For 130 data bytes this makes blocks at data offsets 0, 59 and 118 with
        /// lengths 59, 59 and 12, giving a 195-byte stream. Empty input gives an empty stream. The
        /// returned stream's position is at its end.
        /// </summary>
        internal static MemoryStream ToTransferBlocks(MemoryStream dataStream)
        {
            dataStream.Seek(0, SeekOrigin.Begin);

            var transferStream = new MemoryStream();

            while (0 < GetRemaining(dataStream))
            {
                transferStream.WriteByte(0x00);
                transferStream.WriteByte(CMD_DIRECT_WRITE_TO_BUF);

                // The address is the data offset of this block. Only the first three bytes of the
                // 8-byte BitConverter layout are written.
                var addressBytes = BitConverter.GetBytes(dataStream.Position);
                transferStream.Write(addressBytes, 0, numberOfAddressOctets);

                // At most 59 bytes per block; the length always fits the single length byte.
                long remaining = Math.Min(maxBlockPayload, GetRemaining(dataStream));
                transferStream.WriteByte((byte) remaining);

                // Every block gets a full 59-byte payload field, so a short final block is padded
                // with zeros and all blocks stay exactly 65 bytes long. The block-index arithmetic
                // below relies on that size.
                var payload = new byte[maxBlockPayload];
                dataStream.Read(payload, 0, (int) remaining);
                transferStream.Write(payload, 0, payload.Length);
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
        

        /// <summary>
        /// The fourth byte stays zero, so the three address bytes become a 32-bit value in
        /// BitConverter's byte order.
        /// </summary>
        private static uint ReadU24(MemoryStream transferStream)
        {
            var bytes = new byte[4];

            transferStream.Read(bytes, 0, numberOfAddressOctets);
            return BitConverter.ToUInt32(bytes, 0); // needs a 4 byte array
        }

        /// <summary>
        /// Block index of the current position; for example, position 140 is in block 2 (140 / 65).
        /// </summary>
        internal static long GetBlockIndex(MemoryStream transferStream)
        {
            return transferStream.Position / blockSize;
        }
        
        /// <summary>
        /// Moves the stream to the address field of the current block and leaves it just past the
        /// address, which is still inside the same block.
        /// </summary>
        internal static uint ReadAddress(MemoryStream transferStream)
        {
            var blockIndex = GetBlockIndex(transferStream);
            transferStream.Seek(GetAddressOffset(blockIndex), SeekOrigin.Begin);
            
            return ReadU24(transferStream);
        }

        internal static long GetNumberOfBlocks(MemoryStream transferStream)
        {
            return transferStream.Length / blockSize; 
        }
        
        internal static bool IsLastBlock(MemoryStream transferStream)
        {
            // Compares the current block index with the total count, for example index 2 of 3
            // blocks in a 195-byte stream.
            return GetNumberOfBlocks(transferStream) == 1 + GetBlockIndex(transferStream);
        }

        /// <summary>
        /// Returns 59 for any block except the last without touching the stream. Only for the last
        /// block does it seek to and read the stored length byte.
        /// </summary>
        internal static uint ReadLength(MemoryStream transferStream)
        {
            if (IsLastBlock(transferStream))
            {
                var blockIndex = GetBlockIndex(transferStream);
                transferStream.Seek(GetLengthOffset(blockIndex), SeekOrigin.Begin);
            
                return (uint) transferStream.ReadByte();
            }
            
            return maxBlockPayload;
        }
    }
}
