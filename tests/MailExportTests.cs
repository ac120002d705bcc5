/*
 * End-to-end tests of the mail processor's passes through the Graph stand-in.
 */
using Belveza.Azure.Common;
using Microsoft.Graph.Models;
using Xunit;

namespace Belveza.Azure.Graph.Tests
{
    public class MailExportTests
    {
        [Fact]
        public void ExportPassWritesFilesTagsMessagesAndSkipsThemNextTime()
        {
            using (StandInRun run = new StandInRun())
            {
                // With this flag set, each exported message gets a .eml, .json and .xml file, and
                // m2's non-inline attachment is saved as the message id plus a zero-based
                // three-digit index and its name.
                GraphMailProcessorSettings settings = run.Settings(MailHandleEnum.Metadata | MailHandleEnum.MessageContent | MailHandleEnum.Attachments);
                // m4 lives in inbox/Reports and is expected below, so with EndLevel 1 the pass
                // reaches that subfolder.
                settings.Folders.Add(new GraphMailFolder() { Name = "inbox", EndLevel = 1 });

                Assert.Equal(1, run.Process(settings));
                // m3 is missing because it already carries a tag, and m5 belongs to u2, which this
                // pass leaves alone.
                Assert.Equal(new String[] { "m1.eml", "m1.json", "m1.xml", "m2.eml", "m2.json", "m2.xml", "m2_000_report.pdf", "m4.eml", "m4.json", "m4.xml" }, run.ExportedFiles());
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(run.ExportDir, "m2_000_report.pdf")));
                Assert.Contains("Subject: Report", File.ReadAllText(Path.Combine(run.ExportDir, "m2.eml")));
                Assert.Contains("\"Subject\": \"Hello\"", File.ReadAllText(Path.Combine(run.ExportDir, "m1.json")));
                Assert.Contains("<Subject>Hello</Subject>", File.ReadAllText(Path.Combine(run.ExportDir, "m1.xml")));
                // m1 and m4 get new tags, m3 keeps its existing tag-3, and m5 stays untagged.
                Assert.NotNull(run.Tag("u1", "m1"));
                Assert.NotNull(run.Tag("u1", "m4"));
                Assert.Equal("tag-3", run.Tag("u1", "m3"));
                Assert.Null(run.Tag("u2", "m5"));

                // m1's .eml is kept so that the forced re-export at the end can be compared with
                // it.
                String m1Content = File.ReadAllText(Path.Combine(run.ExportDir, "m1.eml"));
                // The second pass writes nothing even with the export directory gone, so the skip
                // depends on the tags and not on files already on disk.
                Directory.Delete(run.ExportDir, true);
                Assert.Equal(1, run.Process(settings));
                Assert.Empty(run.ExportedFiles());

