/*
 * Tablet device known only by name; Of refuses a null, empty or whitespace name with None.
 */
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom
{
	internal class TabletDevice : Device
	{
		internal readonly string           name;

		TabletDevice(string name) => this.name = name;

		internal static Option<TabletDevice> Of(string name) => 
			string.IsNullOrWhiteSpace(name)? None : 
			                           Some(new TabletDevice(name));
	}
}
