/*
 * Exposes signature pad operations as Error-returning methods with results in out parameters:
 * button bar setup, decrypting the AES key and biometric data, reading pad files, biometric
 * frames, notary data, certificates, the signed hash and the clock, rendering the signature image,
 * removing promo screens and renaming pad files. Most methods compose LanguageExt Either and
 * Option values over shared state set elsewhere, such as eitDevice, optDevice, _bioDataFrames and
 * the optional delegates encryptedAesKey, signedDocHash and _getSignatureImage. In most public
 * methods a caught exception whose message is "SetFeature failed." or "GetFeature failed." becomes
 * ConnectionLost and any other becomes ExceptionCaught. Every image overload goes through the
 * private ReadSignatureImage, which post-processes with ResizeEmbedStamp.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using LanguageExt;
using LanguageExt.Common;
using NLog;
using Sig.Crypto;
using Sig.CryptoLibrary;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using Sig.Crypto.BioBlocks;
using Sig.DeviceAPI.Internal;
using Sig.DeviceAPI.Internal.Helper;
using Sig.DeviceAPI.Internal.Pad;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using System.Diagnostics;
using static LanguageExt.Prelude;
using RsaParameters = System.Security.Cryptography.RSAParameters;

namespace Sig.DeviceAPI
{
    public partial class Driver : IDriver, IDisposable
    {
        /// <summary>
        /// Sends the device only what Diff of the cached bar for the same ButtonBarMode yields
        /// against the input, and caches the Merge of the two. If no bar is cached for that mode,
        /// the full input is both sent and cached.
        /// </summary>
        public Error SetButtonConfig(ButtonBar buttonBar, bool persist = false)
        {
            logger.Debug(
                "Inputs = {inputs}"
                , new { buttonBar, persist }
            );

            try
            {
                var optCachedButtonBar = getCachedButtonBar(buttonBar.ButtonBarMode);
                // With no cached bar the input itself is the diff, so the first call for a mode
                // always transmits the complete configuration.
                var diffedButtonBar =
                      optCachedButtonBar.Map(x => x.Diff(buttonBar))
                    .IfNone(buttonBar);
                // The merged bar is what later calls diff against, so the cache stays a full
                // picture of the mode's bar even though only deltas are sent.
                var mergedButtonBar =
                      optCachedButtonBar.Map(x => x.Merge(diffedButtonBar))
                    .IfNone(diffedButtonBar);

                // The cache update sits in Do, so it runs only when a device is present and
                // SetButtonBar returns Right; a Left leaves the cache unchanged and its Error is
                // returned, and a Right is mapped to SUCCESS.
                var ret = eitDevice
                    .Bind(d => Internal.Pad.PadButtons.SetButtonBar(d, diffedButtonBar, persist))
                    .Do(_ => { buttonBarCache = buttonBarCache.AddOrUpdate(diffedButtonBar.ButtonBarMode, mergedButtonBar); })
                    .IfRight(Error.SUCCESS);

                logger.Debug(
                    "Returns {return}({asInt})"
                    , ret, (int)ret
                );

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                // Exceptions are told apart only by message text: these two HID feature messages
                // are read as a lost connection, anything else as a generic exception.
                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// encryptedAesKey is an optional factory: Bind invokes it only when it is set. Both an
        /// unset factory and a factory returning None give GENERAL_FAILURE with bioKey left null.
        /// </summary>
        public Error GetEncryptedAESKey(out byte[] bioKey)
        {
            bioKey = null;

            try
            {
                // Invoking the factory here means the key is produced at call time, not read from
                // a stored array.
                var theBioKey = encryptedAesKey.Bind(x => x.Invoke());

                bioKey = theBioKey.IfNoneUnsafe(() => null);

                if (bioKey == null)
                {
                    var err = Error.GENERAL_FAILURE;

                    logger.Error("{error}. Could not read the EncryptedAesKey.", err);

                    return err;
                }

                var ret = Error.SUCCESS;

                logger.Debug(
                    "Returns {return}({asInt} and aesKey = {aesKey})", ret, (int)ret, BitConverter.ToString(bioKey)
                );

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// Recovers the AES key in two stages: RSA-decrypt encryptedAesKey with the given private
        /// parameters and CertHelper.RSAEncPadding, then AES-decrypt the first 32 bytes of that
        /// result using preliminaryDocumentHash as the AES key. Each stage's catch records its own
        /// Error and rethrows, so the outer catch reports which stage failed.
        /// </summary>
        public Error DecryptAESKey(
        out byte[] aesKey,
        byte[] encryptedAesKey,
        byte[] preliminaryDocumentHash,
        RsaParameters rsaParameters)
        {
            logger.Debug("Inputs = {inputs} and sensitive data.", new { encryptedAesKey, preliminaryDocumentHash });

            var ret = Error.SUCCESS;

            // aesKey is allocated before any work, so callers always receive a 32-byte array, even
            // on failure; only the success path fills it.
            aesKey = new byte[32];

            try
            {
                byte[] temp;

                try
                {
                    using (var rsa = System.Security.Cryptography.RSA.Create(rsaParameters))
                    {
                        temp = rsa.Decrypt(encryptedAesKey, CertHelper.RSAEncPadding);
                    }
                }
                catch
                {
                    // Any RSA failure, including malformed parameters rejected by RSA.Create, is
                    // reported as RsaDecryptionFailed.
                    ret = Error.RsaDecryptionFailed;

                    throw;
                }

                try
                {
                    using (var aes = AesMode.Create())
                    {
                        // Setting Key throws when preliminaryDocumentHash is not a valid AES key
                        // length (16, 24 or 32 bytes), and that exception is caught below as
                        // AesDecryptionFailed.
                        aes.Key = preliminaryDocumentHash;

                        var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                        // Exactly 32 bytes (two 16-byte AES blocks) are read from temp, so the RSA
                        // plaintext must be at least 32 bytes long or this call throws.
                        decryptor.TransformBlock(temp, 0, 32, aesKey, 0);
                    }
                }
                catch
                {
                    ret = Error.AesDecryptionFailed;

                    throw;
                }

                ret = Error.SUCCESS;

                logger.Debug(
                    "Returns {return}({asInt})",
                    ret, (int)ret
                );

                return ret;
            }

            catch (Exception ex)
            {
                // ret is still SUCCESS only when the exception came from outside both staged
                // blocks, so it is relabelled as a generic ExceptionCaught.
                if (ret == Error.SUCCESS)
                {
                    ret = Error.ExceptionCaught;
                }

                logger.Error(
                    "Returns {return}({asInt})",
                    ret, (int)ret);

                logger.Error(ex, ExceptionCaughtLogMessage);

                return ret;
            }
        }

        /// <summary>
        /// Loads an RSA private key from a PEM file at path through PemHelper and delegates to the
        /// RSAParameters overload, whose Error and aesKey pass straight through. A missing or
        /// unreadable key gives GENERAL_FAILURE.
        /// </summary>
        public Error DecryptAESKey(out byte[] aesKey,
                                   byte[] encryptedAesKey,
                                   byte[] preliminaryDocumentHash,
                                   string path)
        {
            aesKey = new Byte[32];

            var ret = Error.SUCCESS;

            try
            {
                var rsaParamsOpt = PemHelper.GetRSAPrivateKey(path: path);

                if (!rsaParamsOpt.HasValue)
                {
                    logger.Error("Could not get the private RSA key.");

                    return Error.GENERAL_FAILURE;
                }

                return DecryptAESKey(out aesKey,
                         encryptedAesKey: encryptedAesKey,
                         preliminaryDocumentHash: preliminaryDocumentHash,
                         rsaParamsOpt.Value);
            }

            catch (Exception ex)
            {
                // Nothing in this method changes ret before this point, so any exception here, for
                // example from reading the PEM file, maps to ExceptionCaught.
                if (ret == Error.SUCCESS)
                {
                    ret = Error.ExceptionCaught;
                }

                logger.Error(
                    "Returns {return}({asInt})",
                    ret, (int)ret);

                logger.Error(ex, ExceptionCaughtLogMessage);

                return ret;
            }
        }

        /// <summary>
        /// Parses the encrypted text into BioBlockFT blocks, decrypts each block's biodata with one
        /// BioBlockDecryptor built from aesKey, and serializes the blocks back with
        /// BioText.ToString. A parse failure happens outside the inner try and so reports
        /// ExceptionCaught; a decryption failure reports AesDecryptionFailed.
        /// </summary>
        public Error DecryptBiometricData(
            out string bioDataXYZFLT,
            string encryptedBioDataXYFLT,
            byte[] aesKey)
        {
            // aesKey.Length is read before the try, so a null aesKey raises an exception to the
            // caller here instead of returning an Error.
            logger.Debug("Inputs: An AES key of size {size} and {encryptedBioData}"
                , aesKey.Length, encryptedBioDataXYFLT);

            var ret = Error.SUCCESS;

            bioDataXYZFLT = String.Empty;

            try
            {
                var bioBlockFTs = BioText.Parse(encryptedBioDataXYFLT);

                var bioDatas = ImmutableList<BioBlockFT>.Empty;

                try
                {
                    // One decryptor instance is shared by all blocks, and the blocks are processed
                    // in their parsed order.
                    var bioBlockDecryptor = new BioBlockDecryptor(aesKey);

                    for (int i = 0; i < bioBlockFTs.Count; i++)
                    {
                        var bioBlockFT = bioBlockFTs[i];

                        // The decrypted bytes replace the encrypted ones on the parsed block
                        // object before it is added to the output list.
                        bioBlockFT.biodata = bioBlockDecryptor.Transform(bioBlockFT.biodata);

                        bioDatas = bioDatas.Add(bioBlockFT);
                    }
                }
                catch
                {
                    ret = Error.AesDecryptionFailed;

                    throw;
                }

                // Because the blocks were updated in place above, they hold decrypted values, so
                // only the block number is logged.
                for (var i = 0; i < bioBlockFTs.Count; i++)
                {
                    var b = bioBlockFTs[i].biodata;

                    logger.Debug(
                        "Decrypted block {index}", i
                    );
                }

                // bioDatas holds the blocks in the same order as the input, so the output keeps
                // the input's block sequence.
                bioDataXYZFLT = BioText.ToString(bioDatas);

                ret = Error.SUCCESS;

                logger.Debug(
                    "Returns {return}({asInt} and decrypted biodata length = {length})",
                    ret, (int)ret, bioDataXYZFLT.Length);

                return ret;
            }

            catch (Exception ex)
            {
                if (ret == Error.SUCCESS)
                {
                    ret = Error.ExceptionCaught;
                }

                logger.Error(
                    "Returns {return}({asInt})",
                    ret, (int)ret);

                logger.Error(ex, ExceptionCaughtLogMessage);

                return ret;
            }
        }

        /// <summary>
        /// Reads the pad's file list inside config mode and converts it with ToPadFileInfos, then
        /// always asks the pad to switch to customer logo mode when a device is present, whatever
        /// the listing returned.
        /// </summary>
        public Error GetFileInfo(out List<PadFileInfo> fileList)
        {
            fileList = null;

            try
            {
                var optFileListSeq =
                        eitDevice
                        .Map(d => ConfigMode.RunInConfigMode(d, () => FileSystem.GetFileList(d)))
                        .Map(ToPadFileInfos());

                // The result of the mode switch is ignored; it only returns the pad to its normal
                // display after config mode.
                eitDevice.Map(ModeSwitch.ToCustomerLogo);

                var ret = optFileListSeq.IfRight(Error.SUCCESS);

                // On a Left the caller gets an empty list, not null; fileList stays null only when
                // an exception is thrown.
                fileList = optFileListSeq.IfLeft(Prelude.Seq<PadFileInfo>()).ToList();

                logger.Debug(
                    "Returns {return}({asInt} and fileList = {padStrings})",
                    ret, (int)ret,
                    String.Join(", ", fileList));

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// Format 0 returns the XYZFLT text built by GetXyzfltString; format 1 returns the
        /// NaturaSignV2 encoding of the frames as Base64. Any other value gives ArgumentOutOfRange.
        /// </summary>
        public Error ReadSignatureBiometricData(out string biodata, int format = 0)
        {
            logger.Debug("Input = {inputs}", new { format });

            biodata = "";

            try
            {
                // This check comes before the format check, so with no captured frames even an
                // invalid format returns GENERAL_FAILURE.
                if (_bioDataFrames.IsNone)
                {
                    logger.Error("There is no biodata.");

                    return Error.GENERAL_FAILURE;
                }

                if (format == 0)
                {
                    biodata = GetXyzfltString().IfNone(String.Empty);
                }
                else if (1 == format)
                {
                    // For example, format 1 yields a Base64 string whose length is 4 × ceil(n/3)
                    // for an n-byte NaturaSignV2 encoding.
                    biodata =
                          _bioDataFrames.Map(NaturaSignV2Encoder.ToNaturaSignV2)
                                        .Map(Convert.ToBase64String)
                                        .IfNone(String.Empty);
                }
                else
                {
                    logger.Error("There are two format values: 0 and 1.");

                    var e = Error.ArgumentOutOfRange;

                    logger.Debug(
                        "Returns {return}({asInt})",
                        e, (int)e
                        );

                    return e;
                }

                var ret = Error.SUCCESS;

                logger.Debug(
                    "Returns {return}({asInt}) and biodataString = ",
                    ret, (int)ret, biodata
                    );

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// Appends fixed segments after the frame text: a "p" section, then "g" with the pad clock
        /// as "HH:mm:ss dd.MM.yyyy" (24-hour), then "d" with the display size. The clock and size sections
        /// are omitted individually when their device query fails, so consumers must treat them as
        /// optional.
        /// </summary>
        Option<String> GetXyzfltString() => _bioDataFrames
            .Map(x => x.ToXYZFLTString())
            .Map(theXyzfltString =>
            {
                // Segment order in the builder is fixed: frame text first, then the constant "p"
                // block, then the optional clock and display size blocks.
                var builder = new StringBuilder();

                builder.Append(theXyzfltString);

                builder.Append("p0-0-0-0-0");

                // The result is not used; IfRight with an action only appends the "g" segment when
                // the clock read succeeds, and a failure silently leaves it out.
                var eitTime = eitDevice
                    .Bind(d => PadClockEx.ReadClock(d))
                    .IfRight(time =>
                    {
                        builder.Append("g");

                        builder.Append(
                            Convert.ToDateTime(time)
                            .ToString("HH:mm:ss dd.MM.yyyy")
                        );
                    });

                // As with the clock, a failed display size query simply drops the "d" segment.
                var eitSize = eitDevice
                    .Bind(d => PadDisplay.GetDisplaySizeAsText(d))
                    .IfRight(sizeText =>
                    {
                        builder.Append("d");

                        builder.Append(sizeText);
                    });

                return builder.ToString();
            });

        /// <summary>
        /// Tablets, and devices that report CannotEncrypt, get notary info from CertHelper; other
        /// devices supply it from the pad, encoded as ISO-8859-1 text, for the current crypto id.
        /// No device or no info gives GENERAL_FAILURE with data left null.
        /// </summary>
        public Error ReadSignatureNotaryInfo(out string data)
        {
            data = null;

            try
            {
                var theNotaryInfo = IsTablet()
                        ? CertHelper.GetNotaryInfo()
                        : optDevice.Bind((Func<Sig.DeviceCom.Device, Option<string>>)(device =>
                              device.CannotEncrypt()
                                  ? CertHelper.GetNotaryInfo()
                                  : PadNotaryInfo.GetNotaryInfoAsISO88591EncodedText(
                                        device,
                                        GetCryptoId()
                                    )
                        ));

                // IfNoneUnsafe lets the out parameter be null instead of forcing a placeholder
                // string.
                data = theNotaryInfo.IfNoneUnsafe(() => null);

                var ret = theNotaryInfo.Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE);

                logger.Debug(
                    "Returns {return}({asInt}) and {data}",
                    ret, (int)ret, data
                );

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// Delegates to the byte overload and returns its Error unchanged on failure. On success
        /// the bytes become lowercase hex with any dashes removed; if ToHexString yields "AB-01",
        /// the caller gets "ab01".
        /// </summary>
        public Error ReadSignaturePublicNotaryKey(out string pubKey)
        {
            pubKey = null;

            var ret = ReadSignaturePublicNotaryKey(out byte[] bytes);

            if (ret != Error.SUCCESS)
            {
                logger.Debug(
                    "Returns {return}({asInt})",
                    ret, (int)ret
                );

                return ret;
            }

            pubKey = bytes == null ? null : ArrayOfByteExtensions.ToHexString(bytes).Replace("-", "").ToLower();

            logger.Debug(
                "Returns {return}({asInt} and {pubKey})",
                ret, (int)ret, pubKey
            );

            return ret;
        }

        /// <summary>
        /// publicNotaryKey returns Either: its Left Error is returned with pubKey null, and a Right
        /// gives SUCCESS with the key bytes.
        /// </summary>
        public Error ReadSignaturePublicNotaryKey(out byte[] pubKey)
        {
            pubKey = null;

            try
            {
                var ret = Error.SUCCESS;

                var eitPublicKey = this.publicNotaryKey();

                ret = eitPublicKey.IfRight(Error.SUCCESS);

                var theNotaryKey = eitPublicKey.ToOption();

                pubKey = theNotaryKey.IfNoneUnsafe(() => null);

                logger.Debug(
               "Returns {return}({asInt}) and {pubKey}",
               ret, (int)ret, (pubKey == null ? "null" : ArrayOfByteExtensions.ToHexString(pubKey).Replace("-", "").ToLower())
               );

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// Chooses the certificate source: software signing or a tablet uses a custom certificate
        /// when one is set, else the derived certificate named by the device; otherwise the pad's
        /// certificate for the current crypto id is read. SUCCESS is returned even when no
        /// certificate was found, with signerCert null, so callers must null-check it.
        /// </summary>
        public Error ReadSignatureCertificate(out System.Security.Cryptography.X509Certificates.X509Certificate2 signerCert, bool swSign = true)
        {
            signerCert = null;

            try
            {
                Error ret;

                Option<System.Security.Cryptography.X509Certificates.X509Certificate2> theSignerCert;

                if (swSign || IsTablet())
                {
                    if (_setCertificate.customCertificate.IsSome)
                    {
                        // Exporting as X509ContentType.Cert and re-importing keeps only the public
                        // part, so the returned certificate carries no private key.
                        var cert = _setCertificate.customCertificate
                            .Map(cert => new System.Security.Cryptography.X509Certificates.X509Certificate2(
                               cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert))
                           );

                        theSignerCert = (Option<System.Security.Cryptography.X509Certificates.X509Certificate2>)cert.IfNoneUnsafe(() => null);
                    }
                    else
                    {
                        // Only this branch needs device, because the certificate name comes from
                        // it; without a device GENERAL_FAILURE is returned.
                        if (device == null)
                        {
                            var err = Error.GENERAL_FAILURE;

                            logger.Error("{error}, failed to retreive a certificate.", err);

                            return err;
                        }

                        var certName = device.GetNameForSoftSignCert();
                        theSignerCert = certName.Bind(CertHelper.GetDerivedCertPublicPart);
                    }
                }
                else
                {
                    // Certificate bytes that X509Certificate2 cannot parse are turned into None by
                    // Try, not thrown, so they end as a null signerCert with SUCCESS.
                    theSignerCert = optDevice
                        .Map(d => PadCertificate.GetCertificate(d, GetCryptoId()))
                        .Bind((byte[] cert) =>
                            Try(() => new System.Security.Cryptography.X509Certificates.X509Certificate2(cert))
                            .Match(Some, None)
                        );
                }

                signerCert = theSignerCert.IfNoneUnsafe(() => null);

                ret = Error.SUCCESS;

                logger.Debug(
                    "Returns {return}({asInt}) and {data}",
                    ret, (int)ret, signerCert);

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// signedDocHash is an optional factory invoked at call time; an unset factory or a None
        /// result gives GENERAL_FAILURE with signedHash null.
        /// </summary>
        public Error ReadSignatureSignedDocumentHash(out byte[] signedHash)
        {
            signedHash = null;

            try
            {
                var theSignedDocHash = signedDocHash.Bind(f => f.Invoke());

                signedHash = theSignedDocHash.IfNoneUnsafe(() => null);

                if (signedHash == null)
                {
                    logger.Error("Failed to read the signed document hash.");

                    return Error.GENERAL_FAILURE;
                }

                var ret = Error.SUCCESS;

                logger.Debug(
                    "Returns {return}({asInt}) and {data}",
                    ret, (int)ret, signedHash);

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// On a failed clock read, time falls back to the local machine's DateTime.Now, but the
        /// device's Error is still returned, so only a SUCCESS result means the time came from the
        /// pad. No try block is used, so exceptions reach the caller.
        /// </summary>
        public Error ReadSignatureRTC(out DateTime time)
        {
            logger.Debug("Attempting to read the device time .");

            var eitTime =
                  eitDevice
                      .Bind(d => PadClockEx.ReadClock(d));

            time =
                  eitTime
                      .Match(Prelude.identity, _ =>
                      {
                          logger.Error("Could not query the device clock. Using local time instead.");

                          return DateTime.Now;
                      });

            return eitTime.IfRight(Error.SUCCESS);
        }

        /// <summary>
        /// Renders with the instance's _readSignatureImageOptions and saves to savePath in the
        /// format SignatureFormat derives from that path. A SaveTo result of false becomes
        /// GENERAL_FAILURE.
        /// </summary>
        public Error ReadSignatureImage(Int32 width, Int32 height, String savePath)
        {
            logger.Debug("Input = {inputs}", new { width, height, savePath });

            try
            {
                var errOrImage = ReadSignatureImage(width, height, _readSignatureImageOptions);

                var result = errOrImage.Map(x => x.SaveTo(SignatureFormat(savePath), savePath));

                var ret = result.IfRight(x => x ? Error.SUCCESS : Error.GENERAL_FAILURE);

                logger.Debug("Returns {return}({asInt})", ret, (int)ret);

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        /// <summary>
        /// Returns the rendered image as a Bitmap; on any render error bitmap is null and that
        /// Error is returned.
        /// </summary>
        public Error ReadSignatureImage(Int32 width, Int32 height, out Bitmap bitmap)
        {
            var errOrImage = ReadSignatureImage(width, height, _readSignatureImageOptions);

            var result = errOrImage.Map(x => x.ToBitmap());

            var optBitmap = result.ToOption();

            bitmap = optBitmap.IfNoneUnsafe(() => null);

            return errOrImage.IfRight(Error.SUCCESS);
        }

        public Error ReadSignatureImage(Int32 width, Int32 height, out Byte[] image)
        {
            var errOrImage = ReadSignatureImage(width, height, _readSignatureImageOptions);

            // Encodes as PNG; the caller receives the encoded file bytes, not raw pixels.
            var result = errOrImage.Map(x => x.Encode(SKEncodedImageFormat.Png, 100).ToArray());

            var optImage = result.ToOption();

            image = optImage.IfNoneUnsafe(() => null);

            return errOrImage.IfRight(Error.SUCCESS);
        }

        /// <summary>
        /// Uses fixed options: no resize flags, so ResizeEmbedStamp neither resizes nor embeds into
        /// the sign background, and the 400 × 400 arguments have no effect on size. Demo stamping
        /// and background blending still apply.
        /// </summary>
        public Error ReadSignatureImage(out Bitmap bitmap)
        {
            var readSignatureImageOptions = Internal.ReadSignatureImageOptions.Of();

            readSignatureImageOptions.ResizeOptions = ResizeOptions.None;

            readSignatureImageOptions.Alignment = Alignments.None;

            var errOrImage = ReadSignatureImage(400, 400, readSignatureImageOptions);

            var result = errOrImage.Map(x => x.ToBitmap());

            var optBitmap = result.ToOption();

            bitmap = optBitmap.IfNoneUnsafe(() => null);

            return errOrImage.IfRight(Error.SUCCESS);
        }

        /// <summary>
        /// _getSignatureImage is an optional factory; an unset factory or a None image gives
        /// ReadingSignatureImageFailed, and exceptions here become ExceptionCaught instead of being
        /// rethrown.
        /// </summary>
        private Either<Error, SKImage> ReadSignatureImage(Int32 width, Int32 height, Internal.ReadSignatureImageOptions readSignatureImageOptions)
        {
            try
            {
                logger.Debug(
                    "Input = {inputs}",
                    new { width, height });

                var theSignatureImage = _getSignatureImage.Bind(x => x.Invoke());

                if (theSignatureImage.IsNone)
                {
                    logger.Error("Reading the signature image failed.");

                    return Error.ReadingSignatureImageFailed;
                }
                else
                {
                    return theSignatureImage.Map(x => ResizeEmbedStamp(width, height, x, readSignatureImageOptions)).ToEither(Error.GENERAL_FAILURE);
                }
            }

            catch (Exception ex)
            {
                logger.Error(ex);

                return Error.ExceptionCaught;
            }
        }

        /// <summary>
        /// Applies steps in a fixed order: embed into the sign background, resize, demo stamp, then
        /// blend with the background color. Blending last covers the final image, including any
        /// stamp, and stamping after the resize places the stamp at output size.
        /// </summary>
        private SKImage ResizeEmbedStamp(Int32 width, Int32 height, SKImage image,
            Internal.ReadSignatureImageOptions readSignatureImageOptions)
        {
            var keepAspectRatio = readSignatureImageOptions.ResizeOptions.HasFlag(ResizeOptions.KeepAspectRatio);

            var smart = readSignatureImageOptions.ResizeOptions.HasFlag(ResizeOptions.Smart);

            var hasSigBkg = readSignatureImageOptions.ResizeOptions.HasFlag(ResizeOptions.EmbedIntoSignBackground);

            // Both the option flag and a stored background are needed; if embedding yields None
            // the unembedded image is kept.
            if (hasSigBkg && signBackground.IsSome)
            {
                image = EmbedIntoSignBackground(image).IfNone(image);
            }

            // KeepAspectRatio wins when both resize flags are set; smart resizing runs only
            // without it.
            if (keepAspectRatio)
            {
                image = ResizeKeepAspectRatio(width, height, image, readSignatureImageOptions);
            }

            else if (smart)
            {
                image = ImageHelper.SmartResize(image, width, height);
            }

            if (shallStamp())
            {
                image = DemoStamper.Stamp(image);
            }

            image = image.BlendWithUniformColor(readSignatureImageOptions.skBackgroundColor);

            return image;
        }

        private Option<SKImage> EmbedIntoSignBackground(SKImage signImage) =>
            signBackground.Map(signatureBorder =>
            {
                return EmbedIntoBorder.EmbedSignature(signImage, signatureBorder);
            });

        /// <summary>
        /// Fits the image into width × height keeping its proportions, then, if an alignment is
        /// set, places it on a canvas of exactly width × height. A width or height below 1, e.g. 0
        /// × 50, returns the image untouched, skipping alignment as well.
        /// </summary>
        private static SKImage ResizeKeepAspectRatio(Int32 width, Int32 height, SKImage image,
            IReadSignatureImageOptions readSignatureImageOptions)
        {
            if (width < 1 || height < 1)
            {
                return image;
            }

            image = image.ResizeKeepingAspectRatio(width, height);

            if (readSignatureImageOptions.Alignment != Alignments.None)
            {
                image = ImageHelper.EmbedAligned(new SKSizeI(width, height), image, readSignatureImageOptions.Alignment, None);
            }

            return image;
        }

        /// <summary>
        /// Call runs the removal against the current device and yields its Error; the inputs are
        /// passed through unchanged.
        /// </summary>
        public Error RemovePromoscreen(int Number, DisplayOrientation Rotation)
        {
            logger.Debug("Input = {inputs}"
                , new { Number, Rotation });

            try
            {
                var ret = Call(d => PromoScreen.Remove(d, Number, Rotation));

                logger.Debug(
                    "Returns {return}({asInt})"
                    , ret, (int)ret
                );

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }

        public Error RenameFileOnPad(string existingFileName, string newFileName)
        {
            logger.Debug(
                "Input = {inputs}",
                new { existingFileName, newFileName }
            );

            try
            {
                // Renaming happens inside config mode, mirroring GetFileInfo.
                var ret = Call(d => ConfigMode.RunInConfigMode(d, () => FileSystem.Rename(d, existingFileName, newFileName)));

                // The pad is returned to customer logo mode whatever the rename returned; this
                // call's result is discarded, so only the rename's Error reaches the caller.
                _ = Call(d => ModeSwitch.ToCustomerLogo(d));

                logger.Debug(
                    "Returns {return}({asInt})"
                    , ret, (int)ret
                );

                return ret;
            }

            catch (Exception ex)
            {
                logger.Error(ex, ExceptionCaughtLogMessage);

                if (ex.Message == "SetFeature failed." || ex.Message == "GetFeature failed.")
                {
                    return Error.ConnectionLost;
                }
                else
                {
                    return Error.ExceptionCaught;
                }
            }
        }
    }
}
