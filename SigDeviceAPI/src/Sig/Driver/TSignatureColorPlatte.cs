/*
 * Holds a 1025-entry color table indexed by a distance in [0, 1]. Initialize or Initialize_123
 * fills it from a line color; until one of them runs, every entry is the default Color value.
 */
using System;
using System.Drawing;

namespace Sig.Driver
{
    internal static class TSignatureColorPlatte
    {
        const int SIGNATURE_PALETTE_ENTRIES_COUNT = 1024 + 1;       // [ 0 .. 1024 ]
        static Color[] ColorPlatte = new Color[SIGNATURE_PALETTE_ENTRIES_COUNT];

        public static Color GetColor(double dist)
        {
            // A dist of 0.5 maps to index 512. Values below 0 clamp to 0 and values above 1 clamp
            // to 1024.
            int idx = (int)System.Math.Round(dist * (SIGNATURE_PALETTE_ENTRIES_COUNT - 1));

            // 0 <= idx <= 1024
            idx = System.Math.Max(0, idx);
            idx = System.Math.Min((SIGNATURE_PALETTE_ENTRIES_COUNT - 1), idx);

            return ColorPlatte[idx];
        }

        public static double Luminance(Color color)
        {
            var R = color.R;
            var G = color.G;
            var B = color.B;
            // These are the BT.601 luma weights; they sum to 1, so white gives 255.
            return  0.299 * R + 0.587 * G + 0.114 * B; // [0 .. 255]
        }
        public static void Initialize_123(Color color)
        {
            for (int i = 0; i < SIGNATURE_PALETTE_ENTRIES_COUNT; i++)
            {
                double t = (double)i / SIGNATURE_PALETTE_ENTRIES_COUNT;  
                // Alpha fades from 255 at index 0 to 7 at index 1024, because t stops at
                // 1024/1025.
                int a = (int)(Math.Sqrt(1 - t) * 255.0);    // [ 0 .. 255 ]
                ColorPlatte[i] = Color.FromArgb(a, color.R, color.G, color.B);
            }
        }

        public static void Initialize(Color color)
        {
            for (int i = 0; i < SIGNATURE_PALETTE_ENTRIES_COUNT; i++)
            {
                // Builds an opaque blend from the line color at index 0 to white at index 1024,
                // with t = (i/1024)^0.225. Index 256 gives t of about 0.73.
                double t = Math.Pow(Math.Sqrt((double)(i) / (SIGNATURE_PALETTE_ENTRIES_COUNT - 1)), 0.45);
                double r = 255.0 * t + (1 - t) * color.R;
                double g = 255.0 * t + (1 - t) * color.G;
                double b = 255.0 * t + (1 - t) * color.B;
                ColorPlatte[i] = Color.FromArgb(0xff, (int)Math.Round(r), (int)Math.Round(g), (int)Math.Round(b));
            }

        }
    }
}
