/*
 * Manages device RAM. Free RAM is read under the device lock after a switch to configuration mode,
 * and RAM is freed by allocating zero bytes. Free RAM is also estimated by repeated trial
 * allocations, and buffers are written to the file buffer, with failures mapped to Error values.
 */
using System;
using NLog;
using Sig.DeviceCom;
using static Sig.DeviceCom.HidCommander;
using LanguageExt;
using Sig.CustomExtensions;
using static Sig.DeviceAPI.Error;
using static Sig.DeviceCom.DeviceEx;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class Memory
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Either<Error, int> GetFreeRam(this Device device)
        {
            lock (device.GetLock())
            {
                var res = ModeSwitch.ToConfigurationWithBackground(device);
                if (res != SUCCESS) return res;

                // A None reply becomes GENERAL_FAILURE.
                return GetFreeRAMSpace(device).Map(x => x.FreeSpace).ToEither(GENERAL_FAILURE);
            }
        }
        
        internal static Error Free(this Device devInfo)
        {
            return Allocate(devInfo, 0);
        }
        
        /// <summary>
        /// Binary-style search: on SUCCESS the size grows by step, and on OUT_OF_MEMORY it shrinks
        /// by step (floored at 0) and step is halved. It stops when step falls below smallestStep
        /// or on any other error, and later recursive calls pass 512 KiB as smallestStep. Example:
        /// 1 MiB ok → 3 MiB fails → 1 MiB ok → 2 MiB fails → 1 MiB ok → 1.5 MiB fails → 1 MiB with
        /// a 256 KiB step, which is returned.
        /// </summary>
        internal static uint EstimateFree(Device devInfo, uint size, uint step, uint smallestStep)
        {
            if (step < smallestStep) return size;
            
            switch (Allocate(devInfo, size))
            {
                case SUCCESS:
                    return EstimateFree(devInfo, size + step, step, 512 * 1024);
                case OUT_OF_MEMORY:
                    return EstimateFree(devInfo, size >= step ? size - step : 0, step / 2, 512 * 1024);
                default:
                    return size;
            }
        }
        
        internal static uint EstimateFree(Device device)
        {
            return EstimateFree(device, 1024 * 1024, 2 * 1024 * 1024, 512 * 1024);
        }

        internal static Error Write(this Device devInfo, byte[] buffer)
        {
            // A false result from WriteFileBuffer is reported as WriteBufFail and logged.
            if (!devInfo.WriteFileBuffer(buffer))
            {
                var error = Error.WriteBufFail;
                logger.Error("Writing to buffer failed: {error}", error);
                return error;
            }
            return SUCCESS;
        }
    }
}
