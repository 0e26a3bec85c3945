using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Sig.DeviceAPI;
using Sig.Tests.Crypto;
using SkiaSharp;
using Xunit;

namespace Sig.Tests.Driver
{
    /// <summary>
    /// Promo screens, button bars, capture, image, biometric data and document hash
    /// against PadHost; the grey pad's plain capture is in SigningTests.
    /// </summary>
    public class JobsSigningTests
    {
        /// <summary>
        /// Two strokes shared by every test whose pad replays the points file.
        /// </summary>
        private static readonly (int x, int y, int pressure)[][] ColourStrokes =
            { PadHostFixture.Stroke((3000, 7400), (9000, 8000)), PadHostFixture.Stroke((11200, 9700), (17000, 7100)) };

        /// <summary>
        /// With points false, no points file is given, so the pad sends no pen input. The pad is
        /// selected before it is returned.
        /// </summary>
        private static PadHostFixture Pad(string product = "colour", bool points = true)
        {
            var pad = new PadHostFixture(product, points ? PadHostFixture.PointsFile(ColourStrokes) : null);
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            return pad;
        }

        /// <summary>
        /// Signs with the points file; the capture ends with SignFinished or the pad's OK.
        /// </summary>
        private static void Capture(PadHostFixture pad)
        {
            using var done = new ManualResetEventSlim();
            EventHandler<ButtonEventArgs> button = (_, _) => done.Set();
            EventHandler finished = (_, _) => done.Set();
            pad.Driver.ButtonEvent += button;
            pad.Driver.SignFinished += finished;
            Assert.Equal(Error.SUCCESS, pad.Driver.StartSignatureMode(SignMode.ColorPad));
            Assert.True(done.Wait(20000));
            // The handlers are removed before done is disposed, so a late event cannot call Set on
            // a disposed event or fire in a later capture.
            pad.Driver.ButtonEvent -= button;
            pad.Driver.SignFinished -= finished;
        }

        /// <summary>
        /// A GUID name keeps files from different tests apart. The file itself is not created.
        /// </summary>
        private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        /// <summary>
        /// Index i maps to x = i % width and y = i / width. With width 640, i = 1300 gives (20, 2).
        /// </summary>
        private static int Count(SKBitmap image, Func<SKColor, bool> colour) =>
            Enumerable.Range(0, image.Width * image.Height).Count(i => colour(image.GetPixel(i % image.Width, i / image.Width)));

        /// <summary>
        /// Checks a SHA-256 hash signed with PKCS#1 v1.5 padding.
        /// </summary>
        private static bool Verifies(X509Certificate2 certificate, byte[] hash, byte[] signature) =>
            certificate.GetRSAPublicKey().VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        [Fact]
        public void A_promo_screen_is_uploaded_with_its_time_and_removed()
        {
            using var pad = Pad(points: false);
            var d = pad.Driver;
            // Slot 2 gets 700 and slot 4 gets 30; PromoScreen.cfg is expected to hold both times.
            Assert.Equal(Error.SUCCESS, d.UploadPromoScreen(TestImages.Png(SKColors.Red), 2, DisplayOrientation.DEG_90, 700));
            Assert.Equal(Error.SUCCESS, d.UploadPromoScreen(TestImages.Png(SKColors.Red), 4, DisplayOrientation.DEG_90, 30));

            var config = TempFile(".cfg");
            Assert.Equal(Error.SUCCESS, d.CopyFileFromDevice("PromoScreen.cfg", config));
            Assert.Contains("P:1,700,1,30", File.ReadAllText(config));
            var (soi, png) = (TempFile(".soi"), TempFile(".png"));
            // Slot 2 in DEG_90 is expected on the pad as PromoScreen2P.soi.
            Assert.Equal(Error.SUCCESS, d.CopyFileFromDevice("PromoScreen2P.soi", soi));
            Assert.Equal(Error.SUCCESS, d.ConvertSoiToImage(soi, png));
            Assert.Equal(SKColors.Red, SKBitmap.Decode(png).GetPixel(10, 10));

            Assert.Equal(Error.SUCCESS, d.RemovePromoscreen(2, DisplayOrientation.DEG_90));
            d.GetFileInfo(out var files);
            Assert.DoesNotContain(files, f => f.Name == "PromoScreen2P.soi");
        }

