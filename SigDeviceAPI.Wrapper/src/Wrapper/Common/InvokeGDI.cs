/*
 * Binds the GDI DeleteObject call twice, under the library names used on Unix and on Windows, to
 * release GDI handles.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.Wrapper.Common;

internal static class InvokeGDIOnUnix
{
    [DllImport("gdi32")]
    public static extern bool DeleteObject(IntPtr hObject);
}

internal static class InvokeGDIOnWin
{
    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(IntPtr hObject);
}
