/*
 * Checks that SSP messages survive token framing and chunked delivery, and that request frames are
 * picked out of chunked replies.
 */
using LanguageExt;
using Sig.DeviceCom;
using Sig.DeviceCom.Remote;
using TFunctionID = Sig.DeviceCom.Remote.TFunctionID;
using static LanguageExt.Prelude;
using Xunit;

namespace Sig.Tests.DeviceCom
{
    public class FramingTests
    {
        [Fact]
        public void Ssp_message_survives_the_token_stream_in_pieces_and_a_broken_frame_is_dropped()
        {
            var message = TSspMessage.FromPayload(new SignPadProtocolSoftReset { MessageId = 0xA5, Strategy = 0x5AA55AA5 }, 3);
            var stream = new TTokenGenerator(TWelrarenComSSPCommander.SspToken).GenerateMessageBytes(message);
            // The first 6 bytes form a frame that never completes, and the parser must drop it
            // when the full stream's frame start arrives.
            var broken = stream.Take(6).ToArray();

            var parser = new TTokenParser(TWelrarenComSSPCommander.SspToken);
            // Grouping by index / 7 cuts the input into 7-byte pieces at places unrelated to token
            // boundaries, so parser state must carry over between HandleBytes calls.
            foreach (var piece in broken.Concat(stream).Select((b, i) => (b, i)).GroupBy(x => x.i / 7))
                parser.HandleBytes(piece.Select(x => x.b).ToArray(), 0);

            var received = TSspMessage.Parse(parser.ExtractTheMessage().IfNone(new byte[0])).IfNone(new TSspMessage());
            Assert.Equal(3u, received.Header.SspHeader.ComponentId);
            Assert.Equal(message.Payload, received.Payload);

            // The end of the message and the start of the next frame arrive in one chunk.
            var next = new TTokenParser(TWelrarenComSSPCommander.SspToken);
            // The complete message must be kept even though a new frame start follows it in the
            // same chunk.
            next.HandleBytes(stream.Concat(stream.Take(4)).ToArray(), 0);
            Assert.Equal(message.Payload, TSspMessage.Parse(next.ExtractTheMessage().IfNone(new byte[0])).Map(m => m.Payload).IfNone(new byte[0]));
        }

        [Fact]
        public void Frames_are_found_after_garbage_and_a_split_frame_waits_for_its_rest()
        {
            byte[] first = Request.Of(TFunctionID.FNC_SetFeature).With(1, 0).With(new byte[] { 9, 8, 7 });
            byte[] second = Request.Of(TFunctionID.FNC_GetVendorId).With(1);

            // The leading garbage is skipped and only the first request comes back. The 20-byte
            // head of the second request is returned as tail, and feeding it again with the rest
            // completes that request.
            var (replies, tail) = Reply.Of(Seq<byte[]>().Add(new byte[] { 0x11, 0x27, 0x27 }).Add(first).Add(second.Take(20).ToArray()));
            var reply = Assert.Single(replies);
            Assert.Equal(TFunctionID.FNC_SetFeature, (TFunctionID)reply);
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0, 9, 8, 7 }, reply.payload.ToArray());

            var (rest, _) = Reply.Of(Seq<byte[]>().Add(tail).Add(second.Skip(20).ToArray()));
            Assert.Equal(TFunctionID.FNC_GetVendorId, (TFunctionID)Assert.Single(rest));
        }
    }
}
