/*
 * Keeps an app's settings in an XML file and exposes them as typed properties. The constructor
 * copies a shared configuration file into the per-app folder when the app has no copy yet, then
 * parses that copy once into an in-memory document. Each setting is a direct child element of the
 * root: lists hold child elements with a name attribute, flags hold a flag attribute, and plain
 * settings hold a value attribute. Reads go through GetNode, which throws when the element is
 * absent, and many getters catch that to return a default. Every write creates the element if
 * needed and rewrites the whole file from the in-memory document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.Plugins.File;

namespace Zalmeto.Core.Plugins.Configuration
{
    /// <summary>
    /// Subclasses must supply DefaultPhotoSearchPaths and may override the virtual getters, such as
    /// AppId, AppType, ScaleFactor, the server URLs and the S3/Sqs settings.
    /// </summary>
    public abstract class ConfigurationBase : IConfiguration
    {
        /// <summary>
        /// Parsed once in the constructor and then changed in place by every update. The file on
        /// disk is never read again, so edits made to it by other code after construction are
        /// overwritten by the next write.
        /// </summary>
        private readonly XDocument configurationDocument;
        private readonly string appDataPath;
        private readonly string fullConfigurationFilePath;
        private readonly string fullCommonConfigurationFilePath;
        private readonly IMvxFileStore fileStore;
        /// <summary>
        /// Cache for DeviceId, null until that property is first read; after that, the file is no
        /// longer consulted for it.
        /// </summary>
        private string deviceId = null;
        /// <summary>
        /// Held only in memory and never read from or written to the configuration file, so it
        /// starts false for each new instance.
        /// </summary>
        private bool usedTokenLoginSuccess;
        /// <summary>
        /// Backing fields for the three timestamp properties. Each getter overwrites its field from
        /// the file, and each setter compares against it to skip writing an unchanged value.
        /// </summary>
        private DateTime _newFriendRequestTimeStamp = DateTime.MinValue;
        private DateTime _lastContactPollTime = DateTime.MinValue;
        private DateTime _lastTradeMessageTime = DateTime.MinValue;

        /// <summary>
        /// A null or empty configurationFileName falls back to the resource default name. The
        /// per-app file is path/AppFolderName/name, and the shared copy is zalmetoPath/name.
        /// </summary>
        public ConfigurationBase(IMvxFileStore store, string path, string zalmetoPath, string configurationFileName = "")
        {
            fileStore = store;
            if (string.IsNullOrEmpty(configurationFileName))
                configurationFileName = Properties.Resources.ConfigurationFileName;
            appDataPath = fileStore.PathCombine(path, Properties.Resources.AppFolderName);
            fullConfigurationFilePath = fileStore.PathCombine(appDataPath, configurationFileName);

            // Copy app config xml from root folder to appfolder if not exists (for new users)
            fullCommonConfigurationFilePath = fileStore.PathCombine(zalmetoPath, configurationFileName);
            // The copy must happen before the read below. On first run the per-app file does not
            // exist yet, and without the copy that read would fail.
            var isConfigFileExists = fileStore.Exists(fullConfigurationFilePath);
            string fileContent;
            if (!isConfigFileExists)
            {
                fileStore.EnsureFolderExists(appDataPath);
                // If the shared file cannot be read either, nothing is written and the read below
                // throws FileNotFoundException. An existing per-app file is never replaced by the
                // shared one.
                if (fileStore.TryReadTextFile(fullCommonConfigurationFilePath, out fileContent))
                    fileStore.WriteFile(fullConfigurationFilePath, fileContent);
            }

            // From here on, only the per-app copy is used; the shared file is not read again by
            // this class.
            if (!fileStore.TryReadTextFile(fullConfigurationFilePath, out fileContent))
            {
                throw new FileNotFoundException("Unable to load configuration file : " + fullConfigurationFilePath);
            }
            // Malformed XML is rethrown as XmlException naming the per-app file path, with the
            // parser's exception kept as the inner exception.
            try
            {
                configurationDocument = XDocument.Parse(fileContent);
            }
            catch (XmlException ex)
            {
                throw new XmlException(string.Format("Invalid XML in configuration file: {0}.", fullConfigurationFilePath), ex);
            }
        }

        /// <summary>
        /// Each subclass supplies this. Unlike PhotoSearchPaths, it is not read from the
        /// configuration file here.
        /// </summary>
        public abstract ICollection<string> DefaultPhotoSearchPaths { get; }

        /// <summary>
        /// Any failure, whether the AppId node or its value attribute is missing, is swallowed,
        /// leaving appId null for the fallback below.
        /// </summary>
        public virtual string AppId
        {
            get
            {
                string appId = null;

                try
                {
                    appId = GetConfigurationValue("AppId");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                // Null only when the lookup threw, so a present but empty value attribute returns
                // an empty string rather than "PF".
                return appId ?? "PF";
            }
        }

        /// <summary>
        /// Always empty in this class; subclasses can override it.
        /// </summary>
        public virtual string AppType
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual string AppVer
        {
            get
            {
                string appVer = null;

                try
                {
                    appVer = GetConfigurationValue("AppVer");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }
                return appVer ?? "";
            }
        }

        /// <summary>
        /// Returns a new list of the name attributes of the node's child elements, in document
        /// order; the child element names themselves are ignored. A node with no children gives an
        /// empty list, a missing node throws ArgumentException, and any child without a name
        /// attribute throws XmlException. For example, children Folder name="a" and Folder name="b"
        /// give [a, b].
        /// </summary>
        public ICollection<string> GetConfigurtationList(string configName)
        {
            XElement listRoot = GetNode(configName);

           
            var configurationList = new List<string>();
            foreach (XElement node in listRoot.Elements())
            {
                XAttribute nameAttribute = node.Attribute("name");
                if (nameAttribute == null)
                {
                    throw new XmlException(string.Format("Invalid XML - invalid or missing name attribute in node: {0}.", node.Name));
                }

                configurationList.Add(nameAttribute.Value);
            }
            return configurationList;
        }

        /// <summary>
        /// The node is created if absent. The whole file is rewritten after the new children are
        /// added. The list must not be null, because the foreach runs after the node has already
        /// been cleared.
        /// </summary>
        public void UpdateConfigurtationList(string configName, string nodeName, ICollection<string> list)
        {
            XElement listRoot = GetNodeForWrite(configName);
            // RemoveAll clears both the node's child elements and its attributes before the values
            // are re-added. Each value becomes one nodeName element, and duplicates are kept.
            listRoot.RemoveAll();
            foreach (string value in list)
                listRoot.Add(new XElement(nodeName, new XAttribute("name", value)));
            UpdateConfigurationFile();
        }

        /// <summary>
        /// A missing node throws ArgumentException and a missing flag attribute throws
        /// XmlException. bool.TryParse accepts "true" or "false" in any letter case, so the
        /// "True"/"False" text written by UpdateConfigurationFlag reads back correctly. Other text,
        /// such as "1" or "yes", throws XmlException.
        /// </summary>
        public bool GetConfigurationFlag(string configName)
        {
            XElement flagNode = GetNode(configName);

            XAttribute flagAttribute = flagNode.Attribute("flag");
            if (flagAttribute == null)
            {
                throw new XmlException(string.Format("Invalid XML - invalid or missing flag attribute in node: {0}.", flagNode.Name));
            }
            
            bool flag;
            if (!bool.TryParse(flagAttribute.Value, out flag))
            {
                throw new XmlException(string.Format("Invalid XML - invalid flag attribute: {0} in node: {1}", flagAttribute.Name, flagNode.Name));
            }
            return flag;
        }

        /// <summary>
        /// Stores value.ToString(), that is "True" or "False", creating the node if absent, then
        /// saves the whole document.
        /// </summary>
        public void UpdateConfigurationFlag(string configName, bool value)
        {
            var flagNode = GetNodeForWrite(configName);
            flagNode.SetAttributeValue("flag", value.ToString());
            UpdateConfigurationFile();
        }

        /// <summary>
        /// A missing node throws ArgumentException and a missing value attribute throws
        /// XmlException. An empty attribute is returned as an empty string, not as a failure.
        /// </summary>
        public string GetConfigurationValue(string configName)
        {
            XElement valueNode = GetNode(configName);

            XAttribute valueAttribute = valueNode.Attribute("value");
            if (valueAttribute == null)
            {
                throw new XmlException(string.Format("Invalid XML - invalid or missing value attribute in node: {0}.", valueNode.Name));
            }

            return valueAttribute.Value;
        }

        /// <summary>
        /// SetAttributeValue removes the attribute when value is null. After that,
        /// GetConfigurationValue for this name throws XmlException until a non-null value is
        /// written.
        /// </summary>
        public void UpdateConfigurationValue(string configName, string value)
        {
            var valueNode = GetNodeForWrite(configName);
            valueNode.SetAttributeValue("value", value);
            UpdateConfigurationFile();
        }

        /// <summary>
        /// Copies the stored list into a new list. Any failure, including a missing node or a child
        /// without a name, surfaces as ArgumentException naming the node.
        /// </summary>
        public virtual ICollection<string> PhotoSearchPaths
        {
            get
            {
                var list = new List<string>();
                try
                {
                    list.AddRange(GetConfigurtationList("ExtendedDefaultPhotoFolderList"));
                }
                catch (Exception)
                {
                    throw new ArgumentException("Invalid XML Path: ExtendedDefaultPhotoFolderList");
                }
                return list;
            }
            set
            {
                // Replaces all children with Folder elements, so reading back gives exactly the
                // assigned values in the same order.
                UpdateConfigurtationList("ExtendedDefaultPhotoFolderList", "Folder", value);
            }
        }

        /// <summary>
        /// This list getter and the five that follow have no default. Any failure from
        /// GetConfigurtationList, whether a missing node or a nameless child, becomes an
        /// ArgumentException naming the node.
        /// </summary>
        public ICollection<string> DefaultHeurisitcsChain
        {
            get
            {
                try
                {
                    return GetConfigurtationList("DefaultHeurisitcsChain");
                }
                catch (Exception)
                {
                    throw new ArgumentException("Invalid XML Path: DefaultHeurisitcsChain");
                }
            }
        }

        public ICollection<string> EventCategoryNames
        {
            get
            {
                try
                {
                    return GetConfigurtationList("EventCategoryNames");
                }
                catch (Exception)
                {
                    throw new ArgumentException("Invalid XML Path: EventCategoryNames");
                }
            }
        }

        public ICollection<string> PlaceCategoryNames
        {
            get
            {
                try
                {
                    return GetConfigurtationList("PlaceCategoryNames");
                }
                catch (Exception)
                {
                    throw new ArgumentException("Invalid XML Path: PlaceCategoryNames");
                }
            }
        }

        public ICollection<string> PersonCategoryNames
        {
            get
            {
                try
                {
                    return GetConfigurtationList("PersonCategoryNames");
                }
                catch (Exception)
                {
                    throw new ArgumentException("Invalid XML Path: PersonCategoryNames");
                }
            }
        }

        public ICollection<string> LargeClusterBreakUpNames
        {
            get
            {
                try
                {
                    return GetConfigurtationList("LargeClusterBreakUpNames");
                }
                catch (Exception)
                {
                    throw new ArgumentException("Invalid XML Path: LargeClusterBreakUpNames");
                }
            }
        }

        public ICollection<string> LargeClusterBreakUpNamesRegex
        {
            get
            {
                try
                {
                    return GetConfigurtationList("LargeClusterBreakUpNamesRegex");
                }
                catch (Exception)
                {
                    throw new ArgumentException("Invalid XML Path: LargeClusterBreakUpNamesRegex");
                }
            }
        }

        public string AppDataPath
        {
            get
            {
                return appDataPath;
            }
        }

        /// <summary>
        /// Flag properties without a try block, such as this one, throw when the entry is missing:
        /// ArgumentException for the node, XmlException for the flag attribute. Setting any of them
        /// creates the node if needed and rewrites the file.
        /// </summary>
        public bool IsGreenField
        {
            get
            {
                return GetConfigurationFlag("IsGreenField");
            }
            set
            {
                UpdateConfigurationFlag("IsGreenField", value);
            }
        }

        public bool ShowTradeTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowTradeTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowTradeTutorial", value);
            }
        }

        public bool ShowGetMoreTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowGetMoreTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowGetMoreTutorial", value);
            }
        }

        public bool ShowFirstTimeTradeCompleteTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowFirstTimeTradeCompleteTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowFirstTimeTradeCompleteTutorial", value);
            }
        }

        public bool ShowFirstTimeSetupDialog
        {
            get
            {
                return GetConfigurationFlag("ShowFirstTimeSetupDialog");
            }
            set
            {
                UpdateConfigurationFlag("ShowFirstTimeSetupDialog", value);
            }
        }

        /// <summary>
        /// Reads and writes the same ShowFirstPhotoClickTutorial node as the
        /// ShowFirstPhotoClickTutorial property, so the two always return the same value.
        /// </summary>
        public bool ShowFirstPhotoTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowFirstPhotoClickTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowFirstPhotoClickTutorial", value);
            }
        }

        public bool ShowShareTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowShareTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowShareTutorial", value);
            }
        }

        public bool ShowBackupTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowBackupTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowBackupTutorial", value);
            }
        }

        public bool ShowPhotoExchangeTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowPhotoExchangeTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowPhotoExchangeTutorial", value);
            }
        }

        public bool ShowContactsTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowContactsTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowContactsTutorial", value);
            }
        }

        /// <summary>
        /// Unlike most tutorial flags, a missing or unparsable entry reads as true here instead of
        /// throwing.
        /// </summary>
        public bool ShowSortTutorial
        {
            get
            {
                try
                {
                    return GetConfigurationFlag("ShowSortTutorial");
                }
                catch (Exception)
                {
                    return true;
                }
            }
            set
            {
                UpdateConfigurationFlag("ShowSortTutorial", value);
            }
        }

        public bool ShowAlbumTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowAlbumTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowAlbumTutorial", value);
            }
        }

        public bool ShowPhotoGalleryTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowPhotoGalleryTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowPhotoGalleryTutorial", value);
            }
        }

        public bool ShowFirstPhotoClickTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowFirstPhotoClickTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowFirstPhotoClickTutorial", value);
            }
        }

        public bool ShowNavigationTutorial
        {
            get
            {
                return GetConfigurationFlag("ShowNavigationTutorial");
            }
            set
            {
                UpdateConfigurationFlag("ShowNavigationTutorial", value);
            }
        }

        /// <summary>
        /// Plain in-memory flag; setting it does not touch the file, unlike the surrounding
        /// properties.
        /// </summary>
        public bool UsedTokenLoginSuccess
        {
            get
            {
                return usedTokenLoginSuccess;
            }
            set
            {
                usedTokenLoginSuccess = value;
            }
        }

        public bool MeFinderSetupComplete
        {
            get
            {
                return GetConfigurationFlag("MeFinderSetupComplete");
            }
            set
            {
                UpdateConfigurationFlag("MeFinderSetupComplete", value);
            }
        }

        public bool ShowFirstTimeInviteContacts
        {
            get
            {
                return GetConfigurationFlag("ShowFirstTimeInviteContacts");
            }
            set
            {
                UpdateConfigurationFlag("ShowFirstTimeInviteContacts", value);
            }
        }

        /// <summary>
        /// Backed by the MeFinderBackground node, which has no default: a missing entry throws.
        /// </summary>
        public bool MeFinderBackgroundEnabled
        {
            get
            {
                return GetConfigurationFlag("MeFinderBackground");
            }
            set
            {
                UpdateConfigurationFlag("MeFinderBackground", value);
            }
        }

        /// <summary>
        /// A missing or unparsable entry reads as false; the setter creates the node on first
        /// write.
        /// </summary>
        public bool DelayUpdate
        {
            get
            {
                try
                {
                    return GetConfigurationFlag("DelayUpdate");
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                UpdateConfigurationFlag("DelayUpdate", value);
            }
        }

        /// <summary>
        /// Sets eight tutorial flags to true, each through its own setter, so the file is rewritten
        /// eight times. ShowSortTutorial, ShowNavigationTutorial, ShowGetMoreTutorial,
        /// ShowFirstTimeTradeCompleteTutorial and ShowFirstTimeSetupDialog are left as they are.
        /// Setting ShowFirstPhotoClickTutorial also resets ShowFirstPhotoTutorial, because they
        /// share a node.
        /// </summary>
        public void ResetTutorials()
        {
            ShowAlbumTutorial = true;
            ShowPhotoGalleryTutorial = true;
            ShowPhotoExchangeTutorial = true;
            ShowFirstPhotoClickTutorial = true;
            ShowTradeTutorial = true;
            ShowShareTutorial = true;
            ShowContactsTutorial = true;
            ShowBackupTutorial = true;
        }

        /// <summary>
        /// Backed by the MeFinderDebug node; a missing or invalid entry reads as false.
        /// </summary>
        public bool DebugModeEnabled
        {
            get
            {
                try
                {
                    return GetConfigurationFlag("MeFinderDebug");
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                UpdateConfigurationFlag("MeFinderDebug", value);
            }
        }

        /// <summary>
        /// A missing node or value attribute reads as an empty string.
        /// </summary>
        public string TrainingImagesFolder
        {
            get
            {
                var folder = "";
                try
                {
                    folder = GetConfigurationValue("MeFinderTrainingDirectory");
                }
                catch (Exception)
                {
                }
                return folder;
            }
            set
            {
                // string.Format turns a null value into an empty string, so assigning null stores
                // an empty value instead of removing the attribute. The same holds for the other
                // setters that use string.Format.
                UpdateConfigurationValue("MeFinderTrainingDirectory", string.Format("{0}", value));
            }
        }

        public string TestImagesFolder
        {
            get
            {
                var folder = "";
                try
                {
                    folder = GetConfigurationValue("MeFinderTestDirectory");
                }
                catch (Exception)
                {
                }
                return folder;
            }
            set
            {
                UpdateConfigurationValue("MeFinderTestDirectory", string.Format("{0}", value));
            }
        }

        /// <summary>
        /// The bare catch swallows every exception, so any failure reads as false.
        /// </summary>
        public bool PushNotificationEnabled
        {
            get
            {
                var flag = false;
                try
                {
                    flag = GetConfigurationFlag("PushNotificationEnabled");
                }
                catch
                {
                }
                return flag;
            }
            set
            {
                UpdateConfigurationFlag("PushNotificationEnabled", value);
            }
        }

        /// <summary>
        /// Reads as an empty string when the entry is missing; the setter formats null to an empty
        /// string.
        /// </summary>
        public string DebugFaceFingerprintFile
        {
            get
            {
                var fileName = "";
                try
                {
                    fileName = GetConfigurationValue("DebugFaceFingerprintFile");
                }
                catch (Exception)
                {
                }
                return fileName;
            }
            set
            {
                UpdateConfigurationValue("DebugFaceFingerprintFile", string.Format("{0}", value));
            }
        }

        /// <summary>
        /// This value and the three integer settings below are fixed in this class, not read from
        /// the file; subclasses may override them.
        /// </summary>
        public virtual double ScaleFactor
        {
            get
            {
                return 1.1;
            }
        }

        public virtual int MinNeighbors
        {
            get
            {
                return 10;
            }
        }

        public virtual int MinWidth
        {
            get
            {
                return 30;
            }
        }

        public virtual int MinHeight
        {
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// A missing entry reads as empty. The setter passes value through unchanged, so assigning
        /// null removes the attribute, and the next read returns empty again.
        /// </summary>
        public virtual string SavePhotoDirectory
        {
            get
            {
                var directory = string.Empty;
                try
                {
                    directory = GetConfigurationValue("SavePhotoDirectory");
                }
                catch (Exception)
                {
                }
                return directory;
            }
            set
            {
                UpdateConfigurationValue("SavePhotoDirectory", value);
            }
        }

        /// <summary>
        /// This getter and the other S3 and Sqs getters have no fallback: a missing node or value
        /// attribute throws. Assigning null removes the value attribute, so the next read throws
        /// XmlException.
        /// </summary>
        public virtual string S3AccessKey
        {
            get
            {
                return GetConfigurationValue("S3AccessKey");
            }
            set
            {
                UpdateConfigurationValue("S3AccessKey", value);
            }
        }

        public virtual string S3SecretKey
        {
            get
            {
                return GetConfigurationValue("S3SecretKey");
            }
            set
            {
                UpdateConfigurationValue("S3SecretKey", value);
            }
        }

        public virtual string S3Bucket
        {
            get
            {
                return GetConfigurationValue("S3Bucket");
            }
            set
            {
                UpdateConfigurationValue("S3Bucket", value);
            }
        }

        public virtual string SqsAccessKey
        {
            get
            {
                return GetConfigurationValue("SqsAccessKey");
            }
            set
            {
                UpdateConfigurationValue("SqsAccessKey", value);
            }
        }

        public virtual string SqsSecretKey
        {
            get
            {
                return GetConfigurationValue("SqsSecretKey");
            }
            set
            {
                UpdateConfigurationValue("SqsSecretKey", value);
            }
        }

        public virtual string SqsServiceUrl
        {
            get
            {
                return GetConfigurationValue("SqsServiceUrl");
            }
            set
            {
                UpdateConfigurationValue("SqsServiceUrl", value);
            }
        }

        public virtual string SqsArn
        {
            get
            {
                return GetConfigurationValue("SqsArn");
            }
            set
            {
                UpdateConfigurationValue("SqsArn", value);
            }
        }

        /// <summary>
        /// Stored as DateTime.Ticks in decimal text; for example, DateTime.MinValue is stored as
        /// "0". The getter reads the file value on every call and refreshes the backing field, and
        /// a missing or non-numeric value gives DateTime.MinValue. new DateTime(ticks) always
        /// yields DateTimeKind.Unspecified, so the Kind of the assigned value is not kept.
        /// </summary>
        public DateTime NewFriendRequestTimeStamp
        {
            get
            {
                try
                {
                    var ticks = GetConfigurationValue("NewFriendRequestTimeStamp");
                    _newFriendRequestTimeStamp = new DateTime(long.Parse(ticks));
                }
                catch (Exception)
                {
                    _newFriendRequestTimeStamp = DateTime.MinValue;
                }
                return _newFriendRequestTimeStamp;
            }
            set
            {
                // Compared against the backing field, which holds the last value read or set. If
                // the property has never been read, assigning DateTime.MinValue writes nothing.
                if (value != _newFriendRequestTimeStamp)
                {
                    _newFriendRequestTimeStamp = value;
                    UpdateConfigurationValue("NewFriendRequestTimeStamp", value.Ticks.ToString());
                }
            }
        }

        /// <summary>
        /// Same ticks storage, MinValue fallback and change check as NewFriendRequestTimeStamp, on
        /// the LastContactPollTime node.
        /// </summary>
        public DateTime LastContactPollTime
        {
            get
            {
                try
                {
                    var ticks = GetConfigurationValue("LastContactPollTime");
                    _lastContactPollTime = new DateTime(long.Parse(ticks));
                }
                catch (Exception)
                {
                    _lastContactPollTime = DateTime.MinValue;
                }
                return _lastContactPollTime;
            }
            set
            {
                if (value != _lastContactPollTime)
                {
                    _lastContactPollTime = value;
                    UpdateConfigurationValue("LastContactPollTime", value.Ticks.ToString());
                }
            }
        }

        /// <summary>
        /// Same ticks storage, MinValue fallback and change check as NewFriendRequestTimeStamp, on
        /// the LastTradeMessageTime node.
        /// </summary>
        public DateTime LastTradeMessageTime
        {
            get
            {
                try
                {
                    var ticks = GetConfigurationValue("LastTradeMessageTime");
                    _lastTradeMessageTime = new DateTime(long.Parse(ticks));
                }
                catch (Exception)
                {
                    _lastTradeMessageTime = DateTime.MinValue;
                }
                return _lastTradeMessageTime;
            }
            set
            {
                if (value != _lastTradeMessageTime)
                {
                    _lastTradeMessageTime = value;
                    UpdateConfigurationValue("LastTradeMessageTime", value.Ticks.ToString());
                }
            }
        }

        /// <summary>
        /// Read from the ZalmetoServer node. A trailing slash is added when absent, so "api"
        /// becomes "api/" and an empty value becomes "/". The built-in fallback is used only when
        /// the node or attribute is missing.
        /// </summary>
        public virtual string ZalmetoServerUrl
        {
            get
            {
                string serverUrl = null;
                try
                {
                    serverUrl = GetConfigurationValue("ZalmetoServer");
                    if (!serverUrl.EndsWith("/"))
                    {
                        serverUrl = serverUrl + "/";
                    }
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                return serverUrl ?? "http://203.0.113.234/";
            }
        }

        /// <summary>
        /// Same trailing-slash handling and fallback rule as ZalmetoServerUrl, read from the
        /// ZeusServer node.
        /// </summary>
        public virtual string ZeusServerUrl
        {
            get
            {
                string serverUrl = null;
                try
                {
                    serverUrl = GetConfigurationValue("ZeusServer");
                    if (!serverUrl.EndsWith("/"))
                    {
                        serverUrl = serverUrl + "/";
                    }
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                return serverUrl ?? "http://203.0.113.193:8080/";
            }
        }

        /// <summary>
        /// Read from the file on first access only, then cached. When the entry is missing or
        /// empty, a new GUID is generated and saved, so the ID stays the same across runs once
        /// written. The field is set before the save, so if the save throws, later calls on this
        /// instance still return that GUID.
        /// </summary>
        public virtual string DeviceId
        {
            get
            {
                if (deviceId == null)
                {
                    try
                    {
                        deviceId = GetConfigurationValue("DeviceId");
                    }
                    catch (Exception)
                    {
                        deviceId = null;
                    }
                    if (String.IsNullOrEmpty(deviceId))
                    {
                        deviceId = Guid.NewGuid().ToString();
                        UpdateConfigurationValue("DeviceId", deviceId);
                    }
                }
                return deviceId;
            }
        }

        /// <summary>
        /// This getter and the string option getters that follow return their fixed fallback only
        /// when the entry is missing; a present empty value is returned as is.
        /// </summary>
        public string AutoUploadType
        {
            get
            {
                string autoUploadType = null;

                try
                {
                    autoUploadType = GetConfigurationValue("AutoUploadType");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                return autoUploadType ?? "Prompt";
            }
            set
            {
                UpdateConfigurationValue("AutoUploadType", value);
            }
        }

        public string AppAutoStartType
        {
            get
            {
                string appAutoStartType = null;

                try
                {
                    appAutoStartType = GetConfigurationValue("AppAutoStartType");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                return appAutoStartType ?? "Manu";
            }
            set
            {
                UpdateConfigurationValue("AppAutoStartType", value);
            }
        }

        public string NotificationShowType
        {
            get
            {
                string notificationShowType = null;

                try
                {
                    notificationShowType = GetConfigurationValue("NotificationShowType");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                return notificationShowType ?? "Show";
            }
            set
            {
                UpdateConfigurationValue("NotificationShowType", value);
            }
        }

        public string UploadRateType
        {
            get
            {
                string uploadRateType = null;

                try
                {
                    uploadRateType = GetConfigurationValue("UploadRateType");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                return uploadRateType ?? "NoLimit";
            }
            set
            {
                UpdateConfigurationValue("UploadRateType", value);
            }
        }

        /// <summary>
        /// Kept as raw text and not parsed here; a missing entry reads as an empty string.
        /// </summary>
        public string UploadRateLimit
        {
            get
            {
                string uploadRateLimit = null;
                try
                {
                    uploadRateLimit = GetConfigurationValue("UploadRateLimit");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }
                return uploadRateLimit ?? string.Empty;
            }
            set
            {
                UpdateConfigurationValue("UploadRateLimit", value);
            }
        }

        /// <summary>
        /// No default: a missing node or flag attribute throws, as with the plain tutorial flags.
        /// </summary>
        public bool EmailNotification
        {
            get
            {
                return GetConfigurationFlag("EmailNotification");
            }
            set
            {
                UpdateConfigurationFlag("EmailNotification", value);
            }
        }

        /// <summary>
        /// Read from the AnalyticsTrackingID node, falling back to a fixed value only when the
        /// entry is missing.
        /// </summary>
        public string GoogleAnalyticsTrackingID
        {
            get
            {
                string googleAnalyticsTrackingID = null;

                try
                {
                    googleAnalyticsTrackingID = GetConfigurationValue("AnalyticsTrackingID");
                }
                catch (Exception)
                {
                    // no-op property not in config
                }

                return googleAnalyticsTrackingID ?? "UA-00000000-0";
            }
        }

        /// <summary>
        /// File name comes from the CascadeClassifierFileName node and is empty when missing. The
        /// eye and eyeglasses file names below are fixed and not configurable.
        /// </summary>
        public string FaceClassifierCascadeFile
        {
            get
            {
                var fileName = "";
                try
                {
                    fileName = GetConfigurationValue("CascadeClassifierFileName");
                }
                catch (Exception)
                {
                }
                return fileName;
            }
        }

        public string EyeClassifierCascadeFile
        {
            get
            {
                return "haarcascade_eye.xml";
            }
        }

        public string EyeGlassesClassifierCascadeFile
        {
            get
            {

                return "haarcascade_eye_tree_eyeglasses.xml";
            }
        }

        /// <summary>
        /// This flag and AutoUpload read as false when the entry is missing or invalid.
        /// </summary>
        public bool UseWifiOnly
        {
            get
            {
                var flag = false;
                try
                {
                    flag = GetConfigurationFlag("UseWifiOnly");
                }
                catch (Exception)
                {
                }
                return flag;
            }
            set
            {
                UpdateConfigurationFlag("UseWifiOnly", value);
            }
        }

        public bool AutoUpload
        {
            get
            {
                var flag = false;
                try
                {
                    flag = GetConfigurationFlag("AutoUpload");
                }
                catch (Exception)
                {
                }
                return flag;
            }
            set
            {
                UpdateConfigurationFlag("AutoUpload", value);
            }
        }

        /// <summary>
        /// A missing entry, non-integer text or an out-of-range number all give 0. For example, "2"
        /// gives 2, while "2.5" gives 0.
        /// </summary>
        public int DefaultTab
        {
            get
            {
                int defaultTab = 0;
                try
                {
                    defaultTab = int.Parse(GetConfigurationValue("DefaultTab"));
                }
                catch (Exception)
                {

                }
                return defaultTab;
            }
            set
            {
                UpdateConfigurationValue("DefaultTab", string.Format("{0}", value));
            }
        }

        /// <summary>
        /// Defaults to 100.0 when the entry is missing or unparsable. Both double.Parse and the
        /// setter's string.Format use the current culture, so the stored text follows it; for
        /// example, 0.5 is written as "0,5" under a comma-decimal culture.
        /// </summary>
        public double MeFinderThreshold
        {
            get
            {
                var meFinderThreshold = 100.0;
                try
                {
                    meFinderThreshold = double.Parse(GetConfigurationValue("MeFinderThreshold"));
                }
                catch (Exception)
                {
                }
                return meFinderThreshold;
            }
            set
            {
                UpdateConfigurationValue("MeFinderThreshold", string.Format("{0}", value));
            }
        }

        /// <summary>
        /// Same 100.0 default and culture-dependent text as MeFinderThreshold, on its own node.
        /// </summary>
        public double MeFinderThresholdTwo
        {
            get
            {
                var meFinderThresholdTwo = 100.0;
                try
                {
                    meFinderThresholdTwo = double.Parse(GetConfigurationValue("MeFinderThresholdTwo"));
                }
                catch (Exception)
                {
                }
                return meFinderThresholdTwo;
            }
            set
            {
                UpdateConfigurationValue("MeFinderThresholdTwo", string.Format("{0}", value));
            }
        }

        /// <summary>
        /// Any failure, caught by a bare catch, reads as true.
        /// </summary>
        public bool UseStrictFaceDetection
        {
            get
            {
                try
                {
                    return GetConfigurationFlag("UseStrictFaceDetection");
                }
                catch
                {
                    return true;
                }
            }
            set
            {
                UpdateConfigurationFlag("UseStrictFaceDetection", value);
            }
        }

        /// <summary>
        /// All lookups are against direct children of this root element; an element with the same
        /// name nested deeper is not found.
        /// </summary>
        private XElement DocumentRoot
        {
            get
            {
                return configurationDocument.Root;
            }
        }

        /// <summary>
        /// Element returns the first direct child with this exact, case-sensitive name. Later
        /// duplicates are ignored for both reading and writing.
        /// </summary>
        private XElement GetNode(string nodeName)
        {
            var node = DocumentRoot.Element(nodeName);
            if (node == null)
            {
                throw new ArgumentException(string.Format("Invalid configuration name: {0}.", nodeName));
            }
            return node;
        }

        /// <summary>
        /// When the node is absent, appends an empty element at the end of the root; the caller
        /// then adds the attribute or children. The change exists only in memory until
        /// UpdateConfigurationFile runs.
        /// </summary>
        private XElement GetNodeForWrite(string nodeName)
        {
            var node = DocumentRoot.Element(nodeName);
            if (node != null)
                return node;
            DocumentRoot.Add(new XElement(nodeName));
            return GetNode(nodeName);
        }

        /// <summary>
        /// Serialises the whole in-memory document and replaces the file with it;
        /// XDocument.ToString omits any XML declaration. Any write error is rethrown as
        /// FileNotFoundException. The in-memory change made before the call stays either way, so
        /// memory and file can then differ.
        /// </summary>
        private void UpdateConfigurationFile()
        {
            try
            {
                fileStore.WriteFile(fullConfigurationFilePath, configurationDocument.ToString());
            }
            catch (Exception ex)
            {
                throw new FileNotFoundException(string.Format("Unable to update configuration file: {0}", fullConfigurationFilePath), ex);
            }
        }
    }
}
