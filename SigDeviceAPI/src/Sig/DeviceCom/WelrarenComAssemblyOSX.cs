/*
 * macOS loader, matching the Linux one but binding to libdl.dylib for dlopen, dlsym and dlclose.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.DeviceCom
{
    internal partial class WelrarenComAssemblyOSX : IWelrarenComAssemblyInterface
    {
        /// <summary>
        /// Static and shared across instances; dlclose receives whatever handle it holds.
        /// </summary>
        private static IntPtr dllHandle = IntPtr.Zero;

        [DllImport("libdl.dylib")]
        static extern IntPtr dlopen(string fileName, int flags);
        [DllImport("libdl.dylib")]
        static extern IntPtr dlsym(IntPtr handle, string symbol);
        [DllImport("libdl.dylib")]
        static extern int dlclose(IntPtr handle);
        [DllImport("libdl.dylib")]
        static extern IntPtr dlerror();

        /// <summary>
        /// dlopen flag asking for all symbols to be bound at load time.
        /// </summary>
        const int RTLD_NOW = 2;

        internal override void FreeTheLibrary()
        {
            dlclose(dllHandle);
        }

        internal override Delegate GetTheDelegate(string fncName, Type delegeteType)
        {
            return Marshal.GetDelegateForFunctionPointer(GetTheProcAddress(fncName), delegeteType);
        }
    }
}
