/*
 * Models a key map read from JSON: one object holding a list of DUKPT entries (name, encrypted
 * value, ksn) and a list of Triple DES entries (name, kcv), read through getters and written back
 * by toJson.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace melmelor {
    public class Key
    {
        /// <summary>
        /// Both lists start empty, so the getters return a list rather than null when the JSON
        /// leaves a key out.
        /// </summary>
        [JsonProperty]
        List<DukptKeys> dukpt_keys = new List<DukptKeys>();
        [JsonProperty]
        List<ThreeDesKeys> threeDes_keys = new List<ThreeDesKeys>();

        [JsonConstructor]
        public Key() {

        }

        public static Key getKeyMapInfoFrmJson(string jsonValue) {
            return JsonConvert.DeserializeObject<Key>(jsonValue);
        }

        /// <summary>
        /// Returns the live list, so callers that add or remove entries change this object.
        /// </summary>
        public List<DukptKeys> getDukptKeys() {
            return this.dukpt_keys;
        }

        public List<ThreeDesKeys> getThreeDesKeys() {
            return this.threeDes_keys;
        }

        public string toJson() {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Derives from Key, so each entry also carries its own pair of inherited lists beside the
    /// fields below.
    /// </summary>
    public class DukptKeys : Key {
        [JsonProperty]
        string key_name;
        [JsonProperty]
        string encrypted_value;
        [JsonProperty]
        string ksn;

        [JsonConstructor]
        public DukptKeys() {

        }

        public string getKeyName() {
            return key_name;
        }

        public string getKSN() {
            return ksn;
        }

        public string getEncryptedValue() {
            return encrypted_value;
        }
    }

    public class ThreeDesKeys : Key
    {
        [JsonProperty]
        string key_name;
        [JsonProperty]
        string kcv;

        [JsonConstructor]
        public ThreeDesKeys() {

        }
        
        public string getKeyName() {
            return key_name;
        }

        public string getKCV() {
            return kcv;
        }
    }
}