        [Fact]
        public void A_changed_button_bar_persists_through_a_reset_and_the_pads_ok_raises_ButtonEvent()
        {
            using var pad = Pad();
            var d = pad.Driver;
            Assert.Equal(Error.SUCCESS, d.GetButtonConfig(out ButtonBar bar, ButtonBarMode.Signature));
            Assert.True(bar.Configs[ButtonKind.Ok].Enabled);
            bar.Configs[ButtonKind.Ok].Enabled = false;
            // FromArgb sets alpha 255 and RGB 1, 2, 3, which are read back after the reset.
            bar.Configs[ButtonKind.Cancel].FromArgb(255, 1, 2, 3);
            Assert.Equal(Error.SUCCESS, d.SetButtonConfig(bar, persist: true));

            // The reset clears what was not persisted; SetDevice drops the driver's cached bars.
            Assert.Equal(Error.SUCCESS, d.ResetDevice());
            Assert.Equal(Error.SUCCESS, d.SetDevice(pad.PadName()));
            Assert.Equal(Error.SUCCESS, d.GetButtonConfig(out ButtonBar back, ButtonBarMode.Signature));
            Assert.False(back.Configs[ButtonKind.Ok].Enabled);
            Assert.Equal((1, 2, 3), (back.Configs[ButtonKind.Cancel].R, back.Configs[ButtonKind.Cancel].G, back.Configs[ButtonKind.Cancel].B));

            var pressed = new TaskCompletionSource<ButtonKind>();
            // TrySetResult keeps only the first button, since more events may follow.
            d.ButtonEvent += (_, e) => pressed.TrySetResult(e.ButtonKind);
            Assert.Equal(Error.SUCCESS, d.StartSignatureMode(SignMode.ColorPad));
            Assert.True(pressed.Task.Wait(20000));
            Assert.Equal(ButtonKind.Ok, pressed.Task.Result);
            // Without a mode argument, the current bar is returned, which is the signature bar
            // during capture.
            Assert.Equal(Error.SUCCESS, d.GetButtonConfig(out ButtonBar current));
            Assert.Equal(ButtonBarMode.Signature, current.ButtonBarMode);
        }

        [Fact]
        public void A_colour_pad_capture_raises_its_events_and_stops_on_request()
        {
            using var pad = Pad();
            var d = pad.Driver;
            int started = 0, down = 0, up = 0, images = 0, timedOut = 0, buttons = 0;
            var finished = new ManualResetEventSlim();
            d.SignStarted += (_, _) => Interlocked.Increment(ref started);
            // The ref conditional picks the down or up counter from the event type.
            d.PenEvent += (_, e) => Interlocked.Increment(ref e.PenEventType == PenEventType.PenDown ? ref down : ref up);
            d.SignImgChanged += (_, _) => Interlocked.Increment(ref images);
            d.SignHasTimedOut += () => Interlocked.Increment(ref timedOut);
            d.SignFinished += (_, _) => finished.Set();
            d.ButtonEvent += (_, _) => Interlocked.Increment(ref buttons);
            d.SignImgChangedThrottle = TimeSpan.FromMilliseconds(10);
            // A 10 ms throttle reads back as 50 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(50), d.SignImgChangedThrottle);
            // The 200 ms sign timeout is expected to raise SignHasTimedOut exactly once.
            d.SignTimeout = TimeSpan.FromMilliseconds(200);
            d.SignFinishedMillisecondsTimeout = 300;
            Assert.Equal(Error.SUCCESS, d.SetSignatureRectangle(100, 300, 800, 200));
            Assert.Equal(Error.SUCCESS, d.SetSignText("Please sign here", 20));

            Assert.Equal(Error.SUCCESS, d.StartSignatureMode(SignMode.ColorPad));
            Assert.True(finished.Wait(20000));
            // Gives handlers still running on other threads time to finish before the counts are
            // read.
            Thread.Sleep(300);
            Assert.Equal((1, 2, 2, 1), (started, down, up, timedOut));
            Assert.True(0 < images);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureImage(out Bitmap raw));
            // The raw image has the 800 × 200 size of the signature rectangle.
            Assert.Equal(new Size(800, 200), raw.Size);

