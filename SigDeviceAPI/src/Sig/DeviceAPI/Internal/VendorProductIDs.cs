using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal
{
    
    /// <summary>
    /// Vendor and product ids
    /// </summary>
    internal static class VendorProductIDs {

        /// <summary>
        /// Get product ids. If <paramref name="deviceFilter"/> is omitted all product ids (based on their vendor id) are returned.
        /// </summary>
        /// <param name="deviceFilter">filter for product identifiers</param>
        /// <returns>product ids filtered by <paramref name="deviceFilter"/></returns>
        internal static Seq<int> GetProductIds(FilterDeviceKind deviceFilter) {
            // Only PriraVo filters yield product ids; a Topaz filter or any other kind gives an
            // empty sequence here, even though GetVendorIds does return vendor ids for Topaz.
            if (!IsPriraVoFilter(deviceFilter)) {
                return Seq<int>();
            }
            
            // Each PriraVo filter maps to at most one product id, except dkPriraVo, which
            // returns every PriraVo product id.
            return FilterPriraVoProductIDs(deviceFilter);
        }

        /// <summary>
        /// The int is cast to ProductId without a range check, so an unknown id simply gives false.
        /// </summary>
        internal static bool IsPriraVoGrayScreenPad(int  productId) {
            return IsPriraVoGrayScreenPad((ProductId) productId);
        }

        /// <summary>
        /// The duraSign mobile pads are in neither the gray nor the color list, so both checks
        /// return false for them.
        /// </summary>
        internal static bool IsPriraVoGrayScreenPad(ProductId stepOverProductID) {
            return PriraVoGrayScreenPads().Contains(stepOverProductID);
        }
        
        internal static bool IsPriraVoColorScreenPad(int  productId) {
            return IsPriraVoColorScreenPad((ProductId) productId);
        }

        internal static bool IsPriraVoColorScreenPad(ProductId stepOverProductID) {
            return PriraVoColorScreenPads().Contains(stepOverProductID);
        }
        
        /// <summary>
        /// Many PriraVo devices are identical but using different vendor ids because of secure/unsecure encrypt. This function evaluates for a given filter
        /// with FilterDeviceKind to corresponsing vendor ID.
        /// </summary>
        /// <param name="deviceFilter">The filter to be evaluated</param>
        /// <returns>a sequence of vendor ID corresponding to the device kind filter</returns>
        internal static Seq<VendorId> GetVendorIds(FilterDeviceKind deviceFilter) {
            // PriraVo filters are checked first, so any filter that matched both would return
            // PriraVo vendors.
            if (IsPriraVoFilter(deviceFilter)) {
                return PriraVoVendorIDs.ToSeq();
            }
            if (IsTopazFilter(deviceFilter)) {
                return TopazVendorIDs.ToSeq();
            }
            // Any filter that is neither PriraVo nor Topaz gets an empty sequence, not an error.
            return Seq<VendorId>();
        }

        /// <summary>
        /// The list is rebuilt on every call. A new PriraVo filter kind must be added here, or
        /// GetProductIds and GetVendorIds will treat it as unknown and return empty.
        /// </summary>
        static ImmutableList<FilterDeviceKind> AllPriraVoFilters() {
            return ImmutableList.Create(FilterDeviceKind.dkPriraVo, FilterDeviceKind.dkNaturaSignV1,
                FilterDeviceKind.dkNaturaSignV3, FilterDeviceKind.dkNaturaSignColour,
                FilterDeviceKind.dkNaturaSignColourM, FilterDeviceKind.dkNaturaSignColourM2,
                FilterDeviceKind.dkNaturaSignMobile, FilterDeviceKind.dkNaturaSignFlawless,
                FilterDeviceKind.dkNaturaSignComfort, FilterDeviceKind.dkNaturaSignClassic,
                FilterDeviceKind.dkNaturaSignBiometric, FilterDeviceKind.dkNaturaSignColorPad2,
                FilterDeviceKind.dkNaturaSignUniversal, FilterDeviceKind.dkNaturaSignBrilliance,
                FilterDeviceKind.dkDuraSignBiometric, FilterDeviceKind.dkNaturaSignColourBiometric,
                FilterDeviceKind.dkNaturaSignMobileBiometric, FilterDeviceKind.dkDuraSignGen13Standard,
                FilterDeviceKind.dkDuraSignGen13Biometric, FilterDeviceKind.dkDuraSignGen15Standard,
                FilterDeviceKind.dkDuraSignGen15Biometric);
        }

        static bool IsPriraVoFilter(FilterDeviceKind deviceFilter) {
            return AllPriraVoFilters().Contains(deviceFilter);
        }

        static bool IsTopazFilter(FilterDeviceKind deviceFilter) {
            return FilterDeviceKind.dkTopaz == deviceFilter;
        }
        
        /// <summary>
        /// Membership in this list decides IsPriraVoGrayScreenPad. It is also the first block in
        /// AllPriraVoProductIDs.
        /// </summary>
        static ImmutableList<ProductId> PriraVoGrayScreenPads() {
            return ImmutableList.Create(ProductId.naturaSign_Standard_1,
                ProductId.naturaSign_Standard_2, ProductId.naturaSign_Mobile,
                ProductId.naturaSign_Biometric_4_5, ProductId.naturaSign_Comfort,
                ProductId.naturaSign_Flawless, ProductId.naturaSign_Classic,
                ProductId.naturaSign_Biometric_4_0);
        }
        
        /// <summary>
        /// Membership in this list decides IsPriraVoColorScreenPad. It is also the second block in
        /// AllPriraVoProductIDs.
        /// </summary>
        static ImmutableList<ProductId> PriraVoColorScreenPads() {
            return ImmutableList.Create(ProductId.naturaSign_Colour, ProductId.naturaSign_Biometric_5_6,
                ProductId.duraSign_Universal, ProductId.duraSign_Brilliance, ProductId.duraSign_Biometric_5_0,
                ProductId.duraSign_10_0, ProductId.duraSign_Biometric_10_0);
        }

        static ImmutableList<ProductId> PriraVoDuraSignMobilePad() {
            return ImmutableList.Create(ProductId.duraSign_Mobile, ProductId.duraSign_Mobile_Biometric);
        }

        /// <summary>
        /// Product ids are integers, so they are used instead of the enums on \FilterDeviceKind\ 
        /// </summary>
        /// <param name="deviceFilter">the filter for product ids</param>
        /// <returns>the corresponding product ids to the device filter</returns>
        static Seq<int> FilterPriraVoProductIDs(FilterDeviceKind deviceFilter) {
            // A PriraVo filter with no entry in the map, such as dkPriraVo itself, would give an
            // empty sequence if it reached the Where branch.
            if (FilterDeviceKind.dkPriraVo != deviceFilter) {
                // The dictionary has unique keys, so this yields zero or one id. Several filters
                // share naturaSign_Colour, so different filters can return the same id.
                return MapPriraVoDeviceFilterToProductID()
                    .Where(x => deviceFilter == x.Key)
                    .Select(x => x.Value)
                    .Cast<int>().ToSeq();
            }
            // if there is no device kind specified, default to ALL
            return AllPriraVoProductIDs().Cast<int>().ToSeq();
        }

        /// <summary>
        /// List of product ids for PriraVo devices.
        /// Order is:
        /// 1. gray scale devices
        /// 2. color devices (incl. naturaSign colourPad - previously biometric)
        /// 3. duraSign mobile devices.
        /// </summary>
        /// <returns>all product ids for PriraVo Pads</returns>
        static Seq<ProductId> AllPriraVoProductIDs() {
            // The order of the concatenation is the order of the result.
            // naturaSign_Colour_OldNotSold is in none of the lists, so dkPriraVo never returns
            // it.
            return PriraVoGrayScreenPads()
                .Concat(PriraVoColorScreenPads())
                .Concat(PriraVoDuraSignMobilePad())
                .ToSeq();
        }

        /// <summary>
        /// Map of Stepover device kind to product id
        /// </summary>
        /// <returns>a mapping to map device kind filter to product id</returns>
        static IDictionary<FilterDeviceKind, ProductId> MapPriraVoDeviceFilterToProductID() {
            // A new dictionary is built on every call. Adding the same key twice would throw
            // ArgumentException when it is initialised.
            return new Dictionary<FilterDeviceKind, ProductId>() {
                {
                    FilterDeviceKind.dkNaturaSignV1, ProductId.naturaSign_Standard_1
                }, {
                    FilterDeviceKind.dkNaturaSignV3, ProductId.naturaSign_Standard_2
                }, {
                    FilterDeviceKind.dkNaturaSignColour, ProductId.naturaSign_Colour
                }, {
                    FilterDeviceKind.dkNaturaSignColourM, ProductId.naturaSign_Colour
                }, {
                    FilterDeviceKind.dkNaturaSignColourM2, ProductId.naturaSign_Colour
                }, {
                    FilterDeviceKind.dkNaturaSignMobile, ProductId.naturaSign_Mobile
                }, {
                    FilterDeviceKind.dkNaturaSignFlawless, ProductId.naturaSign_Flawless
                }, {
                    FilterDeviceKind.dkNaturaSignComfort, ProductId.naturaSign_Comfort
                }, {
                    FilterDeviceKind.dkNaturaSignClassic, ProductId.naturaSign_Classic
                }, {
                    FilterDeviceKind.dkNaturaSignBiometric, ProductId.naturaSign_Biometric_5_6
                }, {
                    FilterDeviceKind.dkDuraSignGen15Standard, ProductId.naturaSign_Colour
                }, {
                    FilterDeviceKind.dkDuraSignGen15Biometric, ProductId.naturaSign_Colour
                }, {
                    FilterDeviceKind.dkNaturaSignColorPad2, ProductId.naturaSign_Colour
                }, {
                    FilterDeviceKind.dkNaturaSignUniversal, ProductId.duraSign_Universal
                }, {
                    FilterDeviceKind.dkNaturaSignBrilliance, ProductId.duraSign_Brilliance
                }, {
                    FilterDeviceKind.dkDuraSignBiometric, ProductId.duraSign_Biometric_5_0
                }, {
                    FilterDeviceKind.dkNaturaSignColourBiometric, ProductId.naturaSign_Biometric_5_6
                }, {
                    FilterDeviceKind.dkNaturaSignMobileBiometric, ProductId.naturaSign_Biometric_4_5
                }, {
                    FilterDeviceKind.dkDuraSignGen13Standard, ProductId.duraSign_10_0
                }, {
                    FilterDeviceKind.dkDuraSignGen13Biometric, ProductId.duraSign_Biometric_10_0
                }
            };
        }
        
        /// <summary>
        /// Several product ids share one driver name, e.g. Standard_2, Classic and Biometric_4_0
        /// all give "NaturaSign V3". Lookups for ids not listed find nothing.
        /// </summary>
        static internal Map<ProductId, string> MapPriraVoProductIDToDriverCertProductName() {
            //product names for the inf-files
            return Map(
                (ProductId.naturaSign_Standard_1, "NaturaSign V1"),
                (ProductId.naturaSign_Standard_2, "NaturaSign V3"),
                (ProductId.naturaSign_Classic, "NaturaSign V3"),
                (ProductId.naturaSign_Biometric_4_0, "NaturaSign V3"),
                (ProductId.naturaSign_Colour_OldNotSold, "NaturaSign Colour"),
                (ProductId.naturaSign_Colour, "NaturaSign Colour"),
                (ProductId.naturaSign_Biometric_5_6, "NaturaSign Colour"),
                (ProductId.naturaSign_Mobile, "NaturaSign Mobile"),
                (ProductId.naturaSign_Biometric_4_5, "NaturaSign Mobile"),
                (ProductId.naturaSign_Comfort, "NaturaSign Comfort"),
                (ProductId.naturaSign_Flawless, "NaturaSign Flawless"),
                (ProductId.duraSign_Universal, "DuraSign Universal"),
                (ProductId.duraSign_Brilliance, "DuraSign Brilliance"),
                (ProductId.duraSign_Biometric_5_0, "DuraSign Biometric"),
                (ProductId.duraSign_10_0, "DuraSign 10.0"),
                (ProductId.duraSign_Biometric_10_0, "DuraSign Biometric 10.0"),
                (ProductId.duraSign_Mobile, "DuraSign Pad 4.3"),
                (ProductId.duraSign_Mobile_Biometric, "DuraSign Pad Biometric 4.3")
            );
        }

        /// <summary>
        /// These are all vendor ids returned for a PriraVo filter, so the same pad is found under
        /// any of them.
        /// </summary>
        static readonly VendorId[] PriraVoVendorIDs = {
            VendorId.PriraVo, VendorId.PriraVoOldUnEncryptedPad,
            VendorId.PriraVoInternational,
        };

        static readonly VendorId[] TopazVendorIDs = {VendorId.Topaz};
        

        /// <summary>
        /// Map of Stepover product id to its name
        /// </summary>
        /// <returns>a mapping from product id to its name</returns>
        static internal Map<ProductId, string> PriraVoProductNames() {
            // The names are kept exactly as written, including a case that differs between
            // entries. duraSign_Universal and naturaSign_Classic share one name.
            return Map(
                (ProductId.naturaSign_Standard_1, "Standard Pad"),
                (ProductId.naturaSign_Standard_2, "Standard Pad 2"),
                (ProductId.naturaSign_Colour, "naturaSign Pad ColourPad"),
                (ProductId.naturaSign_Biometric_5_6, "naturaSign Pad Biometric 5.6"),
                (ProductId.naturaSign_Mobile, "naturaSign Pad Mobile"),
                (ProductId.naturaSign_Biometric_4_5, "Pad Biometric 4.5"),
                (ProductId.naturaSign_Comfort, "naturaSign Pad Comfort"),
                (ProductId.naturaSign_Flawless, "Pad Flawless"),
                (ProductId.duraSign_Universal, "naturaSign Pad Classic"),
                (ProductId.naturaSign_Classic, "naturaSign Pad Classic"),
                (ProductId.naturaSign_Biometric_4_0, "naturaSign Pad Biometric 4.0"),
                (ProductId.duraSign_Brilliance, "duraSign Pad Brilliance"),
                (ProductId.duraSign_Biometric_5_0, "duraSign Pad Biometric 5.0"),
                (ProductId.duraSign_10_0, "duraSign 10.0"),
                (ProductId.duraSign_Biometric_10_0, "duraSign Pad Biometric 10.0"),
                (ProductId.duraSign_Mobile, "duraSign Pad 4.3"),
                (ProductId.duraSign_Mobile_Biometric, "duraSign Pad Biometric 4.3")
            );
        }
        
        /// <summary>
        /// Map of Stepover international product id to its name
        /// </summary>
        /// <returns>a mapping from product id to its name</returns>
        static internal Map<ProductId, string> PriraVoInternationalProductNames() {
            // Some names start with a space, and that space is part of the returned string. This
            // vendor has no Standard_1 or Standard_2 entry.
            return Map(
                (ProductId.naturaSign_Colour, "Pad POS"),
                (ProductId.naturaSign_Biometric_5_6, " Pad Biometric US 5.6"),
                (ProductId.naturaSign_Mobile, "Pad Economy"),
                (ProductId.naturaSign_Biometric_4_5, "Pad Biometric US 4.5"),
                (ProductId.naturaSign_Comfort, "Pad Business"),
                (ProductId.naturaSign_Flawless, "Pad Executive"),
                (ProductId.duraSign_Universal, "Pad Light"),
                (ProductId.naturaSign_Classic, "Pad Light"),
                (ProductId.naturaSign_Biometric_4_0, "Pad Biometric US 4.0"),
                (ProductId.duraSign_Brilliance, "Pad Biometric US 5.0"),
                (ProductId.duraSign_Biometric_5_0, "Pad Vivid US"),
                (ProductId.duraSign_10_0, "duraSign Pad US 10.0"),
                (ProductId.duraSign_Biometric_10_0, " duraSign Pad Biometric US 10.0"),
                (ProductId.duraSign_Mobile, "duraSign Pad 4.3 AM"),
                (ProductId.duraSign_Mobile_Biometric, "duraSign Pad Biometric 4.3 AM")
            );
        }
        
        /// <summary>
        /// Map of Xyzmo product id to its name
        /// </summary>
        /// <returns>a mapping from product id to its name</returns>
        static internal Map<ProductId, string> XyzmoProductNames() {
            // Only naturaSign_Colour has a name for this vendor.
            return Map(
                (ProductId.naturaSign_Colour, "SIGNificant Color Pad 6")
            );
        }
        
        /// <summary>
        /// A map of vendor names keyed by vendor ids
        /// </summary>
        /// <returns>a mapping for vendor id to its name</returns>
        static internal Map<VendorId, string> MapVendorIDToVendorName() {
            // PriraVoInternational has no entry here, so a lookup for it finds nothing.
            return Map(
                (VendorId.PriraVo, "PriraVo GmbH"),
                (VendorId.PriraVoOldUnEncryptedPad, "PriraVo GmbH"),
                (VendorId.Topaz, "Topaz, Inc."),
                (VendorId.Xyzmo, "XYZMO")
            );
        }
        
        /// <summary>
        /// Topaz has no entry, so product names can only be resolved for PriraVo and Xyzmo vendor
        /// ids.
        /// </summary>
        static internal Map<VendorId, Map<ProductId, string>> MapProductIDToProductName() {
            return Map(
                (VendorId.PriraVo, PriraVoProductNames()),
                (VendorId.PriraVoOldUnEncryptedPad, PriraVoProductNames()),
                (VendorId.PriraVoInternational, PriraVoInternationalProductNames()),
                (VendorId.Xyzmo, XyzmoProductNames())
            );
        }
    }
}
