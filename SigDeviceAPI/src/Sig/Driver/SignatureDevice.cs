/*
 * Runs a signing session against the selected signature pad or tablet PC. EnterSignatureMode
 * switches the device into a signing mode and wires up bio-data, sign-started and button
 * listeners. SetPreliminaryDocumentHash and SetFinalDocumentHash then either do the cryptography
 * in software or send buffered-option commands to the device. GetSignedDocHash and
 * GetEncryptedAesKey read the results back. Device exchanges are serialized through ComLock, and
 * results pass between calls through State. SetFinalDocumentHash must therefore run before
 * GetSignedDocHash so that the right source is chosen.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LanguageExt;
using NLog;
using Sig.CryptoLibrary;
using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using Sig.Driver.Pad;
using Sig.Driver.Tablet;
using TabletPc;

namespace Sig.Driver
{
    static class SignatureDevice
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These set the poll period and the overall limit for waiting on the confirm button, which
        /// is about 180 polls in 60 s.
        /// </summary>
        const int userConfirmPollInterval_ms = 333;
        const int userConfirmTimeout_ms = 60000;
        /// <summary>
        /// Default time limit for the pad-status polling in GetSignedDocHash.
        /// </summary>
        const int signedDocumentHashReadTimeout_ms = 5000;

        static object ComLock => State.ComLock;

        static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Validates the device and the mode, with 0, DocSign and SimpleDialog accepted. It stops
        /// any running listener, then sends the mode change. Only if that succeeds does it set up
        /// the session listeners.
        /// </summary>
        internal static Error EnterSignatureMode(IDriver driver, PadMode mode)
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return Error.DeviceNotConnected;
            }
            if (mode != 0
                && mode != PadMode.DocSign
                && mode != PadMode.SimpleDialog)
                return Error.IncorrectModeValue;

            ListenerBase.StopAnyListener();

            TPadCommandChangeMode command = default;
            // SimpleDialog uses its own command and mode bytes. Every other mode sends command
            // 0x01 with the mode value itself.
            if (mode == PadMode.SimpleDialog)
            {
                command.Command = 0xdc;
                command.Mode = 0x6d;
            }
            else
            {
                command.Command = 0x01;
                command.Mode = (byte)mode;
            }
            command.ModeParameter = 1;

            lock (ComLock)
            {
                var (displayWidth, displayHeight) = Sig.DeviceAPI.Helper.DisplayHelper.GetDisplaySizeSansBar(driver);
                // If no sign rectangle was set before, one covering the whole usable display is
                // created and kept in State for later calls.
                if (State.SetSignRectangle == null)
                    State.SetSignRectangle = new SetSignRectangle(0, 0, displayWidth, displayHeight, false, 0, 0, SignRectOption.CenterXY, SignRectScrollCorrect.None);

                // DocSign uses the resized geometry, with scroll offsets scaled to the display.
                // Other modes use the rectangle exactly as stored.
                if (mode == PadMode.DocSign)
                    SignatureRectangle.Set(
                        State.SetSignRectangle.ResizedColumn,
                        State.SetSignRectangle.ResizedRow,
                        State.SetSignRectangle.ResizedWidth,
                        State.SetSignRectangle.ResizedHeight,
                        State.SetSignRectangle.Extended,
                        State.SetSignRectangle.GetResizedScrollX(displayWidth),
                        State.SetSignRectangle.GetResizedScrollY(displayHeight),
                        State.SetSignRectangle.SignRectOption);
                else
                    SignatureRectangle.Set(
                        State.SetSignRectangle.Column,
                        State.SetSignRectangle.Row,
                        State.SetSignRectangle.Width,
                        State.SetSignRectangle.Height,
                        State.SetSignRectangle.Extended,
                        State.SetSignRectangle.ScrollX,
                        State.SetSignRectangle.ScrollY,
                        State.SetSignRectangle.SignRectOption);

                // SimpleDialog waits for a plain command response, and the other modes wait for a
                // mode-change response. In either case, a null or nonzero CmdParam returns before
                // any listener is set up.
                var changeModeResponse = mode != PadMode.SimpleDialog
                    ? TWelrarenComHIDCommander.SendAndWaitForModeChangeResponse(DevInfo.DeviceHandle, command: command)
                    : TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, command: command);
                if (changeModeResponse == null || !IsSuccess(changeModeResponse.Value))
                {
                    logger.Error("Failed to start a signing process.");
                    return Error.GENERAL_FAILURE;
                }

                State.SetBgImgDocSign = false;
            }

            // Listeners are set up outside ComLock. SetupBioDataListeners may send commands of its
            // own and take the lock itself.
            AssignStopWatchResetHandler();

            SetupBioDataListeners();

            SetupSignatureEventListeners();

            // SimpleDialog input comes from a pen listener instead of the button listener.
            if (mode != PadMode.SimpleDialog)
                SetupButtonListener(mode);
            else
                SimpleDialog.SetUpPenListener();

            return Error.SUCCESS;
        }

        /// <summary>
        /// A CmdParam of 0 means the device accepted the command.
        /// </summary>
        static bool IsSuccess(TPadResponseData response)
        {
            return response.CmdParam == 0;
        }


        /// <summary>
        /// Takes a 32-byte preliminary hash. When the device cannot encrypt, it derives a random
        /// number from BioDataFrames and RSA-encrypts it with the notary key for
        /// GetEncryptedAesKey. Otherwise it sends the hash to the device as command 20.
        /// </summary>
        internal static Error SetPreliminaryDocumentHash(byte[] preliminaryDocumentHash)
        {
            logger.Debug("Input = {input})", BitConverter.ToString(preliminaryDocumentHash));
            // The input must be exactly 32 bytes, the length of a SHA-256 digest. Any other length
            // is rejected before the device is checked.
            if (32 != preliminaryDocumentHash.Length)
                return Error.ArgumentOutOfRange;
            if (DevInfo == null)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return Error.DeviceNotConnected;
            }
            if (DevInfo.CannotEncrypt())
            {
                // BioDataFrames is created by SetupBioDataListeners, so EnterSignatureMode must
                // have run first.
                if (State.BioDataFrames == null)
                {
                    logger.Error("Failed.");
                    return Error.GENERAL_FAILURE;
                }

                State.PreHashSWEncryptedRandomNumber = State.BioDataFrames?.GetPreHashEncryptedRandomNumber(preliminaryDocumentHash);

                var notaryRsa = Sig.CryptoLibrary.CertHelper.GetNotaryKey();
                if (notaryRsa == null)
                {
                    logger.Error("Could not set up the encryption.");
                    return Error.GENERAL_FAILURE;
                }
                if (State.PreHashSWEncryptedRandomNumber == null)
                {
                    logger.Error("Could not set up the encryption.");
                    return Error.GENERAL_FAILURE;
                }

                // The encrypted number is only stored here; GetEncryptedAesKey returns it later.
                State.SwEncryptedAESKey = notaryRsa.Encrypt(State.PreHashSWEncryptedRandomNumber, RSAEncryptionPadding.Pkcs1);
                return Error.SUCCESS;
            }

            var cryptoId = CryptoID.CryptoIdChoice();
            if (!cryptoId.HasValue)
            {
                logger.Error("Unknown crypto ID.");
                return Error.GENERAL_FAILURE;
            }

            // The hash is placed in a 58-byte data field by ZeroPadding, with DataLength set to
            // 32.
            TPadSetBufferedOption command = new TPadSetBufferedOption
            {
                Command = 20,
                CryptoId = cryptoId.Value,
                DataLength = (ushort)preliminaryDocumentHash.Length,
                DataByteArray = preliminaryDocumentHash.ZeroPadding(58),
            };

            lock (ComLock)
            {
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, command: command);
                // A missing response becomes error code 43. Any nonzero CmdParam is returned
                // directly as the Error.
                var error = (Error)(response?.CmdParam ?? 43);
                if ((int)error != 0)
                {
                    logger.Error("Failed to set the preliminary document hash.");
                    return error;
                }
            }

            return Error.SUCCESS;
        }


        /// <summary>
        /// Signs the final 32-byte hash in one of two ways. In software, it keeps the signature for
        /// GetSignedDocHash. Otherwise it sends the hash as command 21 and blocks until the user
        /// presses a confirm button or 60 s pass, then reports the button through EventState.
        /// </summary>
        internal static Error SetFinalDocumentHash(byte[] finalDocumentHash, bool swSign = true)
        {
            // Listeners are stopped first, even when the length check below then rejects the
            // input.
            ListenerBase.StopAnyListener();

            // write to log file, so we can check the data later
            logger.Debug("Input = {inputs}, hash = {hash})", new LogOf<bool>(swSign), BitConverter.ToString(finalDocumentHash));
            if (32 != finalDocumentHash.Length)
                return Error.ArgumentOutOfRange;

            // This is recorded so GetSignedDocHash knows whether to return the stored signature or
            // read it from the device.
            State.SwSign = swSign || (DevInfo?.CannotEncrypt() ?? false);

            if (swSign || (DevInfo?.CannotEncrypt() ?? false))
            {   // using device no advanved signature feature
                // A custom RSA key, when set, takes precedence over the key of the certificate
                // derived from the device serial number.
                if (State.customRSA != null)
                    State.SignedDocHash = State.customRSA.SignHash(
                        hash: finalDocumentHash,
                        hashAlgorithm: HashAlgorithmName.SHA256,
                        padding: RSASignaturePadding.Pkcs1);
                else
                {
                    if (DevInfo == null)
                        return Error.GENERAL_FAILURE;

                    State.SignedDocHash = CertHelper.GetDerivedCert(DevInfo.SerialNumber).GetRSAPrivateKey().SignHash(
                        hash: finalDocumentHash,
                        hashAlgorithm: HashAlgorithmName.SHA256,
                        padding: RSASignaturePadding.Pkcs1);
                }

                return Error.SUCCESS;
            }
            else
            {   // SW-Sign is inactive
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                var cryptoId = CryptoID.CryptoIdChoice();
                if (!cryptoId.HasValue)
                {
                    logger.Error("Unknown crypto ID.");
                    return Error.GENERAL_FAILURE;
                }

                TPadSetBufferedOption command = new TPadSetBufferedOption
                {
                    Command = 21,
                    CryptoId = cryptoId.Value,
                    DataLength = (ushort)finalDocumentHash.Length,
                    DataByteArray = finalDocumentHash.ZeroPadding(58),
                };

                lock (ComLock)
                {
                    logger.Debug("Set final document hash to device.");
                    var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(
                        DevInfo.DeviceHandle, command: command);

                    if (response == null)
                        return Error.GENERAL_FAILURE;

                    // Only CmdParam 23 is turned into an error here; any other reply goes on to
                    // the button wait.
                    if (23 == response.Value.CmdParam)
                        return Error.NOT_IN_SIGNATURE_MODE;

                    logger.Debug("wait for click");
                    // ComLock stays held during the wait. AwaitSignatureConfirmation takes it
                    // again, which the reentrant lock allows, so no other command reaches the
                    // device meanwhile.
                    var button = AwaitSignatureConfirmation(userConfirmTimeout_ms);
                    logger.Debug("click received");

                    var buttonkind = ButtonKind.Unknown;
                    switch (button)
                    {
                        case SignatureConfirmButton.Ok:
                            buttonkind = ButtonKind.Ok;
                            break;
                        case SignatureConfirmButton.Repeat:
                            buttonkind = ButtonKind.Repeat;
                            break;
                        case SignatureConfirmButton.Cancel:
                            buttonkind = ButtonKind.Cancel;
                            break;
                        default:
                            buttonkind = ButtonKind.Unknown;
                            break;
                    }

                    // The button event fires for every outcome, including Unknown after a timeout
                    // or polling error. The method returns SUCCESS in all of these cases.
                    EventState.InvokeButtonEvent(null, new ButtonEventArgs(buttonkind));
                }
            }

            return Error.SUCCESS;
        }

        /// <summary>
        /// Polls the device every 333 ms for a confirm-button press until maxWaitingTime ms have
        /// passed. The do-while makes at least one poll, even for zero. It returns the nonzero
        /// button state cast to SignatureConfirmButton, or UNKNOWN on timeout or on any lookup
        /// failure.
        /// </summary>
        internal static SignatureConfirmButton AwaitSignatureConfirmation(int maxWaitingTime)
        {
            lock (ComLock)
            {
                var sw = Stopwatch.StartNew();
                do
                {   // Check for user input as long as the device is in signature mode.
                    // Break the loop if a user input is detected.
                    if (DevInfo == null)
                    {
                        logger.Error("No device selected. EnumerateDevices, SetDevice.");
                        return SignatureConfirmButton.UNKNOWN;
                    }

                    // Devices that support SSP messages are queried by component index and mode
                    // index. All other devices report state through the HID user-input query.
                    if (DevInfo.IsSSPMessageSupported)
                    {
                        var signpadComponentType = DevInfo.GetComponentIndex(TComponentType.CT_SIGNPAD);
                        if (!signpadComponentType.HasValue)
                        {
                            logger.Error("Could not get the component index of the sign pad component.");
                            return SignatureConfirmButton.UNKNOWN;
                        }
                        var signpadComponentMode = DevInfo.GetSignPadModeIndex(PadMode.SignatureConfirmation);
                        if (!signpadComponentMode.HasValue)
                        {
                            logger.Error("Could not get mode index. ");
                            return SignatureConfirmButton.UNKNOWN;
                        }

                        var userInput = TWelrarenComSSPCommander.GetButtonStateByMode(DevInfo.DeviceHandle, signpadComponentType.Value, signpadComponentMode.Value, PadMode.SignatureConfirmation);
                        logger.Debug("Got button state. userInput = {userInput}", userInput);
                        if (userInput != 0)
                            return (SignatureConfirmButton)userInput;
                    }
                    else
                    {
                        var getUserInput = TWelrarenComHIDCommander.GetUserInput(DevInfo.DeviceHandle);
                        if (getUserInput is null)
                        {
                            logger.Error("Failed to get the user input.");
                            return SignatureConfirmButton.UNKNOWN;
                        }
                        if (getUserInput.Value.UserState != 0)
                            return (SignatureConfirmButton)getUserInput.Value.UserState;
                    }

                    System.Threading.Thread.Sleep(userConfirmPollInterval_ms);
                } while (sw.ElapsedMilliseconds < maxWaitingTime);
                // Integer division means 60000 ms is logged as 60 s.
                logger.Error("Timeout reached. The timeout is about {time}s.", maxWaitingTime / 1000);
                return SignatureConfirmButton.UNKNOWN;
            }
        }

        /// <summary>
        /// When SwSign was set, returns the software signature straight from State. Otherwise it
        /// polls the pad status every 256 ms and reads the signature once RsaSignStatus is 0 and
        /// the reader returns data. It gives null on timeout or error.
        /// </summary>
        internal static byte[] GetSignedDocHash(int timeout_ms = signedDocumentHashReadTimeout_ms)
        {
            if (State.SwSign)
                return State.SignedDocHash;

            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("Device not set. EnumerateDevices, SetDevice.");
                    return null;
                }

                var cryptoId = CryptoID.CryptoIdChoice();
                if (!cryptoId.HasValue)
                {
                    logger.Error("Unknown crypto ID.");
                    return null;
                }

                var sw = Stopwatch.StartNew();
                do
                {   // Check if the hash is available as long as the device is in signature mode.
                    var padStatusReply = TWelrarenComHIDCommander.GetPadStatus(DevInfo.DeviceHandle);
                    if (!padStatusReply.HasValue)
                    {
                        logger.Error("Could not get the pad status.");
                        return null;
                    }

                    if (padStatusReply.Value.RsaSignStatus == 0)
                    {
                        var welrarenReader = new WelrarenComBinaryReader(DevInfo.DeviceHandle, DevInfo.IsTRAMAddressingSupported, (int)cryptoId.Value);
                        // A read that yields no data keeps the loop polling until the timeout.
                        if (welrarenReader.ReadData(1) > 0)
                            return welrarenReader.ToArray();
                    }

                    System.Threading.Thread.Sleep(0x100);
                } while (sw.ElapsedMilliseconds < timeout_ms);
                logger.Error("Timeout reached. The timeout is about {time}s.", timeout_ms / 1000);
                return null;
            }
        }

        internal static byte[] GetEncryptedAesKey()
        {
            // The software path returns the key stored by SetPreliminaryDocumentHash, which is
            // null if that method has not stored one.
            if (DeviceState.CannotEncrypt())
                return State.SwEncryptedAESKey;

            var bioKeyManager = new ReadRsaEncryptedAesKey();
            return bioKeyManager.BioKey;
        }

        /// <summary>
        /// Notary info comes from the local certificate helper when the device cannot encrypt;
        /// otherwise it is read from the pad as ISO 8859-1 text.
        /// </summary>
        internal static string GetNotaryInfoText()
        {
            if (DeviceState.CannotEncrypt())
                return CertHelper.GetNotaryInfo();

            return PadNotaryInfo.GetAsISO88591EncodedText();
        }

        /// <summary>
        /// Tablet PCs use the active form's size, while pads are queried for theirs. If the query
        /// fails, a warning is logged and the result, possibly null, is still returned so the
        /// caller can fall back.
        /// </summary>
        static Size? DetermineBitmapSize()
        {
            // Tablet PC
            if (State.SetTabletDevice != null)
                return new Size(((Control)Form.ActiveForm).Width, ((Control)Form.ActiveForm).Height);

            // Signature Pad
            (var err, var szPad) = PadDisplay.QueryBitmapSize();
            if ((int)err != 0 || szPad == null)
                logger.Warn("Could not determine the bitmap size.");
            return szPad;
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, however often this
        /// runs, because removing an absent handler does nothing.
        /// </summary>
        internal static void AssignStopWatchResetHandler()
        {
            ImageProcessorBase.NewPointsAssigned -= EventState.RestartSignFinishedWatch;
            ImageProcessorBase.NewPointsAssigned += EventState.RestartSignFinishedWatch;
        }

        internal static void SetupSignatureEventListeners()
        {
            // This is a one-shot handler. On the first NewPointsAssigned it unsubscribes itself,
            // raises SignStarted and resets the sign-finished task.
            ImageProcessorBase.NewPointsAssigned += OnFirstPointsAssigned;

            void OnFirstPointsAssigned(object sender, EventArgs args)
            {
                ImageProcessorBase.NewPointsAssigned -= OnFirstPointsAssigned;

                EventState.InvokeSignStarted(null, System.EventArgs.Empty);
                EventState.CancelAndAssignSignFinishedTask();
            }
        }

        internal static void SetupButtonListener(PadMode mode)
        {
            State.ButtonListener = new ButtonListener(mode);
        }

        /// <summary>
        /// True when the stored notary key parameters include the private exponent D, meaning the
        /// private key is present.
        /// </summary>
        static bool ShallDecrypt()
        {
            return State.privateNotaryKey.D != null;
        }

        /// <summary>
        /// Creates the BioDataFrames, image processor and report processor for the session, then
        /// starts data delivery. Tablet PCs with a signature rectangle form get software encryption
        /// and form pen events. Pads get software encryption if they cannot encrypt, real-time
        /// decryption if the private notary key is held, and pass-through otherwise.
        /// </summary>
        internal static void SetupBioDataListeners()
        {
            if (State.SetTabletDevice != null && State.SignatureRectangleForm != Option<SignatureRectangleForm>.None)
            {   // Tablet PC
                State.BioDataFrames = BioDataFrames.Of(new Crypto.BioBlocks.BioBlockEncryptor());
                var tabletImageProcessor = new TabletImageProcessor();
                State.tabletReportProcessor = new TabletReportProcessor(State.BioDataFrames, tabletImageProcessor);
                State.ImageProcessor = tabletImageProcessor;

                State.SignatureRectangleForm.Do(form =>
                {
                    form.TabletPcPenEventsReceived += Sig.Driver.Tablet.Receiver.Handler;
                });
            }
            else
            {   // Signature Pad

                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return;
                }

                if (DevInfo.CannotEncrypt())
                {
                    logger.Debug("Device cannot encrypt, hence setup SW encryption.");
                    State.BioDataFrames = BioDataFrames.Of(new Crypto.BioBlocks.BioBlockEncryptor());
                }
                else if (ShallDecrypt())
                {
                    logger.Debug("Setup realtime decryption.");
                    // These 32 bytes pass the length check in SetPreliminaryDocumentHash, where
                    // they are sent as the preliminary hash. The same bytes later serve as the AES
                    // key that unwraps the pad's reply.
                    byte[] aesKey = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");
                    var RSANotaryKey = RSA.Create(State.privateNotaryKey);
                    SetPreliminaryDocumentHash(aesKey); // sets random sent to the pad
                    var padEncryptedAesKey = GetEncryptedAesKey(); // get token from pad
                    if (padEncryptedAesKey == null)
                    {
                        logger.Error("Could not set up realtime decryption.");
                        return;
                    }
                    // The pad's key is RSA-decrypted with the notary key. Its first 0x20 bytes are
                    // then AES-decrypted with aesKey to give the key for BioBlockDecryptor.
                    var notaryEncryptedAesKey = RSANotaryKey.Decrypt(padEncryptedAesKey, CertHelper.RSAEncPadding);

                    var aes = Sig.Crypto.BioBlocks.AesMode.Create();
                    aes.Key = aesKey;
                    State.BioDataFrames = BioDataFrames.Of(new Crypto.BioBlocks.BioBlockDecryptor(
                        aes.CreateDecryptor().TransformFinalBlock(notaryEncryptedAesKey, 0, 0x20)));
                }
                else
                {
                    logger.Debug("Device encrypts the biodata. No crypto postprocessing is used.");
                    State.BioDataFrames = BioDataFrames.Of(new Crypto.BioBlocks.BioBlockReturn());
                }

                var szPad = DetermineBitmapSize();
                // When no size could be queried, the bitmap falls back to 401 x 301.
                var imgSize = szPad ?? new Size(401, 301);

                // Pen input is scaled from the resized sign rectangle when one is set, and from
                // the bitmap size otherwise.
                var inSize = State.SetSignRectangle == null
                    ? imgSize
                    : new Size(State.SetSignRectangle.ResizedWidth, State.SetSignRectangle.ResizedHeight);

                State.ImageProcessor = new AlphaImageProcessor(imgSize, inSize, State.RadialFactor, State.LineColor);

                State.reportProcessor = new PadReportProcessor(State.BioDataFrames, State.ImageProcessor);

                lock (ComLock)
                {
                    // Communication type 0 registers Report3Receiver for incoming HID reports, and
                    // TCP/IP registers a hub handler. Citrix only logs a warning, so no data is
                    // received.
                    if ((int)TWelrarenComHIDCommander.communicationType == 0)
                    {
                        HidSharpWrapper.SetOnDataReceivedHandler(DevInfo.DeviceHandle, 0, Report3Receiver.Handler);
                        HidSharpWrapper.SetDataReceivingEnabled(DevInfo.DeviceHandle, 0, 1);
                    }
                    else if (TWelrarenComHIDCommander.communicationType == CommunicationType.TCPIP)
                    {
                        const uint padHubIdNewPad = (uint)0xAAAAAAAA;
                        TCPWrapper.SetOnDataReceivedHandler(DevInfo.DeviceHandle, 0, padHubIdNewPad, isHub: true);

                        TCPWrapper.SetDataReceivingEnabled(DevInfo.DeviceHandle, 0, true);
                    }
                    else if (TWelrarenComHIDCommander.communicationType == CommunicationType.CYTRIX)
                    {
                        logger.Warn("Citrix is not yet supported.");
                    }

                }

            }
        }

    }
}
