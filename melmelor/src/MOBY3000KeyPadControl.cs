/*
 * Exposes keypad operations for the MOBY3000 by passing each call, with the same arguments and
 * handler, to a TaltanorReader that this object creates. Results reach the caller only through the
 * handler it passes in. The PIN prompt has two overloads that differ only by a PinByPassOption.
 * The keyed-card methods come in plain and OnGuard forms, each with and without a KeyedData
 * argument.
 */
namespace melmelor
{
    /// <summary>
    /// Built through the implicit parameterless constructor; MOBY3000DeviceManager.getKeyPadControl
    /// creates one lazily and keeps returning it.
    /// </summary>
    class MOBY3000KeyPadControl : KeyPadControl
    {
        /// <summary>
        /// A separate TaltanorReader instance from the one held by the device manager.
        /// </summary>
        TaltanorReader taltanorReader = new TaltanorReader();

        /// <summary>
        /// Forwards the PIN prompt without a bypass option, passing the language code through as
        /// the enum itself.
        /// </summary>
        public override void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, handler);
        }

        /// <summary>
        /// Same prompt with a PinByPassOption, which is passed on as the eighth argument.
        /// </summary>
        public override void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, handler);
        }

        /// <summary>
        /// The OnGuard variant takes no card digits; the other arguments are forwarded in the same
        /// order.
        /// </summary>
        public override void promptPinTDESBlockWithOnGuardEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithOnGuardEncryptedPAN(languageCode, pinBlockFormat, keyLocator, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, handler);
        }

        public override void promptPinMasterSessionKeyWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, bool clearOnlyLastDigitEntered, int interDigitTimeout, DeviceResponseHandler handler)
        {
            // Unlike the TDES prompts, this reader method takes the language as a string, so
            // RUALanguageCodes first turns the enum into its ISO string.
            taltanorReader.promptPinMasterSessionKeyWithEncryptedPAN(RUALanguageCodes.getIsoStringFromLanguageCode(languageCode), pinBlockFormat, keyLocator, cardLast4Digits, clearOnlyLastDigitEntered, interDigitTimeout, handler);
        }

        public override void collectKeyedCardData(DeviceResponseHandler handler)
        {
            // The lower-case interface name maps onto the reader's capitalised
            // CollectKeyedCardData; the collect methods below are renamed the same way.
            taltanorReader.CollectKeyedCardData(handler);
        }

        public override void collectKeyedCardData(KeyedData keyedData, DeviceResponseHandler handler)
        {
            taltanorReader.CollectKeyedCardData(keyedData, handler);
        }

        public override void collectKeyedCardDataOnGuard(DeviceResponseHandler handler)
        {
            taltanorReader.CollectKeyedCardDataOnGuard(handler);
        }

        public override void collectKeyedCardDataOnGuard(KeyedData keyedData, DeviceResponseHandler handler)
        {
            taltanorReader.CollectKeyedCardDataOnGuard(keyedData, handler);
        }

        public override void collectTipAmount(DeviceResponseHandler handler)
        {
            taltanorReader.CollectTipAmount(handler);
        }

        public override void collectZipCode(DeviceResponseHandler handler)
        {
            taltanorReader.CollectZipCode(handler);
        }

        public override void captureKeyPress(int timeout, DeviceResponseHandler handler)
        {
            // The timeout is forwarded unchanged, so its unit and limits are set by the reader.
            taltanorReader.captureKeyPress(timeout, handler);
        }
    }
}
