/*
 * Exposes the RP450C keypad operations (PIN entry under TDES or master/session keys, keyed card
 * entry, tip and ZIP collection, and single key capture) by forwarding each call to a
 * TaltanorReader created with the control. Every method returns void, so results reach the caller
 * only through the DeviceResponseHandler argument. Only the master/session-key PIN prompt changes
 * an argument before forwarding. The rest pass their parameters in the same order.
 */
namespace melmelor
{
    /// <summary>
    /// Keypad adapter for the RP450C model. Every call is passed unchanged to a TaltanorReader, so
    /// prompts, timeouts and results are all handled there.
    /// </summary>
    class RP450CKeyPadControl : KeyPadControl
    {
        /// <summary>
        /// Created once per control and kept for its lifetime. It is a different object from the
        /// device manager that hands out this control, so anything the reader keeps per instance is
        /// not shared with that manager.
        /// </summary>
        private TaltanorReader taltanorReader = new TaltanorReader();

        public override void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat,
                string keyLocator, string cardLast4Digits,
                string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator,
                    cardLast4Digits,
                    macData, clearOnlyLastDigitEntered, interDigitTimeout, handler);
        }

        /// <summary>
        /// Same as the overload above plus a PinByPassOption, which is passed untouched to the
        /// reader's matching overload.
        /// </summary>
        public override void promptPinTDESBlockWithEncryptedPAN(LanguageCode languageCode, string pinBlockFormat,
                string keyLocator, string cardLast4Digits,
                string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithEncryptedPAN(languageCode, pinBlockFormat, keyLocator,
                    cardLast4Digits,
                    macData, clearOnlyLastDigitEntered, interDigitTimeout, option, handler);
        }

        /// <summary>
        /// Unlike the other TDES prompt, this one takes no last four card digits. The reader gets
        /// only the key locator, MAC data and entry options.
        /// </summary>
        public override void promptPinTDESBlockWithOnGuardEncryptedPAN(LanguageCode languageCode, string pinBlockFormat, string keyLocator, string macData, bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option, DeviceResponseHandler handler)
        {
            taltanorReader.promptPinTDESBlockWithOnGuardEncryptedPAN(languageCode, pinBlockFormat, keyLocator, macData, clearOnlyLastDigitEntered, interDigitTimeout, option, handler);
        }

        public override void promptPinMasterSessionKeyWithEncryptedPAN(LanguageCode languageCode,
                string pinBlockFormat, string keyLocator,
                string cardLast4Digits, bool clearOnlyLastDigitEntered,
                         int interDigitTimeout, DeviceResponseHandler handler)
        {
            // The reader is given the string that RUALanguageCodes.getIsoStringFromLanguageCode
            // returns for the enum, not the LanguageCode value itself as in the TDES prompts.
            taltanorReader.promptPinMasterSessionKeyWithEncryptedPAN(RUALanguageCodes.getIsoStringFromLanguageCode(languageCode), pinBlockFormat, keyLocator,
                    cardLast4Digits, clearOnlyLastDigitEntered, interDigitTimeout, handler);
        }

        public override void collectKeyedCardData(DeviceResponseHandler handler)
        {
            // The keyed-card, tip and ZIP calls are lower camel case here but Pascal case on the
            // reader. captureKeyPress has the same name on both.
            taltanorReader.CollectKeyedCardData(handler);
        }

        public override void collectKeyedCardData(KeyedData keyedData,
                DeviceResponseHandler handler)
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
            taltanorReader.captureKeyPress(timeout, handler);
        }
    }
}
