/*
 * Holds a VAS record of merchant id, mobile token and data string, and converts it to and from
 * JSON with Json.NET. Because the constructor and setters are private, instances come only from
 * deserializing JSON.
 */
using Newtonsoft.Json;

namespace melmelor
{
    public class VasData
    {
        private const long serialVersionUID = 1L;

        /// <summary>
        /// JsonProperty makes Json.NET serialize these private fields under their own names, such
        /// as vas_merchant_id.
        /// </summary>
        [JsonProperty]
        private string vas_merchant_id;

        [JsonProperty]
        private string vas_mobile_token;

        [JsonProperty]
        private string vas_data;

        [JsonConstructor]
        private VasData(string merchantId, string mobileToken, string vasData)
        {
            setMerchantId(merchantId);
            setMobileToken(mobileToken);
            setVasData(vasData);
        }

        public static VasData getVasDataFrmJson(string jsonValue)
        {
            return JsonConvert.DeserializeObject<VasData>(jsonValue);
        }

        /// <summary>
        /// Produces the same JSON as toJson on the same object. For a null argument Json.NET writes
        /// the text null.
        /// </summary>
        public static string getJsonFromVasData(VasData data)
        {
            return JsonConvert.SerializeObject(data);
        }

        public string toJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string getMerchantId()
        {
            return vas_merchant_id;
        }

        public string getVasData()
        {
            return vas_data;
        }

        public string getMobileToken()
        {
            return vas_mobile_token;
        }

        private void setMerchantId(string merchantId)
        {
            this.vas_merchant_id = merchantId;
        }

        private void setVasData(string vasData)
        {
            this.vas_data = vasData;
        }

        private void setMobileToken(string mobileToken)
        {
            this.vas_mobile_token = mobileToken;
        }


    }
}
