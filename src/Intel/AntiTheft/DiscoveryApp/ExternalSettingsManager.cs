/*
 * Reads boolean flags from an XML file named config.settings in the directory of the executing
 * assembly. The document is loaded lazily on the first read and kept in a static field, so the
 * file is parsed at most once per process. Each public accessor names one setting and a default
 * value. A lookup scans the children of the root's Settings element for an entry whose Name
 * attribute matches case-insensitively, then parses that entry's first child text as a bool. Any
 * missing file, entry or unparsable value gives the accessor's default.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows;
using System.Reflection;

namespace Intel.AntiTheft.DiscoveryApp
{
    class ExternalSettingsManager
    {
        protected static ExternalSettingsManager _sharedInstance = new ExternalSettingsManager();

        protected static string _strConfigFileName = "config.settings";
        /// <summary>
        /// Shared by every read; it stays null until OpenExternalConfiguration first runs.
        /// </summary>
        protected static XmlDocument _xmlDocumentExternalConfig = null;

        public static ExternalSettingsManager SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        /// <summary>
        /// Returns whether a document is available for reading and loads it on the first call only.
        /// </summary>
        protected bool OpenExternalConfiguration()
        {
            if (_xmlDocumentExternalConfig == null)
            {
                try
                {
                    _xmlDocumentExternalConfig = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities that the
                    // file refers to.
                    _xmlDocumentExternalConfig.XmlResolver = null;
                    _xmlDocumentExternalConfig.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), _strConfigFileName));
                    LoggingProvider.SharedInstance.AddLogEntry(LogEntryType.Informational, "Successfully opened configuration file.");
                }
                catch (Exception e)
                {
                    LoggingProvider.SharedInstance.AddErrorLogEntry(e);
                }

                // The field is set before Load, so a failed load still leaves it non-null. This
                // returns true, later calls skip reloading, and reads against the empty document
                // throw inside ReadBooleanSettingsValue's try and fall back to their defaults.
                return _xmlDocumentExternalConfig != null;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a matching entry was found and parsed; bValue is then the parsed
        /// value, otherwise false. The first matching sibling wins. For example, key
        /// "StartMinimized" matches Name="startminimized", and first-child text "True" or " false "
        /// parses, while "1" throws and yields false.
        /// </summary>
        protected bool ReadBooleanSettingsValue(string strKey, out bool bValue)
        {
            bValue = false;
            if (OpenExternalConfiguration())
            {
                try
                {
                    for (XmlNode xn = _xmlDocumentExternalConfig.DocumentElement["Settings"].FirstChild;
                        xn != null;
                        xn = xn.NextSibling)
                    {
                        if (xn.Attributes["Name"] != null
                            && xn.Attributes["Name"].Value.ToLower() == strKey.ToLower())
                        {
                            bValue = bool.Parse(xn.ChildNodes[0].InnerText);
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingProvider.SharedInstance.AddErrorLogEntry(e);
                }
            }

            return false;
        }

        protected bool ReadBooleanSettingsValueWithDefault(string strKey, bool bDefaultValue)
        {
            bool bValue = bDefaultValue;
            // A false result leaves bValue set to false by the out parameter, so the default has
            // to be returned explicitly.
            if (ReadBooleanSettingsValue(strKey, out bValue))
                return bValue;
            else
                return bDefaultValue;
        }

        /// <summary>
        /// Each accessor below pairs its setting name with a default; with no config file,
        /// StartMinimized gives false and SubmitMetrics gives true.
        /// </summary>
        public bool StartMinimized()
        {
            return ReadBooleanSettingsValueWithDefault("StartMinimized", false);
        }

        public bool OfferIATSTrial()
        {
            return ReadBooleanSettingsValueWithDefault("OfferIATSTrial", true);
        }

        public bool OfferSocialSharing()
        {
            return ReadBooleanSettingsValueWithDefault("OfferSocialSharing", true);
        }

        public bool SubmitMetrics()
        {
            return ReadBooleanSettingsValueWithDefault("SubmitMetrics", true);
        }

        public bool AutoStartSingleISV()
        {
            return ReadBooleanSettingsValueWithDefault("AutoStartSingleISV", false);
        }

        /// <summary>
        /// RegistryProvider uses this flag to gate its ATD writes, and
        /// UnmanagedCodeWrapper.ResolveShortcut uses it to choose where the shortcut interop
        /// assembly is loaded from.
        /// </summary>
        public bool ApplicationIsInstalled()
        {
            return ReadBooleanSettingsValueWithDefault("ApplicationIsInstalled", false);
        }

        public bool ReturnToIEC()
        {
            return ReadBooleanSettingsValueWithDefault("ReturnToIEC", false);
        }

    }
}
