using System;

namespace melmelor
{
    /// <summary>
    /// This is an enum with all of the RKI error codes.
    /// </summary>
    public enum RKIErrorCodes {
        /// <summary>
        /// The values are fixed explicitly and are not contiguous, because they are matched against
        /// codes reported by the device. Unused gaps such as 0x03, 0x06 and 0x08 must stay
        /// unassigned unless the device defines them.
        /// </summary>
        EM_SUCCESS = 0x00,		                    // Success
        EM_ERROR = 0x01	,		                    // General Error
        EM_DEV_CmdNotSupport = 0x02,	            // EMV Command Not Support (Param: EmvTags)
        EM_DEV_ErrorGeneratNonce = 0x04,	        // EMV GenerateNonce Error (Param: null)
        EM_DEV_VerifySignError = 0x05,	            // EMV VerifySign Error (Param: {"TestResults"=>data : hash "07"-> "failed",)
        EM_DEV_CalHashError = 0x07,		            // EMV CalHash Error (Param: null)
        EM_DEV_GenerateSignErr = 0x0A,	            // EMV Generate Sign Error (Param: {"TestResults"=>data, "ErrorType"=>"DeviceEncrypted"/ "RootCACert"] )
        EM_DEV_GetRkmsPubKeyErr = 0x0B,	            // EMV GetRkmsPubKey Error (Param: null)
        EM_DEV_GetIPAndPortError = 0x0C,	        // GetIPAndPort Error (Param: null)
        EM_DEV_GetDevCrtError = 0x12,	            // GetDevCrt Error (Param: EmvTags)
        EM_DEV_RecvRkmsCrtError = 0x15,	            // RecvRkmsCrt Error (Param: EmvTags)
        EM_DEV_VerRkmsCrtError = 0x16,	            // VerRkmsCrt Error (Param: null)
        EM_DEV_WrongKeyName = 0x1A,		            // Wrong KeyName (Param: KeyName)
        EM_DEV_GetSkError = 0x20,		            // GetSk Error (Param: {"TestResults"=>data,)
        EM_DEV_GetTkError = 0x21,		            // GetTk Error (Param: {"TestResults"=>data,)
        EM_DEV_RecvRkmsRetErr = 0x22,	            // RecvRkmsRe Error (Param: EmvTags)
        EM_DEV_CompleteInjectErr = 0x23,	        // CompleteInject Error (Param: EmvTags)
        EM_DEV_RecvMsgErr = 0x24,		            // RecvMsg Error (Param: EmvTags)
        /// <summary>
        /// EM_DEV_ErrorParam is 0x8B, even though it is listed among the 0x0-0x2 device codes. Its
        /// numeric value matters, not its place in the list.
        /// </summary>
        EM_DEV_ErrorParam = 0x8B,		            // Error in parameters provided
        /// <summary>
        /// In the trailing comments, "Param" describes the extra data that accompanies each code,
        /// either null, EMV tags, a key name or test results. Handlers should expect that shape for
        /// the code they receive.
        /// </summary>
        EM_RKMS_EncCertIsNone = 0x30,	            // EncCert is None (Param: EmvTags)
        EM_RKMS_SignCertIsNone = 0x31,	            // SignCert is None (Param: null)
        EM_RKMS_RandomNumIsNone = 0x32,	            // RandomNum is None (Param: null)
        EM_RKMS_KeyNumIsNone = 0x33,		        // KeyNum is None (Param: KeyName)
        EM_RKMS_TR34BlobIsNone = 0x34,	            // TR34Blob is None (Param: EmvTags)
        EM_RKMS_TR31BlockIsNone = 0x35,	            // TR31Block is None (Param: EmvTags)
        EM_RKMS_PadMethodIsNone = 0x36,	            // PadMethods is None (Param: null)
        EM_RKMS_SignedDataIsNone = 0x37,	        // SignedData is None (Param: EmvTags)
        EM_RKMS_ANIsNone = 0x38,			        // AN is None (Param: EmvTags)
        EM_RKMS_BBIsNone = 0x39,			        // BB is None (Param: null)
        EM_RKMS_InitSocketErr = 0x41,	            // InitSocket Error (Param: null)
        EM_RKMS_CreateSocketErr = 0x42,	            // CreateSocket Error (Param: null)
        EM_RKMS_DGLenIsZero = 0x43,		            // DGLen is 0 (Param: null)
        EM_RKMS_SetSocketTimeoutErr = 0x44,	        // SetSocketTimeout Error (Param: null)
        EM_RKMS_SendPEDIErr = 0x45,		            // SendPEDI Error (Param: null)
        EM_RKMS_RecvDataTimeOut = 0x46,	            // RecvData TimeOut (Param: null)
        EM_RKMS_NotGetCmdTag = 0x47,		        // Not Get Command Tag (Param: EmvTags)
        EM_RKMS_SendPEDKErr = 0x48,		            // SendPEDK Error (Param: null)
        EM_RKMS_GetANVauleIsN = 0x49,	            // Get AN Value is None (Param: null)
        EM_RKMS_SendPEDVErr = 0x4A,		            // SendPEDV Error (Param: null)
        EM_RKMS_FiledOutOfRange = 0x50,	            // Field length is out of range (Param: null)
        EM_RKMS_InvalidChar  =0x51,		            // Invalid character (Param: null)
        EM_RKMS_ValueOutOfRange  =0x52,	            // Value is out of range (Param: null)
        EM_RKMS_TokenMissing  =0x53,		        // Token is missing (Param: null)
        EM_RKMS_MFKMissing  =0x54,		            // MFK is missing (Param: null)
        EM_RKMS_HardwareFail  =0x55,		        // Hardware failure (Param: null)
        EM_RKMS_InvalidMsgFormat  =0x56,	        // Invalid message format (Param: null)
        EM_RKMS_InvalidMsgLen  =0x57,	            // Invalid message length (Param: null)
        EM_RKMS_CommunicationErr  =0x58,	        // Communication error (Param: null)
        EM_RKMS_FunNotSupport  =0x59,	            // Function not supported (Param: null)
        EM_RKMS_InvalidToken  =0x5A,		        // Invalid token (Param: EmvTags)
        EM_RKMS_InvalidKeyBlock  =0x5B,	            // Invalid key block (Param: EmvTags)
        EM_RKMS_FunNotFound  =0x5C,		            // Function cannot be found (Param: null)
        EM_RKMS_InvalidPubKeyData  =0x5D,	        // Invalid pubkey data (Param: null)
        EM_RKMS_InvalidPriKeyData  =0x5E,	        // Invalid prikey data (Param: null)
        EM_RKMS_InvalidCertData  =0x5F,		        // Invalid cert data (Param: null)
        EM_RKMS_InvalidCertRequest  =0x60,	        // Invalid cert request (Param: null)
        EM_RKMS_NoCertsInPKCS7  =0x61,	            // No certs in pkcs7 (Param: null)
        EM_RKMS_NoNamesMatchSpecName  =0x62,	    // No names match with specified name (Param: null)
        EM_RKMS_IncorrectKeyType  =0x63,	        // Incorrect keytype, (Param: null)
        EM_RKMS_InvalidDevice  =0x64,	            // Invalid device (Param: null)
        EM_RKMS_DevNotIdentified  =0x65,	        // Device is not identified (Param: null)
        EM_RKMS_RegKeyNotInRegSlot  =0x66,	        // Key is not in registered slot (Param: null)
        EM_RKMS_CannotLoadKey  =0x67,	            // Cannot load key (Param: null)
        EM_RKMS_CertsAlgoMismatch  =0x68,	        // Certs algorithm mismatch (Param: null)
        EM_RKMS_DGNotSupportAlgo  =0x69,	        // Distribution group does not support algorithms (Param: null)
        EM_RKMS_HashAlgoMissing  =0x6A,	            // Hash algorithm is missing (Param: null)
        EM_RKMS_GenerateNonceErr  =0x6B,	        // Generate nonce error (Param: null)
        /// <summary>
        /// The parameter for this code is a decimal version written as XXYYZZ, meaning two digits
        /// each for the three version parts.
        /// </summary>
        EM_RKMS_VerNotSupported  =0x6C,	            // Version not supported (Param: decimal version value ‘‘XXYYZZ’’)
        EM_RKMS_CertsTreeIsNotChain  =0x6D,	        // Certs tree is not a chain (Param: null)
        EM_RKMS_ValidateDevNameErr  =0x6E,	        // Validate dev name error (Param: null)
        EM_RKMS_NoSupCmdInProtoVer  =0x6F,	        // No supported command in protocol version (Param: null)
        EM_RKMS_MissDevEncCert  =0x70,	            // Missing device certificate (Param: null)
        EM_RKMS_CreateKBSErr  =0x71,		        // Create KBS error (Param: null)
        EM_RKMS_InternalErr  =0x72,		            // Internal error (Param: null)
        EM_RKMS_ProccessSKErr  =0x73,		        // Process SK error (Param: null)
        EM_RKMS_DevIsLocked  =0x74,		            // Device is locked (Param: null)
        /// <summary>
        /// The 0x80 range holds general TLV and feature errors rather than device or key-management
        /// errors.
        /// </summary>
        EM_General_TLVLenghthErr  =0x80,	        // TLV length Error (Param: null)
        EM_General_TLVTagErr  =0x81,		        // TLV tag Error (Param: null)
        EM_General_NotHaveRF  =0x82,		        // Not have RF feature (Param: null)
    }
}
