/*
 * Exposes the signature-pad driver to native callers as unmanaged entry points. Arguments arrive
 * as raw pointers (UTF-8 or BSTR strings, length-prefixed or fixed-size byte blocks, or GCHandles
 * issued earlier) and are turned into managed values before a call on the single static Driver.
 * Results go back as plain numbers or as pointers to unmanaged blocks registered in MemoryTree.
 * Handles to crypto ids, pad file infos and button configs let a caller read and change managed
 * objects across the boundary. The Driver is created on first use, replaced by
 * SetCommunicationType and dropped by CleanUp. SetButtonConfigs needs an array from
 * GetButtonConfigs that is still registered.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using LanguageExt;
using Sig.DeviceAPI.Helper;
using Sig.DeviceCom;
using Sig.Wrapper.Common;
using SkiaSharp;
using static LanguageExt.Prelude;
using static Sig.Wrapper.Common.ByteMarshal;

namespace Sig.DeviceAPI.Wrapper;

/// <summary>
/// The C API of the driver: one export per import of 001, each on one process-wide Driver. Status
/// exports return (int)Error; the others return their value, or a block registered in MemoryTree
/// (released by Free/FreeAll) or zero. Each stores its error in LastError.
/// </summary>
public static class Exports
{
    /// <summary>
    /// The one Driver shared by every export; null until first use, and null again after CleanUp or
    /// a failed SetCommunicationType.
    /// </summary>
    private static Driver? driver;
    /// <summary>
    /// Creates a default Driver on first access, so any export called after CleanUp, or without
    /// SetCommunicationType, runs on a fresh default instance.
    /// </summary>
    private static Driver D => driver ??= new Driver();

    #region shared helpers
    /// <summary>
    /// Records e in LastError and returns its code; SetReturn gives back a function, which the
    /// trailing call runs.
    /// </summary>
    private static int R(Error e) => LastError.SetReturn((int)e)();
    /// <summary>
    /// Records e and passes t through, so a value export can still return a value while setting
    /// LastError to a failure.
    /// </summary>
    private static T R<T>(Error e, T t) => LastError.SetReturn((int)e, t)();
    /// <summary>
    /// Turns a driver call that only reports true or false into a status code; false gives
    /// GENERAL_FAILURE.
    /// </summary>
    private static Error Ok(bool ok) => ok ? Error.SUCCESS : Error.GENERAL_FAILURE;
    /// <summary>
    /// Runs a setter that cannot fail on its own and reports SUCCESS afterwards.
    /// </summary>
    private static int Done(Action set) { set(); return R(Error.SUCCESS); }

    /// <summary>
    /// A char* in UTF-8 (001 marshals LPUTF8Str); null stays null.
    /// </summary>
    private static string Utf8(IntPtr text)
    {
        // A zero pointer yields null, so a `?? default` at the call site can supply a fallback, as
        // SetCommunicationType does.
        if (text == IntPtr.Zero) return null!;
        // Counts bytes up to the first NUL, which is not copied: bytes 'a','b',0 give n = 2 and
        // the string "ab"; a lone NUL gives an empty string.
        var n = 0;
        while (Marshal.ReadByte(text, n) != 0) n++;
        var octets = new byte[n];
        Marshal.Copy(text, octets, 0, n);
        // Bytes that are not valid UTF-8 are decoded by the replacement rules of Encoding.UTF8
        // rather than failing.
        return Encoding.UTF8.GetString(octets);
    }

    /// <summary>
    /// The raw path pointers of 001 are BSTRs, as StringMarshal reads them.
    /// </summary>
    private static string Bstr(IntPtr path) => StringMarshal.ToManagedString(path).IfNoneUnsafe(() => null!)!;

    /// <summary>
    /// Registers node first and then each part, so the caller frees them as one unit through the
    /// node's pointer.
    /// </summary>
    private static IntPtr Keep(AddressableToFree node, IEnumerable<MemoryToFree>? parts = null)
    {
        MemoryTree.Add(node);
        parts?.Iter(x => MemoryTree.Add(x));
        // The returned pointer is the node's own address, and LastError is set to SUCCESS.
        return R(Error.SUCCESS, node.GetPointer());
    }

    /// <summary>
    /// make runs only on success; on failure nothing is allocated, the pointer is zero and
    /// LastError holds e.
    /// </summary>
    private static IntPtr Out<T>(Error e, T value, Func<T, IntPtr> make) =>
        e == Error.SUCCESS ? make(value) : LastError.SetReturnZero((int)e)();

    /// <summary>
    /// For pointer exports whose input block could not be read: zero pointer with INVALID_VALUE.
    /// </summary>
    private static IntPtr Invalid() => LastError.SetReturnZero((int)Error.INVALID_VALUE)();
    /// <summary>
    /// Copies the bytes into a length-prefixed HGlobal block, the same layout the input side reads
    /// with FromLengthPrefixedHArray.
    /// </summary>
    private static IntPtr Bytes(byte[] octets) => Keep(HGlobalToFree.Of(ToLengthPrefixedHArray(octets)));
    /// <summary>
    /// When StringToFree.Of yields nothing, the export reports SUCCESS with a zero pointer rather
    /// than an error.
    /// </summary>
    private static IntPtr Text(string text) => StringToFree.Of(text).Match(x => Keep(x), () => R(Error.SUCCESS, IntPtr.Zero));
    /// <summary>
    /// Marshals the struct into an HGlobal block that the caller frees like any other result.
    /// </summary>
    private static IntPtr Struct<T>(T s) where T : struct => Keep(HGlobalToFree.Of(s.ToHGlobal()));
    /// <summary>
    /// Packs a width and height pair into a StructuredSize block.
    /// </summary>
    private static IntPtr Size((int w, int h) s) => Struct(new StructuredSize(s.w, s.h));
    /// <summary>
    /// Allocates a GCHandle so the object stays reachable while the caller holds its pointer; On
    /// turns that pointer back into the object.
    /// </summary>
    private static AddressableToFree Handle(object o) => GCHandleToFree.Of(GCHandle.Alloc(o));

    /// <summary>
    /// A length-prefixed array of the items' pointers (zero when empty). It is registered before
    /// the items (and the nodes in with), so Free(array) frees them too.
    /// </summary>
    private static IntPtr Pointers(IEnumerable<AddressableToFree> items, params MemoryToFree[] with)
    {
        // Materialised once, so the pointers written into the array and the nodes registered with
        // it are the same items.
        var xs = items.ToArray();
        // On success the array node is kept together with every item and every extra node, in that
        // order.
        return PtrArrayMarshal.ToLengthPrefixedHArray(xs.Select(x => x.GetPointer()))
            .Match(a => Keep(HGlobalToFree.Of(a), xs.Concat(with)), () =>
            {
                // When no array is made, the extra nodes are freed right away and the export
                // returns a zero pointer with SUCCESS.
                with.Iter(x => x.Free());
                return R(Error.SUCCESS, IntPtr.Zero);
            });
    }

    /// <summary>
    /// Names that StringToFree.Of rejects are dropped by Somes, so the array can hold fewer entries
    /// than names; on error no strings are allocated.
    /// </summary>
    private static IntPtr Names(Error e, string[] names) =>
        Out(e, names, xs => Pointers(xs.Map(StringToFree.Of).Somes()));

    /// <summary>
    /// An input block that could not be read gives INVALID_VALUE without calling f; otherwise f's
    /// status is returned.
    /// </summary>
    private static int WithBytes(Option<byte[]> octets, Func<byte[], Error> f) => R(octets.Match(f, Error.INVALID_VALUE));

    /// <summary>
    /// Sets SUCCESS before get runs, so any status that get records itself (for example through
    /// Text) wins; with no device properties the result is default(T), i.e. 0 or a zero pointer,
    /// with DeviceNotConnected.
    /// </summary>
    private static T Props<T>(Func<IDeviceProperties, T> get) =>
        Optional(D.DeviceProperties).Match(p => get(R(Error.SUCCESS, p)), () => R(Error.DeviceNotConnected, default(T)!));

    /// <summary>
    /// Same connection check as Props for status exports: f's result, or DeviceNotConnected when
    /// the properties are null.
    /// </summary>
    private static int PropsDo(Func<IDeviceProperties, Error> f) => R(Optional(D.DeviceProperties).Match(f, Error.DeviceNotConnected));
    /// <summary>
    /// Reads hardware data through a cast of the properties' Hardware object to Hardware.
    /// </summary>
    private static T Hw<T>(Func<Hardware, T> get) => Props(p => get((Hardware)p.Hardware));

    /// <summary>
    /// The object behind a handle this API returned; INVALID_VALUE for zero or a handle of another type.
    /// </summary>
    private static TR On<T, TR>(IntPtr handle, Func<T, TR> f) =>
        GCHandleMarshal.GetInstance<T>(handle).Match(x => f(R(Error.SUCCESS, x)), () => R(Error.INVALID_VALUE, default(TR)!));

    /// <summary>
    /// For setters on a handle: the handle is resolved first, and INVALID_VALUE comes back without
    /// calling set when it does not resolve to a T.
    /// </summary>
    private static int SetOn<T>(IntPtr handle, Action<T> set) => On<T, int>(handle, x => { set(x); return (int)Error.SUCCESS; });
    #endregion

    #region driver and transport
    /// <summary>
    /// Disposes the old driver before building the new one, so a single process-wide connection
    /// exists at any time.
    /// </summary>
    [UnmanagedCallersOnly]
    public static int SetCommunicationType(int type, IntPtr address, int port)
    {
        driver?.Dispose();
        driver = Driver.FromCommunicationType((CommunicationType)type, Utf8(address) ?? "127.0.0.1", port.ToString());
        // A null from FromCommunicationType reports ConnectionLost and leaves driver null, so the
        // next export falls back to a default Driver through D.
        return R(driver == null ? Error.ConnectionLost : Error.SUCCESS);
    }

    /// <summary>
    /// Disposes the driver and clears the field; blocks already registered in MemoryTree are not
    /// touched here.
    /// </summary>
    [UnmanagedCallersOnly]
    public static int CleanUp()
    {
        driver?.Dispose();
        driver = null;
        return R(Error.SUCCESS);
    }
    #endregion

    #region find and select a pad
    /// <summary>
    /// The second out value is discarded; only the names go back, as an array of string pointers.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr EnumerateDevices() => Names(D.EnumerateDevices(out var names, out _), names);
    [UnmanagedCallersOnly] public static IntPtr EnumerateDevicesFilter(int filter) => Names(D.EnumerateDevices(out var names, out _, (FilterDeviceKind)filter), names);
    /// <summary>
    /// The constant 1 is passed to DeviceSearch as it stands, next to the filter converted to
    /// FilterDeviceKind.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr DeviceSearch(int filter) => Names(D.DeviceSearch(out var names, 1, (FilterDeviceKind)filter), names);
    /// <summary>
    /// The identifier is one of the names returned by the enumeration exports, passed back as
    /// UTF-8.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDevice(IntPtr deviceIdentifier) => R(D.SetDevice(Utf8(deviceIdentifier)));
    /// <summary>1 when the pad is connected; the error goes to LastError.</summary>
    [UnmanagedCallersOnly] public static int CheckConnectedDevice(IntPtr device) => R(D.CheckConnectedDevice(Utf8(device), out var connected), connected.ToInt());
    #endregion

    #region device information and settings
    /// <summary>
    /// The int is cast to Language without a range check; SetLanguageFromString below takes the
    /// language as text instead.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetLanguage(int language) => R(D.SetLanguage((Language)language));
    [UnmanagedCallersOnly] public static int SetLanguageFromString(IntPtr language) => R(D.SetLanguage(Utf8(language)));
    /// <summary>
    /// The Hw and Props getters return 0, or a zero pointer, with DeviceNotConnected when no pad is
    /// connected.
    /// </summary>
    [UnmanagedCallersOnly] public static int GetDeviceDisplayWidth() => Hw(h => h.DisplayWidth);
    [UnmanagedCallersOnly] public static int GetDeviceDisplayHeight() => Hw(h => h.DisplayHeight);
    [UnmanagedCallersOnly] public static double GetDeviceDisplayWidthInMillimeters() => Hw(h => h.DisplayWidthInmm);
    [UnmanagedCallersOnly] public static double GetDeviceDisplayHeightInMillimeters() => Hw(h => h.DisplayHeightInmm);
    [UnmanagedCallersOnly] public static int GetDeviceDisplayWidthSansButtonBar() => Hw(h => h.DisplayWidthSansButtonBar);
    [UnmanagedCallersOnly] public static int GetDeviceDisplayHeightSansButtonBar() => Hw(h => h.DisplayHeightSansButtonBar);
    [UnmanagedCallersOnly] public static int GetDeviceFreeRamSize() => Hw(h => h.FreeRAMSize);
    [UnmanagedCallersOnly] public static int GetDeviceTouchWidth() => Hw(h => h.TouchWidth);
    [UnmanagedCallersOnly] public static int GetDeviceTouchHeight() => Hw(h => h.TouchHeight);
    [UnmanagedCallersOnly] public static IntPtr GetDeviceSerialNumber() => Hw(h => Text(h.SerialNumber));
    [UnmanagedCallersOnly] public static int GetDeviceVendorId() => Hw(h => h.VendorId);
    [UnmanagedCallersOnly] public static int GetDeviceProductId() => Hw(h => h.ProductId);
    [UnmanagedCallersOnly] public static IntPtr GetDeviceProductName() => Hw(h => Text(h.ProductName));
    [UnmanagedCallersOnly] public static IntPtr GetDeviceVendorName() => Hw(h => Text(h.VendorName));
    /// <summary>
    /// A null FirmwareVersion gives a null string, which goes to Text as it stands.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetDeviceFirmwareVersion() => Hw(h => Text(h.FirmwareVersion?.ToString()!));
    [UnmanagedCallersOnly] public static int GetDevicePadOpenState() => Props(p => p.PadOpenState);
    [UnmanagedCallersOnly] public static IntPtr GetDeviceCryptoIdInfo() => Props(p => Text(p.CryptoIDInfo));
    /// <summary>
    /// Each CryptoId is wrapped in a GCHandle, and the array of handles is what the CryptoId
    /// exports below take as input.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetDeviceCryptoIds() => Props(p => Pointers(p.GetCryptoIds().Map(Handle)));
    /// <summary>
    /// The handle is resolved before the connection is checked, so a bad handle reports
    /// INVALID_VALUE even when no pad is connected.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDeviceCryptoId(IntPtr cryptoId) => On<CryptoId, int>(cryptoId, c => PropsDo(p => Ok(p.SetCryptoId(c))));
    [UnmanagedCallersOnly] public static IntPtr GetCryptoIdDescription(IntPtr cryptoId) => On<CryptoId, IntPtr>(cryptoId, c => Text(c.Description));
    [UnmanagedCallersOnly] public static int GetCryptoIdPadCertLength(IntPtr cryptoId) => On<CryptoId, int>(cryptoId, c => c.PadCertLength);
    [UnmanagedCallersOnly] public static int GetCryptoIdPadNotaryLength(IntPtr cryptoId) => On<CryptoId, int>(cryptoId, c => c.PadNotaryLength);
    /// <summary>
    /// Each notary key becomes its own length-prefixed block; all of them are registered under the
    /// returned array and freed with it.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetDeviceNotaryKeys() => Props(p => Pointers(p.GetNotaryKeys().Map(k => (AddressableToFree)HGlobalToFree.Of(ToLengthPrefixedHArray(k)))));
    [UnmanagedCallersOnly] public static IntPtr GetDeviceFeatures() => Props(p => Struct(new StructuredDeviceFeatures(p.Features)));
    [UnmanagedCallersOnly] public static IntPtr GetDeviceState() => Props(p => Struct(new StructuredDeviceState(p.Status)));
    [UnmanagedCallersOnly] public static int GetDeviceTransPortProtocol() => Props(p => p.GetTransPortProtocol());
    /// <summary>
    /// Only assigns to the Status object in memory; the export reports SUCCESS whenever properties
    /// exist.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDeviceDisplayOrientation(int orientation) => PropsDo(p => { p.Status.DisplayOrientation = (DisplayOrientation)orientation; return Error.SUCCESS; });
    /// <summary>
    /// The cast keeps the low 8 bits: 300 becomes 44 and -1 becomes 255.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDeviceBrightness(int brightness) => PropsDo(p => { p.Status.Brightness = (byte)brightness; return Error.SUCCESS; });
    [UnmanagedCallersOnly] public static int SetDeviceTransPortProtocol(int protocol) => PropsDo(p => Ok(p.SetTransPortProtocol(protocol)));
    /// <summary>
    /// Props serves here only as the connection check; the size itself is computed from D by
    /// DisplayHelper.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetDeviceDisplaySize() => Props(_ => Size(DisplayHelper.GetDisplaySize(D)));
    [UnmanagedCallersOnly] public static IntPtr GetDeviceDisplaySizeSansBar() => Props(_ => Size(DisplayHelper.GetDisplaySizeSansBar(D)));
    /// <summary>Millimetres per pixel, as DisplayHelper.GetPixelSize.</summary>
    [UnmanagedCallersOnly] public static IntPtr GetDevicePixelSize() => Props(_ => { var (w, h) = DisplayHelper.GetPixelSize(D); return Struct(new StructuredSizeF(w, h)); });
    #endregion

    #region pad maintenance
    /// <summary>
    /// The maintenance exports pass the driver's status straight through R.
    /// </summary>
    [UnmanagedCallersOnly] public static int CalibrateSensor() => R(D.CalibrateSensor());
    [UnmanagedCallersOnly] public static int ResetDevice() => R(D.ResetDevice());
    [UnmanagedCallersOnly] public static int SetAdminKeyToUnlockDevice(IntPtr text) => R(D.UnlockDevice(Utf8(text)));
    [UnmanagedCallersOnly] public static int SetCustomerLogoMode() => R(D.SetCustomerLogoMode());
    [UnmanagedCallersOnly] public static int ClearLcd() => R(D.ClearLcd());
    #endregion

    #region pad file system and promo screens
    /// <summary>
    /// Each PadFileInfo is wrapped in a GCHandle, and those handles feed GetFileInfoName,
    /// GetFileInfoSize and DeleteFile.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetFileInfos() => Out(D.GetFileInfo(out var files), files, fs => Pointers(fs.Select(f => Handle(f))));
    [UnmanagedCallersOnly] public static IntPtr GetFileInfoName(IntPtr fileInfo) => On<PadFileInfo, IntPtr>(fileInfo, f => Text(f.Name));
    [UnmanagedCallersOnly] public static int GetFileInfoSize(IntPtr fileInfo) => On<PadFileInfo, int>(fileInfo, f => f.Size);
    /// <summary>
    /// Deletes by the info's Name; R inside the lambda overwrites the SUCCESS that On recorded, so
    /// LastError ends with the delete's status.
    /// </summary>
    [UnmanagedCallersOnly] public static int DeleteFile(IntPtr fileInfo) => On<PadFileInfo, int>(fileInfo, f => R(D.DeleteFileFromPad(f.Name)));
    /// <summary>
    /// Same delete, addressed by a UTF-8 file name instead of a handle.
    /// </summary>
    [UnmanagedCallersOnly] public static int DeleteFileWithName(IntPtr fileName) => R(D.DeleteFileFromPad(Utf8(fileName)));
    /// <summary>
    /// Source and destination names are both read as UTF-8.
    /// </summary>
    [UnmanagedCallersOnly] public static int CopyFileToDevice(IntPtr path, IntPtr deviceFileName) => R(D.CopyFileToDevice(Utf8(path), Utf8(deviceFileName)));
    [UnmanagedCallersOnly] public static int CopyFileFromDevice(IntPtr deviceFileName, IntPtr path) => R(D.CopyFileFromDevice(Utf8(deviceFileName), Utf8(path)));
    [UnmanagedCallersOnly] public static int RenameFileOnDevice(IntPtr oldFileName, IntPtr newFileName) => R(D.RenameFileOnPad(Utf8(oldFileName), Utf8(newFileName)));
    /// <summary>
    /// orientation is cast to DisplayOrientation and passed on with number and screenTime.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetPromoScreenFromPath(IntPtr path, int number, int orientation, int screenTime) => R(D.UploadPromoScreen(Utf8(path), number, (DisplayOrientation)orientation, screenTime));
    [UnmanagedCallersOnly] public static int DeletePromoScreen(int number, int orientation) => R(D.RemovePromoscreen(number, (DisplayOrientation)orientation));
    #endregion

    #region button bars
    /// <summary>
    /// The bar's configs as an array of handles; the bar's own handle is kept with them, so that
    /// SetButtonConfigs finds its mode.
    /// </summary>
    private static IntPtr Bar(Error e, ButtonBar bar) => Out(e, bar, b => Pointers(b.Configs.Values.Select(Handle), Handle(b)));

    /// <summary>
    /// The bar's own handle is kept in the array's memory node, and SetButtonConfigs later searches
    /// MemoryTree for it.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetButtonConfigs() => Bar(D.GetButtonConfig(out var bar), bar);
    /// <summary>
    /// Same as GetButtonConfigs, but reads the bar of the given ButtonBarMode.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetButtonConfigsInMode(int mode) => Bar(D.GetButtonConfig(out var bar, (ButtonBarMode)mode), bar);
    [UnmanagedCallersOnly] public static int GetButtonConfigKind(IntPtr buttonConfig) => On<ButtonConfig, int>(buttonConfig, c => (int)c.Kind);
    /// <summary>
    /// Packs the colour as ARGB: A=0xFF, R=0x10, G=0x20, B=0x30 gives 0xFF102030, a negative int
    /// because the alpha byte is at the top.
    /// </summary>
    [UnmanagedCallersOnly] public static int GetButtonConfigColor(IntPtr buttonConfig) => On<ButtonConfig, int>(buttonConfig, c => c.A << 24 | c.R << 16 | c.G << 8 | c.B);
    /// <summary>
    /// The inverse of the getter: each byte cast keeps the low 8 bits of its shift, so 0xFF102030
    /// yields 0xFF, 0x10, 0x20, 0x30.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetButtonConfigColor(IntPtr buttonConfig, int color) =>
        SetOn<ButtonConfig>(buttonConfig, c => c.FromArgb((byte)(color >> 24), (byte)(color >> 16), (byte)(color >> 8), (byte)color));
    [UnmanagedCallersOnly] public static int GetButtonConfigEnabled(IntPtr buttonConfig) => On<ButtonConfig, int>(buttonConfig, c => c.Enabled.ToInt());
    /// <summary>
    /// ToBool converts the C int flag; the enabled and visible setters change only the handle's
    /// object until SetButtonConfigs sends it.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetButtonConfigEnabled(IntPtr buttonConfig, int enabled) => SetOn<ButtonConfig>(buttonConfig, c => c.Enabled = enabled.ToBool());
    [UnmanagedCallersOnly] public static int GetButtonConfigVisible(IntPtr buttonConfig) => On<ButtonConfig, int>(buttonConfig, c => c.Visible.ToInt());
    [UnmanagedCallersOnly] public static int SetButtonConfigVisible(IntPtr buttonConfig, int visible) => SetOn<ButtonConfig>(buttonConfig, c => c.Visible = visible.ToBool());

    /// <summary>
    /// Takes an array as GetButtonConfigs returns it and sets its configs in the mode of the bar
    /// they were read with.
    /// </summary>
    [UnmanagedCallersOnly]
    public static int SetButtonConfigs(IntPtr buttonConfigs, int persist)
    {
        // A zero pointer gives an empty sequence; pointers that do not resolve to a ButtonConfig
        // are skipped.
        var configs = Optional(buttonConfigs).Filter(p => p != IntPtr.Zero).ToSeq()
            .Bind(p => PtrArrayMarshal.GetPointers(p).ToSeq())
            .Bind(p => GCHandleMarshal.GetInstance<ButtonConfig>(p).ToSeq());
        // Searches every GCHandle in MemoryTree for a ButtonBar whose Configs contain all the
        // given configs and takes the last match; once the array from GetButtonConfigs has been
        // freed, its bar is no longer there.
        var bar = MemoryTree.GetGCHandles().Map(h => h.Target).OfType<ButtonBar>()
            .LastOrDefault(b => configs.ForAll(b.Configs.ContainsValue));
        // ForAll is true on an empty sequence, so the IsEmpty test is what rejects an empty or
        // unreadable array.
        if (configs.IsEmpty || bar == null) return R(Error.INVALID_VALUE);
        // A new bar in the found bar's mode holds only the passed configs, keyed by Kind, so a
        // later config of the same Kind replaces an earlier one.
        var set = new ButtonBar(bar.ButtonBarMode);
        configs.Iter(c => set.Configs[c.Kind] = c);
        return R(D.SetButtonConfig(set, persist.ToBool()));
    }
    #endregion

    #region signature capture
    /// <summary>
    /// Without arguments the driver's standard signature rectangle is used.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignatureRectangleStandard() => R(D.SetSignatureRectangle());
    [UnmanagedCallersOnly] public static int SetSignatureRectangle(int left, int top, int width, int height) => R(D.SetSignatureRectangle(left, top, width, height));
    [UnmanagedCallersOnly] public static int SetSignatureRectangleWindow(int left, int top, int width, int height, IntPtr windowHandle) => R(D.SetSignatureRectangle(left, top, width, height, windowHandle));
    [UnmanagedCallersOnly]
    public static int SetSignatureRectangleAndScrolling(int left, int top, int width, int height, int scrollColumn, int scrollRow, int scrollOption, int scrollCorrect) =>
        R(D.SetSignatureRectangle(left, top, width, height, scrollColumn, scrollRow, (SignRectOption)scrollOption, (SignRectScrollCorrect)scrollCorrect));
    /// <summary>
    /// The text arrives as UTF-8 and fontSize is passed on unchanged.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignText(IntPtr text, int fontSize) => R(D.SetSignText(Utf8(text), fontSize));
    /// <summary>
    /// image is a length-prefixed block; an unreadable block gives INVALID_VALUE before the driver
    /// is called.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignBackground(IntPtr image) => WithBytes(FromLengthPrefixedHArray(image), D.SetSignBackground);
    /// <summary>
    /// Takes the path as a BSTR, unlike most path exports, which read UTF-8.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignBackgroundFromPath(IntPtr path) => R(D.SetSignBackground(Bstr(path)));
    [UnmanagedCallersOnly] public static int StartSignatureMode(int mode) => R(D.StartSignatureMode((SignMode)mode));
    [UnmanagedCallersOnly] public static int StopSignatureCapture() => R(D.StopSignatureCapture());
    /// <summary>
    /// The signing-option exports store values on the driver without a device call and always
    /// report SUCCESS.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignFinishedIsEnabled(int enabled) => Done(() => D.IsSignFinishedEnabled = enabled.ToBool());
    [UnmanagedCallersOnly] public static int GetSignFinishedIsEnabled() => R(Error.SUCCESS, D.IsSignFinishedEnabled.ToInt());
    /// <summary>
    /// The argument is stored as the millisecond timeout, whatever its name says.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignFinishedMillisecondsTimeout(int enabled) => Done(() => D.SignFinishedMillisecondsTimeout = enabled);
    [UnmanagedCallersOnly] public static int GetSignFinishedMillisecondsTimeout() => R(Error.SUCCESS, D.SignFinishedMillisecondsTimeout);
    [UnmanagedCallersOnly] public static int SetSignTimeoutMilliseconds(int enabled) => Done(() => D.SignTimeout = TimeSpan.FromMilliseconds(enabled));
    /// <summary>
    /// TotalMilliseconds is truncated to int, so 1500.7 ms reads back as 1500.
    /// </summary>
    [UnmanagedCallersOnly] public static int GetSignTimeoutMilliseconds() => R(Error.SUCCESS, (int)D.SignTimeout.TotalMilliseconds);
    [UnmanagedCallersOnly] public static int SetSignImageChangedMillisecondsThrottle(int interval) => Done(() => D.SignImgChangedThrottle = TimeSpan.FromMilliseconds(interval));
    [UnmanagedCallersOnly] public static int GetSignImageChangedMillisecondsThrottle() => R(Error.SUCCESS, (int)D.SignImgChangedThrottle.TotalMilliseconds);
    #endregion

    #region signature image
    /// <summary>
    /// The PNG bytes are returned as a length-prefixed block; on error the pointer is zero.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetSignatureImageAsPng(int width, int height) => Out(D.ReadSignatureImage(width, height, out byte[] png), png, Bytes);
    /// <summary>Needs GDI (Windows): the HBITMAP is deleted through gdi32 when freed.</summary>
    [UnmanagedCallersOnly]
    public static IntPtr GetSignatureImageAsHBitmap(int width, int height) =>
        Out(D.ReadSignatureImage(width, height, out Bitmap bitmap), bitmap, b => { using (b) return Keep(HBitmapToFree.Of(b.GetHbitmap())); });
    /// <summary>
    /// Alignment, resize option and line width are options on the driver, used when the signature
    /// image is read.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignatureImageAlignment(int alignment) => Done(() => D.ReadSignatureImageOptions.Alignment = (Alignments)alignment);
    [UnmanagedCallersOnly] public static int GetSignatureImageAlignment() => R(Error.SUCCESS, (int)D.ReadSignatureImageOptions.Alignment);
    [UnmanagedCallersOnly] public static int SetSignatureImageResizeOption(int resizeOption) => Done(() => D.ReadSignatureImageOptions.ResizeOptions = (ResizeOptions)resizeOption);
    [UnmanagedCallersOnly] public static int GetSignatureImageResizeOption() => R(Error.SUCCESS, (int)D.ReadSignatureImageOptions.ResizeOptions);
    [UnmanagedCallersOnly] public static int SetSignatureImageLineWidth(double lineWidth) => Done(() => D.ReadSignatureImageOptions.LineWidth = lineWidth);
    [UnmanagedCallersOnly] public static double GetSignatureImageLineWidth() => R(Error.SUCCESS, D.ReadSignatureImageOptions.LineWidth);
    /// <summary>
    /// The uint is reinterpreted bit for bit: 0xFF000000 becomes -16777216; false from SetLineColor
    /// gives GENERAL_FAILURE.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignatureImageLineColor(uint lineColor) => R(Ok(D.ReadSignatureImageOptions.SetLineColor((int)lineColor)));
    /// <summary>
    /// A missing colour reads back as 0.
    /// </summary>
    [UnmanagedCallersOnly] public static uint GetSignatureImageLineColor() => R(Error.SUCCESS, (uint)(D.ReadSignatureImageOptions.GetLineColor() ?? 0));
    [UnmanagedCallersOnly] public static int SetSignatureImageBackgroundColor(uint backgroundColor) => R(Ok(D.ReadSignatureImageOptions.SetBackgroundColor((int)backgroundColor)));
    [UnmanagedCallersOnly] public static uint GetSignatureImageBackgroundColor() => R(Error.SUCCESS, (uint)(D.ReadSignatureImageOptions.GetBackgroundColor() ?? 0));
    #endregion

    #region biometric data
    /// <summary>
    /// format is passed to the driver as is, and the result comes back as text.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetBioData(int format) => Out(D.ReadSignatureBiometricData(out var bio, format), bio, Text);
    /// <summary>
    /// Returns the key length-prefixed, the form DecryptAesKeyWithPemPath reads.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetEncryptedAesKey() => Out(D.GetEncryptedAESKey(out var key), key, Bytes);
    /// <summary>The encrypted key as GetEncryptedAesKey gives it (length-prefixed), the hash 32 bytes.</summary>
    [UnmanagedCallersOnly]
    public static IntPtr DecryptAesKeyWithPemPath(IntPtr encryptedAesKey, IntPtr preliminaryDocumentHash, IntPtr pemPath) =>
        FromLengthPrefixedHArray(encryptedAesKey).Bind(k => FromHArray(preliminaryDocumentHash, 32).Map(h => (k, h)))
            .Match(x => Out(D.DecryptAESKey(out var aesKey, x.k, x.h, Utf8(pemPath)), aesKey, Bytes), Invalid);
    /// <summary>The first argument is the encrypted bio text that the driver decrypts with the 32-byte key.</summary>
    [UnmanagedCallersOnly]
    public static IntPtr DecryptBioText32(IntPtr pemPath, IntPtr aesKey) =>
        FromHArray(aesKey, 32).Match(k => Out(D.DecryptBiometricData(out var bio, Utf8(pemPath), k), bio, Text), Invalid);
    /// <summary>The pad's clock as a FILETIME; on a failed read the local time with the error.</summary>
    [UnmanagedCallersOnly] public static long GetSignatureRtcTime() => R(D.ReadSignatureRTC(out var time), time.ToFileTime());
    /// <summary>
    /// Loads the RSA private key from the PEM file at the given UTF-8 path.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetKeyForRealTimeDecryptionFromPemPath(IntPtr pemPath) => R(D.RealTimeDecryption.SetKeyFromRSAPrivatePem(Utf8(pemPath)));
    #endregion

    #region document-hash signing
    /// <summary>
    /// Reads exactly 32 bytes from octets; when they cannot be read, INVALID_VALUE comes back and
    /// the driver is not called.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetPreliminaryDocumentHash32(IntPtr octets) => WithBytes(FromHArray(octets, 32), D.SetPreliminaryDocumentHash);
    /// <summary>
    /// Like SetPreliminaryDocumentHash32, with swSign converted from a C int flag.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetFinalDocumentHash32(IntPtr octets, int swSign) => WithBytes(FromHArray(octets, 32), h => D.SetFinalDocumentHash(h, swSign.ToBool()));
    [UnmanagedCallersOnly]
    public static IntPtr SetFinalDocumentHash32Blocking(IntPtr octets, int swSign) =>
        FromHArray(octets, 32).Match(h =>
        {
            // Blocks the calling thread until the asynchronous call finishes.
            var r = Wait.WaitForResult(D.SetFinalDocumentHashAsync(h, swSign.ToBool()));
            // Struct runs first and records SUCCESS through Keep, then R overwrites LastError with
            // r.Error, so the result block is returned even when r.Error is a failure.
            return R(r.Error, Struct(new StructuredSetFinalDocHashResult((int)r.Error, r.ButtonClicked.ToInt(), (int)r.ButtonKind)));
        }, Invalid);
    /// <summary>
    /// The signed hash comes back as a length-prefixed block.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetSignedDocumentHash() => Out(D.ReadSignatureSignedDocumentHash(out var hash), hash, Bytes);
    /// <summary>The certificate in DER.</summary>
    [UnmanagedCallersOnly] public static IntPtr GetSignatureCertificate(int swSign) => Out(D.ReadSignatureCertificate(out var cert, swSign.ToBool()), cert, c => Bytes(c.RawData));
    /// <summary>
    /// The notary info is returned as text; the public notary key below as length-prefixed bytes.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetSignatureNotaryInfo() => Out(D.ReadSignatureNotaryInfo(out var info), info, Text);
    [UnmanagedCallersOnly] public static IntPtr GetSignaturePublicNotaryKey() => Out(D.ReadSignaturePublicNotaryKey(out byte[] key), key, Bytes);
    /// <summary>
    /// The signing-certificate exports pass the driver's status through; the PKCS#12 password is
    /// read as UTF-8 like the path.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignCertFromStore(IntPtr commonName) => R(D.SetCertificate.FromCertStore(Utf8(commonName)));
    [UnmanagedCallersOnly] public static int SetSignCertFromPkcs12Path(IntPtr p12Path, IntPtr password) => R(D.SetCertificate.FromPKCS12File(Utf8(p12Path), Utf8(password)));
    [UnmanagedCallersOnly] public static int SetSignKeyFromPemPath(IntPtr pemPath) => R(D.SetCertificate.FromRSAPrivatePem(Utf8(pemPath)));
    /// <summary>
    /// Resets the driver's signing certificate through SetCertificate.Reset.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignCertToDefault() => R(D.SetCertificate.Reset());
    #endregion

    #region simple dialog
    /// <summary>
    /// The simple-dialog exports cast their int options to the driver's enums without range checks.
    /// </summary>
    [UnmanagedCallersOnly] public static int SDialogSetMode() => R(D.SetSimpleDialogMode());
    /// <summary>
    /// image is a length-prefixed block, and buffer selects a SelectBuf value.
    /// </summary>
    [UnmanagedCallersOnly] public static int SDialogSetImage(IntPtr image, int column, int row, int buffer) => WithBytes(FromLengthPrefixedHArray(image), i => D.SetSimpleDialogResourceImage(i, column, row, (SelectBuf)buffer));
    [UnmanagedCallersOnly]
    public static int SDialogSetImageFromPath(IntPtr path, int column, int row, int buffer, int loadOption) =>
        R(D.SetSimpleDialogResourceImage(Bstr(path), column, row, (SelectBuf)buffer, (SimpleDialogFileLoadOptions)loadOption));
    [UnmanagedCallersOnly] public static int SDialogUpdateDisplay(int copyBufferOption) => R(D.UpdateSimpleDialogDisplay((CopyBufOption)copyBufferOption));
    [UnmanagedCallersOnly] public static int SDialogClearDisplay(int buffer) => R(D.SetSimpleDialogClearDisplay((SelectBufClearOption)buffer));
    [UnmanagedCallersOnly] public static int SDialogSetFontFromPath(IntPtr path, int loadOption) => R(D.SetSimpleDialogResourceFont(Utf8(path), (SimpleDialogFileLoadOptions)loadOption));
    /// <summary>
    /// textColor and backgroundColor go to the driver as plain ints.
    /// </summary>
    [UnmanagedCallersOnly] public static int SDialogSetText(IntPtr text, int column, int row, int textColor, int backgroundColor) => R(D.CreateSimpleDialogText(Utf8(text), column, row, textColor, backgroundColor));
    #endregion

    #region continuous scroll and document viewing
    /// <summary>
    /// The path is read as UTF-8 and passed on with the page and tile counts.
    /// </summary>
    [UnmanagedCallersOnly]
    public static int SetContinuousScrollMode(int numberOfPages, int numberOfTiles, int startTileNumber, int startTileOffset, IntPtr path, int width, int height) =>
        R(D.SetContinuousScrollMode(numberOfPages, numberOfTiles, startTileNumber, startTileOffset, Utf8(path), width, height));
    [UnmanagedCallersOnly] public static int SetContinuousScrollTileNumber(int tileNumber, int numberOfTiles, int offset) => R(D.SetContinuousScrollTileNumber(tileNumber, numberOfTiles, offset));
    /// <summary>
    /// The tile image is a length-prefixed block; the FromPath variant below reads a BSTR path.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetContinuousScrollTile(IntPtr image, int tileNumber, int pageNumber, int numberOfTiles) => WithBytes(FromLengthPrefixedHArray(image), i => D.UploadContinuousScrollTile(i, tileNumber, pageNumber, numberOfTiles));
    [UnmanagedCallersOnly] public static int SetContinuousScrollTileFromPath(IntPtr path, int tileNumber, int pageNumber, int numberOfTiles) => R(D.UploadContinuousScrollTile(Bstr(path), tileNumber, pageNumber, numberOfTiles));
    /// <summary>
    /// tile is a length-prefixed image block; an unreadable block gives INVALID_VALUE.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDocumentViewing(IntPtr tile, int pageNumber, int numberOfPages) => WithBytes(FromLengthPrefixedHArray(tile), i => D.SetDocumentViewing(i, pageNumber, numberOfPages));
    [UnmanagedCallersOnly] public static int SetDocumentViewingFromPath(IntPtr path, int pageNumber, int numberOfPages) => R(D.SetDocumentViewing(Bstr(path), pageNumber, numberOfPages));
    /// <summary>
    /// Sets the sign background for one page of a multi-page document.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetSignBackgroundAndPageNumber(IntPtr image, int page, int numberOfPages) => WithBytes(FromLengthPrefixedHArray(image), i => D.SetSignBackground(i, page, numberOfPages));
    #endregion

    #region palette
    /// <summary>
    /// Casts buffer to SelectBuf and passes the line range and both palette start positions
    /// unchanged.
    /// </summary>
    [UnmanagedCallersOnly]
    public static int SetPalette(int buffer, int startLineNo, int endLineNo, int xStartPosPalette0, int xStartPosPalette1) =>
        R(D.SetPalette((SelectBuf)buffer, startLineNo, endLineNo, xStartPosPalette0, xStartPosPalette1));
    /// <summary>Four colours, three octets (red, green, blue) each.</summary>
    [UnmanagedCallersOnly]
    public static int UpdatePaletteColors(int buffer, IntPtr _12octets) =>
        WithBytes(FromHArray(_12octets, 12), o => D.UpdatePaletteColors((SelectBuf)buffer, Enumerable.Range(0, 4).Select(i => new SKColor(o[3 * i], o[3 * i + 1], o[3 * i + 2])).ToArray()));
    #endregion

    #region licence, driver certificate, image conversion
    /// <summary>
    /// Reads the path as UTF-8 and loads the licence from it.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDriverXmlCertificateFromPath(IntPtr path) => R(D.LoadLicense(Utf8(path)));
    /// <summary>
    /// Makes the same call as SetDriverXmlCertificateFromPath: the argument goes to LoadLicense.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDriverXmlCertificate(IntPtr path) => R(D.LoadLicense(Utf8(path)));
    /// <summary>
    /// Needs no connected pad and calls no driver status method; LastError is set to SUCCESS by
    /// Keep.
    /// </summary>
    [UnmanagedCallersOnly] public static IntPtr GetDriverXmlCertificate() => Bytes(DriverInfo.GetDriverCert().ToArray());
    /// <summary>
    /// The licence arrives as UTF-8 text rather than as a path.
    /// </summary>
    [UnmanagedCallersOnly] public static int SetDriverLicenseString(IntPtr license) => R(D.LoadLicensestring(Utf8(license)));
    /// <summary>
    /// Both paths are read as UTF-8; the driver's status is returned.
    /// </summary>
    [UnmanagedCallersOnly] public static int ConvertImageToSoi(IntPtr pathToImage, IntPtr pathToSoi) => R(D.ConvertImageToSoi(Utf8(pathToImage), Utf8(pathToSoi)));
    /// <summary>
    /// The reverse conversion, from the SOI file to the image path.
    /// </summary>
    [UnmanagedCallersOnly] public static int ConvertSoiToImage(IntPtr pathToSoi, IntPtr pathToImage) => R(D.ConvertSoiToImage(Utf8(pathToSoi), Utf8(pathToImage)));
    #endregion
}
