namespace melmelor
{
    /// <summary>   
    /// This is an enum with possible response types
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// Indicates contact amount DOL response type
        /// </summary>
        CONTACT_AMOUNT_DOL = 0,
        /// <summary>
        /// Indicates contactless amount DOL response type
        /// </summary>
        CONTACTLESS_AMOUNT_DOL ,
        /// <summary>
        /// Indicates contact respond DOL response type
        /// </summary>
        CONTACT_RESPONSE_DOL ,
        /// <summary>
        /// Indicates contactless response DOL response type
        /// </summary>
        CONTACTLESS_RESPONSE_DOL ,
        /// <summary>
        /// Indicates contact online DOL response type
        /// </summary>
        CONTACT_ONLINE_DOL ,
        /// <summary>
        /// Indicates contactless online DOL response type
        /// </summary>
        CONTACTLESS_ONLINE_DOL ,
        /// <summary>
        /// Indicates list of AIDS response type
        /// </summary>
        LIST_OF_AIDS ,
        /// <summary>
        /// Indicates magnetic card data response type
        /// </summary>
        MAGNETIC_CARD_DATA ,
        /// <summary>
        /// Indicates Apple VAS reponse type
        /// </summary>
        APPLE_VAS_RESPONSE ,
        /// <summary>
        /// Indicates contact quick chip response DOL response type
        /// </summary>
        CONTACT_QUICK_CHIP_RESPONSE_DOL ,
        /// <summary>
        /// Indicates unknown response type
        /// </summary>
        UNKNOWN
            
    }
}
