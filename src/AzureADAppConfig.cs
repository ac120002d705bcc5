/*
 * One Azure AD app registration as read from a JSON file in the app configuration directory: its
 * name, tenant, client id and secret, and the Graph base URL the client talks to, which defaults
 * to the public Graph v1.0 endpoint.
 */
using Belveza.Azure.Graph;
using Newtonsoft.Json;

namespace Belveza.Azure.Common
{
    public class AzureADAppConfig
    {
        public const String DEFAULT_GRAPH_BASE_URL = "https://graph.microsoft.com/v1.0";

        public String AppName { get; set; }
        public String TenantId { get; set; }
        public String ClientId { get; set; }
        public String ClientSecret { get; set; }
        public String GraphBaseUrl { get; set; } = DEFAULT_GRAPH_BASE_URL;

        /// <summary>
        /// Reads every *.json file directly in GraphDefaults.GetConfigDir(), one configuration a
        /// file; sub-folders such as MailProcessor are not read.
        /// </summary>
        public static AzureADAppConfig[] FromDirectory()
        {
            String[] fileNames = Directory.GetFiles(GraphDefaults.GetConfigDir(), "*.json", SearchOption.TopDirectoryOnly);

            return fileNames.Select(i => JsonConvert.DeserializeObject<AzureADAppConfig>(File.ReadAllText(i))).ToArray();
        }
    }
}
