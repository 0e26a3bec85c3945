/*
 * Converts lists of BioBlockFT to and from a compact text form in which each sample is written as
 * x, y, z, f, l and t tags, each followed by a decimal number. ToString writes the first sample of
 * every block, then its second, block after block. Parse reads the matches back in pairs, so text
 * produced by ToString parses into blocks with the same values when all values are non-negative.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;

using Sig.Crypto.BioBlocks;

namespace Sig.Driver
{
    internal class BioText
    {
        private const string pattern = @"(x(\d+)y(\d+)z(\d+)f(\d+)l(\d+)t(\d+))";
        private static readonly Regex rx = new Regex(pattern);

        internal static ImmutableList<BioBlockFT> Parse(string biodataXYZFLT)
        {
            var values = rx.Matches(biodataXYZFLT);
            List<BioBlockFT> txt = new List<BioBlockFT>();

            // The bound rounds the match count down to an even number, so an unpaired last sample
            // is dropped; for example, five matches give two blocks.
            for (int i = 0; i < (values.Count - (values.Count % 2)); i += 2)
            {
                var first = values[i];
                // Group 1 is the whole match, and groups 2 to 7 hold x, y, z, f, l and t. Numbers
                // too long for int make int.Parse throw an OverflowException.
                var x1 = int.Parse(first.Groups[2].Value);
                var y1 = int.Parse(first.Groups[3].Value);
                var z1 = int.Parse(first.Groups[4].Value);
                var f1 = int.Parse(first.Groups[5].Value);
                var line1 = int.Parse(first.Groups[6].Value);
                var t1 = int.Parse(first.Groups[7].Value);
                var second = values[i + 1];
                var x2 = int.Parse(second.Groups[2].Value);
                var y2 = int.Parse(second.Groups[3].Value);
                var z2 = int.Parse(second.Groups[4].Value);
                var f2 = int.Parse(second.Groups[5].Value);
                var line2 = int.Parse(second.Groups[6].Value);
                var t2 = int.Parse(second.Groups[7].Value);
                BioBlock dat = new BioBlock(line1, x1, y1, z1, line2, x2, y2, z2);
                // The frame and time of each sample go into the BioBlockFT in constructor order
                // f1, t1, f2, t2.
                BioBlockFT ft = new BioBlockFT(dat, f1, t1, f2, t2);
                txt.Add(ft);
            }
            return txt.ToImmutableList();
        }

        internal static string ToString(List<BioBlockFT> listToEncode) => ToString(listToEncode.ToImmutableList());

        internal static string ToString(ImmutableList<BioBlockFT> listToEncode)
        {
            int maxLength = listToEncode.Count;
            var sb = new System.Text.StringBuilder(maxLength * 2 * (6 * 7)); // two samples of six values per element in the list
            for (int i = 0; i < maxLength; i++)
            {
                BioBlockFT biodataFT = listToEncode[i];
                BioBlock biodat = biodataFT.biodata;
                int x, y, z, line;
                int f, t;
                x = biodat.X1;
                y = biodat.Y1;
                z = biodat.Z1;
                line = biodat.LineNumber1;
                f = biodataFT.F1;
                t = biodataFT.T1;
                sb.Append($"x{x}y{y}z{z}f{f}l{line}t{t}");

                x = biodat.X2;
                y = biodat.Y2;
                z = biodat.Z2;
                line = biodat.LineNumber2;
                f = biodataFT.F2;
                t = biodataFT.T2;
                sb.Append($"x{x}y{y}z{z}f{f}l{line}t{t}");
            }
            return sb.ToString();
        }
    }
}
