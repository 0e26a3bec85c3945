/*
 * Declares an empty, sealed marker attribute for types, usable once per type and not inherited.
 */
namespace Microsoft.CodeAnalysis
{
	using System;

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
	sealed class EmbeddedAttribute : Attribute
	{
	}

}
