/*
 * Pass-through transform that hands every BioBlock back unchanged.
 */
namespace Sig.Crypto.BioBlocks
{
    public class BioBlockReturn : IBioBlockTransform
    {
        public BioBlock Transform(BioBlock bioBlock) => bioBlock;
    }
}
