/*
 * Five processor states, with implicit values 0 through 4 in declaration order.
 */
namespace Sig.DeviceCom;

internal enum ETokenProcessorState
{
    TPS_PROCESSING_DATA,
    TPS_PROCESSING_TOKEN_PART_A,
    TPS_PROCESSING_TOKEN_PART_B,
    TPS_WRITING_TOKEN_PART_A,
    TPS_WRITING_TOKEN_PART_B,
}
