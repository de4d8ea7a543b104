/*
 * Reads optional settings from a config.settings XML file next to the executing assembly and
 * exposes them as typed values with built-in defaults. The document is loaded lazily on the first
 * read and cached in a static field for every later read. Each public getter goes through a
 * WithDefault reader, which parses the raw string and falls back to its default when the key is
 * missing or unparseable, logging the parse failure through LoggingProvider.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    class ExternalSettingsManager
    {
        protected static string             _strConfigFileName = "config.settings";
        /// <summary>
        /// Shared cache; once assigned it is never reloaded, so changes to the file after the first
        /// read are not seen.
        /// </summary>
        protected static XmlDocument        _xmlDocumentExternalConfig = null;
        protected static ExternalSettingsManager _sharedInstance = new ExternalSettingsManager();
        public static ExternalSettingsManager SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        protected bool OpenExternalConfiguration()
        {
            if (_xmlDocumentExternalConfig == null)
            {
                try
                {
                    // The document is assigned before Load, so a failed load leaves an empty
                    // document cached and later calls return true without retrying; reads then
                    // fail inside ReadStringSettingsValue and yield an empty string.
                    _xmlDocumentExternalConfig = new XmlDocument();
                    // A null resolver stops the loader from fetching external DTDs or entities.
                    _xmlDocumentExternalConfig.XmlResolver = null;
                    _xmlDocumentExternalConfig.Load( System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), _strConfigFileName));
                }
                catch { }  // we can fall back to defaults so not a real problem for the application
            }

            return (_xmlDocumentExternalConfig != null);
        }

        // Settings handling methods

        // Read operations

        protected string ReadStringSettingsValue(string strKey)
        {
            if (OpenExternalConfiguration())
            {
                try
                {
                    // Expected layout: the root holds a Settings element whose children carry a
                    // Name attribute and hold the value as the text of their first child. Names
                    // compare case-insensitively and the first match wins; no match returns
                    // string.Empty.
                    XmlNode node = _xmlDocumentExternalConfig.DocumentElement["Settings"].FirstChild;
                    while (node != null)
                    {
                        if ((node.Attributes["Name"] != null) && (node.Attributes["Name"].Value.ToLower() == strKey.ToLower()))
                            return node.ChildNodes[0].InnerText;
                        node = node.NextSibling;
                    }
                }
                catch (Exception ex)
                {
                    LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
                }
            }

            return string.Empty;
        }

        protected bool ReadBooleanSettingsValue(string strKey, out bool bValue)
        {
            bValue = false;
            try
            {
                // A missing key gives an empty string, which bool.Parse rejects, so an absent
                // setting is logged as an error and false is returned.
                bValue = bool.Parse(ReadStringSettingsValue(strKey));
                return true;
            }
            catch(Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }

            return false;
        }

        protected bool ReadBooleanSettingsValueWithDefault(string strKey, bool bDefaultValue)
        {
            bool bValue = bDefaultValue;
            if (ReadBooleanSettingsValue(strKey, out bValue))
                return bValue;
            return bDefaultValue;
        }

        protected bool ReadIntSettingsValue(string strKey, out int iValue)
        {
            iValue = 0;
            try
            {
                // Parsing "12" gives 12; empty or non-numeric text throws, is logged, and the
                // method reports false.
                iValue = int.Parse(ReadStringSettingsValue(strKey));
                return true;
            }
            catch (Exception ex)
            {
                LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
            }

            return false;
        }

        protected int ReadIntSettingsValueWithDefault(string strKey, int iDefaultValue)
        {
            int iValue = iDefaultValue;
            if (ReadIntSettingsValue(strKey, out iValue))
                return iValue;
            return iDefaultValue;
        }

        // public access

        public bool EnableNotifications()
        {
            return ReadBooleanSettingsValueWithDefault("EnableNotifications", true);
        }

        /// <summary>
        /// The config file is never consulted for this value.
        /// </summary>
        public bool EnableToastNotifications()
        {
            // PRODUCT DECISION: TOAST NOTIFICATIONS ARE DISABLED
            return false;
        }

        public int SkipBootCountAfterInstallation()
        {
            // With no such entry in the file, the read logs a parse error and 5 is returned.
            return ReadIntSettingsValueWithDefault("SkipBootCountAfterInstallation", 5);
        }

        public int Notification1DaysBeforeFirstNotify()
        {
            return ReadIntSettingsValueWithDefault("Notification1DaysBeforeFirstNotify", 5);
        }

        public int Notification1DaysBeforeRepeat()
        {
            return ReadIntSettingsValueWithDefault("Notification1DaysBeforeRepeat", 5);
        }

        public int Notification1MaximumRepeat()
        {
            // Unlike the other notification limits, the fallback here is 0.
            return ReadIntSettingsValueWithDefault("Notification1MaximumRepeat", 0);
        }

        public int Notification2DaysBeforeFirstNotify()
        {
            return ReadIntSettingsValueWithDefault("Notification2DaysBeforeFirstNotify", 5);
        }

        public int Notification2DaysBeforeRepeat()
        {
            return ReadIntSettingsValueWithDefault("Notification2DaysBeforeRepeat", 30);
        }

        public int Notification2MaximumRepeat()
        {
            return ReadIntSettingsValueWithDefault("Notification2MaximumRepeat", 6);
        }
    }
}
