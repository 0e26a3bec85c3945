/*
 * Collects transformed two-sample biometric blocks in arrival order and hands them out as a
 * snapshot list or as text. A report processor calls ProcessBiometricFrames once per report with
 * its counter. The block passes through the IBioBlockTransform given to Of, is wrapped in a
 * BioBlockFT whose frame and time fields come from that counter, and is appended to a private list
 * that only grows. When the transform is a BioBlockEncryptor, it also serves the encrypted random
 * number for a document pre-hash.
 */
using System.Collections.Generic;
using System;
using System.Collections.Immutable;

using Sig.Crypto.BioBlocks;
using NLog;
using static Sig.Driver.Pad;

namespace Sig.Driver
{
    /// <summary>
    /// Pairs one BioBlock of two samples with a frame number and a time value for each sample.
    /// </summary>
    internal struct BioBlockFT
    {
        internal BioBlock biodata;
        internal int F1, F2, T1, T2;

        internal BioBlockFT(BioBlock biodata, int f1, int t1, int f2, int t2)
        {
            this.biodata = biodata;
            F1 = f1;
            F2 = f2;
            T1 = t1;
            T2 = t2;
        }
    }

    internal class BioDataFrames
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private IBioBlockTransform bioBlockTransform;

        /// <summary>
        /// Each read copies the list into a new ImmutableList, so callers get a snapshot that later
        /// frames do not change.
        /// </summary>
        internal ImmutableList<BioBlockFT> BioDataExFrames => ImmutableList.ToImmutableList(bioDataExFrames);

        internal byte[] GetPreHashEncryptedRandomNumber(byte[] preliminaryDocumentHash)
        {
            if (bioBlockTransform is BioBlockEncryptor encryptor)
                return encryptor.GetPreHashEncryptedRandomNumber(preliminaryDocumentHash);
            // Any other transform yields a new 32-byte array of zeros.
            return new byte[32];
        }

        private List<BioBlockFT> bioDataExFrames = new List<BioBlockFT>();

        private BioDataFrames(IBioBlockTransform bioBlockTransform) => this.bioBlockTransform = bioBlockTransform;

        internal static BioDataFrames Of(IBioBlockTransform bioBlockTransform) => new BioDataFrames(bioBlockTransform);

        /// <summary>
        /// Returns the count after the append, so the first call yields 1.
        /// </summary>
        internal int ProcessBiometricFrames(BioBlock twoFrames, int reportCounter)
        {
            AddBiometricFrames(bioBlockTransform.Transform(twoFrames), reportCounter);
            return bioDataExFrames.Count;
        }

        private void AddBiometricFrames(BioBlock twoFrames, int reportCounter)
        {
            // Frame and time fields are computed from the report counter alone, not taken from the
            // device.
            BioBlockFT FakeFrameAndTime(BioBlock g, int i)
            {
                int f1 = 2 * i;
                int t1 = f1 + 1;
                int f2 = f1 * 2;
                int t2 = t1 * 2;
                return new BioBlockFT(g, f1, f2, t1, t2);
            }

            logger.Trace("Frame processed. Infos = {infos}", (
                    reportCounter, bioDataExFrames.Count,
                    twoFrames.LineNumber1, twoFrames.X1, twoFrames.Y1, twoFrames.Z1,
                    twoFrames.LineNumber2, twoFrames.X2, twoFrames.Y2, twoFrames.Z2));

            bioDataExFrames.Add(FakeFrameAndTime(twoFrames, reportCounter));
        }

        /// <summary>
        /// Encodes the collected biometric data as text.
        /// </summary>
        /// <returns>A string with the decimal values x, y, z, frame, line and time of every sample.</returns>
        internal string ToXYZFLTString() => BioText.ToString(bioDataExFrames);
    }
}
