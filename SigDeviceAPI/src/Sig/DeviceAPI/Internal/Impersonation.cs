/*
 * Runs a function as the user of the active console session when the process runs as the Windows
 * SYSTEM account, so that work done there happens in the user's context. Otherwise, or when no
 * console user token is available, it runs the function directly.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

/// <summary>
/// P/Invoke declarations for the console session id, a session user token, and closing that token.
/// </summary>
internal class NT
{
    [DllImport("kernel32.dll")]
    internal static extern uint WTSGetActiveConsoleSessionId();

    [DllImport("wtsapi32.dll", SetLastError = true)]
    internal static extern bool WTSQueryUserToken(uint sessionId, out IntPtr Token);


    [DllImport("kernel32.dll")]
    internal static extern bool CloseHandle(IntPtr token);
}

internal static class Impersonation
{
    internal static bool IsWin()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }

    internal static bool IsNtSystem()
    {
        // On Windows it uses the identity's IsSystem flag, and falls back to session 0 only if no
        // current identity is returned. On other platforms it is always false.
        return IsWin() ? WindowsIdentity.GetCurrent()?.IsSystem ?? Process.GetCurrentProcess().SessionId == 0 : false;
    }


    /// <returns>Some(result) if successful, otherwise None.</returns> 
    private static Option<R> ImpersonateConsole<R>(Func<R> f)
    {
        // No token, for example when no user is logged on at the console, gives None and no
        // impersonation.
        if (!NT.WTSQueryUserToken(NT.WTSGetActiveConsoleSessionId(), out var Token))
            return None;

        SafeAccessTokenHandle safeToken = null;
        try
        {
            safeToken = new SafeAccessTokenHandle(Token);
            return WindowsIdentity.RunImpersonated(safeToken, f);
        }
        finally
        {
            // Once the token is wrapped, the SafeAccessTokenHandle owns it and its Dispose closes
            // it. The raw handle is closed directly only if wrapping failed.
            if (safeToken == null)
                NT.CloseHandle(Token);

            safeToken?.Dispose();
        }
    }

    internal static Option<R> ImpersonateConsoleIfNtSystem<R>(Func<R> f)
    {
        if (!IsNtSystem())
        {
            return Some(f());
        }

        var rOpt = ImpersonateConsole(f);

        // If impersonation was not possible, the function still runs, just under the process's own
        // identity.
        return rOpt.IfNone(f);
    }
}
