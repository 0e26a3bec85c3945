/*
 * Escapes SSP message bytes for sending and marks the start of a frame with a token. An action is
 * the two-byte token, high byte first, followed by the action id plus one. When the token appears
 * inside data, a 0x00 is written after it, which TTokenParser reads as data rather than an action.
 * GenerateMessageBytes writes the start-of-frame action, then the escaped message; FState and
 * FCurrentActionId carry a half-written token or action from one call to the next.
 */
using System;

namespace Sig.DeviceCom {
    class TTokenGenerator {
        const int ActionIdAddToken = 0x00;
        const int SSP_TOKEN_START_OF_FRAME = 0x01;

        /// <summary>
        /// Position within a token: in data, after the token's first byte (PART_A), or after its
        /// second (PART_B).
        /// </summary>
        private ETokenProcessorState FState;
        /// <summary>
        /// The action being written; 0xFF means none.
        /// </summary>
        private byte FCurrentActionId;
        private readonly byte[] FToken = new byte[2];

        /// <summary>
        /// Example: AToken 0x1234 gives FToken 0x12, 0x34.
        /// </summary>
        internal TTokenGenerator(int AToken) {
            FState = ETokenProcessorState.TPS_PROCESSING_DATA;
            FToken[0] = (byte)(AToken >> 8 & 0xFF);
            FToken[1] = (byte)(AToken & 0xFF);
            FCurrentActionId = 0xFF;
        }

        internal void Reset() {
            FState = ETokenProcessorState.TPS_PROCESSING_DATA;
            FCurrentActionId = 0xFF;
        }

        /// <summary>
        /// Writes as much of the three-byte action as ATargetSize allows, resuming where an earlier
        /// call stopped, and returns the count written. Returns 0 for size 0, for id 0xFF, or while
        /// a different action is half written. Example: id 1 with token 0x1234 writes 12 34 02.
        /// </summary>
        int GenerateAction(byte AActionId, ref byte[] ATarget, int ATargetStart, int ATargetSize) {
            if ((ATargetSize == 0) || (AActionId == 0xFF)) return 0;

            if ((FCurrentActionId != 0xFF) && FCurrentActionId != AActionId) return 0;

            if (FCurrentActionId == 0xFF) {
                FState = ETokenProcessorState.TPS_PROCESSING_DATA;
            }


            // Bytes still to write: three from the start, two after the first token byte, one
            // after the second.
            var GenerateThis = FState switch {
                ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A => 2,
                ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_B => 1,
                _ => 3
            };
            
            var i = ATargetStart;
            var TargetLimit = i + Math.Min(ATargetSize, GenerateThis);
            FCurrentActionId = AActionId;

            while (i < TargetLimit) {
                switch (FState) {
                    case ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A:
                        ATarget[i] = FToken[1];
                        i++;

                        FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_B;
                        break;
                    case ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_B:
                        ATarget[i] = (byte)(FCurrentActionId + 0x01);
                        i++;

                        FState = ETokenProcessorState.TPS_PROCESSING_DATA;
                        FCurrentActionId = 0xFF;
                        break;
                    default:
                        ATarget[i] = FToken[0];
                        i++;

                        FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A;
                        break;
                }
            }

            return i - ATargetStart;
        }

        /// <summary>
        /// Copies ASource into ATarget from the given starts and returns the bytes written;
        /// ASourceBytesRead gets the bytes consumed. A half-written action is finished first.
        /// </summary>
        int Generate(ref byte[] ASource, int ASourceStart,
            ref byte[] ATarget, int ATargetStart,
            ref int ASourceBytesRead) {
            var SourceIndex = ASourceStart;
            var SourceSize = ASource.Length;
            var TargetIndex = ATargetStart;
            var TargetSize = ATarget.Length;

            if ((SourceSize == 0) || (TargetSize == 0)) return 0;

            if (FCurrentActionId != 0xFF)
                TargetIndex += GenerateAction(FCurrentActionId, ref ATarget, ATargetStart, ATarget.Length);

            while ((SourceIndex < SourceSize) && (TargetIndex < TargetSize)) {
                switch (FState) {
                    // After the token's first byte: another first byte keeps this state, and the
                    // second token byte moves to PART_B.
                    case ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A:
                        ATarget[TargetIndex] = ASource[SourceIndex];
                        TargetIndex++;

                        FState = ETokenProcessorState.TPS_PROCESSING_DATA;
                        if (ASource[SourceIndex] == FToken[0])
                            FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A;
                        else if (ASource[SourceIndex] == FToken[1])
                            FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_B;
                        break;
                    // After a whole token in the data, a 0x00 is written without consuming a
                    // source byte. Example: with token 0x1234, data 12 34 56 becomes 12 34 00 56.
                    case ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_B:
                        FState = ETokenProcessorState.TPS_PROCESSING_DATA;
                        ATarget[TargetIndex] = 0x00;
                        TargetIndex++;
                        continue;
                    default:
                        ATarget[TargetIndex] = ASource[SourceIndex];
                        TargetIndex++;

                        if (ASource[SourceIndex] == FToken[0])
                            FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A;
                        break;
                }

                SourceIndex++;
            }

            ASourceBytesRead = SourceIndex - ASourceStart;
            return TargetIndex - ATargetStart;
        }

        internal byte[] GenerateMessageBytes(TSspMessage AMessage) {
            var MessageIndex = 0;
            var msg = AMessage.Generate();
            if ( msg == null) {
                logger.Error( "Generation failed.");
                return null;
            }
            
            if (msg.Length == 0) throw new ArgumentException(@"ivalid Message Length");
            
            // Three bytes for the frame start plus three per message byte. Escaping adds at most
            // one byte per source byte, so this is more than enough.
            var buffer = new byte[3 + msg.Length * 3];
            GenerateAction(SSP_TOKEN_START_OF_FRAME, ref buffer, 0, buffer.Length);
            // Writing starts at 3 because the frame start takes the first three bytes; unused
            // space at the end of the buffer is cut off before returning, all but two zero bytes:
            // the parser holds back a message's last token byte until the bytes after it arrive.
            var written = Generate(ref msg, 0, ref buffer, 3, ref MessageIndex);

            // Every message byte must have been consumed.
            if (MessageIndex != msg.Length)
                throw new ArgumentException(@"TSspBuilder.GenerateMessageBytes: not enough space");
            Array.Resize(ref buffer, 3 + written + 2);
            return buffer;
        }

        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    }

}
