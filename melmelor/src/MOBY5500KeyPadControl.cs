/*
 * Implements the keypad operations for the MOBY5500 as one-line forwards to a TaltanorReader that
 * each instance creates. Nothing runs in this class itself: arguments, timeouts and the response
 * handler go through unchanged. Outcomes are reported only through the DeviceResponseHandler given
 * to each call.
 */
namespace melmelor
{
    /// <summary>
    /// Implementation of KeyPadControl interface for MOBY5500
    /// which uses TaltanorReader.
    /// </summary>
    class MOBY5500KeyPadControl : KeyPadControl
    {
        /// <summary>
        /// Owns its own TaltanorReader, separate from the device manager.
        /// </summary>
        TaltanorReader taltanorReader = new TaltanorReader();

        /// <summary>
        /// Prompts for the PIN without a bypass option; the LanguageCode enum is passed as is.
        /// </summary>
        public override void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, handler);
        }

        /// <summary>
        /// Overload that adds a PinByPassOption, forwarded just before the handler.
        /// </summary>
        public override void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator, cardLast4Digits, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, handler);
        }

        /// <summary>
        /// The OnGuard prompt has no cardLast4Digits parameter; the remaining arguments keep their
        /// order.
        /// </summary>
        public override void promptPinTDESBlockWithOnGuardEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithOnGuardEncryptedPAN(languageCode, pinBlockFormat, keyLocator, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, handler);
        }

        public override void promptPinMasterSessionKeyWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string cardLast4Digits, bool clearOnlyLastDigitEntered, int interDigitTimeout, DeviceResponseHandler handler)
        {
            // This reader call expects the language as an ISO string, so the enum is converted by
            // RUALanguageCodes before forwarding; the TDES prompts above skip this step.
            taltanorReader.promptPinMasterSessionKeyWithEncryptedPAN(RUALanguageCodes.getIsoStringFromLanguageCode(languageCode), pinBlockFormat, keyLocator, cardLast4Digits, clearOnlyLastDigitEntered, interDigitTimeout, handler);
        }

        public override void collectKeyedCardData(DeviceResponseHandler handler)
        {
            // Maps onto the reader's capitalised CollectKeyedCardData; the other collect methods
            // map the same way.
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
            // With KeyedData, the caller's keyed-entry settings go to the reader along with the
            // handler.
            taltanorReader.CollectKeyedCardDataOnGuard(keyedData, handler);
        }

        public override void collectTipAmount(DeviceResponseHandler handler)
        {
            // Tip and zip code collection take only a handler; what is collected comes back in the
            // response map.
            taltanorReader.CollectTipAmount(handler);
        }

        public override void collectZipCode(DeviceResponseHandler handler)
        {
            taltanorReader.CollectZipCode(handler);
        }

        public override void captureKeyPress(int timeout, DeviceResponseHandler handler)
        {
            // The timeout is passed through unchanged; its unit is defined by the reader.
            taltanorReader.captureKeyPress(timeout, handler);
        }
    }
}
