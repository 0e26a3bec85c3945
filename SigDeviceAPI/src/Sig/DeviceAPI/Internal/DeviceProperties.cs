/*
 * Wraps one Device and answers property queries by reading it on demand: Features and Status build
 * a new object on every access, and ConfigVar routes reads and writes through PadConfigVar. It
 * also keeps a chosen crypto id, which falls back to the device's first id whose byte is 0x02
 * until SetCryptoId stores one of the device's own ids.
 */
using System.Linq;
using LanguageExt;
using static LanguageExt.Map;
using static LanguageExt.Prelude;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceCom;
using System;
using System.Xml.Linq;

namespace Sig.DeviceAPI.Internal;

internal class DeviceProperties : IDeviceProperties
{
    private readonly Device device;

    private readonly DeviceStatus _status;

    private Option<CryptoId> _cryptoId;

    public IFeatures Features => new Features
        (
            FeatureVersionEx.GetFeatures(this.device)
        );

    public IHardware Hardware => Sig.DeviceAPI.Hardware.Of(this.device);

    public IConfigVariable ConfigVar { get; private set; }

    public IStatus Status => new DeviceStatus(this.device);

    private static int ReturnOpenStateOrFailed(Error error, TPadResponseModeState? res)
    {
        if (Error.SUCCESS == error && res.HasValue)
        {
            return res.Value.OpenState;
        }

        return FailureCode.Int;
    }

    /// <summary>
    /// A failed mode-state read gives FailureCode.Int, which is 255, in place of an open state.
    /// </summary>
    public int PadOpenState
        => ModeState.GetState(this.device)
            .Map(s => s.OpenState)
            .IfLeft(FailureCode.Int);

    public string CryptoIDInfo => PadCryptoId.GetCryptoIdInfosAsXml(device).IfNone(string.Empty);

    /// <summary>
    /// The getter always yields Some: an unset variable reads as 0 and a set one is parsed as a
    /// decimal byte, so the cast in GetTransPortProtocol never meets None.
    /// </summary>
    private Option<byte> TransportProtocol
    {
        get => PadConfigVar.Get(this.device, "so.pad.communication.connection.type").Match
            (
                None: () => (byte)0x00,
                Some: s => Convert.ToByte(s)
            );
        set => PadConfigVar.Set
            (
                this.device,
                "so.pad.communication.connection.type",
                value.FirstOrDefault().ToString()
            );
    }

    /// <summary>
    /// A stored id is returned unless it is null; with none stored, the default is searched again
    /// on every call and not cached.
    /// </summary>
    internal Option<CryptoId> GetTheCryptoId() => this._cryptoId
        .BiBind(LanguageExt.Prelude.Optional, this.GetDefaultCryptoId());

    private Func<Option<CryptoId>> GetDefaultCryptoId() => () =>
        IDevicePropertiesEx.GetCryptoIds(this)
            .Filter(cryptoId => cryptoId.ToByte() == (byte)0x02)
            .HeadOrNone();

    internal static Option<CryptoId> GetCryptoId(Seq<XElement> idElements, int id) =>
    GetCryptoId(idElements, id.ToString());

    /// <summary>
    /// Matches the element text exactly, so the int overload goes through ToString first; the first
    /// matching value becomes the CryptoId.
    /// </summary>
    internal static Option<CryptoId> GetCryptoId(Seq<XElement> idElements, string id) => idElements
            .Map(e => e.Value)
            .Filter(v => v == id)
            .Map(CryptoId.Of)
            .HeadOrNone()
        ;

    /// <summary>
    /// An id the device does not report leaves the stored id untouched and returns false.
    /// </summary>
    internal static bool SetCryptoId(DeviceProperties deviceProperties, CryptoId cryptoId)
    {
        return IDevicePropertiesEx.GetCryptoIds(deviceProperties)
            .Filter(x => x.Equals(cryptoId))
            .HeadOrNone()
            .Do(theCryptoId => deviceProperties._cryptoId = theCryptoId)
            .Match(_ => true, () => false);
    }

    /// <summary>
    /// Ids without a byte form, or without a public key on the device, add nothing, so the result
    /// can be shorter than the id list.
    /// </summary>
    internal static Seq<byte[]> GetNotaryKeys(DeviceProperties d)
        => IDevicePropertiesEx.GetCryptoIds(d).ToSeq().Bind
        (
            id =>
            {
                var byteId = id.ToByte();
                return byteId.Bind(b => d.device.GetNotaryPublicKey(b)).ToSeq();
            }
        );

    /// <summary>
    /// Success is judged by reading the variable back; protocol is truncated to a byte first, so
    /// 258 is written as 2.
    /// </summary>
    public static bool SetTransPortProtocol(DeviceProperties d, int protocol)
    {
        d.TransportProtocol = (byte)protocol;
        return (byte)protocol == d.TransportProtocol;
    }

    internal static int GetTransPortProtocol(DeviceProperties d) => (byte)d.TransportProtocol;

    internal static Option<int> ProductIdOf(IDeviceProperties properties) =>
        properties is DeviceProperties d ? d.device.ProductId() : None;

    internal DeviceProperties(Device device)
    {
        this.device = device;
        this._status = new(device);
        // The setter delegate drops null values, so assigning null through ConfigVar changes
        // nothing on the device.
        this.ConfigVar = DeviceConfigVariable.Of
        (
            varName => PadConfigVar.Get(this.device, varName),
            (varName, varVal) =>
            {
                if (varVal != null)
                {
                    PadConfigVar.Set(this.device, varName, varVal);
                }
            }
        );
    }
}
