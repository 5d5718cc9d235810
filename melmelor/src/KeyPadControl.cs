/*
 * Defines the contract for a keypad that prompts for PINs and collects keyed card data, zip codes,
 * tip amounts and single key presses. Every operation returns void and takes a
 * DeviceResponseHandler, so results reach the caller through that handler rather than a return
 * value. The only state kept here is the PIN type, which starts as UNKNOWN and changes only
 * through setPinType; no method in this class branches on it, leaving its use to subclasses.
 */
namespace melmelor
{
    public abstract class KeyPadControl
    {
        public enum PIN_TYPE
        {
            TDES_BLOCK_PIN,
            MASTER_SESSION_PIN,
            UNKNOWN
        };

        protected PIN_TYPE pinType = PIN_TYPE.UNKNOWN;

        protected KeyPadControl()
        {

        }

        public PIN_TYPE getPinType()
        {
            return pinType;
        }

        public void setPinType(PIN_TYPE type)
        {
            pinType = type;
        }

        /// <summary>
        /// The two overloads differ only in the PinByPassOption argument.
        /// </summary>
        public abstract void promptPinTDESBlockWithEncryptedPAN
            (LanguageCode languageCode, string pinBlockFormat,
             string keyLocator, string cardLast4Digits, string macData,
             bool clearOnlyLastDigitEntered, int interDigitTimeout,
             DeviceResponseHandler handler);

        public abstract void promptPinTDESBlockWithEncryptedPAN
            (LanguageCode languageCode, string pinBlockFormat,
             string keyLocator, string cardLast4Digits, string macData,
             bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option,
             DeviceResponseHandler handler);

        /// <summary>
        /// Unlike the other TDES prompts, this one takes no last four card digits.
        /// </summary>
        public abstract void promptPinTDESBlockWithOnGuardEncryptedPAN
            (LanguageCode languageCode, string pinBlockFormat,
             string keyLocator, string macData,
             bool clearOnlyLastDigitEntered, int interDigitTimeout, PinByPassOption option,
             DeviceResponseHandler handler);

        /// <summary>
        /// Takes neither macData nor a PinByPassOption.
        /// </summary>
        public abstract void promptPinMasterSessionKeyWithEncryptedPAN
            (LanguageCode languageCode, string pinBlockFormat,
             string keyLocator, string cardLast4Digits,
             bool clearOnlyLastDigitEntered, int interDigitTimeout,
             DeviceResponseHandler handler);

        public abstract void collectKeyedCardData(DeviceResponseHandler handler);
        public abstract void collectKeyedCardData(KeyedData keyedData, DeviceResponseHandler handler);
        public abstract void collectKeyedCardDataOnGuard(DeviceResponseHandler handler);
        public abstract void collectKeyedCardDataOnGuard(KeyedData keyedData, DeviceResponseHandler handler);
        public abstract void collectZipCode(DeviceResponseHandler handler);

        public abstract void collectTipAmount(DeviceResponseHandler handler);

        public abstract void captureKeyPress(int timeout, DeviceResponseHandler handler);

    }
}
