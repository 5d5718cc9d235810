using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace melmelor.dtos
{
    /// <summary>
    /// The DeviceInfo JSON object of a response. ToString gives the JSON back.
    /// </summary>
    public class DeviceInfoResponse
    {
        private readonly JObject fields;

        private DeviceInfoResponse(JObject fields)
        {
            this.fields = fields;
        }

        /// <summary>
        /// Throws JsonReaderException when the text is not a JSON object.
        /// </summary>
        public static DeviceInfoResponse FromJson(string json)
        {
            return new DeviceInfoResponse(JObject.Parse(json));
        }

        public string getValue(string name)
        {
            JToken value;
            return fields.TryGetValue(name, out value) ? value.ToString() : null;
        }

        public override string ToString()
        {
            return fields.ToString(Formatting.None);
        }
    }
}
