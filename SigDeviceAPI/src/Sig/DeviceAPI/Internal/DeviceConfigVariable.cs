/*
 * Exposes the pad orientation and brightness config variables as string properties by calling the
 * get and set delegates handed to Of. Reading a variable that is absent gives null.
 */
using System;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;
internal class DeviceConfigVariable : IConfigVariable
{
    private readonly Func<string, Option<string>> getConfigVar;
    private readonly Action<string, string> setConfigVar;

    public string Orientation
    {
        get => getConfigVar("so.pad.controller.orientation").IfNoneUnsafe(() => null);
        // The value reaches the delegate as it is, null included; the delegate that
        // DeviceProperties supplies drops null.
        set => setConfigVar("so.pad.controller.orientation", value);
    }

    public string Brightness
    {
        get => getConfigVar("so.pad.Brightness").IfNoneUnsafe(() => null);
        set => setConfigVar("so.pad.Brightness", value);
    }

    /// <summary>
    /// Private, so instances are created only through Of.
    /// </summary>
    private DeviceConfigVariable
    (
        Func<string, Option<string>> getConfigVar,
        Action<string, string> setConfigVar
    )
    {
        this.getConfigVar = getConfigVar;
        this.setConfigVar = setConfigVar;
    }

    internal static DeviceConfigVariable Of
    (
        Func<string, Option<string>> getConfigVar,
        Action<string, string> setConfigVar
    ) => new(getConfigVar, setConfigVar);
}
