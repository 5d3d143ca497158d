/*
 * A data record of dongle and update-contract state, written with XmlSerializer. Each XmlIgnore'd
 * Specified property follows the serializer's convention: when it is false, the matching member is
 * left out of the XML. Some fields are filled when the instance is created: the entry assembly
 * name, two timestamps and empty lists. On deserialization, stored values replace these defaults
 * where present.
 */
namespace welnodor.Maintenance
{
    using DentalConfig;

    using Microsoft.Win32;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Management;
    using System.Xml.Serialization;

    /// <summary>
    /// Dental dongle runtime information.
    /// </summary>
    [GenerateXmlSerializerInclude]
    public class DongleInfo
    {
        #region field(s)

        public string DongleSerial;
        public bool UpdateContractInformationAvailable;
        public bool UpdateContractValid;
        public int UpdateContractMaxEngineBuild;
        public string UpdateContractUserMessage;

        public int EngineBuild;
        public String EngineBuildString { get; set; }

        public uint DongleFlags;
        public int BuildDongleType;
        public int DongleType;
        public bool? IsBasicVersionOrAdvanced;

        public bool IsMR;

        public int CustomerId { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }

        [XmlIgnore]
        public bool IsBasicVersionOrAdvancedSpecified
        {
            // A null IsBasicVersionOrAdvanced is omitted from the XML, not written as an empty
            // element.
            get { return this.IsBasicVersionOrAdvanced.HasValue; }
        }

        public bool? IsOpenedSoftware = null;

        [XmlIgnore]
        public bool IsOpenedSoftwareSpecified
        {
            get { return this.IsOpenedSoftware.HasValue; }
        }

        [XmlIgnore]
        public bool SoftwareExpireDateSpecified
        {
            // Mirrors the getter below: when IsMR is set, a date is produced even if none was
            // stored, so the element is written.
            get { return !string.IsNullOrEmpty(this.SoftwareExpireDate) || this.IsMR; }
        }

        private string _SoftwareExpireDate;
        public string SoftwareExpireDate
        {
            get
            {
                if (!string.IsNullOrEmpty(this._SoftwareExpireDate))
                {
                    return this._SoftwareExpireDate;
                }

                // For a non-MR record, the stored value is returned as is, which may be null or
                // empty.
                if (!this.IsMR)
                {
                    return this._SoftwareExpireDate;
                }

                // For MR, UpdateContractMaxEngineBuild is read as a day count from 2000-01-01 UTC.
                // For example, 366 days later is 2001-01-01, so the result is
                // "2001-01-01-00-00-00".
                var b = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var r = b + TimeSpan.FromDays(this.UpdateContractMaxEngineBuild);
                return r.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
            }
            set
            {
                this._SoftwareExpireDate = value;
            }
        }

        public string AppId = System.Reflection.Assembly.GetEntryAssembly().FullName;
        public int? DongleVersion = null;
        public List<int> ActivatedModules = new List<int>();
        public List<string> AuthorizationFiles = new List<string>();
        /// <summary>
        /// Both stamps use the same invariant pattern and are taken at construction, so they show
        /// when this record was built.
        /// </summary>
        public string DateTimeUTC = System.DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
        public string DateTimeLocal = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);

        public string TimeOfLastOnlineRefreshUTC;
        public string TimeOfLastOnlineRefreshLocal;
        public string TimeOfServerResponseUTC;
        public string TimeOfServerResponseLocal;
        public string TimeOfUpdateContractRefreshedUTC;
        public string TimeOfUpdateContractRefreshedLocal;

        public bool? ServerContactSuccess = null;

        public int? MinBuildNumber = null;
        #endregion
    }
}
