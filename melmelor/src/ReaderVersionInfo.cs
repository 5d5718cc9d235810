/*
 * Describes what a card reader reports as installed: boot and control file records, lists of user
 * and parameter file records, and several version strings. Instances come either from JSON, where
 * Newtonsoft fills the private fields and maps hardwareType to hardware_type, or from the nested
 * Builder, which fills a blank instance through private setters and copies it on build.
 * getFileVersionInfoFor is the lookup MelmeLor.isUpdateRequired uses to pair an update file with
 * the reader's own record by name portion.
 */
namespace melmelor
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class ReaderVersionInfo
    {
        private const long serialVersionUID = 1L;
       
        [JsonProperty(PropertyName = "hardware_type")]
        private string hardwareType;
       
        /// <summary>
        /// These initial values stay in place when the JSON lacks the field. The empty
        /// FileVersionInfo has no file name, so getFileVersionInfoFor needs boot and control
        /// records whose names contain a dot, or the name-portion comparison throws.
        /// </summary>
        [JsonProperty]
        private FileVersionInfo boot_file_version = new FileVersionInfo();
        [JsonProperty]
        private FileVersionInfo control_file_version = new FileVersionInfo();
        [JsonProperty]
        private List<FileVersionInfo> user_file_version = new List<FileVersionInfo>();
        [JsonProperty]
        private List<FileVersionInfo> parameter_file_version = new List<FileVersionInfo>();
        [JsonProperty]
        private string key_version;
        [JsonProperty]
        private string ped_version;
        [JsonProperty]
        private string emv_kernel_version;
        [JsonProperty]
        private string font_file_version;
        [JsonProperty]
        private string product_serial_number;
        [JsonProperty]
        private string bluetooth_mac_address;

        [JsonConstructor]
        private ReaderVersionInfo()
        {
        }

        /// <summary>
        /// Copies references, not contents. The built object shares its FileVersionInfo records and
        /// lists with the builder's info, so changing a returned list through either object shows
        /// in both.
        /// </summary>
        private ReaderVersionInfo(Builder builder)
        {
            this.setHardwareType(builder.getInfo().getHardwareType());
            this.setBootFileVersion(builder.getInfo().getBootFileVersion());
            this.setControlFileVersion(builder.getInfo().getControlFileVersion());
            this.setUserFileVersions(builder.getInfo().getUserFileVersions());
            this.setParameterFileVersions(builder.getInfo().getParameterFileVersions());
            this.setKeyVersion(builder.getInfo().getKeyVersion());
            this.setPedVersion(builder.getInfo().getPedVersion());
            this.setFontFileVersion(builder.getInfo().getFontFileVersion());
            this.setProductSerialNumber(builder.getInfo().getProductSerialNumber());
            this.setBluetoothMacAddress(builder.getInfo().getBluetoothMacAddress());
            this.setEmvKernelVersion(builder.getInfo().getEmvKernelVersion());
        }

        /// <summary>
        /// Fields missing from the JSON keep their initial values, while fields given as JSON null
        /// become null.
        /// </summary>
        public static ReaderVersionInfo getreaderVersionInfoFrmJson(string jsonValue)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReaderVersionInfo>(jsonValue);
        }

        public static string getJsonFromReaderVersion(ReaderVersionInfo readerVersionInfo)
        {
            return JsonConvert.SerializeObject(readerVersionInfo);
        }

        /// <summary>
        /// The search order is boot, control, user files, then parameter files, and the first
        /// record whose name portion equals info's wins, so a duplicate name in a later list is
        /// never returned. Null entries in the two lists are skipped, but boot and control are
        /// compared without a null check. Example: info "Param.dat" against a boot record
        /// "boot.bin" and a parameter record "param.dat" returns the parameter record. With no
        /// match the method returns null.
        /// </summary>
        public FileVersionInfo getFileVersionInfoFor(FileVersionInfo info)
        {
            if (info.namePortionMatches(this.boot_file_version))
            {
                return this.boot_file_version;
            }
            if (info.namePortionMatches(this.control_file_version))
            {
                return this.control_file_version;
            }
            foreach (FileVersionInfo userVersion in this.user_file_version)
            {
                if (userVersion == null)
                {
                    continue;
                }
                if (info.namePortionMatches(userVersion))
                {
                    return userVersion;
                }
            }
            foreach (FileVersionInfo paramVersion in this.parameter_file_version)
            {
                if (paramVersion == null)
                {
                    continue;
                }
                if (info.namePortionMatches(paramVersion))
                {
                    return paramVersion;
                }
            }
            return null;
        }

        /// <summary>
        /// A fluent builder. The constructor makes a blank instance through the private JSON
        /// constructor and sets the hardware type, each setter overwrites one field and returns the
        /// builder, and build copies the result into a new ReaderVersionInfo. Setters called after
        /// build don't change the built object, because they replace fields rather than edit them.
        /// </summary>
        public class Builder
        {
            private ReaderVersionInfo info;

            public Builder(string hardwareType)
            {
                this.info = new ReaderVersionInfo();
                this.info.setHardwareType(hardwareType);
            }

            /// <summary>
            /// newInstance sets only the file name, so the record's intdate is 0. When
            /// isUpdateRequired compares against it, any update file of the same name with a
            /// positive intdate counts as newer. Example: bootFileVersion("boot.bin") against an
            /// update boot.bin dated 5 gives true.
            /// </summary>
            public Builder bootFileVersion(string bootFileVersion)
            {
                this.info.setBootFileVersion(FileVersionInfo.newInstance(bootFileVersion));
                return this;
            }

            public Builder controlFileVersion(string control_file_version)
            {
                this.info.setControlFileVersion(FileVersionInfo.newInstance(control_file_version));
                return this;
            }

            public Builder userFileVersions(List<string> user_file_versions)
            {
                this.info.setUserFileVersions(this.fviListFromStringList(user_file_versions));
                return this;
            }

            public Builder parameterFileVersions(List<string> parameter_file_versions)
            {
                this.info.setParameterFileVersions(this.fviListFromStringList(parameter_file_versions));
                return this;
            }

            public Builder keyVersion(string key_version)
            {
                this.info.setKeyVersion(key_version);
                return this;
            }

            public Builder pedVersion(string ped_version)
            {
                this.info.setPedVersion(ped_version);
                return this;
            }

            public Builder emvKernelVersion(string emv_kernel_version)
            {
                this.info.setEmvKernelVersion(emv_kernel_version);
                return this;
            }

            public Builder fontFileVersion(string font_file_version)
            {
                this.info.setFontFileVersion(font_file_version);
                return this;
            }

            public Builder productSerialNumber(string product_serial_number)
            {
                this.info.setProductSerialNumber(product_serial_number);
                return this;
            }

            public Builder bluetoothMacAddress(string bluetoothMacAddress)
            {
                this.info.setBluetoothMacAddress(bluetoothMacAddress);
                return this;
            }

            /// <summary>
            /// Makes one record per string, in order, each with only its name set. An empty list
            /// gives an empty list, and a null list throws in foreach.
            /// </summary>
            private List<FileVersionInfo> fviListFromStringList(List<string> stringList)
            {
                List<FileVersionInfo> fviList = new List<FileVersionInfo>();
                foreach (string versionString in stringList)
                {
                    fviList.Add(FileVersionInfo.newInstance(versionString));
                }
                return fviList;
            }

            public ReaderVersionInfo build()
            {
                return new ReaderVersionInfo(this);
            }

            /// <summary>
            /// Exposes the builder's working instance itself, not a copy; the private
            /// ReaderVersionInfo constructor reads every field through it.
            /// </summary>
            public ReaderVersionInfo getInfo()
            {
                return this.info;
            }
        }

        /// <summary>
        /// Gives the same output as getJsonFromReaderVersion(this), with hardwareType written as
        /// hardware_type.
        /// </summary>
        public string toJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string getHardwareType()
        {
            return this.hardwareType;
        }

        public FileVersionInfo getBootFileVersion()
        {
            return this.boot_file_version;
        }

        public FileVersionInfo getControlFileVersion()
        {
            return this.control_file_version;
        }

        /// <summary>
        /// Returns the stored list itself, so a caller's changes affect later lookups and JSON.
        /// </summary>
        public List<FileVersionInfo> getUserFileVersions()
        {
            return this.user_file_version;
        }

        public List<FileVersionInfo> getParameterFileVersions()
        {
            return this.parameter_file_version;
        }

        public string getKeyVersion()
        {
            return this.key_version;
        }

        public string getPedVersion()
        {
            return this.ped_version;
        }

        public string getFontFileVersion()
        {
            return this.font_file_version;
        }

        public string getProductSerialNumber()
        {
            return this.product_serial_number;
        }

        public string getBluetoothMacAddress()
        {
            return this.bluetooth_mac_address;
        }

        public string getEmvKernelVersion()
        {
            return this.emv_kernel_version;
        }

        private void setHardwareType(string hardwareType)
        {
            this.hardwareType = hardwareType;
        }

        private void setBootFileVersion(FileVersionInfo bootFileVersion)
        {
            this.boot_file_version = bootFileVersion;
        }

        private void setControlFileVersion(FileVersionInfo control_file_version)
        {
            this.control_file_version = control_file_version;
        }

        private void setUserFileVersions(List<FileVersionInfo> user_file_versions)
        {
            this.user_file_version = user_file_versions;
        }

        private void setParameterFileVersions(List<FileVersionInfo> parameter_file_versions)
        {
            this.parameter_file_version = parameter_file_versions;
        }

        private void setKeyVersion(string key_version)
        {
            this.key_version = key_version;
        }

        private void setPedVersion(string ped_version)
        {
            this.ped_version = ped_version;
        }

        private void setFontFileVersion(string font_file_version)
        {
            this.font_file_version = font_file_version;
        }

        private void setProductSerialNumber(string product_serial_number)
        {
            this.product_serial_number = product_serial_number;
        }

        private void setBluetoothMacAddress(string bluetoothMacAddress)
        {
            this.bluetooth_mac_address = bluetoothMacAddress;
        }

        private void setEmvKernelVersion(string emv_kernel_version)
        {
            this.emv_kernel_version = emv_kernel_version;
        }
    }
}
