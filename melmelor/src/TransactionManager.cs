using System;
using System.Collections.Generic;

namespace melmelor
{
    /// <summary>
    /// TransactionManager interface
    /// </summary>
    public interface TransactionManager
    {
        /// <summary>
        /// Sends command to the payment device
        /// </summary>
        /// <param name="input">Input parameters</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void sendCommand(Dictionary<Parameter, string> input, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Cancels last command to the payment device
        /// </summary>
        void cancelLastCommand();

        /// <summary>
        /// Prompts the cardholder to remove the card from the payment device
        /// </summary>
        /// <param name="cardRemovalTimeout">Timeout period in case the cardholder doesn't remove the card</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void waitForCardRemoval(int cardRemovalTimeout, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Prompts the cardholder to remove the card from the payment device or inserted card from selected interface
        /// </summary>
        /// <param name="cardRemovalTimeout">Timeout period in case the cardholder doesn't remove the card</param>
        /// <param name="paymentInterface">Payment interface that you want to wait for the removal of the card</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void waitForCardRemoval(int cardRemovalTimeout, CardInsertionStatusType paymentInterface, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Gets the current VAS version from the device
        /// </summary>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void getVASVersion(DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Gets the number of currently stored VAS merchants in the device
        /// </summary>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void getVASMerchantsCount(DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Clears the VAS merchants on the device
        /// </summary>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void clearVASMerchants(DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Gets the last VAS error message
        /// </summary>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void getVASErrorMessage(DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Get exchanged messages log
        /// </summary>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void getVASExchangedMessagesLog(DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Enables the payment device into a VAS mode for Signup/VASOnly/DualMode/PayOnly
        /// </summary>
        /// <param name="vasMode">VasMode</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void enableVASMode(VasMode vasMode, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Enables VAS PLSE (Payment Locked Standard Enabled) state. This state has advantage if you want to lock the payment
        /// and enable or disable to particular merchant several times very quickly. It is useful when device switches from 
        /// VAS mode to PAY mode for several times. 
        /// </summary>
        /// <param name="isEnabled">True if PLSE (Payment Locked Standard Enabled), otherwise false</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void enableVASPLSEState(Boolean isEnabled, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Retrieves VAS data from the device
        /// </summary>
        /// <param name="merchantIndex">Merchant id to retrieve VAS data for</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void getVASDataforMerchant(int merchantIndex, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Adds VAS Merchat to the device with specified mode
        /// </summary>
        /// <param name="mode">VasMode</param>
        /// <param name="merchantId">Merchant ID</param>
        /// <param name="merchantURL">Merchant URL</param>
        /// <param name="categoryFilter">Category filter (merchant tranlated to user category)</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void addVASMerchant(VasMode mode, String merchantId, String merchantURL, String categoryFilter, 
                DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Enables VAS by merchant ID
        /// </summary>
        /// <param name="vasMode">VasMode</param>
        /// <param name="merchantId">Merchant ID</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void enableVASMode(VasMode vasMode, String merchantId, DeviceResponseHandler deviceResponseHandler);

        /// <summary>
        /// Displays predefined screens for a particular language
        /// </summary>
        /// <param name="screenIndex">ScreenIndex</param>
        /// <param name="languageCode">Language code</param>
        /// <param name="deviceResponseHandler">DeviceResponseHandler callback</param>
        void displayPredefinedScreen(ScreenIndex screenIndex, String languageCode,DeviceResponseHandler deviceResponseHandler);
        
        /// <summary>
        /// Waits for the card from the particular card insertion type
        /// </summary>
        /// <param name="insertionTimeout">Time for card insertion (an in seconds)</param>
        /// <param name="paymentInterface">Payment interface (ICC, SAM, RF)</param>
        /// <param name="devResp">DeviceResponseHandler callback</param>
        void waitForInsertion(int insertionTimeout, CardInsertionStatusType paymentInterface, DeviceResponseHandler devResp);

        /// <summary>
        /// Waits for the card from all card insertion types - Switched to waitForCardFromAnyInterface
        /// </summary>
        /// <param name="insertionTimeout">Time for card insertion (an in seconds)</param>
        /// <param name="devResp">DeviceResponseHandler callback</param>
        void waitForInsertion(int insertionTimeout, DeviceResponseHandler devResp);

        /// <summary>
        /// Power up the card
        /// </summary>
        /// <param name="paymentInterface">Payment interface (ICC, SAM, RF)</param>
        /// <param name="devResp">DeviceResponseHandler callback</param>
        void powerUpCard(CardInsertionStatusType paymentInterface, DeviceResponseHandler devResp);

        /// <summary>
        /// Power down the card
        /// </summary>
        /// <param name="paymentInterface">Payment interface (ICC, SAM, RF)</param>
        /// <param name="devResp">DeviceResponseHandler callback</param>
        void powerDownCard(CardInsertionStatusType paymentInterface, DeviceResponseHandler devResp);

        /// <summary>
        /// Sends APDU command to the card via particular interface. This command returns only the card response for the command.
        /// </summary>
        /// <param name="type">APDU response type</param>
        /// <param name="paymentInterface">Payment interface (ICC, SAM, RF)</param>
        /// <param name="page">Page</param>
        /// <param name="devResp">DeviceResponseHandler callback</param>
        void exchangeAPDU(APDUResponseType type, CardInsertionStatusType paymentInterface, int page, DeviceResponseHandler devResp);
        
        /// <summary>
        /// Will request the PINPAD DOL data and the rest of the terminal EMV configuration. This method replaces /SPMD/Get_DOL_Data or /SPMP/Get_DOL_Data
        /// </summary>
        /// <param name="dolId">DOL Identity. Could be with or without PIN</param>
        /// <param name="devResp">DeviceResponseHandler callback</param>
        void retrievePINPadDOLData(DOLId dolId, DeviceResponseHandler devResp);
    }
}
