/*
 * Stand-in for Microsoft Graph, not the real service: serves on a loopback port the v1.0 calls
 * that Belveza.Azure.Graph makes, over an in-memory mailbox loaded from a JSON data file (see
 * sample-data.json). Every answer is computed from that data per request: users, mail folders by
 * id or well-known name and their child folders, a folder's messages with $filter, $top and
 * @odata.nextLink, one message with its expanded single-value extended properties, PATCH of those
 * properties, file attachments, the MIME content and the move action. A moved message keeps its
 * id. The filter knows the clauses the mail processor builds; the extended-property clause with
 * "eq null" selects the messages that have no value for that property, "ne null" those that have.
 */
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;

namespace Belveza.Azure.Graph.Stubs
{
    public class GraphStandIn
    {
        private const String USER_PATH = "/v1.0/users/{userId}";

        private readonly Object m_syncObject = new Object();
        private readonly JsonArray m_users;

        public GraphStandIn(String dataFile)
        {
            m_users = JsonNode.Parse(File.ReadAllText(dataFile))["users"].AsArray();
        }

        /// <summary>
        /// Builds the web program on 127.0.0.1 and the given port; port 0 takes a free one.
        /// </summary>
        public static WebApplication Create(String dataFile, int port)
        {
            GraphStandIn graph = new GraphStandIn(dataFile);
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();

            WebApplication app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                Console.WriteLine($"Graph stand-in: {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}");
                await next();
            });

            app.MapGet("/v1.0/users", (HttpContext ctx) => graph.Answer(() => Page(ctx, graph.m_users.Select(UserView).ToList(), 100)));
            app.MapGet(USER_PATH, (String userId) => graph.Answer(() => Json(UserView(graph.FindUser(userId)))));
            app.MapGet(USER_PATH + "/mailFolders", (HttpContext ctx, String userId) => graph.Answer(() => graph.FolderPage(ctx, userId, null)));
            app.MapGet(USER_PATH + "/mailFolders/{folderId}", (String userId, String folderId) => graph.Answer(() =>
            {
                JsonNode user = graph.FindUser(userId);
                return Json(FolderView(user, FindFolder(user, folderId)));
            }));
            app.MapGet(USER_PATH + "/mailFolders/{folderId}/childFolders", (HttpContext ctx, String userId, String folderId) => graph.Answer(() => graph.FolderPage(ctx, userId, folderId)));
            app.MapGet(USER_PATH + "/mailFolders/{folderId}/messages", (HttpContext ctx, String userId, String folderId) => graph.Answer(() => graph.MessagePage(ctx, userId, folderId)));
            app.MapGet(USER_PATH + "/messages/{messageId}", (HttpContext ctx, String userId, String messageId) => graph.Answer(() => Json(MessageView(graph.FindMessage(userId, messageId), ctx.Request.Query["$expand"]))));
            app.MapPatch(USER_PATH + "/messages/{messageId}", (String userId, String messageId, JsonObject body) => graph.Answer(() => graph.Patch(userId, messageId, body)));
            app.MapGet(USER_PATH + "/messages/{messageId}/attachments", (String userId, String messageId) => graph.Answer(() => Json(new JsonObject() { ["value"] = AttachmentViews(graph.FindMessage(userId, messageId)) })));
            app.MapGet(USER_PATH + "/messages/{messageId}/$value", (String userId, String messageId) => graph.Answer(() => Results.Text(graph.Mime(userId, messageId), "text/plain")));
            app.MapPost(USER_PATH + "/messages/{messageId}/move", (String userId, String messageId, JsonObject body) => graph.Answer(() => graph.Move(userId, messageId, body)));

