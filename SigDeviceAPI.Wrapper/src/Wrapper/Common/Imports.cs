/*
 * Declares entry points into the native wrapper library named by path, for freeing one pointer or
 * every allocation and for reading the last error code.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.Wrapper.Common;

public static class Imports
{
    public const string path = "SigDeviceAPI.WrapperNE.dll";

    [DllImport(path, EntryPoint = "FreeAll")]
    public static extern int FreeAll();

    [DllImport(path, EntryPoint = "Free")]
    public static extern int Free(IntPtr ptr);

    [DllImport(path, EntryPoint = "GetLastSigError")]
    public static extern int GetLastQuamebexError();
}
