/*
 * Tests of the rules the library's parts rest on: filters, settings, app configurations, the
 * helper registry, permission lookups, app documentation and the computed model properties, run in
 * a zone away from UTC.
 */
using Belveza.Azure.Common;
using Belveza.Azure.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belveza.Azure.Graph.Tests
{
    /// <summary>
    /// Runs the tests in a zone away from UTC, so local and UTC times differ.
    /// </summary>
    internal static class TestZone
    {
        /// <summary>
        /// Runs once when the test module loads, so the zone is set before any test reads local
        /// time. ClearCachedData makes TimeZoneInfo.Local be read again from the new TZ value
        /// rather than from a cached earlier read.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Set()
        {
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
        }
    }

    public class LibraryTests
    {
        [Fact]
        public void ExtendedPropertyBuildsIdAndFilters()
        {
            LegacyExtendedProperty lep = new LegacyExtendedProperty() { Id = "{x}", Name = "Tag" };

            Assert.Equal("String {x} Name Tag", lep.GetGraphId());
            Assert.Equal("String {x}", new LegacyExtendedProperty() { Id = "{x}" }.GetGraphId());
            Assert.Equal("singleValueExtendedProperties/any(ep: ep/id eq 'String {x} Name Tag' and ep/value eq null)", lep.AsNullFilter());
            Assert.Equal("singleValueExtendedProperties/any(ep: ep/id eq 'String {x} Name Tag' and ep/value ne null)", lep.AsNotNullFilter());
        }

        [Fact]
        public void StringUtilsJoinsFiltersMatchesAndFormatsDates()
        {
            // Null input gives an empty filter, and a single clause stays unwrapped. With two or
            // more clauses, each is put in parentheses and joined by "and", but "(b eq 2)",
            // already in parentheses, is not wrapped a second time.
            Assert.Equal("", StringUtils.BuildGraphFilter(null));
            Assert.Equal("a eq 1", StringUtils.BuildGraphFilter(new List<String>() { "a eq 1" }));
            Assert.Equal("(a eq 1) and (b eq 2)", StringUtils.BuildGraphFilter(new List<String>() { "a eq 1", "(b eq 2)" }));

            // MatchRegex searches anywhere in the text and ignores case unless the third argument
            // is false. An invalid pattern such as "(" gives false rather than throwing.
            Assert.True(StringUtils.MatchRegex("ABC", "xabcx"));
            Assert.False(StringUtils.MatchRegex("ABC", "xabcx", false));
            Assert.False(StringUtils.MatchRegex("(", "("));

            // In the Berlin winter offset (UTC+1), 05:06:07.089 UTC becomes 06:06:07.089 local.
            // DateToGraph must convert it back to UTC and write milliseconds and a trailing Z. Run
            // in UTC itself, this test could not tell a missing conversion from a correct one.
            Assert.Equal("2026-03-04T05:06:07.089Z", StringUtils.DateToGraph(new DateTime(2026, 3, 4, 5, 6, 7, 89, DateTimeKind.Utc).ToLocalTime()));
        }

        [Fact]
        public void SettingsLoadSaveAndMatchEmails()
        {
            // Email mixes a plain address and a regular expression. HandleFlags is given as a
            // comma-separated string of flag names, and MinAgeUnit is absent from the JSON, so the
            // asserts below show its default.
            GraphMailProcessorSettings settings = GraphMailProcessorSettings.FromJson("{ \"Email\": [\"boss@x.org\", \"^.*@sales\\\\.x\\\\.org$\"], \"HandleFlags\": \"Json, Attachments\", \"Folders\": [ { \"Name\": \"inbox/Invoices\", \"EndLevel\": 2 } ], \"ProfileName\": \"P\" }");

            Assert.Equal(MailHandleEnum.Json | MailHandleEnum.Attachments, settings.HandleFlags);
            Assert.Equal(AgeUnit.Hours, settings.MinAgeUnit);
            // The plain address matches ignoring case, the pattern matches the sales subdomain,
            // and an address matching neither is refused. Settings with no Email entries accept
            // any address.
            Assert.True(settings.IsEmailMatch("BOSS@x.org"));
            Assert.True(settings.IsEmailMatch("ann@sales.x.org"));
            Assert.False(settings.IsEmailMatch("ann@x.org"));
            Assert.True(new GraphMailProcessorSettings().IsEmailMatch("anyone@x.org"));

            // The round trip through a temporary file must give the same JSON. The flags are
            // written back as their names, no HasFolders key is written, and EndLevel is kept. The
            // finally block removes the file even when an assert fails.
            String fileName = Path.GetTempFileName();
            try
            {
                settings.Save(fileName);
                GraphMailProcessorSettings loaded = GraphMailProcessorSettings.FromFile(fileName);

                Assert.Equal(settings.ToJson(), loaded.ToJson());
                Assert.Contains("\"HandleFlags\":\"Json, Attachments\"", loaded.ToJson());
                Assert.DoesNotContain("HasFolders", loaded.ToJson());
                Assert.Equal(2, loaded.Folders[0].EndLevel);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void SettingsComputeAgeDates()
        {
            // MinAge 2 in the default Hours unit gives now minus two hours. The five-second window
            // allows for time passing between the call and the bounds, which read DateTime.Now
            // again. With MaxAge unset, GetMaxAgeDate is null. A MaxAge of 30 lands 30 seconds
            // back, so its default unit differs from MinAge's.
            GraphMailProcessorSettings settings = new GraphMailProcessorSettings() { MinAge = 2 };

            Assert.InRange(settings.GetMinAgeDate().Value, DateTime.Now.AddHours(-2).AddSeconds(-5), DateTime.Now.AddHours(-2));
            Assert.Null(settings.GetMaxAgeDate());
            settings.MaxAge = 30;
            Assert.InRange(settings.GetMaxAgeDate().Value, DateTime.Now.AddSeconds(-35), DateTime.Now.AddSeconds(-30));
        }

        [Fact]
        public void MailFolderMatchesWellKnownNamesAndPatterns()
        {
            // The well-known folder is found only when the name spells the enum member exactly,
            // including case, so "msgfolderroot" gives null. MatchName, by contrast, treats Name
            // as a pattern ignoring case: "^Inv" matches "invoices" but not "Old invoices", and a
            // null name never matches.
            Assert.Equal(WellKnownMailFolders.MsgFolderRoot, new GraphMailFolder() { Name = "MsgFolderRoot" }.GetWellKnownFolder());
            Assert.Null(new GraphMailFolder() { Name = "msgfolderroot" }.GetWellKnownFolder());
            Assert.False(new GraphMailFolder() { Name = "Invoices" }.IsWellKnownFolder());

            GraphMailFolder folder = new GraphMailFolder() { Name = "^Inv" };
            Assert.True(folder.MatchName("invoices"));
            Assert.False(folder.MatchName("Old invoices"));
            Assert.False(folder.MatchName(null));
        }

        [Fact]
        public void AppConfigsAreReadFromTheConfigDirectory()
        {
            // A fresh GUID in the name keeps this file from clashing with real configurations in
            // the shared directory. The JSON leaves out GraphBaseUrl, so the asserts show it
            // falling back to the public v1.0 URL. Query with the upper-cased name must return the
            // very same helper as with the name as written.
            String appName = "test-" + Guid.NewGuid().ToString("N");
            String fileName = Path.Combine(GraphDefaults.GetConfigDir(), appName + ".json");
            File.WriteAllText(fileName, JsonConvert.SerializeObject(new { AppName = appName, TenantId = "t", ClientId = "c", ClientSecret = "s" }));

            try
            {
                AzureADAppConfig config = AzureADAppConfig.FromDirectory().Single(i => i.AppName == appName);

                Assert.Equal("c", config.ClientId);
                Assert.Equal("https://graph.microsoft.com/v1.0", config.GraphBaseUrl);
                Assert.Same(GraphHelperRegistry.GetInstance().Query(appName.ToUpper()), GraphHelperRegistry.GetInstance().Query(appName));
            }
            finally
            {
                // Removing the file in finally keeps later FromDirectory calls from reading this
                // test configuration.
                File.Delete(fileName);
            }
        }

        [Fact]
        public void RegistryRefusesUnknownAndEmptyNames()
        {
            // An unknown name and an empty name are both refused with ArgumentException rather
            // than a null helper, and the message starts with "Invalid app config".
            ArgumentException ex = Assert.Throws<ArgumentException>(() => GraphHelperRegistry.GetInstance().Query("unknown-" + Guid.NewGuid()));
            Assert.StartsWith("Invalid app config", ex.Message);
            Assert.Throws<ArgumentException>(() => GraphHelperRegistry.GetInstance().Query(""));
        }

        [Fact]
        public void PermissionCollectionFindsByNameAndId()
        {
            // The first permission has no Guid and no Type set, which shows the defaults in its
            // ToString below.
            Guid id = Guid.NewGuid();
            GraphPermissionCollection permissions = new GraphPermissionCollection()
            {
                new GraphPermission() { Name = "User.Read" },
                new GraphPermission() { Name = "Mail.Read", Guid = id, Type = GraphPermissionType.Application },
            };

            // Lookup by name ignores case, and lookup by Guid finds the exact id. An unknown name
            // or Guid gives null instead of throwing. ToString writes Name(Guid, Type): an unset
            // Guid prints as nothing and an unset Type as Delegated.
            Assert.Same(permissions[1], permissions["mail.read"]);
            Assert.Same(permissions[1], permissions[id]);
            Assert.Null(permissions[Guid.NewGuid()]);
            Assert.Null(permissions["Mail.Send"]);
            Assert.Equal($"Mail.Read({id}, Application)", permissions[1].ToString());
            Assert.Equal("User.Read(, Delegated)", permissions[0].ToString());
        }

        [Fact]
        public void AppDefinitionWritesJsonAndDokuWiki()
        {
            // Notes is set and Description is not, and Web has one redirect while Spa has an empty
            // list. This lets the asserts check that empty parts are left out of the wiki text.
            Application app = new Application()
            {
                Id = "obj-1",
                AppId = "app-1",
                DisplayName = "Mail Export",
                Notes = "nightly",
                Web = new WebApplication() { RedirectUris = new List<String>() { "https://x.org/cb" } },
                Spa = new SpaApplication() { RedirectUris = new List<String>() },
            };
            GraphAppDefinition definition = new GraphAppDefinition(app);
            definition.Permissions.Add(new GraphPermission() { Name = "Mail.Read", AppName = "Microsoft Graph", AppId = Guid.Empty, Type = GraphPermissionType.Application });

            // The spaces after the colons show that ToJson writes indented JSON.
            Assert.Contains("\"DisplayName\": \"Mail Export\"", definition.ToJson());
            Assert.Contains("\"Name\": \"Mail.Read\"", definition.ToJson());

            // The wiki text starts with the display name as top heading and lists the app id in a
            // table row. It gets a Notizen row only because Notes is set, and no Beschreibung row.
            // Permissions are grouped under a heading of app name and app id. The Web redirect
            // gets a row, but the empty SPA list adds none.
            String wiki = definition.ToDokuWiki();
            Assert.StartsWith("======Mail Export======", wiki);
            Assert.Contains("| App-Id (Client-Id) | app-1 |", wiki);
            Assert.Contains("| Notizen | nightly |", wiki);
            Assert.DoesNotContain("Beschreibung", wiki);
            Assert.Contains("====Microsoft Graph (" + Guid.Empty + ")====", wiki);
            Assert.Contains("| Mail.Read | Application |", wiki);
            Assert.Contains("| Web | https://x.org/cb |", wiki);
            Assert.DoesNotContain("| SPA |", wiki);
        }

        [Fact]
        public void ModelsComputeDurationsAndTexts()
        {
            // A 52-minute actual run against a 60-minute schedule gives the two durations. Moving
            // End ten minutes before Start gives 0, not -10, so durations never go negative. Null
            // Participants counts as having none.
            DateTime start = new DateTime(2026, 1, 1, 9, 0, 0);
            GraphMeetingInfo meeting = new GraphMeetingInfo() { Start = start, End = start.AddMinutes(52), ScheduledStart = start, ScheduledEnd = start.AddMinutes(60) };

            Assert.Equal(52, meeting.DurationMinutes);
            Assert.Equal(60, meeting.ScheduledDurationMinutes);
            meeting.End = start.AddMinutes(-10);
            Assert.Equal(0, meeting.DurationMinutes);
            meeting.Participants = null;
            Assert.False(meeting.HasParticipants);

            // Chat duration is End minus Start in minutes, here 90. Date is the start's calendar
            // date without its time.
            GraphMeetingChatHistory chat = new GraphMeetingChatHistory() { Start = start, End = start.AddMinutes(90) };
            Assert.Equal(90, chat.DurationMinutes);
            Assert.Equal(start.Date, chat.Date);

            // With no busy slots and no error, the result is available. One 30-minute slot makes
            // it unavailable with 30 busy minutes. An ErrorCode alone also makes it unavailable.
            GraphAvailabilityResult availability = new GraphAvailabilityResult();
            Assert.True(availability.IsAvailable);
            availability.BusySlots.Add(new GraphAvailabilitySlot() { Start = start, End = start.AddMinutes(30) });
            Assert.False(availability.IsAvailable);
            Assert.Equal(30, availability.BusyMinutes);
            Assert.False(new GraphAvailabilityResult() { ErrorCode = "x" }.IsAvailable);

            // A participant prints as "Name <address>", or as the bare address when there is no
            // name. A permission app with only an Id prints a leading space before the
            // parenthesised id. Redirect URIs print as "Type: Uri", and app rights as
            // "Audience:Rights (Type)".
            Assert.Equal("Ann <ann@x.org>", new GraphMeetingParticipant() { Name = "Ann", EmailAddress = "ann@x.org" }.ToString());
            Assert.Equal("ann@x.org", new GraphMeetingParticipant() { EmailAddress = "ann@x.org" }.ToString());
            Assert.Equal(" (id)", new GraphPermissionApp() { Id = "id" }.ToString());
            Assert.Equal("Web: https://x.org", new GraphAzureRedirectUri() { Type = GraphAzureRedirectUriType.Web, Uri = "https://x.org" }.ToString());
            Assert.Equal("a:b (Application)", new GraphAzureAppRight() { Audience = "a", RightsIdentifier = "b", Type = GraphPermissionType.Application }.ToString());
            // The newline and two-space indent show that the meeting's ToJson is indented too.
            Assert.Contains("\n  \"Id\": \"m\"", new GraphMeetingInfo() { Id = "m" }.ToJson());
        }
    }
}
