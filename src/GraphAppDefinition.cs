using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belveza.Azure.Graph
{
    public class GraphAppDefinition
    {
        string m_id;
        Application m_app = null;
        string m_appId = null;
        string m_displayName = null;
        GraphPermissionCollection m_permissions = new GraphPermissionCollection();
        /// <summary>
        /// The app parameter is dereferenced immediately, so passing null throws a
        /// NullReferenceException.
        /// </summary>
        public GraphAppDefinition(Application app)
        {
            m_app = app;
            m_displayName = app.DisplayName;
            m_id = app.Id;
            m_appId = app.AppId;
        }

        public String AppId { get { return m_appId; } }
        public String Id { get { return m_id; } }

        public String DisplayName { get { return m_displayName; } }

        public GraphPermissionCollection Permissions { get { return m_permissions; } }

        public String ToJson()
        {
            return GraphSerializer.ToJson(this);
        }


        /// <summary>
        /// In DokuWiki markup, more equals signs mean a higher heading level: six for the page
        /// title, five for sections, four for per-app subsections. Table header cells start with ^
        /// and data cells with |.
        /// </summary>
        public string ToDokuWiki()
        {
            System.Text.StringBuilder buffer = new StringBuilder();

            String big = "======";
            String middle = "=====";
            String small = "====";

            buffer.AppendLine($"{big}{DisplayName}{big}");
            buffer.AppendLine($"Dieser Artikel beschreibt die Applikation {DisplayName} im Azure.");
            buffer.AppendLine("");

            // Allgemeine Informationen
            buffer.AppendLine($"{middle}Allgemeine Details{middle}");

            buffer.AppendLine("^ Eigenschaft ^ Wert ^");
            buffer.AppendLine($"| Id | {Id} |");
            buffer.AppendLine($"| App-Id (Client-Id) | {AppId} |");
            // Each optional row is written only when its value is present; the creation time uses
            // day.month.year with a 24-hour clock.
            if (!string.IsNullOrEmpty(m_app.Notes))
                buffer.AppendLine($"| Notizen | {m_app.Notes} |");
            if (!string.IsNullOrEmpty(m_app.Description))
                buffer.AppendLine($"| Beschreibung | {m_app.Description} |");
            if (m_app.CreatedDateTime.HasValue)
                buffer.AppendLine($"| Erstelldatum | {m_app.CreatedDateTime.Value.ToString("dd.MM.yyyy HH:mm:ss")} |");
            buffer.AppendLine("");

            // Berechtigungen
            if (m_permissions != null)
            {
                buffer.AppendLine($"{middle}Berechtigungen{middle}");
                buffer.AppendLine($"Nachfolgend finden sich die verknüpften Berechtigungen zur Applikation.");
                buffer.AppendLine("");

                // App names keep their first-seen order, and each name gets its own subsection.
                // Permissions A/x, B/y, A/z give apps [A, B], and A's table lists x then z.
                List<String> apps = m_permissions.Select(i => i.AppName).Distinct().ToList();
                foreach (String appName in apps)
                {
                    // Only the AppId of the first permission with that name is shown. A null Guid?
                    // prints as an empty string, giving a heading like "Name ()".
                    Guid? appId = m_permissions.Where(i => i.AppName == appName).Select(i => i.AppId).FirstOrDefault();

                    buffer.AppendLine($"{small}{appName} ({appId.ToString()}){small}");
                    buffer.AppendLine("");
                    buffer.AppendLine("^ Name ^ Art ^");
                    List<GraphPermission> perms = m_permissions.Where(i => i.AppName == appName).ToList();
                    foreach (GraphPermission p in perms)
                    {
                        buffer.AppendLine($"| {p.Name} | {p.Type.ToString()} |");
                    }
                    buffer.AppendLine("");
                }

                if (m_app is not null)
                {

                    // A sorted dictionary fixes the row order by kind (PublicCLient, SPA, Web),
                    // whatever order the entries were added in.
                    var oauth2_redirectUris = new SortedDictionary<string, List<string>>();
                    // The section heading is delayed until the first non-empty list, so an app
                    // without any redirect URIs gets no empty section.
                    var headerWritten = false;

                    if (m_app.Spa is not null)
                        oauth2_redirectUris["SPA"] = m_app.Spa.RedirectUris;

                    if (m_app.Web is not null)
                        oauth2_redirectUris["Web"] = m_app.Web.RedirectUris;

                    if (m_app.PublicClient is not null)
                        oauth2_redirectUris["PublicCLient"] = m_app.PublicClient.RedirectUris;

                    foreach (var redirectItem in oauth2_redirectUris)
                    {
                        // Null or empty URI lists are skipped so they neither trigger the header
                        // nor add rows.
                        if (redirectItem.Value is null || redirectItem.Value.Count == 0)
                            continue;

                        if (!headerWritten)
                        {
                            buffer.AppendLine($"{middle}Weiterleitungs-URIs{middle}");
                            buffer.AppendLine($"Nachfolgend finden sich die Weiterleitungs-URIs zur Applikation");
                            buffer.AppendLine("");

                            buffer.AppendLine("^ Art ^ URI ^");

                            headerWritten = true;
                        }

                        // Schreibe jede Redirect-URI in die Tabelle.
                        foreach (var uri in redirectItem.Value)
                        {
                            buffer.AppendLine($"| {redirectItem.Key} | {uri} |");
                        }
                    }

                }

                // The blank line ends the last table before the text is returned.
                buffer.AppendLine("");
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Returns the display name copied at construction, which is null if the Graph object had
        /// none.
        /// </summary>
        public override string ToString()
        {
            return m_displayName;
        }
    }
}
