namespace Sig.DeviceAPI
{

    /// <summary>
    /// Represent a wheel rotation in a hand sign pad.
    /// </summary>
    public class ScrollEventArgs
    {
        /// <summary>
        /// The number of steps the display should go in a positive or negative direction. Positive means "down", negative means "up".
        /// </summary>
        public int RequestedNumber;
        /// <summary>
        /// Indicates whether RequestedNumber is a number of wheel cogs or pages.
        /// </summary>
        public bool IsPageNumber;

        /// <summary>
        /// Callers in other assemblies cannot construct this type; only the driver raises it.
        /// </summary>
        internal ScrollEventArgs( int requestedNumber, bool isPageNumber )
        {
            // Page counts arrive with the opposite sign, so they are negated. For example, 2 pages
            // becomes -2, while 2 wheel steps stays 2.
            RequestedNumber = isPageNumber ? -requestedNumber : requestedNumber;
            IsPageNumber = isPageNumber;
        }
    }
}
