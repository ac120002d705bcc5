/*
 * Wraps one GraphServiceClient for one app configuration: it builds the client with a client
 * secret credential against the configuration's base URL, reads users and mail folders across
 * all pages, and reads and writes single-value extended properties of messages.
 */
using Azure.Identity;
using Belveza.Azure.Graph;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Messages.Item;

namespace Belveza.Azure.Common
{
    public class GraphHelper
    {
        private static readonly String[] GRAPH_SCOPES = new String[] { "https://graph.microsoft.com/.default" };

        private AzureADAppConfig m_config = null;
        private GraphServiceClient m_client = null;

        /// <summary>
        /// Keeps the configuration; without createClient the client is built on the first
        /// GetClient call.
        /// </summary>
        public void Initialize(AzureADAppConfig config, Boolean createClient, Boolean logToConsole)
        {
            m_config = config;
            m_client = null;

            if (createClient) GetClient();
            if (logToConsole) Console.WriteLine("Initialized graph helper for app " + config.AppName + " (" + config.GraphBaseUrl + ")");
        }

        public GraphServiceClient GetClient()
        {
            if (m_client == null)
            {
                ClientSecretCredential credential = new ClientSecretCredential(m_config.TenantId, m_config.ClientId, m_config.ClientSecret);
                m_client = new GraphServiceClient(credential, GRAPH_SCOPES, m_config.GraphBaseUrl);
            }

            return m_client;
        }

        public async Task<List<User>> GetUsers()
        {
            return await GetAllPages(GetClient().Users.GetAsync(), link => GetClient().Users.WithUrl(link).GetAsync(), i => i.Value);
        }

        /// <summary>
        /// Returns the child folders of parent, or the user's top folders when parent is null.
        /// </summary>
        public async Task<List<MailFolder>> GetMailFolders(String userId, MailFolder parent)
        {
            if (parent == null)
            {
                var topRequest = GetClient().Users[userId].MailFolders;
                return await GetAllPages(topRequest.GetAsync(), link => topRequest.WithUrl(link).GetAsync(), i => i.Value);
            }

            var childRequest = GetClient().Users[userId].MailFolders[parent.Id].ChildFolders;
            return await GetAllPages(childRequest.GetAsync(), link => childRequest.WithUrl(link).GetAsync(), i => i.Value);
        }

        /// <summary>
        /// Returns the value of the property on the message, or null when the message has none.
        /// </summary>
        public async Task<string> GetExtendedProperty(MessageItemRequestBuilder request, LegacyExtendedProperty property)
        {
            Message msg = await request.GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Expand = new String[] { $"singleValueExtendedProperties($filter=id eq '{property.GetGraphId()}')" };
            });

            return msg?.SingleValueExtendedProperties?.FirstOrDefault()?.Value;
        }

        public LegacyExtendedProperty NewExtendedProperty(String id, String name, object value)
        {
            return new LegacyExtendedProperty() { Id = id, Name = name, Value = value };
        }

        public async Task SetExtendedProperty(Message message, LegacyExtendedProperty property, String userId)
        {
            Message patch = new Message()
            {
                SingleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty>()
                {
                    new SingleValueLegacyExtendedProperty() { Id = property.GetGraphId(), Value = property.Value?.ToString() },
                },
            };

            await GetClient().Users[userId].Messages[message.Id].PatchAsync(patch);
        }

        /// <summary>
        /// Collects the values of the first page and of every page its @odata.nextLink leads to.
        /// </summary>
        private static async Task<List<T>> GetAllPages<T, TPage>(Task<TPage> firstPage, Func<String, Task<TPage>> nextPage, Func<TPage, List<T>> values) where TPage : BaseCollectionPaginationCountResponse
        {
            List<T> result = new List<T>();
            TPage page = await firstPage;

            while (page != null)
            {
                if (values(page) != null) result.AddRange(values(page));
                if (String.IsNullOrEmpty(page.OdataNextLink)) break;
                page = await nextPage(page.OdataNextLink);
            }

            return result;
        }
    }
}
