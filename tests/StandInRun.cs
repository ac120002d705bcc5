/*
 * Test helper: starts the Graph stand-in in process on a free loopback port with made-up data,
 * writes an app configuration with a unique name that points at it, runs the processor with
 * settings from a settings directory, reads tags and folders back, and removes all it wrote.
 */
using Belveza.Azure.Graph.Stubs;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belveza.Azure.Graph.Tests
{
    public sealed class StandInRun : IDisposable
    {
        /// <summary>
        /// Message seeds tags under this id, and Tag only finds properties whose id matches it
        /// exactly.
        /// </summary>
        public const String TAG_ID = "String {a75b9c74-894e-46f1-90d7-417f356b7817} Name ECMObjectID";

        private readonly WebApplication m_app;
        private readonly String m_tempDir;
        private readonly String m_configFile;
        /// <summary>
        /// A single client is shared by every GetMessage call of the run.
        /// </summary>
        private readonly HttpClient m_http = new HttpClient();

        public StandInRun(object data = null)
        {
            m_tempDir = Directory.CreateTempSubdirectory("graph-run").FullName;
            String dataFile = Path.Combine(m_tempDir, "data.json");
            // Passing null falls back to SampleData.
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(data ?? SampleData()));

            // Port 0 lets the system choose a port, so the real address is only known from Urls
            // after StartAsync has finished.
            m_app = GraphStandIn.Create(dataFile, 0);
            m_app.StartAsync().Wait();
            BaseUrl = m_app.Urls.First() + "/v1.0";

            // The "N" format gives 32 hex digits without hyphens, so each run writes its own
            // config file.
            AppName = "test-" + Guid.NewGuid().ToString("N");
            m_configFile = Path.Combine(GraphDefaults.GetConfigDir(), AppName + ".json");
            File.WriteAllText(m_configFile, JsonConvert.SerializeObject(new { AppName, TenantId = "t", ClientId = "c", ClientSecret = "s", GraphBaseUrl = BaseUrl }));

            // The export directory is not created here, and ExportedFiles copes with its absence.
            ExportDir = Path.Combine(m_tempDir, "export");
            SettingsDir = Directory.CreateDirectory(Path.Combine(m_tempDir, "settings")).FullName;
        }

        public String AppName { get; }
        public String BaseUrl { get; }
        public String ExportDir { get; }
        public String SettingsDir { get; }

        /// <summary>
        /// Settings for user a@test of this run's app, tagging, exporting into ExportDir.
        /// </summary>
        public GraphMailProcessorSettings Settings(MailHandleEnum flags, params String[] folders)
        {
            // With no folder names given, Folders is an empty list.
            return new GraphMailProcessorSettings()
            {
                ProfileName = AppName,
                Email = new List<String>() { "a@test" },
                ExportDir = ExportDir,
                TagEmails = true,
                HandleFlags = flags,
                Folders = folders.Select(i => new GraphMailFolder() { Name = i }).ToList(),
            };
        }

        /// <summary>
        /// Saves the settings into the settings directory and runs a processor over it.
        /// </summary>
        public int Process(GraphMailProcessorSettings settings)
        {
            // Every call overwrites the same settings.json, so the latest settings win.
            settings.Save(Path.Combine(SettingsDir, "settings.json"));
            // Result blocks until the pass finishes and wraps any failure in an
            // AggregateException.
            return new GraphMailProcessor(SettingsDir, AppName).Process().Result;
        }

        public String[] ExportedFiles()
        {
            // Tests delete this directory between passes, so its absence means no files.
            if (!Directory.Exists(ExportDir)) return new String[0];
            // Ordinal order makes "m2.xml" sort before "m2_000_report.pdf" because '.' (0x2E) is
            // below '_' (0x5F), matching the literal arrays in the tests.
            return Directory.GetFiles(ExportDir).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();
        }

        public JObject GetMessage(String userId, String messageId)
        {
            // Without the expand, the extended properties that Tag reads would not be in the
            // response.
            return JObject.Parse(m_http.GetStringAsync($"{BaseUrl}/users/{userId}/messages/{messageId}?$expand=singleValueExtendedProperties").Result);
        }

        public String Tag(String userId, String messageId)
        {
            // Returns null when no property carries TAG_ID, because FirstOrDefault yields null and
            // ?. stops there.
            return (String)GetMessage(userId, messageId)["singleValueExtendedProperties"].FirstOrDefault(i => (String)i["id"] == TAG_ID)?["value"];
        }

        public void Dispose()
        {
            // The app is stopped before its data file is deleted along with the temp directory.
            m_app.StopAsync().Wait();
            File.Delete(m_configFile);
            Directory.Delete(m_tempDir, true);
        }

        /// <summary>
        /// hoursAgo becomes a UTC receivedDateTime in round-trip "o" format, so ages are measured
        /// from the moment the data is built. A non-null tag adds one extended property under
        /// TAG_ID.
        /// </summary>
        public static object Message(String id, String folderId, String subject, double hoursAgo, object[] attachments = null, String tag = null)
        {
            return new
            {
                id,
                parentFolderId = folderId,
                subject,
                receivedDateTime = DateTime.UtcNow.AddHours(-hoursAgo).ToString("o"),
                from = new { emailAddress = new { name = "Sender", address = "sender@test" } },
                body = new { contentType = "text", content = "Body of " + subject },
                attachments = attachments ?? new object[0],
                singleValueExtendedProperties = tag == null ? new object[0] : new object[] { new { id = TAG_ID, value = tag } },
            };
        }

        public static object User(String id, String mail, object[] folders, object[] messages)
        {
            return new { id, displayName = mail, mail, mailFolders = folders, messages };
        }

        public static object Folder(String id, String displayName, String wellKnownName = null, String parentFolderId = null)
        {
            return new { id, displayName, wellKnownName, parentFolderId };
        }

        /// <summary>
        /// User u1 (a@test): inbox with m1, m2 (a file and an inline attachment) and the tagged
        /// m3, inbox/Reports with m4, deleteditems. User u2 (b@test): inbox with m5.
        /// </summary>
        public static object SampleData()
        {
            // The bytes are base64-encoded as contentBytes, and isInline separates the file
            // attachment from the inline one.
            object[] attachments = new object[]
            {
                new { name = "report.pdf", contentType = "application/pdf", isInline = false, contentBytes = Convert.ToBase64String(new byte[] { 1, 2, 3 }) },
                new { name = "logo.png", contentType = "image/png", isInline = true, contentBytes = Convert.ToBase64String(new byte[] { 4, 5 }) },
            };

            return new
            {
                users = new object[]
                {
                    User("u1", "a@test",
                        new object[] { Folder("fi1", "Inbox", "inbox"), Folder("fr1", "Reports", null, "fi1"), Folder("fd1", "Deleted Items", "deleteditems") },
                        new object[] { Message("m1", "fi1", "Hello", 1), Message("m2", "fi1", "Report", 48, attachments), Message("m3", "fi1", "Old", 240, null, "tag-3"), Message("m4", "fr1", "Weekly", 3) }),
                    User("u2", "b@test", new object[] { Folder("fi2", "Inbox", "inbox"), Folder("fd2", "Deleted Items", "deleteditems") }, new object[] { Message("m5", "fi2", "Other", 2) }),
                },
            };
        }
    }
}
