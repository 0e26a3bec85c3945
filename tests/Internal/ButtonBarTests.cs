/*
 * Checks ButtonConfig, which turns one hexadecimal config string into flags and ARGB channels and
 * writes it back. Also checks how ButtonBar combines and compares bars keyed by ButtonKind.
 */
using Sig.DeviceAPI;
using Sig.DeviceAPI.Internal;
using Xunit;

namespace Sig.Tests.Internal
{
    public class ButtonBarTests
    {
        /// <summary>
        /// Builds a bar of the given mode, keyed by each config's Kind; a later config of the same
        /// kind replaces an earlier one.
        /// </summary>
        private static ButtonBar Bar(ButtonBarMode mode, params ButtonConfig[] configs)
        {
            var bar = new ButtonBar(mode);
            foreach (var c in configs) bar.Configs[c.Kind] = c;
            return bar;
        }

        [Fact]
        public void Config_string_gives_flags_and_argb_and_is_written_back_alike()
        {
            // Flags 03 mean enabled and visible. After them come alpha ff and then 10 20 30, which
            // are read as B, G and R in that order.
            var config = new ButtonConfig("so.pad.mode.0.button.ok.config", "03000000ff102030", ButtonKind.Ok);
            Assert.True(config.Enabled && config.Visible);
            Assert.Equal((0xff, 0x30, 0x20, 0x10), (config.A, config.R, config.G, config.B));
            Assert.Equal("03000000ff102030", config.ConfigString);

            config.Visible = false;
            // Clearing Visible clears only the low flag bit, so 03 becomes 02 and the colour part
            // is unchanged.
            Assert.Equal("02000000ff102030", config.ConfigString);
            // A string too short to hold flags and colour is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ButtonConfig("v", "0300", ButtonKind.Ok));
        }

        [Fact]
        public void Merge_overrides_kinds_and_diff_keeps_only_changes()
        {
            var standard = Bar(ButtonBarMode.Signature, new ButtonConfig("ok", "03000000ff000000", ButtonKind.Ok),
                new ButtonConfig("cancel", "03000000ff000000", ButtonKind.Cancel));
            var user = Bar(ButtonBarMode.DocSign, new ButtonConfig("ok", "01000000ff0000ff", ButtonKind.Ok),
                new ButtonConfig("repeat", "03000000ff000000", ButtonKind.Repeat));

            // The merged bar keeps the receiver's mode and key order, and appends Repeat, which
            // only the argument has.
            var merged = standard.Merge(user);
            Assert.Equal(ButtonBarMode.Signature, merged.ButtonBarMode);
            Assert.Equal(new[] { ButtonKind.Ok, ButtonKind.Cancel, ButtonKind.Repeat }, merged.Configs.Keys.ToArray());
            // For a kind both bars hold, the argument's config wins.
            Assert.Equal("01000000ff0000ff", merged.Configs[ButtonKind.Ok].ConfigString);
            // The receiver's own Ok entry is not changed by the merge.
            Assert.Equal("03000000ff000000", standard.Configs[ButtonKind.Ok].ConfigString);

            // Diff keeps only kinds whose string changed. Cancel is equal, and Repeat, absent from
            // standard, is left out.
            Assert.Equal(new[] { ButtonKind.Ok }, standard.Diff(merged).Configs.Keys.ToArray());
            // UnionDiff also keeps kinds found only in the argument.
            Assert.Equal(new[] { ButtonKind.Ok, ButtonKind.Repeat }, standard.UnionDiff(merged).Configs.Keys.ToArray());
        }
    }
}
