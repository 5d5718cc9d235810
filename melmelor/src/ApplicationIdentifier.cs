using Newtonsoft.Json;
using System;

namespace melmelor
{
    /// <summary>
    /// One application of an AID list: the "a,b,c" entry of ListOfApplicationIdentifiers. It is sent
    /// to the reader as JSON, private fields under their own names like PublicKey.
    /// </summary>
    public class ApplicationIdentifier
    {
        [JsonProperty]
        private String m_RID = "";
        [JsonProperty]
        private String m_PIX = "";
        [JsonProperty]
        private String m_applicationLabel = "";

        public ApplicationIdentifier(String RID, String PIX, String applicationLabel)
        {
            m_RID = RID;
            m_PIX = PIX;
            m_applicationLabel = applicationLabel;
        }

        public String getRID() { return m_RID; }
        public String getPIX() { return m_PIX; }
        public String getApplicationLabel() { return m_applicationLabel; }

        public override bool Equals(object obj)
        {
            ApplicationIdentifier other = obj as ApplicationIdentifier;
            return other != null && m_RID == other.m_RID && m_PIX == other.m_PIX && m_applicationLabel == other.m_applicationLabel;
        }

        public override int GetHashCode()
        {
            return (m_RID + "," + m_PIX + "," + m_applicationLabel).GetHashCode();
        }

        public override string ToString()
        {
            return m_RID + "," + m_PIX + "," + m_applicationLabel;
        }
    }
}
