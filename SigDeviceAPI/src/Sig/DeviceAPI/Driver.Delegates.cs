/*
 * Declares two delegate types nested in the partial Driver class.
 */
namespace Sig.DeviceAPI
{
#pragma warning disable 1591

    public partial class Driver : IDriver, System.IDisposable
    {
        /// <summary>
        /// Yields either an Error or a byte array, never both.
        /// </summary>
        internal delegate LanguageExt.Either<Error, byte[]> PublicNotaryKey();

        private delegate Error StartSignatureModeLazy();
    }
}
