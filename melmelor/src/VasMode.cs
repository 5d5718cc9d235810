using System;

namespace melmelor
{
    /// <summary>
    /// This is an enum of available modes for VAS or PLSE operation
    /// </summary>
    public enum VasMode
    {
        /// <summary>
        /// This mode allows to send the user dedicated data. Allows for VAS transactions, in which a VAS message is sent to the mobile when the card is tapped. 
        /// At merchants where this AID is not supported, if a card is placed near the phone while the app is in the sleep mode or in the background, 
        /// the phone OS walks through all registered apps, looking for any AIDs supported by the card.
        /// </summary>
        VASOnly = 0,
        /// <summary>
        /// Mode used during Signup phase when Pass3Touch is active only on mobile device (dual-mode ON/dual-mode OFF).
        /// Allows for either VAS or payment transactions. At merchants where the PAY AIDs are supported, if a device is placed near the phone while the app is in the sleep 
        /// mode or in the background,it mimics the IIN of a reader. By default, when the app is not running, the phone OS triggers our application based on the IIN.
        /// The application starts and then determines whether to send a VAS or PAY AID, ignoring the others.
        /// </summary>
        DualMode, 
        /// <summary>
        /// This mode allows to send the user payment data. (dual-mode OFF)
        /// </summary>
        PayOnly
         ,
        /// <summary>
        /// Starts the signup - only on the mobile device
        /// </summary>
        Signup
        ,
        /// <summary>
        /// Used for 'PLSE' or Payment Locked Standard Enabled operation
        /// </summary>
        Single   

    }
}