            // A capture stopped at its start, here in portrait, ends: neither SignFinished nor the pad's later OK arrive.
            d.DeviceProperties.Status.DisplayOrientation = DisplayOrientation.DEG_90;
            Assert.Equal(Error.SUCCESS, d.SetSignatureRectangle());
            d.SignTimeout = TimeSpan.Zero;
            finished.Reset();
            var restarted = new ManualResetEventSlim();
            d.SignStarted += (_, _) => restarted.Set();
            Assert.Equal(Error.SUCCESS, d.StartSignatureMode(SignMode.ColorPad));
            Assert.True(restarted.Wait(20000));
            Assert.Equal(Error.SUCCESS, d.StopSignatureCapture());
            // A 2.5 s wait shows that no SignFinished follows the stop.
            Assert.False(finished.Wait(2500));
            Assert.Equal(0, buttons);
        }

        [Fact]
        public void The_signature_image_honours_the_options_in_each_form_and_is_stamped()
        {
            using var pad = Pad();
            var d = pad.Driver;
            // Ink matches the first capture's blue-dominant strokes; Green matches the Lime line
            // set for the second.
            bool Ink(SKColor c) => 150 < c.Alpha && c.Green < 100 && 100 < c.Blue;
            bool Green(SKColor c) => 150 < c.Alpha && 100 < c.Green && c.Red < 100 && c.Blue < 100;
            d.ReadSignatureImageOptions.LineWidth = 1;
            d.SignFinishedMillisecondsTimeout = 300;
            Capture(pad);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureImage(640, 320, out byte[] thin));

