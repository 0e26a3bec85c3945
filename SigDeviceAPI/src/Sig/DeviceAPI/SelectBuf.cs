namespace Sig.DeviceAPI
{
    public enum SelectBuf
    {
        /// <summary>
        /// Differs from SelectBufClearOption, where the shadow buffer is 2.
        /// </summary>
        ShadowBuffer = 0, /* 0 for backward compatibilty, but somewhat unclear */
        CurrentBuffer = 1,  /* 1 for backward compatibilty, but somewhat unclear */
        Both = 0x03
    };
}
