/*
 * Combinable scroll correction flags, FromTop 1 and FromRight 2; SetSignatureRectangle defaults
 * this to None.
 */
using System;

namespace Sig.DeviceAPI
{
    [Flags]
    public enum SignRectScrollCorrect
    {
        None = 0,
        FromTop = 1,
        FromRight = 2,
    }


}