            var options = d.ReadSignatureImageOptions;
            (options.LineWidth, options.LineColor, options.BackgroundColor) = (4, Color.Lime, Color.Yellow);
            Capture(pad);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureImage(640, 320, out byte[] thick));
            var (before, after) = (SKBitmap.Decode(thin), SKBitmap.Decode(thick));
            Assert.Equal(0, Count(after, Ink));
            // A line width of 4 instead of 1 should give more than twice as many coloured pixels.
            Assert.True(2 * Count(before, Ink) < Count(after, Green));
            Assert.Equal(SKColors.Yellow, after.GetPixel(320, 300));
            Assert.True(500 < TestImages.RedPixels(after, after.Height));

            var jpeg = TempFile(".jpg");
            Assert.Equal(Error.SUCCESS, d.ReadSignatureImage(300, 150, jpeg));
            // FF D8 is the JPEG start-of-image marker; the .jpg extension selects the format.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpeg).Take(2));
            options.Alignment = Alignments.None;
            // With Alignments.None, the width fills 400 while the height stays smaller.
            Assert.Equal(Error.SUCCESS, d.ReadSignatureImage(400, 400, out Bitmap kept));
            Assert.Equal(400, kept.Width);
            Assert.True(kept.Height < 400);
            // With ResizeOptions.None, the requested 100 × 100 is ignored and the raw size is
            // returned.
            options.ResizeOptions = ResizeOptions.None;
            Assert.Equal(Error.SUCCESS, d.ReadSignatureImage(100, 100, out Bitmap unsized));
            Assert.Equal(Error.SUCCESS, d.ReadSignatureImage(out Bitmap raw));
            Assert.Equal(raw.Size, unsized.Size);
        }

        [Fact]
        public void Biometric_data_holds_the_sent_points_plain_or_decrypted_with_the_pads_key()
        {
            using var pad = Pad();
            var d = pad.Driver;
            var sent = ColourStrokes.SelectMany(s => s).Select(p => (p.x, p.y, p.pressure)).ToArray();
            (int, int, int)[] Inked(string text) => Regex.Matches(text, @"x(\d+)y(\d+)z(\d+)").Cast<Match>()
                .Select(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)))
                .Where(p => 0 < p.Item3).ToArray();

            // With a preliminary hash the pad encrypts the biodata with its AES key.
            var hash = TestPki.Sha256(new byte[] { 1, 2, 3 });
            Assert.Equal(Error.SUCCESS, d.SetPreliminaryDocumentHash(hash));
            Capture(pad);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureBiometricData(out var encrypted, 0));
            Assert.NotEqual(sent, Inked(encrypted));
            Assert.Equal(Error.SUCCESS, d.GetEncryptedAESKey(out var encryptedKey));
            // The AES key is recovered with the pad's RSA key and the same preliminary hash; the
            // PEM route below must give the same key.
            Assert.Equal(Error.SUCCESS, d.DecryptAESKey(out var key, encryptedKey, hash, pad.Host.PadKey));
            var pem = TempFile(".pem");
            using (var writer = new StreamWriter(pem))
                new PemWriter(writer).WriteObject(DotNetUtilities.GetRsaKeyPair(pad.Host.PadKey).Private);
            Assert.Equal(Error.SUCCESS, d.DecryptAESKey(out var keyFromPem, encryptedKey, hash, pem));
            Assert.Equal(key, keyFromPem);
            Assert.Equal(Error.SUCCESS, d.DecryptBiometricData(out var decrypted, encrypted, key));
            Assert.Equal(sent, Inked(decrypted));
            Assert.Equal(Error.SUCCESS, d.ReadSignatureRTC(out var clock));
            // The pad clock must lie within one minute of local time.
            Assert.True(Math.Abs((clock - DateTime.Now).TotalMinutes) < 1);

            // Real-time decryption with the pad's key: both formats hold the points as sent.
            Assert.Equal(Error.SUCCESS, d.RealTimeDecryption.SetKeyFromRSAParameters(pad.Host.PadKey));
            Capture(pad);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureBiometricData(out var text, 0));
            Assert.Equal(sent, Inked(text));
            Assert.Equal(Error.SUCCESS, d.ReadSignatureBiometricData(out var base64, 1));
            var bytes = Convert.FromBase64String(base64);
            // Format 1 is base64 of four-byte ints, six per point, with x, y and pressure first.
            // For example, 48 bytes give 12 ints, which is two points.
            var ints = Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToInt32(bytes, 4 * i)).ToArray();
            Assert.Equal(sent, Enumerable.Range(0, ints.Length / 6).Select(i => (ints[6 * i], ints[6 * i + 1], ints[6 * i + 2]))
                .Where(p => 0 < p.Item3).ToArray());
        }

        [Fact]
        public void The_final_hash_is_signed_by_the_pad_or_by_a_loaded_certificate_and_verifies()
        {
            using var pad = Pad();
            var d = pad.Driver;
            var final = TestPki.Sha256(new byte[] { 4, 5, 6 });
            // The preliminary hash is set before capture; the final hash comes after it.
            Assert.Equal(Error.SUCCESS, d.SetPreliminaryDocumentHash(TestPki.Sha256(new byte[] { 1 })));
            Capture(pad);
            var dialog = new TaskCompletionSource<ButtonKind>();
            d.ButtonEvent += (_, e) => dialog.TrySetResult(e.ButtonKind);
            Assert.Equal(Error.SUCCESS, d.SetFinalDocumentHash(final, false));
            // The final hash is confirmed on the pad, and its OK arrives as a ButtonEvent.
            Assert.True(dialog.Task.Wait(10000));
            Assert.Equal(ButtonKind.Ok, dialog.Task.Result);

            Assert.Equal(Error.SUCCESS, d.ReadSignatureSignedDocumentHash(out var signed));
            Assert.Equal(Error.SUCCESS, d.ReadSignatureCertificate(out var padCertificate, false));
            Assert.True(Verifies(padCertificate, final, signed));
            Assert.Equal(Error.SUCCESS, d.ReadSignaturePublicNotaryKey(out byte[] notaryKey));
            // The notary key is the pad certificate's public key, so the moduli must match.
            Assert.Equal(padCertificate.GetRSAPublicKey().ExportParameters(false).Modulus,
                RsaPublicKeyStructure.GetInstance(notaryKey).Modulus.ToByteArrayUnsigned());
            Assert.Equal(Error.SUCCESS, d.ReadSignaturePublicNotaryKey(out string notaryKeyHex));
            // The string form is the same bytes as lowercase hex without dashes, so {0xAB, 0x01}
            // becomes "ab01".
            Assert.Equal(BitConverter.ToString(notaryKey).Replace("-", "").ToLower(), notaryKeyHex);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureNotaryInfo(out var notaryInfo));
            Assert.Contains(padCertificate.Subject, notaryInfo);

            // Software signing with a certificate and key made here, from PKCS#12 and from PEM.
            var keys = TestPki.NewKeys();
            var certificate = TestPki.NewCertificate("CN=Signing test", keys.Public, null, keys.Private);
            var (p12, pem) = (TempFile(".p12"), TempFile(".pem"));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("signer", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            using (var file = File.Create(p12)) store.Save(file, "secret".ToCharArray(), new SecureRandom());
            using (var writer = new StreamWriter(pem)) new PemWriter(writer).WriteObject(keys.Private);
            var mine = new X509Certificate2(certificate.GetEncoded());

            Assert.Equal(Error.SUCCESS, d.SetCertificate.FromPKCS12File(p12, "secret"));
            // The blocking and async forms must each sign with the loaded software key.
            Assert.Equal(Error.SUCCESS, d.SetFinalDocumentHashBlocking(final).Error);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureSignedDocumentHash(out signed));
            Assert.True(Verifies(mine, final, signed));
            Assert.Equal(Error.SUCCESS, d.ReadSignatureCertificate(out var read));
            Assert.Equal(mine.Thumbprint, read.Thumbprint);

            // The PEM holds the same private key, so signatures still verify against the same
            // certificate.
            Assert.Equal(Error.SUCCESS, d.SetCertificate.FromRSAPrivatePem(pem));
            Assert.Equal(Error.SUCCESS, d.SetFinalDocumentHashAsync(final).Result.Error);
            Assert.Equal(Error.SUCCESS, d.ReadSignatureSignedDocumentHash(out signed));
            Assert.True(Verifies(mine, final, signed));
        }

        [Fact]
        public void Wrong_input_and_a_missing_file_are_refused()
        {
            using var pad = Pad("grey", points: false);
            var d = pad.Driver;
            // Nothing has been captured yet, so there is no image to read.
            Assert.Equal(Error.ReadingSignatureImageFailed, d.ReadSignatureImage(100, 100, out byte[] _));
            Assert.Equal(Error.ArgumentOutOfRange, d.StartSignatureMode((SignMode)99));
            Assert.Equal(Error.SUCCESS, d.SetSignatureRectangle(0, 0, 4000, 4000));
            // The oversized rectangle is accepted when set and refused only when capture starts.
            Assert.Equal(Error.GENERAL_FAILURE, d.StartSignatureMode(SignMode.StandardSign));
            // Sixteen bytes is out of range; the SHA-256 hashes used elsewhere are 32 bytes.
            Assert.Equal(Error.ArgumentOutOfRange, d.SetFinalDocumentHashBlocking(new byte[16], false).Error);
            Assert.Equal(Error.INVALID_VALUE, d.UploadPromoScreen(TestImages.Png(SKColors.Red), 11, DisplayOrientation.DEG_0, 5));
            // TempFile only makes a name, so this file never exists.
            Assert.Equal(Error.FileNotFound, d.SetSignBackground(TempFile(".png")));
        }
    }
}