            return app;
        }

        /// <summary>
        /// Runs one request under the lock and turns a StandInException into a Graph error answer.
        /// </summary>
        private IResult Answer(Func<IResult> handler)
        {
            lock (m_syncObject)
            {
                try
                {
                    return handler();
                }
                catch (StandInException ex)
                {
                    JsonObject error = new JsonObject() { ["error"] = new JsonObject() { ["code"] = ex.Code, ["message"] = ex.Message } };
                    return Results.Content(error.ToJsonString(), "application/json", Encoding.UTF8, ex.Status);
                }
            }
        }

        private static IResult Json(JsonNode node)
        {
            return Results.Content(node.ToJsonString(), "application/json", Encoding.UTF8);
        }

        /// <summary>
        /// Answers one page of items after $skip, at most $top long, with a next link to the rest.
        /// </summary>
        private static IResult Page(HttpContext ctx, List<JsonNode> items, int defaultTop)
        {
            IQueryCollection query = ctx.Request.Query;
            // A $top or $skip that is not a number makes Int32.Parse throw, which is no
            // StandInException and so surfaces as a server error, where Graph answers 400. Nor is
            // $top capped here as Graph caps it.
            int top = query.ContainsKey("$top") ? Int32.Parse(query["$top"]) : defaultTop;
            int skip = query.ContainsKey("$skip") ? Int32.Parse(query["$skip"]) : 0;
            JsonObject page = new JsonObject() { ["value"] = new JsonArray(items.Skip(skip).Take(top).ToArray()) };

            if (skip + top < items.Count)
            {
                Dictionary<String, String> next = query.ToDictionary(i => i.Key, i => i.Value.ToString());
                next["$top"] = top.ToString();
                next["$skip"] = (skip + top).ToString();
                // Next links here always page with $skip, while Graph's own user pages carry a
                // $skiptoken instead. GraphHelper only follows the link as given.
                page["@odata.nextLink"] = QueryHelpers.AddQueryString($"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.Path}", next);
            }

            return Json(page);
        }

        private IResult FolderPage(HttpContext ctx, String userId, String parentId)
        {
            JsonNode user = FindUser(userId);
            String parentKey = parentId == null ? null : (String)FindFolder(user, parentId)["id"];
            List<JsonNode> folders = user["mailFolders"].AsArray().Where(i => (String)i["parentFolderId"] == parentKey).Select(i => FolderView(user, i)).ToList();

            return Page(ctx, folders, 10);
        }

        private IResult MessagePage(HttpContext ctx, String userId, String folderId)
        {
            JsonNode user = FindUser(userId);
            String folderKey = (String)FindFolder(user, folderId)["id"];
            String filter = ctx.Request.Query["$filter"];
            List<JsonNode> messages = user["messages"].AsArray()
                .Where(i => (String)i["parentFolderId"] == folderKey && (String.IsNullOrEmpty(filter) || Matches(i, filter)))
                .OrderByDescending(i => ParseDate((String)i["receivedDateTime"]))
                .Select(i => MessageView(i, null)).ToList();

            return Page(ctx, messages, 10);
        }

        private IResult Patch(String userId, String messageId, JsonObject body)
        {
            JsonNode msg = FindMessage(userId, messageId);

            foreach (JsonNode prop in body["singleValueExtendedProperties"]?.AsArray() ?? new JsonArray())
            {
                JsonArray props = (msg["singleValueExtendedProperties"] ??= new JsonArray()).AsArray();
                JsonNode existing = props.FirstOrDefault(i => SameId(i, (String)prop["id"]));
                if (existing != null) props.Remove(existing);
                props.Add(new JsonObject() { ["id"] = (String)prop["id"], ["value"] = (String)prop["value"] });
            }

            return Json(MessageView(msg, null));
        }

        private IResult Move(String userId, String messageId, JsonObject body)
        {
            JsonNode msg = FindMessage(userId, messageId);
            msg["parentFolderId"] = (String)FindFolder(FindUser(userId), (String)body["destinationId"])["id"];

            return Results.Content(MessageView(msg, null).ToJsonString(), "application/json", Encoding.UTF8, 201);
        }

        /// <summary>
        /// Writes the message as RFC 822 text, as multipart/mixed when it has attachments.
        /// </summary>
        private String Mime(String userId, String messageId)
        {
            JsonNode msg = FindMessage(userId, messageId);
            JsonNode from = msg["from"]?["emailAddress"];
            String bodyType = String.Compare((String)msg["body"]?["contentType"], "html", true) == 0 ? "text/html" : "text/plain";
            String boundary = "=_part_" + messageId;
            JsonArray attachments = msg["attachments"]?.AsArray() ?? new JsonArray();
            StringBuilder mime = new StringBuilder();

            mime.Append($"From: {from?["name"]} <{from?["address"]}>\r\n");
            // To is always the mailbox owner's address, and no Cc or other recipient headers are
            // written. Graph's $value returns the message's stored MIME with its own recipients
            // and headers.
            mime.Append($"To: {FindUser(userId)["mail"]}\r\n");
            mime.Append($"Subject: {msg["subject"]}\r\n");
            mime.Append($"Date: {ParseDate((String)msg["receivedDateTime"]).ToString("r", CultureInfo.InvariantCulture)}\r\n");
            mime.Append($"Message-ID: <{messageId}@graph.stand-in>\r\nMIME-Version: 1.0\r\n");
            if (attachments.Count > 0) mime.Append($"Content-Type: multipart/mixed; boundary=\"{boundary}\"\r\n\r\n--{boundary}\r\n");
            mime.Append($"Content-Type: {bodyType}; charset=utf-8\r\n\r\n{msg["body"]?["content"]}\r\n");

            foreach (JsonNode att in attachments)
            {
                String disposition = (Boolean?)att["isInline"] == true ? "inline" : "attachment";
                mime.Append($"--{boundary}\r\nContent-Type: {att["contentType"] ?? "application/octet-stream"}; name=\"{att["name"]}\"\r\n");
                mime.Append($"Content-Disposition: {disposition}; filename=\"{att["name"]}\"\r\nContent-Transfer-Encoding: base64\r\n\r\n{att["contentBytes"]}\r\n");
            }

            if (attachments.Count > 0) mime.Append($"--{boundary}--\r\n");
            return mime.ToString();
        }

        private JsonNode FindUser(String userIdOrMail)
        {
            // Besides the id, a user is found by mail address ignoring case. Graph looks users up
            // by id or userPrincipalName, which UserView sets equal to mail here.
            return m_users.FirstOrDefault(i => (String)i["id"] == userIdOrMail || String.Compare((String)i["mail"], userIdOrMail, true) == 0)
                ?? throw new StandInException(404, "Request_ResourceNotFound", $"User '{userIdOrMail}' does not exist.");
        }

        /// <summary>
        /// Finds a folder by its id or, ignoring case, by its well-known name.
        /// </summary>
        private static JsonNode FindFolder(JsonNode user, String folderIdOrName)
        {
            return user["mailFolders"].AsArray().FirstOrDefault(i => (String)i["id"] == folderIdOrName || String.Compare((String)i["wellKnownName"], folderIdOrName, true) == 0)
                ?? throw new StandInException(404, "ErrorItemNotFound", $"The folder '{folderIdOrName}' was not found.");
        }

        private JsonNode FindMessage(String userId, String messageId)
        {
            return FindUser(userId)["messages"].AsArray().FirstOrDefault(i => (String)i["id"] == messageId)
                ?? throw new StandInException(404, "ErrorItemNotFound", $"The message '{messageId}' was not found.");
        }

        private static JsonNode UserView(JsonNode user)
        {
            return new JsonObject() { ["id"] = (String)user["id"], ["displayName"] = (String)user["displayName"], ["mail"] = (String)user["mail"], ["userPrincipalName"] = (String)user["mail"] };
        }

        private static JsonNode FolderView(JsonNode user, JsonNode folder)
        {
            String id = (String)folder["id"];

            return new JsonObject()
            {
                ["id"] = id,
                ["displayName"] = (String)folder["displayName"],
                ["parentFolderId"] = (String)folder["parentFolderId"],
                ["childFolderCount"] = user["mailFolders"].AsArray().Count(i => (String)i["parentFolderId"] == id),
                ["totalItemCount"] = user["messages"].AsArray().Count(i => (String)i["parentFolderId"] == id),
            };
        }

        /// <summary>
        /// The message without its attachments and properties; with an $expand of
        /// singleValueExtendedProperties, optionally filtered by one id, those properties too.
        /// </summary>
        private static JsonNode MessageView(JsonNode msg, String expand)
        {
            JsonObject view = msg.DeepClone().AsObject();
            view.Remove("attachments");
            view.Remove("singleValueExtendedProperties");
            view["hasAttachments"] = HasAttachments(msg);

            Match m = Regex.Match(expand ?? "", @"^singleValueExtendedProperties(\(\$filter=id eq '([^']*)'\))?$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                IEnumerable<JsonNode> props = msg["singleValueExtendedProperties"]?.AsArray() ?? new JsonArray();
                view["singleValueExtendedProperties"] = new JsonArray(props.Where(i => !m.Groups[1].Success || SameId(i, m.Groups[2].Value)).Select(i => i.DeepClone()).ToArray());
            }

            return view;
        }

        /// <summary>
        /// True when the message has an attachment that is not inline.
        /// </summary>
        private static Boolean HasAttachments(JsonNode msg)
        {
            return (msg["attachments"]?.AsArray() ?? new JsonArray()).Any(i => (Boolean?)i["isInline"] != true);
        }

        private static JsonArray AttachmentViews(JsonNode msg)
        {
            JsonArray result = new JsonArray();
            int index = 0;

            foreach (JsonNode att in msg["attachments"]?.AsArray() ?? new JsonArray())
            {
                JsonObject view = att.DeepClone().AsObject();
                view["@odata.type"] = "#microsoft.graph.fileAttachment";
                view["id"] = $"{msg["id"]}-att{index++}";
                view["isInline"] = (Boolean?)att["isInline"] == true;
                view["size"] = Convert.FromBase64String((String)att["contentBytes"] ?? "").Length;
                result.Add(view);
            }

            return result;
        }

        private static Boolean SameId(JsonNode prop, String id)
        {
            return String.Compare((String)prop["id"], id, true) == 0;
        }

        private static DateTimeOffset ParseDate(String value)
        {
            return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// True when the message meets every clause joined by "and" at the top level.
        /// </summary>
        private static Boolean Matches(JsonNode msg, String filter)
        {
            List<String> clauses = new List<String>();
            int depth = 0, start = 0;
            Boolean quoted = false;

            for (int i = 0; i < filter.Length; i++)
            {
                if (filter[i] == '\'') quoted = !quoted;
                else if (!quoted && filter[i] == '(') depth++;
                else if (!quoted && filter[i] == ')') depth--;
                else if (!quoted && depth == 0 && String.Compare(filter, i, " and ", 0, 5, true) == 0)
                {
                    clauses.Add(filter.Substring(start, i - start));
                    start = i + 5;
                }
            }

            clauses.Add(filter.Substring(start));
            return clauses.Select(i => i.Trim()).All(i => MatchesClause(msg, i));
        }

        private static Boolean MatchesClause(JsonNode msg, String clause)
        {
            if (clause.StartsWith("(") && clause.EndsWith(")")) return Matches(msg, clause.Substring(1, clause.Length - 2));

            Match m = Regex.Match(clause, @"^singleValueExtendedProperties/any\(ep: ep/id eq '([^']*)' and ep/value (eq|ne) null\)$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                JsonNode prop = (msg["singleValueExtendedProperties"]?.AsArray() ?? new JsonArray()).FirstOrDefault(i => SameId(i, m.Groups[1].Value));
                Boolean hasValue = prop != null && !String.IsNullOrEmpty((String)prop["value"]);
                return m.Groups[2].Value.ToLower() == "eq" ? !hasValue : hasValue;
            }

            m = Regex.Match(clause, @"^receivedDateTime (eq|ne|lt|le|gt|ge) (\S+)$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                int cmp = ParseDate((String)msg["receivedDateTime"]).CompareTo(ParseDate(m.Groups[2].Value));
                return m.Groups[1].Value.ToLower() switch { "eq" => cmp == 0, "ne" => cmp != 0, "lt" => cmp < 0, "le" => cmp <= 0, "gt" => cmp > 0, _ => cmp >= 0 };
            }

            m = Regex.Match(clause, @"^hasAttachments eq (true|false)$", RegexOptions.IgnoreCase);
            if (m.Success) return HasAttachments(msg) == (m.Groups[1].Value.ToLower() == "true");

            // Any other clause, such as or, not or other properties, is refused with 400. Graph
            // accepts the general OData filter grammar on messages.
            throw new StandInException(400, "BadRequest", "Unsupported filter clause: " + clause);
        }
    }

    public class StandInException : Exception
    {
        public StandInException(int status, String code, String message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public int Status { get; }
        public String Code { get; }
    }
}
