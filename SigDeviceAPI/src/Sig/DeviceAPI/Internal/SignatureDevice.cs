/*
 * Drives a signature pad through its signing steps. It switches pad mode after sending an optional
 * signing rectangle, prepares and signs document hashes either in memory with RSA or on the pad,
 * and polls the pad for the hash-dialog button and a signed hash. It also sets up AES decryption
 * of biometric blocks and starts the report receiver that matches the pad and transport. Several
 * pad exchanges run inside the device lock, and results use LanguageExt Option and Either with
 * Error.GENERAL_FAILURE as the common failure value.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using LanguageExt;
using LanguageExt.Common;
using NLog;
using SkiaSharp;
using Sig.Crypto.BioBlocks;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceCom;
using Sig.CryptoLibrary;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal
{
    internal static partial class SignatureDevice
    {
        /// <summary>
        /// Deferred accessors that hand back a key or signed hash already computed; the in-memory
        /// methods below wrap their results in these.
        /// </summary>
        internal delegate LanguageExt.Option<byte[]> EncryptedAesKey();
        internal delegate LanguageExt.Either<Error, EncryptedAesKey> SetPrelimDocHash(byte[] prelimDocHash);
        internal delegate LanguageExt.Option<byte[]> SignedDocHash();

       private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

       /// <summary>
       /// Enters the mode without a signing rectangle, so the pad keeps the rectangle it holds.
       /// </summary>
       internal static Error EnterSignatureMode(Device device, PadMode mode)
        {
            return EnterSignatureMode(device, mode, Option<SetSignRectangle>.None, Option<ResizeFactors>.None, Option<SKSizeI>.None);
        }

        internal static Error EnterSignatureMode(Device device, PadMode mode, Option<SetSignRectangle> signRectangle, Option<ResizeFactors> resizeFactors, Option<SKSizeI> display)
        {
            // The scaled rectangle with scroll values is used only in DocSign mode and only when a
            // display size is given; other cases send the unscaled rectangle. With no rectangle
            // nothing is sent and the mode still changes.
            bool SetSignatureRectangle()
            {
                return signRectangle
                    .Map(r =>
                        (mode == PadMode.DocSign ?
                        display : Option<SKSizeI>.None).Match(x => SetSignRect(device, r, resizeFactors, x), () => SetSignRect(device, r)))
                    .IfNone(true);
            }

            // Any mode other than these three is rejected before the lock is taken or anything is
            // sent to the pad.
            if (mode != PadMode.Signature && mode != PadMode.DocSign && mode != PadMode.SimpleDialog)
            {
                return Error.IncorrectModeValue;
            }

            // The rectangle and the mode change are sent under one device lock, so another caller
            // using that lock cannot send a command between them.
            lock (device.GetLock())
            {
                // A failed rectangle skips the mode change. The pad's reply parameter is cast to
                // Error as the result, and either no reply or a failed rectangle gives
                // GENERAL_FAILURE.
                var resp = SetSignatureRectangle() ? ChangePadMode(device, mode) : Option<TPadResponseData>.None;
                var error = resp.Map(r => (Error)r.CmdParam);
                return error.IfNone(Error.GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// Passes the preliminary hash to the callback and encrypts the returned bytes with the
        /// notary RSA key using PKCS#1 v1.5 padding. The result is wrapped in an EncryptedAesKey
        /// delegate.
        /// </summary>
        internal static Either<Error, EncryptedAesKey> SetPrelimDocHashInMemory(Func<byte[], Option<byte[]>> getPreHashSwEncryptedRandomNumber, byte[] prelimDocHash)
        {
            var notaryKey = CertHelper.GetNotaryKey();
            // Checked up front so a missing key is logged; the Bind below would otherwise yield
            // the same GENERAL_FAILURE without a log entry.
            if (notaryKey.IsNone)
            {
                logger.Error($"Could not set up the encryption.");
                return Error.GENERAL_FAILURE;
            }

            return notaryKey.Bind(rsa =>
                    {
                        var swEncryptedRandomNumber = getPreHashSwEncryptedRandomNumber(prelimDocHash);
                        // Try turns an exception from Encrypt into None. ToEither below maps that
                        // to GENERAL_FAILURE, just as it does a None from the callback.
                        swEncryptedRandomNumber = swEncryptedRandomNumber.Bind(h => Try(() => rsa.Encrypt(h, RSAEncryptionPadding.Pkcs1)).ToOption());
                        return swEncryptedRandomNumber.Map(x => new EncryptedAesKey(() => x));
                    })
                   .ToEither(Error.GENERAL_FAILURE); 
        }
        
        /// <summary>
        /// Signs the final hash as a SHA-256 digest with PKCS#1 v1.5 padding and returns Some;
        /// exceptions from SignHash are not caught here.
        /// </summary>
        internal static Option<SignedDocHash> SetFinalDocumentHashInMemory(byte[] finalDocumentHash, RSA rsa)
        {
            Option<byte[]> signedDocHash = rsa.SignHash(finalDocumentHash,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1);
            return Some(new SignedDocHash(() => signedDocHash));
        }

        /// <summary>
        /// Reads the encrypted AES key for the crypto id, sends the final hash to the pad, then
        /// waits for a hash-dialog button. Each failing step logs and returns GENERAL_FAILURE, so a
        /// failed key read stops the hash from being sent.
        /// </summary>
        internal static async Task<Either<Error, HashDialogButton>> SetFinalDocHashWithPad(Device device, byte cryptoId, byte[] finalDocumentHash, TimeSpan timeout, CancellationToken token)
        {
            
            var device2 = device;

            Option<byte[]> GetEncryptedAesKey() => device2.GetEncryptedAesKey(cryptoId);
            
            

            var key = GetEncryptedAesKey();



            if (key.IsNone)
            {
                logger.Error($"Could not read the encryption key.");
                return Error.GENERAL_FAILURE;
            }

            if (!device.SetFinalDocHashNow(finalDocumentHash))
            {
                logger.Error($"Could not set the final document hash.");
                return Error.GENERAL_FAILURE;
            }
            var button = await GetHashDialogClick(device, timeout, token).ConfigureAwait(false);

            if (button.IsNone)
            {
                logger.Warn("Failed to get the hash dialog button.");
                return Error.GENERAL_FAILURE;
            }

            return button.ToEither(Error.GENERAL_FAILURE);
        }

        /// <summary>
        /// Polls for a button every 100 ms until one arrives, the timeout elapses or the token is
        /// cancelled. An exception inside the loop gives None. A one-second timeout allows about
        /// ten polls, or fewer when each poll itself takes time.
        /// </summary>
        internal static Task<Option<HashDialogButton>> GetHashDialogClick(Device device, TimeSpan timeout, CancellationToken token)
        {
            return TryAsync(async () =>
                {
                    var watch = Stopwatch.StartNew();
                    Option<HashDialogButton> button = None;
                    var interval = TimeSpan.FromMilliseconds(100);

                    while (button.IsNone && watch.Elapsed < timeout && token.IsCancellationRequested == false)
                    {
                        button = GetHashDialogButton(device, timeout);

                        // The delay swallows cancellation, so a cancelled token ends the loop at
                        // the next condition check instead of throwing.
                        await Delay(interval, token)
                                   .ConfigureAwait(false);
                    }

                    return button;
                })
                .Match(x => x, _ => Option<HashDialogButton>.None);
        }

        /// <summary>
        /// Waits for the given span and returns unit whether the wait completes or throws,
        /// cancellation included.
        /// </summary>
        private static async Task<Unit> Delay(TimeSpan timeSpan, CancellationToken token)
        {
            return await TryAsync(async () =>
                {
                    await Task.Delay(timeSpan, token).ConfigureAwait(false);
                    return unit;
                })
                .Match(x => x, unit);
        }

        /// <summary>
        /// Uses the SSP listener when the pad reports SSP messaging and the user-input path
        /// otherwise. If support cannot be determined, this poll yields None.
        /// </summary>
        private static Option<HashDialogButton> GetHashDialogButton(Device device, TimeSpan timeout)
        {
            return device.IsSspMessagingSupported()
                .Bind(isSspSupported => 
                    isSspSupported ? GetHashDialogButtonWithSSP(device, timeout) : GetHashDialogButtonWithGetUserInput(device)
                );
        }

        private static Option<HashDialogButton> GetHashDialogButtonWithSSP(Device device, TimeSpan timeout)
        {
            return ButtonListener.GetButtonState(PadMode.SignatureConfirmation, device, timeout)
                .Bind(ButtonState.ToHashDialogButton);
        }


        /// <summary>
        /// Under the device lock, polls the pad status about every 256 ms for up to five seconds
        /// and reads the signed hash once RsaSignStatus is zero. Roughly twenty polls fit in that
        /// limit.
        /// </summary>
        internal static Option<byte[]> GetSignedDocHashWithPadNow(Device device, byte cryptoId)
        {
            return device.Lock(() =>
            {
                var timeout = TimeSpan.FromMilliseconds(5000);
                var watch = Stopwatch.StartNew();
                
                while (true)
                {
                    
                    var padStatus = HidCommander.GetPadStatus(device);
                    var signStatus = padStatus.Map(p => p.RsaSignStatus);

                    if (signStatus.IsNone)
                    {
                        logger.Error($"Could not get the pad status.");
                        // A failed status read ends the wait at once rather than retrying.
                        return None;
                    }

                    if (signStatus.Map(s => s == 0).IfNone(false))
                    {
                        
                        var x = FirmwareVersion.IsTRamAddressingSupported(device).IfNone(false);
                        var welrarenCommunicationReader = new WelrarenComBinaryReader(device, x, cryptoId);
                        
                        // A zero-length read keeps polling instead of returning an empty hash.
                        if (welrarenCommunicationReader.ReadData(1) > 0)
                        {
                            return Some(welrarenCommunicationReader.ToArray());
                        }
                    }

                    Thread.Sleep(256);
                    
                    // The timeout is checked after the sleep, so at least one status read always
                    // happens.
                    if (watch.Elapsed >= timeout)
                    {
                        break;
                    }
                }
                
                logger.Error($"Timeout reached.");
                return None;
            });
        }

        /// <summary>
        /// Builds a decryptor only when arguments are given. A fresh 32-byte random value goes to
        /// the pad as a preliminary hash, and the pad's encrypted key is RSA-decrypted. The first
        /// 32 bytes of that result are then AES-decrypted with the random value to form the
        /// BioBlockDecryptor key.
        /// </summary>
        internal static Option<IBioBlockTransform> GetDecryptTransform(Device devInfo, Option<DecryptArgs> decrypt)
        {
            return decrypt.Bind(theDecryptArgs =>
            {
                logger.Debug($"Setup realtime decryption.");
                byte[] r = new byte[32]; using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(r);


                var rsa = RSA.Create(theDecryptArgs.rsaParameters);
                SetPrelimDocHashWithPad(devInfo, theDecryptArgs.cryptoId, r);
              
                // A missing key logs and returns None; failures in the RSA or AES decryption below
                // are not caught and throw.
                var encryptedKey = devInfo.GetEncryptedAesKey(theDecryptArgs.cryptoId).IfNoneUnsafe(() => null);

                if (encryptedKey == null)
                {
                    logger.Error($"Could not set up realtime decryption.");
                    return None;
                }


                byte[] key = rsa.Decrypt(encryptedKey, CertHelper.RSAEncPadding);
                var bmDecryptor = AesMode.Create();
                bmDecryptor.Key = r;
                // TransformFinalBlock needs at least 32 bytes in the RSA-decrypted buffer.
                return Some((IBioBlockTransform)new BioBlockDecryptor(bmDecryptor.CreateDecryptor().TransformFinalBlock(key, 0, 32)));
            });
        }

        /// <summary>
        /// The handler captures the counter, so each event on this form gets the next index
        /// starting at zero. Frames are processed before the image callback runs.
        /// </summary>
        internal static void SetupBioDataListenersForTablet(TabletPc.SignatureRectangleForm form, BioDataFrames frames, Action<TabletPc.TabletPenArgs> setImageAndRaiseEvent)
        {
            var reportCounter = 0;

            form.TabletPcPenEventsReceived += (sender, e) =>
            {
                frames.ProcessBiometricFrames(ToBioBlock(e), reportCounter++);
                setImageAndRaiseEvent(e);
            };
        }
        
        /// <summary>
        /// Uses Report2 handling for V1 pads and Report3 otherwise, and picks USB or TCP/Citrix
        /// transport from the global communication type. Any other type starts nothing and still
        /// returns unit.
        /// </summary>
        internal static Unit StartReceiver(Device device, PadReportProcessor reportProcessor, CancellationToken token, TCPWrapper tcpWrapper)
        {
            return device.Lock(() =>
            {
                if (HidCommander.communicationType == CommunicationType.USB)
                {
                    if (device.IsNaturaSignPadV1())
                    {
                        HidSharpWrapper.StartReceiver(device, Report2Receiver.GetHandler(device, reportProcessor), token);
                    }
                    else
                    {
                        HidSharpWrapper.StartReceiver(device, Report3Receiver.GetHandler(device, reportProcessor), token);
                    }
                }
                else if (HidCommander.communicationType == CommunicationType.TCPIP ||
                         HidCommander.communicationType == CommunicationType.CITRIX)
                {
                    if (device.IsNaturaSignPadV1())
                    {
                        tcpWrapper.StartReceiver()(device, Report2Receiver.GetHandler(device, reportProcessor), token);
                    }
                    else
                    {
                        tcpWrapper.StartReceiver()(device, Report3Receiver.GetHandler(device, reportProcessor), token);
                    }
                }

                return unit;
            });
        }

        /// <summary>
        /// Sends the rectangle resized by the factors, with scroll offsets computed from the
        /// display width and height; the other overload sends the stored values unchanged.
        /// </summary>
        internal static bool SetSignRect(Device device, SetSignRectangle r, Option<ResizeFactors> resizeFactors, SKSizeI display)
        {
            return SignatureRectangle.Set(device, r.ResizedColumn(resizeFactors), r.ResizedRow(resizeFactors),
                r.ResizedWidth(resizeFactors), r.ResizedHeight(resizeFactors),
                r.Extended, 
                r.GetResizedScrollX(display.Width, resizeFactors), r.GetResizedScrollY(display.Height, resizeFactors), 
                r.SignRectOption);
        }

        internal static bool SetSignRect(Device device, SetSignRectangle r)
        {
            return SignatureRectangle.Set(device, r.Column, r.Row, r.Width, r.Height,
                r.Extended, r.ScrollX, r.ScrollY,
                r.SignRectOption);
        }
        
        /// <summary>
        /// Maps pad input codes 1, 2 and 3 to Ok, Repeat and Cancel; any other byte gives None.
        /// </summary>
        internal static Option<HashDialogButton> ToHashDialogButton(byte userInput)
        {
            return userInput switch
            {
                1 => Some(HashDialogButton.Ok),
                2 => Some(HashDialogButton.Repeat),
                3 => Some(HashDialogButton.Cancel),
                _ => None
            };
        }
        
        /// <summary>
        /// Each field is narrowed to ushort with a plain cast, so values must fit that range to
        /// come through unchanged.
        /// </summary>
        internal static BioBlock ToBioBlock(TabletPc.TabletPenArgs e) => new() { LineNumber1 = (ushort)e.LineNumber1, X1 = (ushort)e.X1, Y1 = (ushort)e.Y1, Z1 = (ushort)e.Z1, LineNumber2 = (ushort)e.LineNumber2, X2 = (ushort)e.X2, Y2 = (ushort)e.Y2, Z2 = (ushort)e.Z2 };
    }
}
