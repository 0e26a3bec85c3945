/*
 * Static tables that relate device filter kinds to the vendor and product IDs they match, sort
 * PriraVo products into gray and color screen groups, and give readable vendor and product names.
 * GetVendorIDs and GetProductIDs pick a table by asking IsPriraVoFilter and IsTopazFilter. The
 * generic dkPriraVo filter takes the union of the gray and color lists instead of a single table
 * entry. Each method builds a fresh list or map on every call, so no state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using LanguageExt;

using static LanguageExt.Prelude;

using Sig.CustomExtensions;
using Sig.DeviceAPI;

namespace Sig.Driver
{
	static class VendorProductIDs
	{
		/// <summary>
		/// Only PriraVo filters have product IDs; Topaz and unknown filters give an empty list, so
		/// no product restriction is built from them.
		/// </summary>
		internal static ImmutableList<int> GetProductIDs(FilterDeviceKind deviceFilter)
		{
			// Example: dkTopaz returns an empty list here while GetVendorIDs gives the Topaz
			// vendor, so Topaz is matched by vendor alone.
			if (!IsPriraVoFilter(deviceFilter))
			{
				return ImmutableList<int>.Empty;
			}

			// dkNaturaSignV3 gives [naturaSign_Standard_2]; dkPriraVo gives all fifteen gray and
			// color product IDs.
			return FilterPriraVoProductIDs(deviceFilter);
		}


		internal static bool IsPriraVoGrayScreenPad(int productId)
		{
			// Any int is accepted by the cast; a value not in the gray list simply gives false.
			return IsPriraVoGrayScreenPad((ProductID) productId);
		}


		internal static bool IsPriraVoGrayScreenPad(ProductID priraVoProductID)
		{
			return PriraVoGrayScreenPads().Contains(priraVoProductID);
		}


		internal static bool IsPriraVoColorScreenPad(int productId)
		{
			return IsPriraVoColorScreenPad((ProductID) productId);
		}


		/// <summary>
		/// A product in neither screen list gives false here and in the gray check.
		/// </summary>
		internal static bool IsPriraVoColorScreenPad(ProductID priraVoProductID)
		{
			return PriraVoColorScreenPads().Contains(priraVoProductID);
		}


		/// <summary>
		/// Topaz gets its own vendor list; any other filter that is not a PriraVo filter gives an
		/// empty list.
		/// </summary>
		internal static ImmutableList<VendorID> GetVendorIDs(FilterDeviceKind deviceFilter)
		{
			if (IsPriraVoFilter(deviceFilter))
			{
				// Every PriraVo filter, specific or generic, returns the same three vendor IDs;
				// only the product list tells the filters apart.
				return PriraVoVendorIDs.ToImmutableList();
			}

			if (IsTopazFilter(deviceFilter))
			{
				return TopazVendorIDs.ToImmutableList();
			}

			// Filters that are neither PriraVo nor Topaz get empty vendor and product lists.
			return ImmutableList<VendorID>.Empty;
		}


		/// <summary>
		/// Every filter here must also count in GetVendorIDs and, except dkPriraVo, have an entry
		/// in MapPriraVoDeviceFilterToProductID, or the filter matches no products.
		/// </summary>
		static ImmutableList<FilterDeviceKind> AllPriraVoFilters()
		{
			// Twenty entries. ImmutableList.Contains checks them one by one, so each
			// IsPriraVoFilter call builds and scans this list.
			return ImmutableList
				.Create
				(
					FilterDeviceKind.dkPriraVo,
					FilterDeviceKind.dkNaturaSignV1,
					FilterDeviceKind.dkNaturaSignV3,
					FilterDeviceKind.dkNaturaSignColour,
					FilterDeviceKind.dkNaturaSignColourM,
					FilterDeviceKind.dkNaturaSignColourM2,
					FilterDeviceKind.dkNaturaSignMobile,
					FilterDeviceKind.dkNaturaSignFlawless,
					FilterDeviceKind.dkNaturaSignComfort,
					FilterDeviceKind.dkNaturaSignClassic,
					FilterDeviceKind.dkNaturaSignBiometric,
					FilterDeviceKind.dkNaturaSignMobile15,
					FilterDeviceKind.dkNaturaSignColorPad2,
					FilterDeviceKind.dkNaturaSignUniversal,
					FilterDeviceKind.dkNaturaSignBrilliance,
					FilterDeviceKind.dkDuraSignBiometric,
					FilterDeviceKind.dkNaturaSignColourBiometric,
					FilterDeviceKind.dkNaturaSignMobileBiometric,
					FilterDeviceKind.dkDuraSignGen13Standard,
					FilterDeviceKind.dkDuraSignGen13Biometric
				);
		}


		/// <summary>
		/// Used by both GetVendorIDs and GetProductIDs, so adding a filter to AllPriraVoFilters
		/// changes both results at once.
		/// </summary>
		static bool IsPriraVoFilter(FilterDeviceKind deviceFilter)
		{
			var priraVoFilters = AllPriraVoFilters();
			var isPriraVoFilter = priraVoFilters.Contains(deviceFilter);

			return isPriraVoFilter;
		}


		static bool IsTopazFilter(FilterDeviceKind deviceFilter)
		{
			return (FilterDeviceKind.dkTopaz==deviceFilter);
		}


		/// <summary>
		/// Gray and color lists together make up AllPriraVoProductIDs, which is used for the
		/// generic dkPriraVo filter; a product missing from both is never matched by that filter.
		/// </summary>
		static ImmutableList<ProductID> PriraVoGrayScreenPads()
		{
			// No product appears in both this and the color list, so a pad is at most one of gray
			// or color.
			return ImmutableList.Create
			(
				ProductID.naturaSign_Standard_1,
				ProductID.naturaSign_Standard_2,
				ProductID.naturaSign_Mobile,
				ProductID.naturaSign_Biometric_4_5,
				ProductID.naturaSign_Comfort,
				ProductID.naturaSign_Flawless,
				ProductID.naturaSign_Classic,
				ProductID.naturaSign_Biometric_4_0
			);
		}


		static ImmutableList<ProductID> PriraVoColorScreenPads()
		{
			// Seven products; IsPriraVoColorScreenPad checks membership here by product ID only.
			return ImmutableList.Create
			(
				ProductID.naturaSign_Colour,
				ProductID.naturaSign_Biometric_5_6,
				ProductID.duraSign_Universal,
				ProductID.duraSign_Brilliance,
				ProductID.duraSign_Biometric_5_0,
				ProductID.duraSign_10_0,
				ProductID.duraSign_Biometric_10_0
			);
		}


		static ImmutableList<int> FilterPriraVoProductIDs(FilterDeviceKind deviceFilter)
		{
			// The generic filter takes every known PriraVo product instead of one entry from the
			// table.
			if (FilterDeviceKind.dkPriraVo==deviceFilter)
			{
				// Each ProductID is cast to int, matching the int list that the specific filters
				// also produce.
				return AllPriraVoProductIDs()
					.Cast<int>()
					.ToImmutableList();
			}

			// Dictionary keys are unique, so this yields one ID for a mapped filter and an empty
			// list for an unmapped one. dkNaturaSignColourM, for example, gives
			// [naturaSign_Colour].
			return MapPriraVoDeviceFilterToProductID()
				.Where(x => deviceFilter==x.Key)
				.Select(x => x.Value)
				.Cast<int>()
				.ToImmutableList();
		}


		/// <summary>
		/// Concatenation keeps gray entries first, so dkPriraVo's list starts with
		/// naturaSign_Standard_1.
		/// </summary>
		static ImmutableList<ProductID> AllPriraVoProductIDs()
		{
			return PriraVoGrayScreenPads()
				.Concat(PriraVoColorScreenPads())
				.ToImmutableList();                     
		}


		static IDictionary<FilterDeviceKind, ProductID> MapPriraVoDeviceFilterToProductID()
		{
			// Several filters share a product: Colour, ColourM, ColourM2, Mobile15 and ColorPad2
			// all map to naturaSign_Colour, and two biometric filters map to
			// naturaSign_Biometric_5_6. naturaSign_Biometric_4_0 is no filter's target, so only
			// dkPriraVo matches it. The collection initializer throws on a repeated key.
			var idTable = new Dictionary<FilterDeviceKind, ProductID>
			{
				{ FilterDeviceKind.dkNaturaSignV1, ProductID.naturaSign_Standard_1 },
				{ FilterDeviceKind.dkNaturaSignV3, ProductID.naturaSign_Standard_2 },
				{ FilterDeviceKind.dkNaturaSignColour, ProductID.naturaSign_Colour },
				{ FilterDeviceKind.dkNaturaSignColourM, ProductID.naturaSign_Colour },
				{ FilterDeviceKind.dkNaturaSignColourM2, ProductID.naturaSign_Colour },
				{ FilterDeviceKind.dkNaturaSignMobile, ProductID.naturaSign_Mobile },
				{ FilterDeviceKind.dkNaturaSignFlawless, ProductID.naturaSign_Flawless },
				{ FilterDeviceKind.dkNaturaSignComfort, ProductID.naturaSign_Comfort },
				{ FilterDeviceKind.dkNaturaSignClassic, ProductID.naturaSign_Classic },
				{ FilterDeviceKind.dkNaturaSignBiometric, ProductID.naturaSign_Biometric_5_6 },
				{ FilterDeviceKind.dkNaturaSignMobile15, ProductID.naturaSign_Colour },
				{ FilterDeviceKind.dkNaturaSignColorPad2, ProductID.naturaSign_Colour },
				{ FilterDeviceKind.dkNaturaSignUniversal, ProductID.duraSign_Universal },
				{ FilterDeviceKind.dkNaturaSignBrilliance, ProductID.duraSign_Brilliance },
				{ FilterDeviceKind.dkDuraSignBiometric, ProductID.duraSign_Biometric_5_0 },
				{ FilterDeviceKind.dkNaturaSignColourBiometric, ProductID.naturaSign_Biometric_5_6 },
				{ FilterDeviceKind.dkNaturaSignMobileBiometric, ProductID.naturaSign_Biometric_4_5 },
				{ FilterDeviceKind.dkDuraSignGen13Standard, ProductID.duraSign_10_0 },
				{ FilterDeviceKind.dkDuraSignGen13Biometric, ProductID.duraSign_Biometric_10_0 }
			};

			return idTable;
		}


		/// <summary>
		/// Read only by GetVendorIDs, which copies each array into a new immutable list, so callers
		/// cannot alter these arrays.
		/// </summary>
		static readonly VendorID[] PriraVoVendorIDs = new VendorID[] { VendorID.PriraVo, VendorID.PriraVoAsWell, VendorID.PriraVoInternational };
		static readonly VendorID[] TopazVendorIDs = new VendorID[] { VendorID.Topaz };


		/// <summary>
		/// Covers thirteen products; naturaSign_Biometric_4_5 and naturaSign_Biometric_5_6 have no
		/// entry, so a lookup for them finds nothing. A new map is built on every get.
		/// </summary>
		internal static Map<ProductID, string> MapPriraVoProductIDToDriverCertProductName
		{
			get
			{
				return Map<ProductID, string>
				(
					(ProductID.naturaSign_Standard_1          , "NaturaSign V1"           ),
					(ProductID.naturaSign_Standard_2          , "NaturaSign V3"           ),
					(ProductID.naturaSign_Colour              , "NaturaSign Colour"       ),
					(ProductID.naturaSign_Mobile              , "NaturaSign Mobile"       ),
					(ProductID.naturaSign_Comfort             , "NaturaSign Comfort"      ),
					(ProductID.naturaSign_Flawless            , "NaturaSign Flawless"     ),
					(ProductID.naturaSign_Classic             , "NaturaSign Classic"      ),
					(ProductID.naturaSign_Biometric_4_0       , "NaturaSign Biometric 4.0"),
					(ProductID.duraSign_Universal             , "DuraSign Universal"      ),
					(ProductID.duraSign_Brilliance            , "DuraSign Brilliance"     ),
					(ProductID.duraSign_Biometric_5_0         , "DuraSign Biometric"      ),
					(ProductID.duraSign_10_0                  , "DuraSign 10.0"           ),
					(ProductID.duraSign_Biometric_10_0        , "DuraSign Biometric 10.0" )
				);
			}
		}


		/// <summary>
		/// PriraVoInternational has no vendor name here, so NiceVendorName is None for it and
		/// Description falls back to FailureCode.String.
		/// </summary>
		internal static Map<VendorID, string> MapVendorIDToVendorName()
		{
			// Keyed by vendor ID alone, so both PriraVo and PriraVoAsWell read as PriraVo GmbH.
			// Xyzmo has a name here but no filter in GetVendorIDs.
			return
			Map<VendorID, string>
			(
				(VendorID.PriraVo              , "PriraVo GmbH"),
				(VendorID.PriraVoAsWell        , "PriraVo GmbH"),
				(VendorID.Topaz                 , "Topaz, Inc."),
				(VendorID.Xyzmo                 , "XYZMO")
			);
		}


		/// <summary>
		/// Topaz has no product table, so NiceProductName is None for Topaz pads; both PriraVo
		/// vendor IDs share one table.
		/// </summary>
		internal static Map<VendorID, Map<ProductID, string>> MapProductIDToProductName()
		{
			// PriraVoProductNames is built twice, once per PriraVo vendor key, on every call.
			return
			Map<VendorID, Map<ProductID, string>>
			(
				(VendorID.PriraVo              , PriraVoProductNames ()),
				(VendorID.PriraVoAsWell        , PriraVoProductNames ()),
				(VendorID.PriraVoInternational , PriraVoInternationalProductNames ()),
				(VendorID.Xyzmo                 , XyzmoProductNames ())
			);
		}


		internal static Map<ProductID, string> PriraVoProductNames()
		{
			// Covers all fifteen gray and color products, so a PriraVo or PriraVoAsWell pad in
			// either list always gets a product name.
			return
			Map<ProductID, string>
			(
				(ProductID.naturaSign_Standard_1           , "Standard Pad"                 ),
				(ProductID.naturaSign_Standard_2           , "Standard Pad 2"               ),
				(ProductID.naturaSign_Colour               , "naturaSign Pad ColourPad"     ),
				(ProductID.naturaSign_Biometric_5_6        , "naturaSign Pad Biometric 5.6" ),
				(ProductID.naturaSign_Mobile               , "naturaSign Pad Mobile"        ),
				(ProductID.naturaSign_Biometric_4_5        , "Pad Biometric 4.5"            ),
				(ProductID.naturaSign_Comfort              , "naturaSign Pad Comfort"       ),
				(ProductID.naturaSign_Flawless             , "Pad Flawless"                 ),
				(ProductID.duraSign_Universal              , "naturaSign Pad Classic"       ),
				(ProductID.naturaSign_Classic              , "naturaSign Pad Classic"       ),
				(ProductID.naturaSign_Biometric_4_0        , "naturaSign Pad Biometric 4.0" ),
				(ProductID.duraSign_Brilliance             , "duraSign Pad Brilliance"      ),
				(ProductID.duraSign_Biometric_5_0          , "duraSign Pad Biometric 5.0"   ),
				(ProductID.duraSign_10_0                   , "duraSign 10.0"                ),
				(ProductID.duraSign_Biometric_10_0         , "duraSign Pad Biometric 10.0"  )
			);
		}


		internal static Map<ProductID, string> PriraVoInternationalProductNames()
		{
			// Twelve entries. naturaSign_Standard_1, naturaSign_Standard_2 and naturaSign_Classic
			// are missing, so those pads under PriraVoInternational get no product name.
			return
			Map<ProductID, string>
			(
				(ProductID.naturaSign_Colour               , "Pad POS"                     ),
				(ProductID.naturaSign_Biometric_5_6        , " Pad Biometric US 5.6"       ),
				(ProductID.naturaSign_Mobile               , "Pad Economy"                 ),
				(ProductID.naturaSign_Biometric_4_5        , "Pad Biometric US 4.5"        ),
				(ProductID.naturaSign_Comfort              , "Pad Business"                ),
				(ProductID.naturaSign_Flawless             , "Pad Executive"               ),
				(ProductID.duraSign_Universal              , "Pad Light"                   ),
				(ProductID.naturaSign_Biometric_4_0        , "Pad Biometric US 4.0"        ),
				(ProductID.duraSign_Brilliance             , "Pad Biometric US 5.0"        ),
				(ProductID.duraSign_Biometric_5_0          , "Pad Vivid US"                ),
				(ProductID.duraSign_10_0                   , "duraSign Pad US 10.0"        ),
				(ProductID.duraSign_Biometric_10_0           , " duraSign Pad Biometric US 10.0" )
			);
		}


		internal static Map<ProductID, string> XyzmoProductNames()
		{
			// Only naturaSign_Colour has a name under Xyzmo; any other Xyzmo product gives None.
			return
			Map<ProductID, string>
			(
				(ProductID.naturaSign_Colour               , "SIGNificant Color Pad 6"      )
			);
		}
	}
}
