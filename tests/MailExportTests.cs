/*
 * End-to-end tests of the mail processor's passes through the Graph stand-in.
 */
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
                GraphMailProcessorSettings settings = run.Settings(MailHandleEnum.Metadata | MailHandleEnum.MessageContent | MailHandleEnum.Attachments);
                settings.Folders.Add(new GraphMailFolder() { Name = "inbox", EndLevel = 1 });

                Assert.Equal(1, run.Process(settings));
                Assert.Equal(new String[] { "m1.eml", "m1.json", "m1.xml", "m2.eml", "m2.json", "m2.xml", "m2_000_report.pdf", "m4.eml", "m4.json", "m4.xml" }, run.ExportedFiles());
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(run.ExportDir, "m2_000_report.pdf")));
                Assert.Contains("Subject: Report", File.ReadAllText(Path.Combine(run.ExportDir, "m2.eml")));
                Assert.Contains("\"Subject\": \"Hello\"", File.ReadAllText(Path.Combine(run.ExportDir, "m1.json")));
                Assert.Contains("<Subject>Hello</Subject>", File.ReadAllText(Path.Combine(run.ExportDir, "m1.xml")));
                Assert.NotNull(run.Tag("u1", "m1"));
                Assert.NotNull(run.Tag("u1", "m4"));
                Assert.Equal("tag-3", run.Tag("u1", "m3"));
                Assert.Null(run.Tag("u2", "m5"));

                Directory.Delete(run.ExportDir, true);
                Assert.Equal(1, run.Process(settings));
                Assert.Empty(run.ExportedFiles());
            }
        }
    }
}
