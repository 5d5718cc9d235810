/*
 * A read-only holder for extended reader version data: contact and contactless application names,
 * layer 1 and layer 2 hardware and software names and versions, kernel details, the PED version
 * and type strings. The class has no setters or constructors of its own, so values arrive only
 * through Newtonsoft deserialization. Newtonsoft matches the JSON keys to the private field names
 * as written, and absent keys leave null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace melmelor
{
    public class ReaderVersionInfoExt
    {
        [JsonProperty]
        private string contactReaderApplication;
        [JsonProperty]
        private string contactlessReaderApplication;
        [JsonProperty]
        private string hardwareNameL1;
        [JsonProperty]
        private string hardwareVersionL1;
        [JsonProperty]
        private string softwareNameL1;
        [JsonProperty]
        private string softwareVersionL1;
        [JsonProperty]
        private string softwareNameL2;
        [JsonProperty]
        private string softwareVersionL2;
        [JsonProperty]
        private List<KernelVersionInfo> kernelInfo;
        [JsonProperty]
        private string pedVersion;
        [JsonProperty]
        private string hardwareType;
        [JsonProperty]
        private string deviceType;

        /// <summary>
        /// A JSON text of null returns null instead of an instance, so callers must check the
        /// result before calling getters.
        /// </summary>
        public static ReaderVersionInfoExt getreaderVersionInfoFrmJson(string jsonValue)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReaderVersionInfoExt>(jsonValue);
        }

        /// <summary>
        /// Produces the same JSON as toJson on that instance; a null argument gives the text null.
        /// </summary>
        public static string getJsonFromReaderVersion(ReaderVersionInfoExt readerVersionInfoExt)
        {
            return JsonConvert.SerializeObject(readerVersionInfoExt);
        }

        public string toJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string getContactReaderApplication()
        {
            return this.contactReaderApplication;
        }

        public string getContactlessReaderApplication()
        {
            return this.contactlessReaderApplication;
        }

        /// <summary>
        /// Returns the stored list itself, or null when the JSON had no kernelInfo.
        /// </summary>
        public List<KernelVersionInfo> getKernelVersionInfo()
        {
            return this.kernelInfo;
        }

        public string getHardwareNameL1()
        {
            return hardwareNameL1;
        }

        public string getHardwareVersionL1()
        {
            return hardwareVersionL1;
        }

        public string getSoftwareNameL1()
        {
            return softwareNameL1;
        }

        public string getSoftwareVersionL1()
        {
            return softwareVersionL1;
        }

        public string getSoftwareNameL2()
        {
            return softwareNameL2;
        }

        public string getSoftwareVersionL2()
        {
            return softwareVersionL2;
        }

        public string getPedVersion()
        {
            return this.pedVersion;
        }
        public string getDeviceType()
        {
            return this.deviceType;
        }

        public string getHardwareType()
        {
            return this.hardwareType;
        }
    }
}