                // The file is overwritten with 5000 '#' characters, so the equality check proves
                // that ReExport wrote m1 again even though it is tagged.
                File.WriteAllText(Path.Combine(run.ExportDir, "m1.eml"), new String('#', 5000));
                run.Process(run.Settings(MailHandleEnum.MessageContent | MailHandleEnum.ReExport, "inbox"));
                Assert.Equal(m1Content, File.ReadAllText(Path.Combine(run.ExportDir, "m1.eml")));
            }
        }

        [Fact]
        public void FolderPathResolvesSubFoldersByName()
        {
            using (StandInRun run = new StandInRun())
            {
                // The folder's display name is "Reports", yet "REPORTS" still resolves to it, and
                // only m4 is exported.
                run.Process(run.Settings(MailHandleEnum.Json, "inbox/REPORTS"));
                Assert.Equal(new String[] { "m4.json" }, run.ExportedFiles());

                // An unknown subfolder writes nothing, and m1 stays untagged, so the pass does not
                // fall back to the parent inbox.
                run.Process(run.Settings(MailHandleEnum.Json, "inbox/Missing"));
                Assert.Equal(new String[] { "m4.json" }, run.ExportedFiles());
                Assert.Null(run.Tag("u1", "m1"));
            }
        }

        [Fact]
        public void PurgePassMovesTaggedMessagesToDeletedItems()
        {
            using (StandInRun run = new StandInRun())
            {
                // Under Purge only the tagged m3 is exported and moved to fd1 (Deleted Items),
                // while the untagged m1 stays in fi1 without a tag.
                Assert.Equal(1, run.Process(run.Settings(MailHandleEnum.Json | MailHandleEnum.Purge, "inbox")));

                Assert.Equal(new String[] { "m3.json" }, run.ExportedFiles());
                Assert.Equal("fd1", (String)run.GetMessage("u1", "m3")["parentFolderId"]);
                Assert.Equal("fi1", (String)run.GetMessage("u1", "m1")["parentFolderId"]);
                Assert.Null(run.Tag("u1", "m1"));
            }
        }

        [Fact]
        public void ServerFilterAppliesAgesAttachmentsAndReExport()
        {
            using (StandInRun run = new StandInRun())
            {
                GraphMailProcessorSettings settings = run.Settings(MailHandleEnum.Json | MailHandleEnum.ReExport, "inbox");
                // A five-day MaxAge is 120 hours, so m3 (240 hours) drops out.
                // FilterHasAttachments = false then removes m2, which leaves only m1.
                settings.MaxAge = 5;
                settings.MaxAgeUnit = AgeUnit.Days;
                settings.FilterHasAttachments = false;
                run.Process(settings);
                Assert.Equal(new String[] { "m1.json" }, run.ExportedFiles());

                Directory.Delete(run.ExportDir, true);
                settings = run.Settings(MailHandleEnum.Json | MailHandleEnum.ReExport | MailHandleEnum.Attachments | MailHandleEnum.InlineAttachments, "inbox");
                // No unit is set here, and the expected list fits a 24-hour lower bound: m1 (1
                // hour) drops out while m2 (48) and m3 (240) remain. InlineAttachments adds
                // logo.png as index 001.
                settings.MinAge = 24;
                run.Process(settings);
                Assert.Equal(new String[] { "m2.json", "m2_000_report.pdf", "m2_001_logo.png", "m3.json" }, run.ExportedFiles());
                // Re-exporting m3 leaves its existing tag unchanged.
                Assert.Equal("tag-3", run.Tag("u1", "m3"));
            }
        }

        [Fact]
        public void TagValueNamesTheFiles()
        {
            using (StandInRun run = new StandInRun())
            {
                run.Process(run.Settings(MailHandleEnum.Json | MailHandleEnum.TagValueAsFileName, "inbox"));

                // The names are built from the tags read after the pass, and m3 is excluded
                // because it was already tagged. The list is sorted ordinally to match
                // ExportedFiles.
                String[] expected = new String[] { run.Tag("u1", "m1") + ".json", run.Tag("u1", "m2") + ".json" };
                Assert.Equal(expected.Order(StringComparer.Ordinal), run.ExportedFiles());
            }
        }

        [Fact]
        public void HandlerStopsItemsAndReceivesContentStreams()
        {
            using (StandInRun run = new StandInRun())
            {
                CollectingHandler handler = new CollectingHandler();
                GraphMailProcessorSettings settings = run.Settings(MailHandleEnum.MessageContent, "inbox");
                // With no export directory, nothing is written to disk, and the message content
                // reaches the handler as a stream instead.
                settings.ExportDir = null;

                // The processor is built straight from settings and a handler, bypassing the
                // settings directory.
                Assert.Equal(1, new GraphMailProcessor(settings, handler).Process().Result);

                // Only m1 and m2 reach the handler. The item the handler marked handled (m1) gets
                // no content and no tag, while m2 arrives with its MIME text in a MemoryStream and
                // is tagged.
                Assert.Equal(2, handler.Items.Count);
                Assert.Null(handler.Items.Single(i => i.Handled).MessageContent);
                Assert.Contains("Subject: Report", System.Text.Encoding.UTF8.GetString(((MemoryStream)handler.Items.Single(i => !i.Handled).MessageContent).ToArray()));
                Assert.Null(run.Tag("u1", "m1"));
                Assert.NotNull(run.Tag("u1", "m2"));
            }
        }

        [Fact]
        public void ExportFollowsNextLinksAcrossPages()
        {
            // 105 messages, each i hours old, so that listing them takes more than one page.
            object[] messages = Enumerable.Range(0, 105).Select(i => StandInRun.Message("p" + i, "fi1", "Bulk " + i, i)).ToArray();
            object data = new { users = new object[] { StandInRun.User("u1", "a@test", new object[] { StandInRun.Folder("fi1", "Inbox", "inbox") }, messages) } };

            using (StandInRun run = new StandInRun(data))
            {
                GraphMailProcessorSettings settings = run.Settings(MailHandleEnum.Json, "inbox");
                // Tagging is switched off so that only the paging is under test.
                settings.TagEmails = false;
                run.Process(settings);
                // All 105 files exist only if the next links were followed to the end.
                Assert.Equal(105, run.ExportedFiles().Length);
            }
        }

        [Fact]
        public void ProcessUserAndProcessFolderExportOnlyTheirMessages()
        {
            using (StandInRun run = new StandInRun())
            {
                // The settings are saved by hand because ProcessUser and ProcessFolder are called
                // directly here, not through run.Process.
                run.Settings(MailHandleEnum.Json).Save(Path.Combine(run.SettingsDir, "settings.json"));
                GraphMailProcessor processor = new GraphMailProcessor(run.SettingsDir, run.AppName);

                // u2 has the untagged m5, yet nothing is written for it.
                processor.ProcessUser("u2");
                Assert.Empty(run.ExportedFiles());
                // With no folders configured, u1 yields only m1 and m2: m3 is already tagged and
                // m4 sits in a subfolder.
                processor.ProcessUser("u1");
                Assert.Equal(new String[] { "m1.json", "m2.json" }, run.ExportedFiles());

                // The registry hands out the helper for the app name whose configuration
                // StandInRun wrote.
                GraphHelper helper = GraphHelperRegistry.GetInstance().Query(run.AppName);
                User user = helper.GetUsers().Result.Single(i => i.Id == "u1");
                // A null parent lists top-level folders, and passing the inbox lists its children,
                // of which Reports is the only one.
                MailFolder inbox = helper.GetMailFolders("u1", null).Result.Single(i => i.DisplayName == "Inbox");
                Directory.Delete(run.ExportDir, true);

                processor.ProcessFolder(user, helper.GetMailFolders("u1", inbox).Result.Single());
                Assert.Equal(new String[] { "m4.json" }, run.ExportedFiles());
            }
        }

        /// <summary>
        /// Records every item it receives and marks as handled only those whose JSON shows the
        /// subject Hello, which is m1 in the sample data.
        /// </summary>
        private class CollectingHandler : IGraphMailProcessorHandler
        {
            public List<GraphMailItem> Items { get; } = new List<GraphMailItem>();

            public void HandleItem(GraphMailItem mi)
            {
                Items.Add(mi);
                // The match depends on the JSON text containing exactly a colon and one space
                // between key and value.
                mi.Handled = mi.JsonData.Contains("\"Subject\": \"Hello\"");
            }
        }
    }
}
