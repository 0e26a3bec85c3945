/*
 * Exception type signalling that no device is connected, with the usual constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace Sig.Driver
{
    [Serializable]
    internal class DeviceNotConnectedException : Exception
    {
        public DeviceNotConnectedException()
        {
        }

        public DeviceNotConnectedException(string message) : base(message)
        {
        }

        public DeviceNotConnectedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute needs for
        /// deserialization to work.
        /// </summary>
        protected DeviceNotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
