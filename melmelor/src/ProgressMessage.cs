namespace melmelor
{
    /// <summary>
    /// This is an enum with progress messages that the SDK might return within the progress callback.
    /// </summary>
    public enum ProgressMessage
    {
        /// <summary>
        /// This indicates that the terminal has completed the application selection successfully.
        /// </summary>
        ApplicationSelectionCompleted = 0,

        /// <summary>
        /// This indicates the terminal has started executing the application selection process.
        /// </summary>
        ApplicationSelectionStarted,
        /// <summary>
        /// This indicates the cardholder has pressed the cancel key, cancelling the transaction.
        /// </summary>
        CardHolderPressedCancelKey,
        /// <summary>
        /// This indicates the terminal has detected the chip card has been inserted.
        /// </summary>
        CardInserted,
        /// <summary>
        /// This indicates that the terminal detected a contactless transaction had to be be re-tried as contact.
        /// </summary>
        ContactlessTransactionRevertedToContact,        
        
        /// <summary>
        /// This indicates that a command was sent to the device
        /// </summary>
        CommandSent,

        /// <summary>
        /// This indicates that the device is busy.
        /// </summary>
        DeviceBusy,

        /// <summary>
        /// This indicates that the data that is being tapped is being decoded.
        /// </summary>
        DecodingStarted,
        /// <summary>
        /// This indicates that the terminal is displaying the first (1 of 3) pin entry prompt.
        /// </summary>
        FirstPinEntryPrompt,

        /// <summary>
        /// This indicates that there was an error reading the contactless card.
        /// </summary>
        ErrorReadingContactlessCard,

        /// <summary>
        /// This indicates there was an error using the IC card slot.
        /// </summary>
        ICCErrorSwipeCard,

        /// <summary>
        /// This indicates the terminal is displaying the last (3 of) pin entry prompt.
        /// </summary>
        LasttPinEntryPrompt,

        /// <summary>
        /// This indicates there was an error because multiple contactless cards were detected during a tap.
        /// </summary>
        MultipleContactlessCardsDetected,
        /// <summary>
        /// This indicates the pin entry failed due to exceeding retry attempts.
        /// </summary>
        PinEntryFailed,
        /// <summary>
        /// This indicates pin entry is in progress.
        /// </summary>
        PinEntryInProgress,
        /// <summary>
        /// This indicates pin entry successful.
        /// </summary>
        PinEntrySuccessful,
        /// <summary>
        /// This indicates please insert card.
        /// </summary>
        PleaseInsertCard,
        /// <summary>
        /// This indicates please remove card.
        /// </summary>
        PleaseRemoveCard,
        /// <summary>
        /// This indicates the terminal is displaying the 2nd of 3 pin entry prompt.
        /// </summary>
        RetrytPinEntryPrompt,
        /// <summary>
        /// This indicates that the terminal detected a mag card swipe.
        /// </summary>
        SwipeDetected,
        /// <summary>
        /// This indicates that the terminal detected a problem whilst reading the mag stripe data and asking the cardholder to reswipe the card again.
        /// </summary>
        SwipeErrorReswipeMagStripe,
        /// <summary>
        /// This indicates that the terminal is waiting for a swipe from the cardholder.
        /// </summary>
        WaitingforCardSwipe,
        /// <summary>
        /// This indicates that the terminal is waiting for the device to initialise.
        /// </summary>
        WaitingforDevice,
        /// <summary>
        /// This indicates that the firmware is being updated.
        /// </summary>
        UpdatingFirmware,
        /// <summary>
        /// This indicates there was an error reading a mag card.
        /// </summary>
        CardReadError,
        /// <summary>
        /// This indicates we are not reading a card.
        /// </summary>
        MagCardDataInsertCard,
        /// <summary>
        /// This indicates a tap has been detected
        /// </summary>
        TapDetected,
        /// <summary>
        /// This indicates please see mobile device
        /// </summary>
        PleaseSeePhone,
        /// <summary>
        /// This indicates please present card again
        /// </summary>
        PresentCardAgain,
        /// <summary>
        /// This indicates card has been removed
        /// </summary>
        CardRemoved,
        /// <summary>
        /// This indicates contactless interface failed. Please try the contact interface. For devices without contact interface. Please try the magstripe
        /// </summary>
        ContactlessInterfaceFailedTryContact,
        /// <summary>
        /// This indicates card blocked
        /// </summary>
        CardBlocked,
        /// <summary>
        /// This indicates not authorized
        /// </summary>
        NotAuthorized,
        /// <summary>
        /// This indicates please remove cards
        /// </summary>
        CompleteCardRemove,
        /// <summary>
        /// This indicates please remove card
        /// </summary>
        RemoveCard,
        /// <summary>
        /// This indicates please insert or swipe cards
        /// </summary>
        InsertOrSwipeCard,
        /// <summary>
        /// This indicates Transaction is void
        /// </summary>
        TransactionVoid,
        /// <summary>
        /// This indicates Card read OK, please remove card
        /// </summary>
        CardReadOkRemoveCard,
        /// <summary>
        /// This indicates processing
        /// </summary>
        ProcessingTransaction,
        /// <summary>
        /// This indicates possible to go online for PIN 
        /// </summary>
        CardHolderBypassedPIN,
        /// <summary>
        /// This indicates Transaction not accepted
        /// </summary>
        NotAccepted,
        /// <summary>
        /// This indicates processing, do not remove card
        /// </summary>
        ProcessingDoNotRemoveCard,
        /// <summary>
        /// This indicates please wait, authorizing transaction
        /// </summary>
        Authorizing,
        /// <summary>
        /// This indicates not accepted, please remove card
        /// </summary>
        NotAcceptedRemoveCard,
        /// <summary>
        /// This indicates Reswipe. Swipe error or Reinsert Card
        /// </summary>
        CardError,
        /// <summary>
        /// This indicates Swipe error or Reinsert Card, remove card now
        /// </summary>
        CardErrorRemoveCard,
        /// <summary>
        /// This indicates Transaction Cancelled
        /// </summary>
        Cancelled,
        /// <summary>
        /// This indicates Cancelled, please remove card
        /// </summary>
        CancelledRemoveCard,        
        /// <summary>
        /// This indicates Transaction void, please remove card
        /// </summary>
        TransactionVoidRemoveCard,
        /// <summary>
        /// This indicates Unknown application identifier
        /// </summary>
        UnknownAID,
        /// <summary>
        /// This indicates Re-initiate transaction in contact mode
        /// </summary>
        ReinsertCard,
        /// <summary>
        /// This indicates pin change failed
        /// </summary>
        PINChangeFailed,
        /// <summary>
        /// This indicates pin change completed
        /// </summary>
        PINChangeEnded,
        /// <summary>
        /// This indicates waiting for chip card
        /// </summary>
        WaitChipCard,
        /// <summary>
        /// This indicates swipe card (mag stripe) or reinsert chip card
        /// </summary>
        WaitSwipeCard,
        /// <summary>
        /// This indicates waiting for chip card. Chip card can also be swiped
        /// </summary>
        WaitChipAndSwipe,
        /// <summary>
        /// This indicates waiting for tap. Chip card and Phone can NOT be used.
        /// </summary>
        WaitTapCard,
        /// <summary>
        /// This indicates waiting for tap or chip
        /// </summary>
        WaitChipAndTap,
        /// <summary>
        /// This indicates waiting for tap or swipe
        /// </summary>
        WaitSwipeAndTap,
        /// <summary>
        /// This indicates waiting for tap , chip or swipe
        /// </summary>
        WaitChipSwipeAndTap,
        /// <summary>
        /// This indicates please swipe card
        /// </summary>
        WaitFallbackSwipe,
        /// <summary>
        /// This indicates waiting for reinsert chip card
        /// </summary>
        WaitFallbackChip,
        /// <summary>
        /// This indicates not known message displayed
        /// </summary>
        Unknown,
        /// <summary>
        /// This indicates contacless card still in field
        /// </summary>
        ContactlessCardStillInField,
        /// <summary>
        /// This indicates first prompt to enter  new PIN
        /// </summary>
        FirstEnterNewPINPrompt,
        /// <summary>
        /// This indicates prompt to validate  new PIN
        /// </summary>
        ValidateNewPINPrompt,
        /// <summary>
        /// This indicates prompt to retry  new PIN
        /// </summary>
        RetryEnterNewPINPrompt,
        /// <summary>
        /// This indicates Card holder language selection prompt
        /// </summary>
        CardHolderLanguageChoice,
        /// <summary>
        /// This indicate approved
        /// </summary>
        Approved,
        /// <summary>
        /// This indicate please remove inserted card(s)
        /// </summary>
        CompleteRemoveCard,
        /// <summary>
        /// This indicates transaction is completed
        /// </summary>
        Complete,
        /// <summary>
        /// This indicates re-insert chip card
        /// </summary>
        WaitReinsertChip,
        /// <summary>
        /// This indicates re-insert chip card or swipe card
        /// </summary>
        WaitReinsertAll,
        /// <summary>
        /// This indicates re-swipe magnetic card
        /// </summary>
        WaitSwipeError,
        /// <summary>
        /// This indicates tap card again, a card collision (other cards in the field) detected
        /// </summary>
        WaitTapCardCollision,
        /// <summary>
        /// This indicates remove card now
        /// </summary>
        WaitCardFullRemoval,
        /// <summary>
        /// This indicates see phone
        /// </summary>
        WaitPleaseSeePhone,
        /// <summary>
        /// This indicates tap card again
        /// </summary>
        WaitTapAgain,
        /// <summary>
        /// This indicates tap other card brand
        /// </summary>
        WaitTapOther,
        /// <summary>
        /// This indicates support tap and chip other card brand
        /// </summary>
        WaitChipAndTapOther,
        /// <summary>
        /// This indicates support tap, chip and swipe other card brand
        /// </summary>
        WaitSwipeChipAndTapOther,
        /// <summary>
        /// This indicates support chip and swipe other card brand
        /// </summary>
        WaitChipAndSwipeOther,
        /// <summary>
        /// This indicates that the start of the chunk of data that needs to be sent to the connected device for further processing.
        /// Note: The payload which is the new target key json, sent via this progress message, now also comes with additional component called “offline record” which caters for VLP (Visa Europe Low Value Payment).
        /// </summary>
        JsonProvisioningStart,
        /// <summary>
        /// This indicates the next chunk of data that needs to be sent to the connected device for further processing.
        /// Note: The payload which is the new target key json, sent via this progress message, now also comes with additional component called “offline record” which caters for VLP (Visa Europe Low Value Payment).
        /// </summary>
        JsonProvisioningChunk,
        /// <summary>
        /// This indicates that the end of the chunk of data that needs to be sent to the connected device for further processing.
        /// Note: The payload which is the new target key json, sent via this progress message, now also comes with additional component called “offline record” which caters for VLP (Visa Europe Low Value Payment).
        /// </summary>
        JsonProvisioningEnd,

        /// <summary>
        /// This indicates that a battery drop over warning value is reached and is an indication that the reader should be connected to power as soon as possible
        /// </summary>
        BatteryDropOverWarningValueDetected,
        /// <summary>
        /// These two members have no summary, unlike the rest of the enum. Like every member
        /// without an explicit value here, their numbers follow from their position.
        /// </summary>
        BatteryVoltageReachedLimit,
        DeprecatedCommand,
        /// <summary>
        /// This indicates the device is waiting for the operator to manually enter the card number and CVM or swipe the card.
        /// </summary>
        EnterCardNumberOrSwipeCard,
        /// <summary>
        /// This indicates the device is waiting for the operator to manually enter the card number and CVM or swipe the card or insert the chip.
        /// </summary>
        EnterCardNumberOrInsertOrSwipeCard,
        /// <summary>
        /// This indicates the device is waiting for the operator to manually enter the expiry date.
        /// </summary>
        EnterExpiryDate,
        /// <summary>
        /// This indicates the device is waiting for the operator to manually enter the CVM.
        /// </summary>
        EnterSecurityCode,
        /// <summary>
        /// This indicates a manually entered card number is too short or too long.
        /// </summary>
        IncorrrectCardNumber,
        /// <summary>
        /// This indicates a manually enter expiry date does not correspond to the valid format which is either YYMM or MMYY.
        /// </summary>
        IncorrectExpirationDate,

        /// <summary>
        /// This indicates the card has been swiped and is US Debit - if captureKeyPress is enabled, an additional response is expected at the completion of the swipe
        /// </summary>
        USDebit,
        /// <summary>
        /// This indicates that the card is expired - if captureKeyPress is enabled, an additional response is expected at the completion of the swipe
        /// </summary>
        CardExpired
    }
}
