/*
 * Contract for mapping one BioBlock to another, applied by TransformBioBlocks.
 */
namespace Sig.Crypto.BioBlocks
{
    public interface IBioBlockTransform
    {
        BioBlock Transform(BioBlock bioBlock);
    }
}
