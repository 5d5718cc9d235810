/*
 * Holds one kernel's index, name and version as a read-only record that Json.NET fills through its
 * marked private fields, and turns a JSON array into a list of such records.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace melmelor {
    public class KernelVersionInfo {
        [JsonProperty]
        private int kernelIndex;
        [JsonProperty]
        private string kernelName;

        [JsonProperty]
        private string kernelVersion;

        public static KernelVersionInfo newInstance(int kernelIndex, string kernelName, string kernelVersion) {
            return new KernelVersionInfo(kernelIndex, kernelName, kernelVersion);
        }

        /// <summary>
        /// Json.NET calls this private constructor and then sets the marked fields, so a field
        /// missing from the JSON stays 0 or null.
        /// </summary>
        [JsonConstructor]
        private KernelVersionInfo() {
            
        }
    
        private KernelVersionInfo(int kernelIndex, string kernelName, string kernelVersion) {
            this.kernelIndex = kernelIndex;
            this.kernelName = kernelName;
            this.kernelVersion = kernelVersion;
        }

        public int getKernelIndex() {
            return kernelIndex;
        }

        public string getKernelName() {
            return kernelName;
        }

        public string getKernelVersion() {
            return kernelVersion;
        }

        /// <summary>
        /// Serializes the argument passed in, not the instance the method is called on.
        /// </summary>
        public string toJson(KernelVersionInfo info)
        {
            string returnString = JsonConvert.SerializeObject(info);
            return returnString;
        }

        /// <summary>
        /// Expects a JSON array; the literal text null gives a null list rather than an empty one.
        /// </summary>
        public static List<KernelVersionInfo> getKernelVersionInfoFrmJson(string jsonValue)
        {
            return JsonConvert.DeserializeObject<List<KernelVersionInfo>>(jsonValue);
        }
    }
}
