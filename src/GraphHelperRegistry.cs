/*
 * Keeps one process-wide cache of initialised GraphHelper instances keyed by app name, so callers
 * share one helper per app configuration. The first Query for a name reads all app configurations
 * through AzureADAppConfig.FromDirectory, picks the one whose AppName matches ignoring case,
 * initialises a new helper and stores it. Later queries return the stored helper, and every lookup
 * and insert runs under one lock.
 */
using Microsoft.Graph;
using Belveza.Azure.Common;

namespace Belveza.Azure.Graph
{
    public class GraphHelperRegistry
    {
        static GraphHelperRegistry m_instance = null;

        static GraphHelperRegistry()
        {
            m_instance = new GraphHelperRegistry();
        }

        private Object m_syncObject = new Object();
        /// <summary>
        /// Keys compare ignoring case, so "Mail" and "mail" share one cached helper.
        /// </summary>
        private Dictionary<String, GraphHelper> m_registryDic = new Dictionary<String, GraphHelper>(StringComparer.CurrentCultureIgnoreCase);

        public static GraphHelperRegistry GetInstance()
        {
            return m_instance;
        }

        public GraphHelper Query(String appName)
        {
            GraphHelper ret = null;

            if (String.IsNullOrEmpty(appName)) throw new ArgumentException("AppName is empty");

            AzureADAppConfig[] appConfigs;
            AzureADAppConfig appConfig;       

            lock (m_syncObject)
            {
                // Initialize runs inside the lock, so a slow first query for one name holds up
                // queries for every other name.
                if (!m_registryDic.ContainsKey(appName))
                {
                    appConfigs = AzureADAppConfig.FromDirectory();
                    appConfig = appConfigs.FirstOrDefault(i => String.Compare(i.AppName, appName, true) == 0);
                    // An unknown name throws before anything is cached, so a later call rereads
                    // the directory and can succeed once the configuration exists.
                    if (appConfig == null) throw new ArgumentException($"Invalid app config {appName}");

                    ret = new GraphHelper();
                    ret.Initialize(appConfig, true, true);

                    m_registryDic[appName] = ret;
                }
                else
                {
                    ret = m_registryDic[appName];
                }
            }            

            return ret;
        }
    }
}
