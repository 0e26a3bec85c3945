/*
 * Extension methods that get and set the line and background colours on signature image options.
 * They act only when the instance is the internal ReadSignatureImageOptions; any other
 * implementation gets false or null. Colours travel as 32-bit ints that are reinterpreted as
 * SKColor's unsigned ARGB value.
 */
using SkiaSharp;
using System;

namespace Sig.DeviceAPI;

public static class IReadSignatureImageOptionsEx
{
    /// <summary>
    /// This is the shared type check for the setters. The delegate runs only for the internal
    /// implementation.
    /// </summary>
    private static bool SetInt(Func<Internal.ReadSignatureImageOptions, int, bool> set, IReadSignatureImageOptions options, int color32)
    {
            if (options is Internal.ReadSignatureImageOptions impl)
            {
                return set(impl, color32);
            }
            else
            {
                return false;
            }
        }

    public static bool SetLineColor(this IReadSignatureImageOptions options, int color32)
    {
        return SetInt((Internal.ReadSignatureImageOptions impl, int color32) =>
        {
            // The cast reinterprets the bits instead of range-checking. For example, -16777216
            // (0xFF000000) becomes opaque black.
            impl.skLineColor = new SKColor((uint)color32);
            return true;
        }, options, color32);
    }

    public static int? GetLineColor(this IReadSignatureImageOptions options)
    {
        if (options is Internal.ReadSignatureImageOptions impl)
        {
            // The reverse cast returns the same int that was passed to the setter.
            return (int)(uint)impl.skLineColor;
        }
        else
        {
            return null;
        }
    }

    public static bool SetBackgroundColor(this IReadSignatureImageOptions options, int color32)
        {
            return SetInt((Internal.ReadSignatureImageOptions impl, int color32) =>
            {
                // This uses the same bit reinterpretation as the line colour.
                impl.skBackgroundColor = new SKColor((uint)color32);
                return true;
            }, options, color32);
        }

    public static int? GetBackgroundColor(this IReadSignatureImageOptions options)
    {
        if (options is Internal.ReadSignatureImageOptions impl)
        {
            return (int)(uint)impl.skBackgroundColor;
        }
        else
        {
            return null;
        }
    }
}
