/*
 * Holds one file's version record, filled by Newtonsoft from JSON through the private fields
 * marked JsonProperty and read back through plain getters. Records are compared by their name
 * portion, which is the file name before its last dot, in lower case. Two records relate only when
 * those portions are equal, and then the uint intdate alone decides their order.
 * MelmeLor.isUpdateRequired and ReaderVersionInfo.getFileVersionInfoFor both rely on this
 * matching.
 */
using Newtonsoft.Json;

namespace melmelor
{
    public class FileVersionInfo
    {
        [JsonProperty]
        private string fileName;

        [JsonProperty]
        private string fileVersion;

        [JsonProperty]
        private uint fileLength;

        [JsonProperty]
        private uint fileAddress;

        [JsonProperty]
        private uint crc;

        [JsonProperty]
        private uint aid;

        [JsonProperty]
        private uint intdate;

        [JsonProperty]
        private uint type;

        [JsonProperty]
        private uint index;

        [JsonProperty]
        private uint subIndex;

        [JsonProperty]
        private uint hwCode;

        [JsonProperty]
        private uint feature;

        [JsonProperty]
        private uint encrypt;

        private uint batchVersionNumber;

        public FileVersionInfo()
        {
        }

        /// <summary>
        /// Newtonsoft deserializes through this constructor, passing the JSON fileName value as the
        /// argument and then setting the other JsonProperty fields. newInstance uses it too, which
        /// leaves every field but the name at its default, intdate included.
        /// </summary>
        [JsonConstructor]
        public FileVersionInfo(string fileName)
        {
            this.fileName = fileName;
        }

        public static FileVersionInfo newInstance(string fileName)
        {
            return new FileVersionInfo(fileName);
        }
        public string getFileName()
        {
            return this.fileName;
        }

        public string getFileVersion()
        {
            return this.fileVersion;
        }

        public uint getFileLength()
        {
            return this.fileLength;
        }

        public uint getFileAddress()
        {
            return this.fileAddress;
        }

        public uint getCrc()
        {
            return this.crc;
        }

        public uint getAid()
        {
            return this.aid;
        }

        public uint getIntDate()
        {
            return this.intdate;
        }

        public uint getType()
        {
            return this.type;
        }
        public uint getIndex()
        {
            return this.index;
        }

        public uint getSubIndex()
        {
            return this.subIndex;
        }

        public uint getHwCode()
        {
            return this.hwCode;
        }

        public uint getFeature()
        {
            return this.feature;
        }

        public uint getEncrypt()
        {
            return this.encrypt;
        }

        public uint getBatchVersionNumber()
        {
            return this.batchVersionNumber;
        }

        /// <summary>
        /// True only when the name portions match and this record's intdate is strictly greater
        /// than info's; equal dates give false.
        /// </summary>
        public bool isNewerThan(FileVersionInfo info)
        {
            return namePortionIsEarlierThan(info);
        }

        /// <summary>
        /// The mirror of isNewerThan: true when the names match and this record's intdate is
        /// strictly smaller.
        /// </summary>
        public bool isOlderThan(FileVersionInfo info)
        {
            return namePortionIsLaterThan(info);
        }

        public bool namePortionIsEmptyOrNull()
        {
            return string.IsNullOrEmpty(this.getNamePortion());
        }

        public bool namePortionMatches(FileVersionInfo item)
        {
            return this.getNamePortion() == item.getNamePortion();
        }

        /// <summary>
        /// Example: "Boot.V2.BIN" gives "boot.v2". A name with no dot makes Substring throw, and a
        /// null name throws before that.
        /// </summary>
        private string getNamePortion()
        {
            return this.fileName.Substring(0, this.fileName.LastIndexOf('.')).ToLower();
        }

        public bool namePortionIsEarlierThan(FileVersionInfo item)
        {
            return this.namePortionMatches(item) && (item.getIntDate().CompareTo(this.getIntDate()) < 0);
        }

        public bool namePortionIsLaterThan(FileVersionInfo item)
        {
            return this.namePortionMatches(item) && (item.getIntDate().CompareTo(this.getIntDate()) > 0);
        }

        public static System.Collections.Generic.List<FileVersionInfo> getFileVersionInfoFrmJson(string jsonValue)
        {
            return JsonConvert.DeserializeObject<System.Collections.Generic.List<FileVersionInfo>>(jsonValue);
        }
    }
}
