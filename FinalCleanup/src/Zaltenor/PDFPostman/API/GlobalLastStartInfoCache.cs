using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Zaltenor.PDFPostman.API
{
    /// <summary>
    /// One user's folders as the add-in saw them at its last start, serialized as an "Item"
    /// element.
    /// </summary>
    [XmlRoot("Item")]
    public class LastStartInfoItem
    {
        [XmlElement("UserName")]
        public string UserName;
        [XmlElement("TemporaryDataFolder")]
        public string TemporaryDataFolder;
        [XmlElement("UserAppDataFolder")]
        public string UserAppDataFolder;
        [XmlElement("UserSettingsFolder")]
        public string UserSettingsFolder;
        [XmlElement("MainUserSettingsFile")]
        public string MainUserSettingsFile;
        [XmlElement("UserLogsFolder")]
        public string UserLogsFolder;
        [XmlElement("UserLastStartInfoFile")]
        public string UserLastStartInfoFile;

        public LastStartInfoItem()
        {
        }
    }

    public class LastStartInfo
    {
        [XmlElement("Items")]
        public List<LastStartInfoItem> m_Items = null;

        /// <summary>
        /// The stored items keyed by user name; a later item of the same user wins.
        /// </summary>
        [XmlIgnore]
        public SortedList<string, LastStartInfoItem> Items
        {
            get
            {
                SortedList<string, LastStartInfoItem> items = new SortedList<string, LastStartInfoItem>(StringComparer.CurrentCultureIgnoreCase);
                if (m_Items != null)
                {
                    foreach (LastStartInfoItem item in m_Items)
                        items[item.UserName ?? string.Empty] = item;
                }
                return items;
            }
        }
    }

    /// <summary>
    /// The machine-wide record of every user's last start, read from its XML file; a missing file
    /// gives an empty record. Nothing here changes the record, so nothing is written back.
    /// </summary>
    public class GlobalLastStartInfoCache : IDisposable
    {
        private LastStartInfo _LastStartInfo;

        public GlobalLastStartInfoCache(string file)
        {
            if (File.Exists(file))
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    _LastStartInfo = (LastStartInfo)new XmlSerializer(typeof(LastStartInfo)).Deserialize(reader);
                }
            }
            if (_LastStartInfo == null)
                _LastStartInfo = new LastStartInfo();
        }

        public LastStartInfo LastStartInfo { get { return _LastStartInfo; } }

        public void Dispose()
        {
        }
    }
}
