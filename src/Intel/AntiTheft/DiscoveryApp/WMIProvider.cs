using System;
using System.Management;

namespace Intel.AntiTheft.DiscoveryApp
{
    /// <summary>
    /// Provides methods for querying WMI
    /// </summary>
    class WMIProvider
    {

        #region "Properties"

        /// <summary>
        /// Provides access to the singleton instance of the manager
        /// </summary>
        public static WMIProvider SharedInstance
        {
            get { return _sharedInstance; }
        }        

        #endregion

        #region "Methods"

        /// <summary>
        /// Queries WMI for the value of a specific property
        /// </summary>
        /// <param name="strClassName">Name of WMI class to query</param>
        /// <param name="strPropertyName">Name of the property name to extract</param>
        /// <returns>The value of the property.  If an exception occurs "Error" is returned</returns>
        public object QueryPropertyValue(string strClassName, string strPropertyName)
        {
            // Create default return variable
            object vResult = null;

            // Create queryable
            SelectQuery cQuery = new SelectQuery(strClassName);
            // SelectQuery with only a class name selects all properties of every instance of that
            // class.
            ManagementObjectSearcher cSearcher = new ManagementObjectSearcher(cQuery);
            ManagementObjectCollection cObjects = cSearcher.Get();

            // Loop through results
            foreach (ManagementBaseObject obj in cObjects)
            {
                // With several instances, the last one processed decides the value. With none,
                // null is returned. A failing instance yields the string "Error" unless a later
                // one succeeds. Exceptions from cSearcher.Get() are not caught here and reach the
                // caller.
                try
                {
                    // Attempt to get property and store the result for return                    
                    vResult = obj[strPropertyName];
                }
                catch (Exception ex)
                {
                    // Set result to error
                    vResult = "Error";

                    // Log exception
                    LoggingProvider.SharedInstance.AddErrorLogEntry(ex);
                }
                obj.Dispose();
            }
            cObjects.Dispose();
            cSearcher.Dispose();

            // Return result
            return vResult;            
        }

        #endregion

        #region "Private Fields"

        /// <summary>
        /// Stores the singleton instance of the class
        /// </summary>
        protected static WMIProvider _sharedInstance = new WMIProvider();

        #endregion

    }
}
