/*
 * Holds a button bar's mode together with a mutable map of configurations keyed by button kind.
 */
namespace Sig.DeviceAPI;

public class ButtonBar
{
    public ButtonBarMode ButtonBarMode { get; }

    public Dictionary<ButtonKind, ButtonConfig> Configs = new();

    public ButtonBar(ButtonBarMode buttonBarMode)
    {
        this.ButtonBarMode = buttonBarMode;
    }
}
