/*
 * Undoes TTokenGenerator's escaping on received bytes, finds action tokens, and collects one
 * frame's bytes until they form a whole SSP message. HandleBytes feeds chunks through Parse, which
 * copies data bytes out and stops at each action. The bytes of a started frame are appended to
 * FCachedIncomingData, which CheckData and ExtractTheMessage parse as a TSspMessage. FState keeps
 * a half-seen token across calls, so a token split between chunks still decodes.
 */
using System;
using LanguageExt;
using LanguageExt.ClassInstances;
using Sig.CustomExtensions;

#pragma warning disable 649

namespace Sig.DeviceCom
{
    class TTokenParser
    {
        private ETokenProcessorState FState;
        private byte[] FToken = new byte[2];

        /// <summary>
        /// True until an action is seen; decoded bytes are not cached while it is true.
        /// </summary>
        private bool FReceiverWaitingForStartOfFrame = true;

        internal TTokenParser(int AToken) {
            FState = ETokenProcessorState.TPS_PROCESSING_DATA;
            FToken[0] = (byte)(AToken >> 8 & 0xFF);
            FToken[1] = (byte)(AToken & 0xFF);

            FReceiverWaitingForStartOfFrame = true;
            Array.Resize(ref FCachedIncomingData, 0);

        }

        /// <summary>
        /// Resets only the token state; the cache and the start-of-frame flag stay as they are.
        /// </summary>
        internal void Reset() {
            FState = ETokenProcessorState.TPS_PROCESSING_DATA;
        }

        private byte[] FCachedIncomingData = new byte[0];

        internal bool CheckData() {
            var p = new TSspMessage();
            // Returns true once the cache holds a complete message.
            if (!p.Parse(FCachedIncomingData)) return true;
            return false;
        }

        /// <summary>
        /// Reads the cache without changing it. Returns the regenerated message bytes when the
        /// cache parses fully and its payload length matches the header, else None.
        /// </summary>
        internal LanguageExt.Option<byte[]> ExtractTheMessage() {
            var p = new TSspMessage();
            if (p.Parse(FCachedIncomingData) == false && p.IsValid()) {
                var msg = p.Generate();
                if ( msg is null) {
                    logger.Error("Message is lost.");
                    return LanguageExt.Prelude.None;
                }
                return(LanguageExt.Prelude.Some( msg));

            }
            return LanguageExt.Prelude.None;

        }

        /// <summary>
        /// Decodes from ASourceStart up to ASourceSize, which is an end index rather than a count,
        /// and stops after the first action. Returns that action id, or 0xFF if there is none; the
        /// ref counts give the bytes consumed and written. Throws when either size is 0.
        /// </summary>
        internal byte Parse(byte[] ASource, int ASourceStart, int ASourceSize, ref int ASourceBytesRead, ref byte[] ATarget, int ATargetStart, int ATargetSize, ref int ATargetBytesWritten) {
            var result = (byte)0xFF; 
            var SourceIndex = ASourceStart;
            var TargetIndex = ATargetStart;

            if ((ASourceSize == 0) || (ATargetSize == 0))
                throw new ArgumentOutOfRangeException(@"TTokenParser.Parse: invalid arguments");

            while ((SourceIndex < ASourceSize) && (TargetIndex < ATargetSize) && (result == 0xFF)) {
                switch (FState) {
                    // The first token byte was held back; if the second token byte follows, it may
                    // start an action, otherwise the held byte is data and is written now.
                    case ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A:
                        if (ASource[SourceIndex] == FToken[1])
                            FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_B;
                        else {
                            FState = ETokenProcessorState.TPS_PROCESSING_DATA;
                            ATarget[TargetIndex] = FToken[0];
                            TargetIndex++;
                            // A repeated first byte stays held back; any other byte is handled
                            // again in the data state without being consumed.
                            if (ASource[SourceIndex] == FToken[0])
                                FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A;
                            else
                                continue;
                        }

                        break;
                    case ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_B:
                        // A 0x00 after the token means the token was data, so both token bytes are
                        // written out; any other byte is the action id plus one. Example: with
                        // token 0x1234, 12 34 00 yields 12 34, while 12 34 02 yields action 1.
                        if (ASource[SourceIndex] == 0x00) {
                            FState = ETokenProcessorState.TPS_WRITING_TOKEN_PART_B;
                            ATarget[TargetIndex] = FToken[0];
                            TargetIndex++;
                        } else {
                            FState = ETokenProcessorState.TPS_PROCESSING_DATA;
                            result = (byte)(ASource[SourceIndex] - 0x01);
                        }

                        break;
                    // Writes the second token byte without consuming a source byte.
                    case ETokenProcessorState.TPS_WRITING_TOKEN_PART_B:
                        FState = ETokenProcessorState.TPS_PROCESSING_DATA;
                        ATarget[TargetIndex] = FToken[1];
                        TargetIndex++;
                        continue;
                    default:
                        // A first token byte is held back until the next byte shows what it is.
                        if (ASource[SourceIndex] == FToken[0])
                            FState = ETokenProcessorState.TPS_PROCESSING_TOKEN_PART_A;
                        else {
                            ATarget[TargetIndex] = ASource[SourceIndex];
                            TargetIndex++;
                        }

                        break;
                }

                SourceIndex++;
            }

            ASourceBytesRead = SourceIndex - ASourceStart;
            ATargetBytesWritten = TargetIndex - ATargetStart;
            return result;
        }

        /// <summary>
        /// Splits ABytes from ABytesStart at each action. The bytes decoded before an action go
        /// into the current frame first; the action may then start a new frame.
        /// </summary>
        internal void HandleBytes(byte[] ABytes, int ABytesStart) {
            var Dispatch = new byte[65];
            int ASourceBytesRead = 0;
            int ATargetBytesWritten = 0;

            if (ABytes.Length == 0) throw new ArgumentException(@"TSSPMessageBuilder.HandleBytes: invalid buffer");

            var Index = ABytesStart;
            while (Index < ABytes.Length) {
                // Dispatch is sized to the bytes left, then cut down to what Parse wrote.
                Array.Resize(ref Dispatch, ABytes.Length - Index);
                var ActionId = Parse(ABytes, Index, ABytes.Length, ref ASourceBytesRead, ref Dispatch, 0, Dispatch.Length,
                    ref ATargetBytesWritten);
                Array.Resize(ref Dispatch, (int)ATargetBytesWritten);

                if (FReceiverWaitingForStartOfFrame == false) {
                    FCachedIncomingData = FCachedIncomingData.AppendTail(Dispatch);
                    // A complete message is kept for ExtractTheMessage: no more data is added to it.
                    if (CheckData()) {
                        FReceiverWaitingForStartOfFrame = true;
                    }
                }

                // An action starts a new frame unless the cache holds a complete message: a partial
                // message in the cache is thrown away and the start-of-frame wait ends.
                if (ActionId != 0xFF && !CheckData()) {
                    if (FReceiverWaitingForStartOfFrame == false && FCachedIncomingData.Length != 0) {
                        Console.WriteLine(@"TSSPMessageBuilder.HandleBytes: deleting message fragment");
                    }

                    Array.Resize(ref FCachedIncomingData, 0);
                    FReceiverWaitingForStartOfFrame = false;
                }

                // Moves on past the bytes Parse consumed, up to and including any action.
                Index += ASourceBytesRead;
            }
        }
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    }




}
