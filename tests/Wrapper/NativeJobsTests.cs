/*
 * Runs the driver's jobs through the exports against one shared PadHost. The NativePad fixture
 * starts the host with two strokes and selects its pad. xUnit gives one instance of it to all
 * tests in the class, so driver and pad state carry from test to test in whatever order they run.
 * Tests read the returned pointers with NativePad's helpers and release them through Common.Free,
 * which removes them from MemoryTree.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Sig.DeviceAPI;
using Sig.DeviceAPI.Wrapper;
using Sig.DeviceCom;
using Sig.Stubs;
using Sig.Tests.Driver;
using Sig.Wrapper.Common;
using SkiaSharp;
using Xunit;
using Common = Sig.Wrapper.Common.Imports;
using Native = Sig.DeviceAPI.Wrapper.Imports;

namespace Sig.Tests.Wrapper
{
    /// <summary>
    /// A colour PadHost with two strokes, and the C API's driver pointed at it with its pad selected.
    /// </summary>
    public sealed class NativePad : IDisposable
    {
        public readonly PadHost Host;
        /// <summary>
        /// The port is chosen once, and the host listens on it for the fixture's whole life.
        /// </summary>
        public readonly int Port = PadHostFixture.FreePort();
        /// <summary>
        /// Connect fills this in. Tests call Connect again after CleanUp, and to read settings back
        /// through a new driver.
        /// </summary>
        public string Name = "";

        public NativePad()
        {
            // The points are in touch units. The signature test below expects these two strokes in
            // both the bio data and the image.
            Host = PadHost.Start(Port, "colour", PadHostFixture.PointsFile(PadHostFixture.Stroke((3000, 7400), (9000, 8000)),
                PadHostFixture.Stroke((11200, 9700), (17000, 7100))), "PH-NATIVE");
            Connect();
        }


        /// <summary>
        /// A new driver on PadHost; its one pad selected.
        /// </summary>
        public void Connect()
        {
            Assert.Equal(0, Native.SetCommunicationType((int)CommunicationType.TCPIP, "127.0.0.1", Port));
            // Single fails unless the host reports exactly one pad.
            Name = Strings(Native.EnumerateDevices()).Single();
            Assert.Equal(0, Native.SetDevice(Name));
        }

        /// <summary>
        /// A zero pointer reads as "", so callers compare strings without null checks.
        /// </summary>
        public static string Bstr(IntPtr text) => text == IntPtr.Zero ? "" : Marshal.PtrToStringBSTR(text);
        public static IntPtr[] Pointers(IntPtr array) => array == IntPtr.Zero ? new IntPtr[0] : PtrArrayMarshal.GetPointers(array).ToArray();
        public static string[] Strings(IntPtr array) => Pointers(array).Select(Bstr).ToArray();
        /// <summary>
        /// A block is a 4-byte length followed by the data, as the document view test builds by
        /// hand. An unreadable block gives an empty array.
        /// </summary>
        public static byte[] Bytes(IntPtr block) => ByteMarshal.FromLengthPrefixedHArray(block).IfNone(new byte[0]);

        public void Dispose()
        {
            // The driver is cleaned up first, then all the wrapper's remaining allocations are
            // freed, and the host is stopped last.
            Native.CleanUp();
            Common.FreeAll();
            Host.Dispose();
        }
    }

    // The driver's jobs through 001's imports, the native shim and the wrapper's exports.
    public class NativeJobsTests : IClassFixture<NativePad>
    {
        private readonly NativePad pad;
        public NativeJobsTests(NativePad pad) => this.pad = pad;

        private static int LastError() => Common.GetLastQuamebexError();

        [Fact]
        public void The_driver_is_replaced_and_cleaned_up_and_finds_and_selects_the_pad()
        {
            // With the driver cleaned up, the state getter returns a zero pointer and sets the
            // last error rather than failing.
            Assert.Equal(0, Native.CleanUp());
            Assert.Equal(IntPtr.Zero, Native.GetDeviceState());
            Assert.Equal((int)Error.DeviceNotConnected, LastError());
            // Nothing listens on a fresh free port, so connecting fails, and the pad stays
            // unselected until Connect runs.
            Assert.Equal((int)Error.ConnectionLost, Native.SetCommunicationType((int)CommunicationType.TCPIP, "127.0.0.1", PadHostFixture.FreePort()));
            pad.Connect();
            Assert.StartsWith("PriraVo GmbH - duraSign 10.0", pad.Name);
            // This check returns 1 or 0 rather than an error code.
            Assert.Equal(1, Native.CheckConnectedDevice(pad.Name));
            Assert.Equal(0, Native.CheckConnectedDevice(pad.Name + "x"));
            Assert.Equal((int)Error.DeviceNotConnected, Native.SetDevice(pad.Name + "x"));
            Assert.Equal((int)Error.DeviceNotConnected, LastError());
        }

        [Fact]
        public void Device_state_features_and_hardware_are_read_as_the_helpers_lay_them_out()
        {
            Assert.Equal(0, Native.SetDeviceBrightness(40));
            // The brightness set just before is read back through the marshalled state struct.
            var state = Marshal.PtrToStructure<StructuredDeviceState>(Native.GetDeviceState());
            Assert.Equal((1, 40, 0), (state.IsValid, state.Brightness, state.PadLocked));
            var features = Marshal.PtrToStructure<StructuredDeviceFeatures>(Native.GetDeviceFeatures());
            Assert.Equal((1, 1, 1), (features.ColorDevice, features.SimpleDialog, features.ContinuousScrolling));
            Assert.Equal((0x22C9, 0x0D01), (Native.GetDeviceVendorId(), Native.GetDeviceProductId()));
            Assert.Equal("PH-NATIVE", NativePad.Bstr(Native.GetDeviceSerialNumber()));
            var size = Native.GetDeviceDisplaySize();
            // The size block holds the width and then the height as two 4-byte ints, at offsets 0
            // and 4.
            Assert.Equal((Native.GetDeviceDisplayWidth(), Native.GetDeviceDisplayHeight()), (Marshal.ReadInt32(size), Marshal.ReadInt32(size, 4)));
            Assert.True(0 < Native.GetDeviceDisplayWidth());
            // The host offers exactly one crypto id. Its pointer is passed back both to describe
            // it and to select it.
            var id = NativePad.Pointers(Native.GetDeviceCryptoIds()).Single();
            Assert.Equal("PadHost RSA 2048", NativePad.Bstr(Native.GetCryptoIdDescription(id)));
            Assert.Equal(0, Native.SetDeviceCryptoId(id));
            Assert.Equal(0, Native.SetLanguageFromString("German"));
            // An unknown language name is rejected as out of range.
            Assert.Equal((int)Error.ArgumentOutOfRange, Native.SetLanguageFromString("xx"));
        }

        [Fact]
        public void A_signature_is_read_as_png_bytes_and_biometric_data()
        {
            Assert.Equal(0, Native.SetSignFinishedMillisecondsTimeout(300));
            Assert.Equal(300, Native.GetSignFinishedMillisecondsTimeout());
            // 99 is not accepted as a sign mode.
            Assert.Equal((int)Error.ArgumentOutOfRange, Native.StartSignatureMode(99));
            Assert.Equal(0, Native.StartSignatureMode((int)SignMode.StandardSign));
            var bio = "";
            // This polls up to 100 times at 100 ms, about 10 s, until the bio data text contains
            // the value it looks for.
            for (var i = 0; i < 100 && !bio.Contains("x11200y1200"); i++)
            {
                Thread.Sleep(100);
                bio = NativePad.Bstr(Native.GetBioData(0));
            }
            Assert.Contains("x3000y7400", bio);

            // The image is the pad's 866x276 signature rectangle (from display x 40; 21.27 touch units a pixel) fitted to 640
            // wide: the first stroke spans 75..283, the second rises from 360 to 561.
            // The image is painted after the bio data, so it is read until the last stroke is in it.
            IntPtr png = IntPtr.Zero;
            // The image stays null until the first read. InkY gives the first row with ink in a
            // column, or 0 when there is none.
            SKBitmap image = null!;
            int InkY(int x) => Enumerable.Range(0, image.Height).FirstOrDefault(y => image.GetPixel(x, y) is var c && 150 < c.Blue && c.Red < 100 && 150 < c.Alpha);
            // Column 540 lies on the second stroke, so reading stops once that stroke has been
            // painted.
            for (var i = 0; i < 50 && (image == null || InkY(540) == 0); i++)
            {
                Thread.Sleep(100);
                // Each earlier block is freed before the next read, so only the last one is left
                // for the Free checked below.
                if (png != IntPtr.Zero) Common.Free(png);
                png = Native.GetSignatureImageAsPng(640, 400);
                image = SKBitmap.Decode(NativePad.Bytes(png));
            }
            // By the rule above, the first stroke starts at 3000 / 21.27 ≈ 141, minus 40 = 101,
            // then × 640 / 866 ≈ 75. Column 180 is on that stroke, 320 falls in the gap, and the
            // second stroke rises, so its first ink row is higher up (smaller y) at 540 than at
            // 400.
            Assert.True(0 < InkY(180) && InkY(320) == 0 && InkY(400) > InkY(540) && 0 < InkY(540));
            // Free returns 1 for a pointer it releases, and the node is then gone.
            Assert.Equal(1, Common.Free(png));
            Assert.True(MemoryTree.FindAdressableNode(png).IsNone);
        }

        [Fact]
        public void A_file_is_copied_to_the_pad_listed_renamed_copied_back_and_deleted()
        {
            string local = Path.GetTempFileName(), back = Path.GetTempFileName();
            File.WriteAllText(local, "for the pad");
            Assert.Equal(0, Native.CopyFileToDevice(local, "native.txt"));
            var info = NativePad.Pointers(Native.GetFileInfos()).Single(i => NativePad.Bstr(Native.GetFileInfoName(i)) == "native.txt");
            // "for the pad" is 11 characters.
            Assert.Equal(11, Native.GetFileInfoSize(info));
            Assert.Equal(0, Native.CopyFileFromDevice("native.txt", back));
            Assert.Equal("for the pad", File.ReadAllText(back));
            Assert.Equal(0, Native.RenameFileOnDevice("native.txt", "renamed.txt"));
            var infos = Native.GetFileInfos();
            var renamed = NativePad.Pointers(infos).Single(i => NativePad.Bstr(Native.GetFileInfoName(i)) == "renamed.txt");
            // Deleting takes the file info pointer, not the file name.
            Assert.Equal(0, Native.DeleteFile(renamed));
            // Freeing the array also drops the info pointers it holds, as the check on renamed
            // shows.
            Assert.Equal(1, Common.Free(infos));
            Assert.True(MemoryTree.FindAdressableNode(renamed).IsNone);
            // Copying a deleted file fails, and the same code is stored as the last error.
            var error = Native.CopyFileFromDevice("renamed.txt", back);
            Assert.NotEqual(0, error);
            Assert.Equal(error, LastError());
        }

        [Fact]
        public void A_button_config_is_set_on_the_pad_and_read_back_by_a_new_driver()
        {
            // Picks the only config of Repeat kind from a bar array.
            IntPtr Repeat(IntPtr bar) => NativePad.Pointers(bar).Single(c => Native.GetButtonConfigKind(c) == (int)ButtonKind.Repeat);
            var bar = Native.GetButtonConfigsInMode((int)ButtonBarMode.Signature);
            var repeat = Repeat(bar);
            // unchecked lets a colour value above int.MaxValue pass as an int.
            Assert.Equal(0, Native.SetButtonConfigColor(repeat, unchecked((int)0xFF102030)));
            Assert.Equal(0, Native.SetButtonConfigEnabled(repeat, 0));
            Assert.Equal(0, Native.SetButtonConfigs(bar, 1));
            // A new driver reads the bar back from the pad, so the checked values come from the
            // host.
            pad.Connect();
            var again = Repeat(Native.GetButtonConfigsInMode((int)ButtonBarMode.Signature));
            Assert.Equal((unchecked((int)0xFF102030), 0, 1), (Native.GetButtonConfigColor(again), Native.GetButtonConfigEnabled(again), Native.GetButtonConfigVisible(again)));
            Assert.Equal((int)Error.INVALID_VALUE, Native.SetButtonConfigs(IntPtr.Zero, 0));
            // A zero pointer makes the getter return 0 and sets INVALID_VALUE as the last error.
            Assert.Equal(0, Native.GetButtonConfigKind(IntPtr.Zero));
            Assert.Equal((int)Error.INVALID_VALUE, LastError());
        }

        /// <summary>
        /// Reads the raw mode value from the marshalled device state.
        /// </summary>
        private static int Mode() => Marshal.PtrToStructure<StructuredDeviceState>(Native.GetDeviceState()).Mode;

        private static string[] Files() => NativePad.Pointers(Native.GetFileInfos()).Select(i => NativePad.Bstr(Native.GetFileInfoName(i))).ToArray();

        [Fact]
        public void Simple_dialog_continuous_scroll_document_view_and_palette_switch_the_pad()
        {
            Assert.Equal(0, Native.SDialogSetMode());
            Assert.Equal((int)DeviceMode.SimpleDialogSign, Mode());
            Assert.Equal(0, Native.SDialogSetText("Hello", 10, 10, unchecked((int)0xFF000000), -1));
            Assert.Equal(0, Native.SetCustomerLogoMode());
            // Once the pad is back in customer logo mode, simple dialog text is refused.
            Assert.Equal((int)Error.ACTION_NOT_ALLOWED, Native.SDialogSetText("Hello", 10, 10, 0, -1));
            Assert.Equal((int)Error.ACTION_NOT_ALLOWED, LastError());
            Assert.Equal(0, Native.SetContinuousScrollMode(2, 4, 0, 0, "Sign", 640, 702));
            // The raw mode value is compared as a number.
            Assert.Equal(15, Mode());
            var png = File.ReadAllBytes(TestImages.Png(SKColors.Yellow));
            // Builds a length-prefixed block: a 4-byte length, then the PNG bytes.
            var image = Marshal.AllocHGlobal(4 + png.Length);
            Marshal.WriteInt32(image, png.Length);
            Marshal.Copy(png, 0, image + 4, png.Length);
            Assert.Equal(0, Native.SetDocumentViewing(image, 1, 2));
            Assert.Equal((int)DeviceMode.DocumentView, Mode());
            Marshal.FreeHGlobal(image);
            Assert.Equal(0, Native.SetPalette(1, 0, 10, 0, 0));
            // A zero colour pointer is rejected.
            Assert.Equal((int)Error.INVALID_VALUE, Native.UpdatePaletteColors(1, IntPtr.Zero));
            // Leaves the pad in customer logo mode for the tests that run after this one.
            Assert.Equal(0, Native.SetCustomerLogoMode());
        }

        [Fact]
        public void Promo_screens_are_uploaded_to_and_removed_from_the_pad()
        {
            Assert.Equal(0, Native.SetPromoScreenFromPath(TestImages.Png(SKColors.Green), 1, (int)DisplayOrientation.DEG_0, 5));
            // Promo screen 1 at 0 degrees shows up in the file list under this name.
            Assert.Contains("PromoScreen1L.soi", Files());
            Assert.Equal(0, Native.DeletePromoScreen(1, (int)DisplayOrientation.DEG_0));
            Assert.DoesNotContain("PromoScreen1L.soi", Files());
        }

        [Fact]
        public void The_pad_is_calibrated_and_reset_but_not_unlocked_without_an_admin_key()
        {
            // Unlocking is refused because no admin key has been set; the same code becomes the
            // last error.
            Assert.Equal((int)Error.ADMINKEY_NOT_SET, Native.SetAdminKeyToUnlockDevice("key"));
            Assert.Equal((int)Error.ADMINKEY_NOT_SET, LastError());
            Assert.Equal(0, Native.CalibrateSensor());
            Assert.Equal((int)DeviceMode.Calibrate, Mode());
            Assert.Equal(0, Native.ResetDevice());
            // The reset takes the pad from calibration back to customer logo mode.
            Assert.Equal((int)DeviceMode.CustomerLogo, Mode());
        }

        [Fact]
        public void The_preliminary_hash_gives_an_encrypted_aes_key()
        {
            Assert.Equal((int)Error.INVALID_VALUE, Native.SetPreliminaryDocumentHash32(IntPtr.Zero));
            var hash = Marshal.AllocHGlobal(32);
            // The hash is the 32 bytes 0, 1, … 31.
            Marshal.Copy(Enumerable.Range(0, 32).Select(i => (byte)i).ToArray(), 0, hash, 32);
            Assert.Equal(0, Native.SetPreliminaryDocumentHash32(hash));
            Marshal.FreeHGlobal(hash);
            // 256 bytes is 2048 bits, the size of the pad's RSA 2048 crypto id.
            Assert.Equal(256, NativePad.Bytes(Native.GetEncryptedAesKey()).Length);
        }

        [Fact]
        public void The_driver_certificate_file_is_kept_and_an_image_goes_to_soi_and_back()
        {
            var cert = Path.GetTempFileName();
            File.WriteAllText(cert, "<cert/>");
            // The file is rejected, yet its bytes are kept and read back unchanged.
            Assert.Equal((int)Error.GENERAL_FAILURE, Native.SetDriverXmlCertificateFromPath(cert));
            Assert.Equal(File.ReadAllBytes(cert), NativePad.Bytes(Native.GetDriverXmlCertificate()));
            string soi = Path.GetTempFileName() + ".soi", back = Path.GetTempFileName() + ".png";
            Assert.Equal(0, Native.ConvertImageToSoi(TestImages.Png(SKColors.Blue), soi));
            Assert.Equal(0, Native.ConvertSoiToImage(soi, back));
            using var image = SKBitmap.Decode(back);
            Assert.Equal((200, 100), (image.Width, image.Height));
            // Png draws its rectangle over rows 25..45 and its circle over x 113..153, so (100,
            // 50) is blue background.
            Assert.True(image.GetPixel(100, 50) is var c && c.Blue > 200 && c.Red < 50);
        }
    }
}
