/*
 * Holds one file version record, built either by slicing a fixed-layout version string at set
 * character offsets or by Newtonsoft deserializing a JSON list. The single file level character
 * picks a type through static lookup tables filled on first use. That type decides which trailing
 * fields the string carries, and any field the type lacks is set to an empty string. Callers
 * compare two records by trimmed file type, or by version and then version flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace melmelor
{
    public class FileVersionInfo : IDisposable
    {
        [JsonProperty]
        private string platform;
        [JsonProperty]
        private string subplatform;
        [JsonProperty]
        private string file_type;
        [JsonProperty]
        private string file_level;
        [JsonProperty]
        private string year;
        [JsonProperty]
        private string month;
        [JsonProperty]
        private string day;
        [JsonProperty]
        private string version;
        [JsonProperty]
        private string verflag;
        [JsonProperty]
        private string maintainer_id;
        [JsonProperty]
        private string depend_ver;
        [JsonProperty]
        private string file_sn;
        [JsonProperty]
        private string customer_id;
        [JsonProperty]
        private string compatibility_matrix;

        // Unspecified value in FileVersionInfo
        private const string UNSPECIFIED_VALUE = "";

        /// <summary>
        /// Kinds of file chosen by the file level character; UNKNOWN also covers any level with no
        /// entry in the tables.
        /// </summary>
        private enum objectType
        {
            OBJECT_TYPE_FIRMWARE,
            OBJECT_TYPE_PARAMETER,
            OBJECT_TYPE_BUNDLE,
            OBJECT_TYPE_DOCUMENT,
            UNKNOWN
        }
        /// <summary>
        /// Shared by all instances; the two tables are filled together by objectType_init so that
        /// each is the inverse of the other.
        /// </summary>
        private static Dictionary<objectType, string> objectTypeToNameMapping = new Dictionary<objectType, string>();
        private static Dictionary<string, objectType> nameToObjectTypeMapping = new Dictionary<string, objectType>();

        /// <summary>
        /// A duplicate key makes Add throw ArgumentException, which is swallowed, so re-adding an
        /// existing pair leaves the tables unchanged; if the first Add throws, the second is not
        /// attempted.
        /// </summary>
        private static void roam_addObjectType(objectType type, string name)
        {
            try
            {
                objectTypeToNameMapping.Add(type, name);
                nameToObjectTypeMapping.Add(name, type);
            }
            catch (ArgumentException)
            {

            }
        }

        private void objectType_init()
        {
            // Refills when either table is empty; entries already present survive because
            // duplicate adds are ignored.
            if ((objectTypeToNameMapping.Count == 0) || (nameToObjectTypeMapping.Count == 0))
            {
                roam_addObjectType(objectType.OBJECT_TYPE_FIRMWARE, "F");
                roam_addObjectType(objectType.OBJECT_TYPE_PARAMETER, "P");
                roam_addObjectType(objectType.OBJECT_TYPE_BUNDLE, "B");
                roam_addObjectType(objectType.OBJECT_TYPE_DOCUMENT, "D");
                roam_addObjectType(objectType.UNKNOWN, "unknown");
            }
        }

        private string getStringFromObjectType(objectType type)
        {
            objectType_init();
            foreach (KeyValuePair<objectType, string> entry in objectTypeToNameMapping)
            {
                if (entry.Key == type)
                {
                    return entry.Value;
                }
            }
            return "<unknown>";
        }
        private objectType getObjectTypeFromName(string s)
        {
            objectType_init();
            foreach (KeyValuePair<string, objectType> entry in nameToObjectTypeMapping)
            {
                // The match is exact and case-sensitive, so a level of "f" or " F" yields UNKNOWN.
                if (entry.Key.Equals(s))
                {
                    return entry.Value;
                }
            }
            return objectType.UNKNOWN;
        }

        /// <summary>
        /// Parameterless constructor marked for Newtonsoft, which then fills the private fields by
        /// their JSON property names.
        /// </summary>
        [JsonConstructor]
        public FileVersionInfo() 
        {
        }

        /// <summary>
        /// Expects a non-null string with platform at 0-4, subplatform at 6-9, file type at 11-15,
        /// customer id at 16-19, file level at 21 and serial at 23-25. Substring throws
        /// ArgumentOutOfRangeException when the string is shorter than the offsets its type reads:
        /// 44 characters for firmware and bundle, 39 for parameter, 26 otherwise.
        /// </summary>
        private FileVersionInfo(string ReaderVersionInfo)
        {
            platform = ReaderVersionInfo.Substring(0, 5);
            subplatform = ReaderVersionInfo.Substring(6, 4);
            file_type = ReaderVersionInfo.Substring(11, 5);
            customer_id = ReaderVersionInfo.Substring(16, 4);
            file_level = ReaderVersionInfo.Substring(21, 1);
            file_sn = ReaderVersionInfo.Substring(23, 3);
            // Branches on the level character: for example "F" reads the version at 32-35, the
            // compatibility matrix at 37-40 and verflag at 42-43, while "P" reads verflag at
            // 37-38, right after the version.
            switch (getObjectTypeFromName(file_level))
            {
                case objectType.OBJECT_TYPE_FIRMWARE:
                case objectType.OBJECT_TYPE_BUNDLE:
                    // Parsing for OBJECT_TYPE_FIRMWARE and OBJECT_TYPE_BUNDLE formats
                    version = ReaderVersionInfo.Substring(32, 4);
                    compatibility_matrix = ReaderVersionInfo.Substring(37, 4);
                    verflag = ReaderVersionInfo.Substring(42, 2);
                    // Initialize unspecified fields to empty strings
                    year = UNSPECIFIED_VALUE;
                    month = UNSPECIFIED_VALUE;
                    day = UNSPECIFIED_VALUE;
                    maintainer_id = UNSPECIFIED_VALUE;
                    depend_ver = UNSPECIFIED_VALUE;
                    break;
                case objectType.OBJECT_TYPE_PARAMETER:
                    // Parsing for OBJECT_TYPE_PARAMETER format
                    version = ReaderVersionInfo.Substring(32, 4);
                    verflag = ReaderVersionInfo.Substring(37, 2);
                    // Initialize unspecified fields to empty strings
                    compatibility_matrix = UNSPECIFIED_VALUE;
                    year = UNSPECIFIED_VALUE;
                    month = UNSPECIFIED_VALUE;
                    day = UNSPECIFIED_VALUE;
                    maintainer_id = UNSPECIFIED_VALUE;
                    depend_ver = UNSPECIFIED_VALUE;
                    break;
                // Document and unknown levels read nothing past the serial, so only the header
                // fields hold parsed text.
                case objectType.OBJECT_TYPE_DOCUMENT:
                    // Initialize unspecified fields to empty strings
                    version = UNSPECIFIED_VALUE;
                    verflag = UNSPECIFIED_VALUE;
                    compatibility_matrix = UNSPECIFIED_VALUE;
                    year = UNSPECIFIED_VALUE;
                    month = UNSPECIFIED_VALUE;
                    day = UNSPECIFIED_VALUE;
                    maintainer_id = UNSPECIFIED_VALUE;
                    depend_ver = UNSPECIFIED_VALUE;
                    break;
                default:
                    // Unknown type
                    // Initialize unspecified fields to empty strings
                    version = UNSPECIFIED_VALUE;
                    verflag = UNSPECIFIED_VALUE;
                    compatibility_matrix = UNSPECIFIED_VALUE;
                    year = UNSPECIFIED_VALUE;
                    month = UNSPECIFIED_VALUE;
                    day = UNSPECIFIED_VALUE;
                    maintainer_id = UNSPECIFIED_VALUE;
                    depend_ver = UNSPECIFIED_VALUE;
                    break;
            }
        }
		/// <summary>
		/// Serializes the argument rather than this instance; the private fields are included
		/// because of their JsonProperty attributes.
		/// </summary>
		public string toJson(FileVersionInfo info) {
            return JsonConvert.SerializeObject(info);
		}

        /// <summary>
        /// Expects a JSON array; each element is built through the parameterless constructor, and
        /// fields absent from the JSON stay null.
        /// </summary>
        public static List<FileVersionInfo> getFileVersionInfoFrmJson(string jsonValue) {
			return JsonConvert.DeserializeObject<List<FileVersionInfo>>(jsonValue);
		}
		/**
		 * Check if a first version info has the same file type as a second version info
		 */
		public bool namePortionMatches(FileVersionInfo info) {
			// Trimming lets padded file types match; a null file_type on either side, as a JSON
			// record without that field would have, throws.
			return info.file_type.Trim().Equals(file_type.Trim());
		}
        public static FileVersionInfo newInstance(string infoFromReadVersion)
        {
            return new FileVersionInfo(infoFromReadVersion);
        }
		public string getVersion() {
			return version;
		}
        public string getFileType()
        {
			return file_type;
		}
        public string getVerflag()
        {
			return verflag;
		}

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Only suppresses finalization; no resources are released.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing == true)
            {
                GC.SuppressFinalize(this);
            }
        }
        //returns true if _this_ FileVersionInfo object is greater than args FileVersionInfo
        public bool isNewerThan(FileVersionInfo info)
        {
            if (null != info)
            {
                // Versions compare as trimmed strings, and the flag breaks ties only when the
                // versions are equal. For example "0102" against "0101" gives true, and equal
                // versions with flags "02" against "01" also give true. A null argument gives
                // false.
                int cp = version.Trim().CompareTo(info.version.Trim());
                if (cp > 0) { return true; }
                if (cp == 0 && verflag.Trim().CompareTo(info.verflag.Trim()) > 0) { return true; }
            }
            return false;
        }
    }
}
