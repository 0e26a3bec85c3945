using LanguageExt;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using Sig.DeviceCom.ContinuousScroll;

namespace Sig.DeviceAPI.Internal.Pad;

internal static partial class ContinuousScrollEx {
	/// <summary>
	/// Mode 0x0F with the tile layout; waits until the pad shows the mode.
	/// </summary>
	internal static Error SetMode(this Device device, ushort tileWidth, ushort tileHeight, ushort startTile, ushort pages, ushort offset, ushort tiles, string buttonText) =>
		Command.Of(new TPadCommandChangeModeCSMode {
				Command = (byte)TPadCommand.ChangeMode, Mode = 0x0F, TileWidth = tileWidth, TileHeight = tileHeight, StartTileNo = startTile,
				TotalNoOfpages = pages, TileOffset = offset, TotalNoOfTiles = tiles, ButtonString = buttonText.ToAsciiMax20()
			})
			.Bind(c => HidCommander.SendAndWaitForResponseAndMode(device, c))
			.Map(r => (Error)r.CmdParam)
			.IfNone(Error.GENERAL_FAILURE);

	internal static Error SetTileNumber(Device device, ushort tile, ushort offset, ushort maxTile) =>
		HidCommander.SendAndGetError(device, new CSSetTile { Command = (byte)TPadCommand.ContinuousScroll, TileNo = tile, offset = offset, TotalNoOfTiles = maxTile });

	/// <summary>
	/// The continuous scroll mode state (requested tile, button), read over the whole reply.
	/// </summary>
	internal static Option<CSModeState> GetContinuousScrollStatus(Device device) =>
		HidCommander.Query<TPadDefaultCommand, CSModeState>(device, new TPadDefaultCommand { Command = (byte)TPadCommand.GetModeState, Parameter = 0x0F })
			.Filter(s => s.Result == RETVAL.SUCCESS);
}
