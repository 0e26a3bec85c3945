/*
 * Opens the native library with the platform's own loader and keeps its handle in dllHandle for
 * later symbol lookup. Linux and macOS call dlopen with RTLD_NOW, so unresolved symbols fail the
 * load at once, and look names up with dlsym on that handle. Windows calls LoadLibrary. A zero
 * handle means the load failed.
 */
using System;

namespace Sig.DeviceCom
{
    /// <summary>
    /// Loading and symbol lookup of the native library, one half per platform loader.
    /// </summary>
    internal partial class WelrarenComAssemblyLinux
    {
        internal override bool LoadTheLibrary(string fileName)
        {
            dllHandle = dlopen(fileName, RTLD_NOW);
            return dllHandle != IntPtr.Zero;
        }

        /// <summary>
        /// dlsym gives IntPtr.Zero when the library exports no such name.
        /// </summary>
        internal override IntPtr GetTheProcAddress(string fncName) => dlsym(dllHandle, fncName);
    }

    internal partial class WelrarenComAssemblyOSX
    {
        internal override bool LoadTheLibrary(string fileName)
        {
            dllHandle = dlopen(fileName, RTLD_NOW);
            return dllHandle != IntPtr.Zero;
        }

        internal override IntPtr GetTheProcAddress(string fncName) => dlsym(dllHandle, fncName);
    }

    internal partial class WelrarenComAssemblyWindows
    {
        internal override bool LoadTheLibrary(string fileName)
        {
            dllHandle = LoadLibrary(fileName);
            return dllHandle != IntPtr.Zero;
        }
    }
}
