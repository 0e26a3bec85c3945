/*
 * Delegate shapes for the internal signature pipeline. The getters return LanguageExt Seq and
 * Option instead of null. The processors return Unit, so they chain as functional steps over
 * BioBlock frames or THIDReport03 image reports.
 */
using LanguageExt;
using SkiaSharp;
using Sig.Crypto.BioBlocks;

namespace Sig.DeviceAPI.Internal
{
    internal delegate Seq<SKPoint> GetPoints();

    internal delegate Option<SKImage> GetSignatureImage();

    internal delegate Unit ProcessBioFrame(BioBlock BioBlock, int count);

    internal delegate Unit ProcessReport2Image(BioBlock bioBlock);

    internal delegate Unit ProcessReport3Image(THIDReport03 report3);
}
