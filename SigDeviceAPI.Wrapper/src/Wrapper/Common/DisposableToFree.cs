using System;
using static Sig.Wrapper.Common.F;

namespace Sig.Wrapper.Common
{
    /**
    * An object which memory is managed with operator new and disposed with
    * IDisposable.
    *
    * Examples are: all .NET objects other then those created with a
    * GCHandleMarshal.
    */
    public sealed class DisposableToFree : MemoryToFree
    {
        /// <summary>
        /// Not addressable, so it is released only along with an earlier node or the whole tree.
        /// </summary>
        private readonly IDisposable disposable;

        private DisposableToFree(IDisposable disposable) =>
            this.disposable = disposable;

        public static DisposableToFree Of(IDisposable disposable) =>
            new(disposable);

        private protected override void FreeThis() =>
            disposable.Dispose();

        /// <summary>
        /// Compares by reference, which lets MemoryTree.MayAdd skip an object it already tracks.
        /// </summary>
        public bool Has(IDisposable disposable) =>
            disposable == this.disposable;

        private protected override void LogFree() => LogInfo("");
    }
}
