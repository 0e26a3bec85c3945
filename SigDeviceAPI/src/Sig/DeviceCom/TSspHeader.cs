namespace Sig.DeviceCom;

/// <summary>
/// Header of one SSP message. On the wire an SSP message has 3 header bytes: the component id
/// (0..127, bit 7 clear) and the UInt16 payload length, little-endian. A compatibility message has
/// 1: bit 7 set, bit 6 the TSspMessageCompatibilityType, bits 0..5 the payload length minus one
/// (1..64 bytes).
/// </summary>
internal struct TSspHeader
{
    internal TSspMessageType MessageType;
    internal TSspHeaderCompatibility CompatibilityHeader;
    internal TSspHeaderSsp SspHeader;

    internal void InitialiseSspMessage(uint payloadLength, uint componentId)
    {
        this = new TSspHeader { MessageType = TSspMessageType.SMT_SSP };
        SspHeader.Length = payloadLength;
        SspHeader.ComponentId = componentId;
    }

    internal void InitialiseCompatibilityMessage(uint payloadLength, TSspMessageCompatibilityType type)
    {
        this = new TSspHeader { MessageType = TSspMessageType.SMT_COMPATIBILITY };
        CompatibilityHeader.Length = payloadLength;
        CompatibilityHeader.MessageCompatibilityType = type;
    }

    internal bool IsValid => MessageType == TSspMessageType.SMT_SSP
        ? SspHeader.Length <= 0xFFFF && SspHeader.ComponentId <= 127
        : 1 <= CompatibilityHeader.Length && CompatibilityHeader.Length <= 64;

    internal uint GetPayloadLength() =>
        MessageType == TSspMessageType.SMT_SSP ? SspHeader.Length : CompatibilityHeader.Length;

    internal int GetHeaderLength() => MessageType == TSspMessageType.SMT_SSP ? 3 : 1;

    internal uint GetMessageLength() => (uint)GetHeaderLength() + GetPayloadLength();

    /// <summary>
    /// Returns true when the buffer holds no complete header at startIndex (the TSspMessage
    /// convention), false once the header is read.
    /// </summary>
    internal bool Parse(byte[] buffer, int startIndex)
    {
        this = new TSspHeader();
        if (buffer.Length <= startIndex) return true;

        var first = buffer[startIndex];
        if ((first & 0x80) != 0)
        {
            InitialiseCompatibilityMessage((uint)(first & 0x3F) + 1, (TSspMessageCompatibilityType)((first >> 6) & 1));
            return false;
        }

        if (buffer.Length < startIndex + 3) return true;
        InitialiseSspMessage(System.BitConverter.ToUInt16(buffer, startIndex + 1), first);
        return false;
    }

    internal void Generate(ref byte[] target)
    {
        if (MessageType == TSspMessageType.SMT_COMPATIBILITY)
        {
            target[0] = (byte)(0x80 | ((int)CompatibilityHeader.MessageCompatibilityType << 6) | (CompatibilityHeader.Length - 1));
            return;
        }

        target[0] = (byte)SspHeader.ComponentId;
        target[1] = (byte)SspHeader.Length;
        target[2] = (byte)(SspHeader.Length >> 8);
    }
}
