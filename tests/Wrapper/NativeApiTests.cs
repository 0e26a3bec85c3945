/*
 * Calls the native exports directly: the demo exports, and Free, FreeAll and the last error. These
 * act on the wrapper state of this same process, so what MemoryTree and LastError hold here is
 * what the exports see.
 */
using System.Runtime.InteropServices;
using Sig.Wrapper.Common;
using Xunit;
using Common = Sig.Wrapper.Common.Imports;
using Native = Sig.DeviceAPI.Wrapper.Imports;

namespace Sig.Tests.Wrapper
{
    // Through the native shim SigDeviceAPI.WrapperNE.dll (stubs/dnne), which attaches to this Mono.
    public class NativeApiTests
    {
        [Fact]
        public void DemoExportsAnswer()
        {
            Assert.Equal(-4, Native.Subtract(3, 7));
            var hello = Native.GetHello();
            Assert.Equal("hello!", Marshal.PtrToStringBSTR(hello));
            Marshal.FreeBSTR(hello);
            // A null string comes back as a zero pointer, and any other string as a non-zero one.
            Assert.Equal(IntPtr.Zero, Native.Echo(null!));
            Assert.NotEqual(IntPtr.Zero, Native.Echo("x"));
        }

        [Fact]
        public void FreeFreeAllAndLastErrorActOnTheWrapperOfThisProcess()
        {
            IntPtr a = Marshal.AllocHGlobal(8), b = Marshal.AllocHGlobal(8);
            MemoryTree.Add(HGlobalToFree.Of(a));
            Assert.Equal(1, Common.Free(a));
            Assert.True(MemoryTree.FindAdressableNode(a).IsNone);
            MemoryTree.Add(HGlobalToFree.Of(b));
            Assert.Equal(1, Common.FreeAll());
            Assert.True(MemoryTree.FindAdressableNode(b).IsNone);
            // SetReturn(23) gives a callable, and calling it stores 23 as the last error.
            LastError.SetReturn(23)();
            Assert.Equal(23, Common.GetLastQuamebexError());
        }
    }
}
