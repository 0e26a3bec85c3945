using System.Diagnostics;
using LanguageExt;
using Sig.CustomExtensions;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom;

/// <summary>
/// The SSP component protocol (Command.cs): each request is one TSspMessage to a component id,
/// the position of that component in the pad's component overview. Id 0 is the component
/// container, so it answers the overview. A remote pad carries the message through its host
/// (SendSspMessage, ReceiveSspMessage); a local pad through SspStream feature reports.
/// Configuration variables: GET TConfigurationHandlerComponentVariableGet {Action 0, name} gives
/// TConfigurationHandlerComponentVariableGetReply; SET TConfigurationHandlerComponentVariableSet;
/// PERSIST the GET layout with message id VARIABLE_PERSIST. Replies start with
/// TComponentProtocolResultHeader {the request's message id, CPR_SUCCESS}.
/// </summary>
internal static class TWelrarenComSSPCommander
{
    static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Token of the TTokenGenerator / TTokenParser stream of SSP messages.
    /// </summary>
    internal const int SspToken = 0xA55A;

    const int streamPiece = Command.ReportSize - 4;

    static readonly TimeSpan timeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The reply payload when the component answers this message id with CPR_SUCCESS.
    /// </summary>
    internal static Option<byte[]> SendAndReceive(Device device, uint componentId, byte[] payload)
    {
        var message = new TSspMessage();
        message.InitialiseSspMessage((uint)payload.Length, componentId);
        message.Payload = payload;

        var reply = device switch
        {
            RemotePad p => p.tWrapper.SendAndReceiveSspMessage(p, message.Generate()),
            _ => OverFeatureReports(device, message)
        };
        return reply
            .Bind(TSspMessage.Parse)
            .Map(m => m.Payload)
            .Filter(r => 2 <= r.Length && r[0] == payload[0] && r[1] == (byte)TComponentProtocolResult.CPR_SUCCESS);
    }

    static Option<byte[]> OverFeatureReports(Device device, TSspMessage message)
    {
        var parser = new TTokenParser(SspToken);

        bool Exchange(byte[] piece)
        {
            var report = new byte[Command.ReportSize];
            report[1] = (byte)TPadCommand.SspStream;
            report[2] = (byte)piece.Length;
            piece.CopyTo(report, 3);
            var reply = HidCommander.SendAndWaitForReply(device, report, timeout);
            reply.Filter(r => 0 < r[3]).Iter(r => parser.HandleBytes(r.Skip(4).Take(r[3]).ToArray(), 0));
            return reply.Map(r => r[2] == RETVAL.SUCCESS).IfNone(false);
        }

        if (!new TTokenGenerator(SspToken).GenerateMessageBytes(message).Chunk(streamPiece).ForAll(Exchange))
            return None;

        var watch = Stopwatch.StartNew();
        var answer = parser.ExtractTheMessage();
        while (answer.IsNone && watch.Elapsed < timeout && Exchange(new byte[0]))
            answer = parser.ExtractTheMessage();
        return answer;
    }

    static Seq<byte> Listed(byte[] reply) =>
        3 <= reply.Length && 3 + reply[2] <= reply.Length ? reply.Skip(3).Take(reply[2]).ToSeq() : Seq<byte>();

    internal static Seq<TComponentType> GetComponentIndex(Pad pad) =>
        SendAndReceive(pad, 0, new[] { (byte)TComponentContainerProtocol.CCP_GET_COMPONENT_OVERVIEW })
            .Map(r => Listed(r).Map(x => (TComponentType)x))
            .IfNone(Seq<TComponentType>());

    internal static Seq<PadMode> EnumerateSignPadModes(Pad pad, uint componentIndex) =>
        SendAndReceive(pad, componentIndex, new[] { (byte)TSignPadProtocol.SPP_MODE_ENUMERATE })
            .Map(r => Listed(r).Map(x => (PadMode)x))
            .IfNone(Seq<PadMode>());

    static Option<byte[]> Send<T>(Device device, uint componentIndex, T message) where T : struct =>
        message.ToByteArray2().Bind(b => SendAndReceive(device, componentIndex, b));

    static Option<byte[]> ModeSend(Device device, uint componentIndex, uint modeIndex, byte modeMessageId) =>
        Send(device, componentIndex, new TSignPadProtocolModeSendHeader
        {
            Header = new TComponentProtocolHeader { MessageId = (byte)TSignPadProtocol.SPP_MODE_SEND },
            Mode = (byte)modeIndex,
            ModeMessageId = modeMessageId
        });

    /// <summary>
    /// The last button of the mode (index in the mode list); its mode protocol gives the message id.
    /// </summary>
    internal static Option<int> GetButtonStateByMode(Device device, uint componentIndex, uint modeIndex, PadMode mode) =>
        ModeSend(device, componentIndex, modeIndex, mode == PadMode.SignatureConfirmation
                ? (byte)TModeSignatureConfirmProtocol.SSSPMSCP_BUTTON_LAST_EVENT_GET
                : (byte)TModeSignatureProtocol.SSSPMSP_BUTTON_LAST_EVENT_GET)
            .Bind(r => r.ToStructure2<TModeSignatureProtocolButtonLastEventGetResult>())
            .Map(r => (int)r.ButtonEvent);

    /// <summary>
    /// Tells the mode to redraw its buttons after their configuration variables changed.
    /// </summary>
    internal static Option<Unit> SendMode(Device device, uint componentIndex, uint modeIndex, PadMode mode) =>
        ModeSend(device, componentIndex, modeIndex, (byte)TModeSignatureProtocol.SSSPMSP_BUTTONS_REFRESH).Map(_ => unit);

    static Option<byte[]> NamedVariable(Device device, uint componentIndex, TConfigurationHandlerComponentProtocol id, string name) =>
        Send(device, componentIndex, new TConfigurationHandlerComponentVariableGet
        {
            Header = new TComponentProtocolHeader { MessageId = (byte)id },
            VariableName = name.ToAscii(60)
        });

    internal static Option<string> GetConfigurationVariable(Device device, uint componentIndex, string name) =>
        NamedVariable(device, componentIndex, TConfigurationHandlerComponentProtocol.SSCHCP_VARIABLE_GET, name)
            .Bind(r => r.ToStructure2<TConfigurationHandlerComponentVariableGetReply>())
            .Map(r => System.Text.Encoding.ASCII.GetString(r.VariableValue).TrimEnd('\0'));

    internal static bool SetConfigurationVariable(Device device, uint componentIndex, string name, string value) =>
        Send(device, componentIndex, new TConfigurationHandlerComponentVariableSet
        {
            Header = new TComponentProtocolHeader { MessageId = (byte)TConfigurationHandlerComponentProtocol.SSCHCP_VARIABLE_SET },
            VariableName = name.ToAscii(40),
            VariableValue = value.ToAscii(20)
        }).IsSome;

    internal static Unit PersistConfigurationVariable(Device device, uint componentIndex, string name)
    {
        if (NamedVariable(device, componentIndex, TConfigurationHandlerComponentProtocol.SSCHCP_VARIABLE_PERSIST, name).IsNone)
            logger.Error("Could not persist {name}.", name);
        return unit;
    }

    internal static bool SoftReset(Pad pad, uint componentIndex, uint strategy) =>
        Send(pad, componentIndex, new SignPadProtocolSoftReset { MessageId = (byte)TSignPadProtocol.SPP_RESET_SOFT, Strategy = strategy }).IsSome;
}
