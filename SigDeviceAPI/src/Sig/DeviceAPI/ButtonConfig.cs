/*
 * Wraps a ButtonConfigParser so that every read and write of the enabled, visible and ARGB values
 * goes through the parser, which also supplies ConfigString. The public constructor hands an
 * existing config string to the parser. Copy builds a fresh instance and sets each value through
 * the properties.
 */
using Sig.DeviceAPI.Internal;

// ReSharper disable once CheckNamespace
namespace Sig.DeviceAPI;

public class ButtonConfig
{
    private readonly ButtonConfigParser parser;

    /// <summary>
    /// Starts with a parser built without a config string and an empty ConfigVariable. Copy fills
    /// the rest in afterwards.
    /// </summary>
    private protected ButtonConfig(ButtonKind kind)
    {
        Kind = kind;
        parser = new ButtonConfigParser();
        ConfigVariable = "";
    }

    public ButtonConfig(string configVariable, string configString, ButtonKind kind)
    {
        parser = new ButtonConfigParser(configString);
        ConfigVariable = configVariable;
        Kind = kind;
    }

    public ButtonKind Kind { get; }

    /// <summary>
    /// Sets all four channels in one call. Each assignment lands in the parser.
    /// </summary>
    public void FromArgb(byte A, byte R, byte G, byte B)
    {
        this.A = A;
        this.R = R;
        this.G = G;
        this.B = B;
    }

    internal string ConfigVariable { get; set; }

    public bool Enabled
    {
        get => parser.Enabled;
        set => parser.Enabled = value;
    }

    public bool Visible
    {
        get => parser.Visible;
        set => parser.Visible = value;
    }

    public byte A
    {
        get => parser.A;
        set => parser.A = value;
    }

    public byte R
    {
        get => parser.R;
        set => parser.R = value;
    }

    public byte G
    {
        get => parser.G;
        set => parser.G = value;
    }

    public byte B
    {
        get => parser.B;
        set => parser.B = value;
    }

    internal string ConfigString => parser.ConfigString;

    /// <summary>
    /// The copy gets its own parser, so later changes to the copy do not alter this instance's
    /// ConfigString. Kind goes through the constructor because it is get-only.
    /// </summary>
    internal ButtonConfig Copy() => new(Kind)
    {
        ConfigVariable = ConfigVariable,
        A = A,
        R = R,
        G = G,
        B = B,
        Enabled = Enabled,
        Visible = Visible
    };
}
