/*
 * Holds one public key entry as strings: RID, CA public key index, key, exponent and checksum,
 * with m_serialVersionUID fixed at 1. Newtonsoft reads and writes the private fields through
 * JsonProperty. Every string starts as empty, so unset values serialize as "" rather than null.
 */
using Newtonsoft.Json;
using System;

namespace melmelor
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public class PublicKey : IDisposable
    {
        [JsonProperty]
        private String m_RID = "";
        [JsonProperty]
        private String m_CAPublicKeyIndex = "";
        [JsonProperty]
        private String m_publicKey = "";
        [JsonProperty]
        private String m_exponentOfPublicKey = "";
        [JsonProperty]
        private String m_checksum = "";
        [JsonProperty]
        private long m_serialVersionUID = 1L;
        public PublicKey()
        {
        }

        public PublicKey(String RID,
            String CAPublicKeyIndex,
            String publicKey,
            String exponentOfPublicKey,
            String checksum)
        {
            m_RID = RID;
            m_CAPublicKeyIndex = CAPublicKeyIndex;
            m_publicKey = publicKey;
            m_exponentOfPublicKey = exponentOfPublicKey;
            m_checksum = checksum;
        }

        /// <summary>
        /// Leaves m_checksum as the empty string.
        /// </summary>
        public PublicKey(String RID,
            String CAPublicKeyIndex,
            String publicKey,
            String exponentOfPublicKey)
        {
            m_RID = RID;
            m_CAPublicKeyIndex = CAPublicKeyIndex;
            m_publicKey = publicKey;
            m_exponentOfPublicKey = exponentOfPublicKey;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases nothing itself. When called from Dispose it only suppresses the finalizer, and
        /// from the finalizer it does nothing, leaving overrides to free resources.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        ~PublicKey()
        {
            Dispose(false);
        }
    }
}
