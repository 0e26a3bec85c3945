/*
 * Converts between packed BioBlock byte arrays, queues of BioBlock structs and an expanded
 * 48-byte-per-block output format, and runs a transform over each queued block. A queue from
 * DecodeBioBlocks can be fed through TransformBioBlocks with any IBioBlockTransform and the result
 * written out by EncodeBioBlocks.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Sig.Crypto.Extensions;

namespace Sig.Crypto.BioBlocks
{
    public class BioBlockHelper
    {
        private const int bioBlockSize = 16;

        public static Queue<BioBlock> DecodeBioBlocks(byte[] bioBlocks)
        {
            // Integer division drops trailing bytes: 40 input bytes give two blocks and the last 8
            // bytes are ignored.
            var count = bioBlocks.Length / bioBlockSize;
            var queue = new Queue<BioBlock>();
            for (var i = 0; i < count; i++)
            {
                var ptr = Marshal.AllocHGlobal(bioBlockSize);
                try
                {
                    Marshal.Copy(bioBlocks, i * bioBlockSize, ptr, bioBlockSize);
                    var bioBlock = Marshal.PtrToStructure<BioBlock>(ptr);
                    queue.Enqueue(bioBlock);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return queue;
        }

        public static byte[] EncodeBioBlocks(Queue<BioBlock> bioBlocks)
        {
            var ms = new MemoryStream();
            // Running block index, written as the fourth and tenth integer of each record.
            var voTime = 0;
            foreach (var bioBlock in bioBlocks)
            {
                // Each block expands to twelve 4-byte integers in BitConverter's machine byte
                // order (X1, Y1, Z1, index, LineNumber1, 0, then the same for the second point),
                // so n blocks give 48n bytes.
                ms.Write(BitConverter.GetBytes((int)bioBlock.X1), 0, 4);
                ms.Write(BitConverter.GetBytes((int)bioBlock.Y1), 0, 4);
                ms.Write(BitConverter.GetBytes((int)bioBlock.Z1), 0, 4);
                ms.Write(BitConverter.GetBytes(voTime), 0, 4);
                ms.Write(BitConverter.GetBytes((int)bioBlock.LineNumber1), 0, 4);
                ms.Write(BitConverter.GetBytes(0), 0, 4);
                ms.Write(BitConverter.GetBytes((int)bioBlock.X2), 0, 4);
                ms.Write(BitConverter.GetBytes((int)bioBlock.Y2), 0, 4);
                ms.Write(BitConverter.GetBytes((int)bioBlock.Z2), 0, 4);
                ms.Write(BitConverter.GetBytes(voTime), 0, 4);
                ms.Write(BitConverter.GetBytes((int)bioBlock.LineNumber2), 0, 4);
                ms.Write(BitConverter.GetBytes(0), 0, 4);
                voTime++;
            }
            return ms.ToArray();
        }

        public static Queue<BioBlock> TransformBioBlocks(Queue<BioBlock> bioBlocks, IBioBlockTransform transform)
        {
            var queue = new Queue<BioBlock>();
            // Dequeues every block, so the input queue is empty afterwards; the output keeps the
            // input order.
            while (0 < bioBlocks.Count)
            {
                var bioBlock = bioBlocks.Dequeue();
                queue.Enqueue(transform.Transform(bioBlock));
            }
            return queue;
        }
    }
}
