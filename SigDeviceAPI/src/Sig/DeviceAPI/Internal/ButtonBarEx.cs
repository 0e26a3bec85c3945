using System;
using System.Linq;
using LanguageExt;
using Sig.DeviceCom;

using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

static class ButtonBarEx
{
    /// <summary>
    /// Copies each config before storing it, so the result shares no config objects with its
    /// source. A later config of the same kind overwrites an earlier one.
    /// </summary>
    static Func<ButtonBar, ButtonConfig, ButtonBar> addOrUpdate() =>
        (ButtonBar b, ButtonConfig c) =>
        {
            b.Configs[c.Kind] = c.Copy();

            return b;
        };

    internal static ButtonBar Copy(this ButtonBar bar) => 
        bar.Configs.Values.Fold(new ButtonBar(bar.ButtonBarMode), addOrUpdate());

    /// <summary>
    /// Configs from the other bar override the same kinds in a copy of this bar; the bar mode comes
    /// from this bar, and neither input is changed.
    /// </summary>
    internal static ButtonBar Merge(this ButtonBar bar, ButtonBar other) =>
        other.Configs.Values.Fold(bar.Copy(), addOrUpdate());

    /// <summary>
    /// Compares every field the diff depends on; a new field on ButtonConfig must be added here, or
    /// changes to it will be missed.
    /// </summary>
    static bool Equal(ButtonConfig a, ButtonConfig b) =>
        (a.Kind == b.Kind) &&
        (a.Enabled == b.Enabled) &&
        (a.Visible == b.Visible) &&
        (a.A == b.A) &&
        (a.R == b.R) &&
        (a.G == b.G) &&
        (a.B == b.B);
        

    /// <summary>
    /// Keeps the old bar's mode. A kind present in both bars is kept only if it changed; a kind
    /// only in the new bar is kept only when unionDiff is set. Kinds that exist only in the old bar
    /// never appear in the result.
    /// </summary>
    static ButtonBar Diff(this ButtonBar oldBar, ButtonBar newBar, bool unionDiff)
    {
        var oldConfigs = oldBar.Configs.ToHashMap();

        Func<ButtonKind, Option<ButtonConfig>> findOld = kind => oldConfigs.Find(kind);

        return newBar.Configs.Values.Fold(new ButtonBar(oldBar.ButtonBarMode), (bar, c) =>
        {
            Option<ButtonConfig> diff = findOld(c.Kind).BiBind(x => Equal(x, c) ? None : Some(c), () => unionDiff ? Some(c) : None);
            diff.Do(x => bar.Configs[x.Kind] = x.Copy());

            return bar;
        });
    }

    /// If a ButtonConfig has the same value in both bars, its value would be set to default (undefined).
    internal static ButtonBar Diff(this ButtonBar oldBar, ButtonBar newBar) => Diff(oldBar, newBar, false);

    /// If a ButtonConfig has the same value in both bars, its value would be inherited from the new bar.
    internal static ButtonBar UnionDiff(this ButtonBar oldBar, ButtonBar newBar) => Diff(oldBar, newBar, true);
}
