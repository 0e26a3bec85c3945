/*
 * Windows loader: it uses kernel32 to release the module and to look up exports by name, then
 * wraps each address as a typed delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.DeviceCom
{
    internal partial class WelrarenComAssemblyWindows : IWelrarenComAssemblyInterface
    {
        /// <summary>
        /// Per instance here, unlike the static handles of the other platforms; every lookup uses
        /// it.
        /// </summary>
        private IntPtr dllHandle = IntPtr.Zero;

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(String fileName);
        [DllImport("kernel32.dll")]
        private static extern int FreeLibrary(IntPtr handle);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr handle, string procedureName);

        internal override void FreeTheLibrary()
        {
            FreeLibrary(dllHandle);
        }

        internal override IntPtr GetTheProcAddress(string fncName)
        {
            // GetProcAddress returns IntPtr.Zero for an unknown name, which makes GetTheDelegate
            // throw.
            return GetProcAddress(dllHandle, fncName);
        }

        internal override Delegate GetTheDelegate(string fncName, Type delegeteType)
        {
            return Marshal.GetDelegateForFunctionPointer(GetTheProcAddress(fncName), delegeteType);
        }
    }
}
