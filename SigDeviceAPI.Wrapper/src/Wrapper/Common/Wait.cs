using System.Threading;
using System;
using System.Threading.Tasks;
using LanguageExt;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class Wait
    {
        /**
        * Waits for an task to finish its job and returns the result.
        */
        public static R WaitForResult<R>(Task<R> task)
        {
            // Memory barrier here because somehow the var will not be set
            // before WaitOne is executed.
            var h = new ManualResetEvent(initialState: false);
            ((Task)task).ContinueWith((t) => h.Set());
            // Blocks until the task ends in any state; Result then rethrows a fault or
            // cancellation wrapped in AggregateException.
            h.WaitOne();
            Thread.MemoryBarrier();
            return (task as Task<R>).Result;
        }

        /**
        * Same as 'waitForResult' except if the passed in task is null it will
        * shortcut back to the caller.
        */
        public static Option<R> WaitForOptResult<R>(Task<R> task) =>
            Optional(task)
                .Bind(x => Optional(WaitForResult(x)));
    }
}
