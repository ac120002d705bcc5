/*
 * Runs the mail export pass. For each profile named in the settings, plus an optional default app
 * name, it initialises a GraphHelper, lists directory users and applies the first settings entry
 * whose email patterns and profile match each user. For every configured folder, ProcessMailFolder
 * resolves the folder, builds a server-side filter from the handle flags and age limits, pages
 * through matching messages and recurses into subfolders down to the folder's EndLevel.
 * ProcessMailMessage offers each message to the optional handler, writes JSON, XML, attachment and
 * .eml files or fills an in-memory stream, then sets the tag property and, in purge mode, moves
 * the message to the user's deleted items. ProcessUser and ProcessFolder run the same walk for one
 * user or one folder with the helpers of the GraphHelperRegistry.
 */
using Belveza.Azure.Common;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using System.Text;

namespace Belveza.Azure.Graph
{
    public class GraphMailProcessor
    {
        private IGraphMailProcessorHandler? m_handler = null;
        private List<GraphMailProcessorSettings> m_settingList= new List<GraphMailProcessorSettings>();
        /// <summary>
        /// Stored as passed in, before the constructor substitutes the default directory.
        /// </summary>
        private String? m_configDir = null;
        /// <summary>
        /// Added to the profiles Process walks even when no settings entry names it, but users are
        /// only processed where an entry's ProfileName equals it.
        /// </summary>
        private String? m_defaultAppName = null;

        /// <summary>
        /// Loads one settings object per *.json file, in the order Directory.GetFiles returns them.
        /// A missing directory leaves the list empty, and a malformed file throws out of the
        /// constructor.
        /// </summary>
        public GraphMailProcessor(String? configDir = null, String? defaultAppName = null)
        {
            m_configDir = configDir;
            m_defaultAppName = defaultAppName;

            if(String.IsNullOrEmpty(configDir))
            {
                // With no directory given, falls back to the MailProcessor directory from
                // GraphDefaults.
                configDir = GraphDefaults.GetConfigDir(GraphDefaults.MAILPROCESSOR_APPLICATION);
            }

            if (!String.IsNullOrEmpty(configDir))
            {
                if (Directory.Exists(configDir))
                {
                    String[] fileNames = Directory.GetFiles(configDir, "*.json");

                    foreach (String fileName in fileNames)
                    {
                        m_settingList.Add(GraphMailProcessorSettings.FromFile(fileName));
                    }
                }
            }
        }

        /// <summary>
        /// Skips any directory scan and leaves the default app name unset, so with null settings
        /// Process finds no profiles and returns 0.
        /// </summary>
        public GraphMailProcessor(GraphMailProcessorSettings settings = null, IGraphMailProcessorHandler? handler = null)
        {
            if (settings != null) m_settingList.Add(settings);
            m_handler = handler;
        }

        public IGraphMailProcessorHandler? Handler { get { return m_handler; } set { m_handler = value; } }
        public List<GraphMailProcessorSettings> SettingList { get { return m_settingList; } set { m_settingList = value; } }

        /// <summary>
        /// Returns the number of users for whom a settings entry was found and whose folders were
        /// walked, not a message count; folder errors are logged inside ProcessMailFolder and do
        /// not lower it.
        /// </summary>
        public async Task<int> Process()
        {
            List<String> allConfigNames = GetProfileNames();
            AzureADAppConfig[] allConfigs = AzureADAppConfig.FromDirectory();
            int totalCount = 0;

            foreach (String configName in allConfigNames)
            {
                // A profile without a matching app configuration is reported and skipped, and the
                // remaining profiles still run.
                AzureADAppConfig? appConfig = allConfigs.FirstOrDefault(i => String.Compare(i.AppName, configName, true) == 0);

                if (appConfig == null)
                {
                    Console.WriteLine($"Invalid app config {configName}");
                    continue;
                }

                // Each profile gets a fresh helper here; the GraphHelperRegistry cache is not
                // consulted.
                GraphHelper graphHelper = new GraphHelper();
                graphHelper.Initialize(appConfig, true, true);

                List<User> users = await graphHelper.GetUsers();

                // Users without a Mail address are skipped because settings are matched on that
                // address.
                foreach (User user in users.Where(i => !String.IsNullOrEmpty(i.Mail)))
                {
                    // When several entries match a user, the first in SettingList wins; an entry
                    // with an empty Email list matches every user of its profile.
                    GraphMailProcessorSettings? targetSettings = m_settingList.FirstOrDefault(i => i.IsEmailMatch(user.Mail) && String.Compare(i.ProfileName, configName, true) == 0);

                    if (targetSettings != null)
                    {
                        await ProcessUserFolders(graphHelper, user, targetSettings);
                        totalCount++;
                    }
                    else
                    {
                        Console.WriteLine("No configuration found for user " + user.Mail);
                    }
                }
            }

            return totalCount;
        }

        /// <summary>
        /// The profiles to run: the settings' ProfileNames and the default app name.
        /// </summary>
        private List<String> GetProfileNames()
        {
            // Settings without a ProfileName are never used: they add no profile here, and the
            // name comparison in the user lookup never equals zero for a null name against a real
            // one.
            List<String> allConfigNames = m_settingList.Where(i => !String.IsNullOrEmpty(i.ProfileName)).Select(i => i.ProfileName).Distinct().ToList();

            if (!String.IsNullOrEmpty(m_defaultAppName))
            {
                if(!allConfigNames.Contains(m_defaultAppName, StringComparer.CurrentCultureIgnoreCase))
                {
                    allConfigNames.Add(m_defaultAppName);
                }
            }

            return allConfigNames;
        }

        /// <summary>
        /// Walks the folders of the settings entry found for one user.
        /// </summary>
        private async Task ProcessUserFolders(GraphHelper graphHelper, User user, GraphMailProcessorSettings targetSettings)
        {
            Console.WriteLine("Found settings for user " + user.Mail + " ...");

            List<GraphMailFolder> folders = targetSettings.Folders.ToList();
            // An entry without folders still processes the inbox, and only the inbox,
            // because EndLevel 0 stops recursion at the start level.
            if (folders.Count == 0) folders.Add(new GraphMailFolder() { Name = "inbox", EndLevel = 0, });

            foreach (GraphMailFolder folder in folders)
            {
                // The filled value is written into the settings' own folder object, so
                // later Process calls on the same settings find it already set.
                // Example: Name "MsgFolderRoot" gets 1, so the root and its direct
                // children are scanned; any other name gets 0.
                if (folder.EndLevel == null)
                {
                    WellKnownMailFolders? wkf = folder.GetWellKnownFolder();

                    if (WellKnownMailFolders.MsgFolderRoot.Equals(wkf))
                    {
                        folder.EndLevel = GraphMailFolder.DEFAULT_END_LEVEL_ROOT_FOLDER;
                    }
                    else
                    {
                        folder.EndLevel = GraphMailFolder.DEFAULT_END_LEVEL_REGULAR_FOLDER;
                    }
                }

                // Folders run one after another, and the boolean result is ignored, so
                // a failed folder does not stop the next.
                await ProcessMailFolder(graphHelper, user.Id, targetSettings, folder);
            }
        }

        /// <summary>
        /// Handles one message: it serializes the message, offers it to the handler and reads the
        /// tag property, then exports and tags it according to flags that ProcessMailFolder
        /// computes once per folder, and in purge mode moves it to deleted items.
        /// </summary>
        protected virtual async Task ProcessMailMessage(GraphHelper graphHelper, Message msg, GraphMailProcessorSettings psettings, String userId, Boolean tagValueAsFileName, Boolean hasExportDir, Boolean attachmentExport, Boolean xmlExport, Boolean jsonExport, Boolean contentExport, LegacyExtendedProperty lep, Boolean inlineAttachments)
        {
            Console.WriteLine("Processing message " + msg.Subject + " [" + msg.Id + "] ...");
            Console.WriteLine("\t" + msg.ReceivedDateTime);

            GraphMailItem mi = new GraphMailItem();
            mi.JsonData = JsonConvert.SerializeObject(msg, Newtonsoft.Json.Formatting.Indented);
            // The XML is converted from the same indented JSON under an element named root, so
            // both exports carry the same fields.
            mi.XmlData = JsonConvert.DeserializeXmlNode(mi.JsonData, "root");

            // The handler runs before any content is read, so MessageContent is still null when it
            // is called; setting Handled skips every export and the tagging below.
            if (m_handler != null) m_handler.HandleItem(mi);
            if (mi.Handled) return;

            var msgRequest = graphHelper.GetClient().Users[userId].Messages[msg.Id];

            // A non-empty value means the message already carries a tag. hasTag is captured before
            // any new id is generated, so the tagging step can tell the two cases apart.
            string ecmObjectId = await graphHelper.GetExtendedProperty(msgRequest, lep);
            Boolean hasTag = !String.IsNullOrEmpty(ecmObjectId);
            String baseFileName = msg.Id;

            // Without this flag, files are named after the message id. With it, an untagged
            // message gets a new GUID that names its files and, when TagEmails is on, also becomes
            // the tag value, so the files and the tag share one id.
            if (tagValueAsFileName)
            {
                if (String.IsNullOrEmpty(ecmObjectId)) ecmObjectId = Guid.NewGuid().ToString();
                if (!String.IsNullOrEmpty(ecmObjectId))
                {
                    baseFileName = ecmObjectId;
                }
            }

            // XML and JSON are only written when an export directory is set, and they overwrite
            // existing files of the same name.
            if(hasExportDir)
            {
                String jsonFile = Path.Combine(psettings.ExportDir, baseFileName + ".json");
                String xmlFile = Path.Combine(psettings.ExportDir, baseFileName + ".xml");

                if (xmlExport) mi.XmlData.Save(xmlFile);
                if (jsonExport) File.WriteAllText(jsonFile, mi.JsonData, Encoding.UTF8);
            }

            Boolean? hasAttachments = msg.HasAttachments;

            // A null HasAttachments is treated as possibly having attachments, so the list is
            // fetched rather than skipped.
            if (attachmentExport && (hasAttachments == null || hasAttachments == true))
            {
                Console.Write($"\tExporting attachments (HasAttachments := {hasAttachments}...");

                AttachmentCollectionResponse attachments = await msgRequest.Attachments.GetAsync();
                // This count includes every attachment type, while the loop exports only
                // FileAttachment entries.
                Int32 attCount = attachments.Value.Count;
                Int32 attIndex = 0;

                Console.WriteLine($"\t\tAttachment-Count: {attCount}");

                foreach (FileAttachment att in attachments.Value.OfType<FileAttachment>())
                {
                    String? attName = att.Name;
                    String attExt = ".bin";

                    // Inline attachments are skipped unless the InlineAttachments flag is set, and
                    // skipped ones do not advance attIndex.
                    if (!inlineAttachments)
                    {
                        if (att.IsInline != null && att.IsInline == true)
                        {
                            continue;
                        }
                    }

                    Console.Write("\t\t\tFile-Name --> " + attName);

                    // A missing name becomes attachment.bin; a name without an extension stays
                    // without one, because Path.GetExtension returns an empty string.
                    if (String.IsNullOrEmpty(attName)) attName = "attachment";
                    else
                    {
                        attExt = Path.GetExtension(attName);
                        attName = Path.GetFileNameWithoutExtension(attName);
                    }

                    if (hasExportDir)
                    {
                        // Example: base msg1, index 0 and report.pdf give msg1_000_report.pdf; the
                        // three-digit index keeps attachments with the same name apart.
                        String attFileName = Path.Combine(psettings.ExportDir, baseFileName + "_" + attIndex.ToString("000") + "_" + attName + attExt);
                        File.WriteAllBytes(attFileName, att.ContentBytes);
                    }

                    attIndex++;
                }
            }

            if (contentExport)
            {
                // The raw MIME content is downloaded once, then either written to base.eml in the
                // export directory or copied into a MemoryStream owned by the item.
                using (Stream content = await msgRequest.Content.GetAsync())
                {
                    if (hasExportDir)
                    {
                        String exportFile = Path.Combine(psettings.ExportDir, baseFileName + ".eml");
                        Console.WriteLine("\tExporting content to file " + exportFile + "...");

                        using (FileStream fs = File.Create(exportFile))
                        {
                            content.CopyTo(fs);
                        }
                    }
                    else
                    {
                        Console.WriteLine("\tExporting content to stream ...");

                        mi.InitStream();
                        content.CopyTo(mi.MessageContent);
                    }
                }
            }

            // Only an explicit true enables tagging. Tagging comes after all exports, so an
            // exception earlier leaves the message without a tag, and an existing tag is never
            // overwritten.
            if (psettings.TagEmails != null && psettings.TagEmails == true)
            {
                if (!hasTag)
                {
                    if (String.IsNullOrEmpty(ecmObjectId)) ecmObjectId = Guid.NewGuid().ToString();

                    Console.WriteLine("Setting tag " + psettings.TagPropertyName + " to " + ecmObjectId);

                    LegacyExtendedProperty prop = graphHelper.NewExtendedProperty(psettings.TagPropertyId, psettings.TagPropertyName, ecmObjectId);
                    await graphHelper.SetExtendedProperty(msg, prop, userId);
                }
            }

            // In purge mode the processed message is moved to the user's deleted items.
            if (psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.Purge))
            {
                Console.WriteLine("\tPurging message to deleted items ...");
                await msgRequest.Move.PostAsync(new Microsoft.Graph.Users.Item.Messages.Item.Move.MovePostRequestBody() { DestinationId = "deleteditems" });
            }
        }

        /// <summary>
        /// Walks one folder. The first call resolves startFolder.Name to a MailFolder, while
        /// recursive calls receive parentFolder directly; startFolder is passed down unchanged, so
        /// its EndLevel bounds the whole walk. Returns false after logging when any step throws.
        /// </summary>
        protected async Task<Boolean> ProcessMailFolder(GraphHelper graphHelper, String userId, GraphMailProcessorSettings psettings, GraphMailFolder startFolder, int currentLevel = 0, MailFolder parentFolder = null)
        {
            Console.WriteLine("Processing mail folder for user id " + userId);
            
            // The export directory is created on each folder call, before any file can be written.
            if (!String.IsNullOrEmpty(psettings.ExportDir))
            {
                if (!Directory.Exists(psettings.ExportDir)) Directory.CreateDirectory(psettings.ExportDir);
            }

            LegacyExtendedProperty lep = new LegacyExtendedProperty() { Id = psettings.TagPropertyId, Name = psettings.TagPropertyName };

            // The flags are decoded once per folder and passed to every message; a null
            // HandleFlags turns every option off.
            Boolean purgeMode = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.Purge);
            Boolean reExportMode = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.ReExport);
            Boolean jsonExport = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.Json);
            Boolean xmlExport = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.Xml);
            Boolean contentExport = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.MessageContent);
            Boolean attachmentExport = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.Attachments);
            Boolean tagValueAsFileName = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.TagValueAsFileName);
            Boolean inlineAttachments = psettings.HandleFlags != null && ((MailHandleEnum)psettings.HandleFlags).HasFlag(MailHandleEnum.InlineAttachments);
            Boolean hasExportDir = !String.IsNullOrEmpty(psettings.ExportDir);

            List<String> messageFilter = new List<String>();

            // ReExport drops the tag condition, so already tagged messages are fetched again.
            // Otherwise purge mode filters through lep.AsNotNullFilter and the normal mode through
            // lep.AsNullFilter.
            if (!reExportMode)
            {
                if (purgeMode) messageFilter.Add(lep.AsNotNullFilter());
                else messageFilter.Add(lep.AsNullFilter());
            }

            // MinAge keeps messages received at or before now minus MinAge. Example: MinAge 2 with
            // Hours at 10:00 UTC gives receivedDateTime le 08:00Z. Any other AgeUnit leaves the
            // cutoff at the current time.
            if (psettings.MinAge != null)
            {
                String dvalString = StringUtils.DateToGraph(psettings.GetMinAgeDate());

                messageFilter.Add("receivedDateTime le " + dvalString);
            }

            // MaxAge is the lower bound. With both units in days, MinAge 1 and MaxAge 7 select
            // mail between one and seven days old.
            if (psettings.MaxAge != null)
            {
                String dvalString = StringUtils.DateToGraph(psettings.GetMaxAgeDate());

                messageFilter.Add("receivedDateTime ge " + dvalString);
            }

            if(psettings.FilterHasAttachments != null)
            {
                // The value is written as a lower-case literal, not through Boolean.ToString.
                String val = (bool)psettings.FilterHasAttachments ? "true" : "false";
                messageFilter.Add("hasAttachments eq " + val);
            }

            try
            {
                // The name is a '/'-separated path. The first part is looked up directly under the
                // user's mail folders, and each later part among the child folders of the folder
                // found before it, by display name ignoring case; for example, inbox/Invoices
                // resolves inbox, then Invoices beneath it. These calls block on .Result.
                if (startFolder != null && parentFolder == null) {
                    String[] parts = startFolder.Name.Split('/');

                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (parentFolder == null) parentFolder = graphHelper.GetClient().Users[userId].MailFolders[parts[i]].GetAsync().Result;
                        else
                        {
                            List<MailFolder> allFolders = graphHelper.GetMailFolders(userId, parentFolder).Result;
                            parentFolder = allFolders.FirstOrDefault(f => String.Compare(f.DisplayName, parts[i], true) == 0);
                            if (parentFolder == null) break;
                        }
                    }
                }

                // An unresolved folder aborts this call through the outer catch, which returns
                // false.
                if (parentFolder == null) throw new ArgumentException("Cannot find entry folder " + startFolder.Name);

                MessageCollectionResponse? mailsForProcessing = null;

                // A failed query is only logged: this folder's messages are skipped, but the
                // subfolders below are still walked.
                try {
                    var baseRequest = graphHelper.GetClient().Users[userId].MailFolders[parentFolder.Id].Messages;

                    Console.WriteLine($"Querying messages for folder {parentFolder.DisplayName} (Id:= {parentFolder.Id})");

                    mailsForProcessing = await baseRequest.GetAsync(requestConfiguration =>
                    {
                        if (messageFilter.Count > 0) requestConfiguration.QueryParameters.Filter = StringUtils.BuildGraphFilter(messageFilter);
                        // Each page holds at most 100 messages; further pages come from
                        // OdataNextLink.
                        requestConfiguration.QueryParameters.Top = 100;
                    });
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Error querying messages --> " + ex.ToString());
                }

                if (mailsForProcessing != null && mailsForProcessing.Value != null)
                {
                    while (true)
                    {
                        // Messages are processed one at a time in page order. An exception from
                        // any message ends this folder and its remaining pages through the outer
                        // catch.
                        foreach (Message msg in mailsForProcessing.Value)
                        {
                            await ProcessMailMessage(graphHelper, msg, psettings, userId, tagValueAsFileName, hasExportDir, attachmentExport, xmlExport, jsonExport, contentExport, lep, inlineAttachments);
                        }

                        if (!String.IsNullOrEmpty(mailsForProcessing.OdataNextLink))
                        {
                            // The next link is a complete URL, so WithUrl replaces the request
                            // path and the link itself carries the folder and the filter.
                            mailsForProcessing = await graphHelper.GetClient().Users[userId].Messages.WithUrl(mailsForProcessing.OdataNextLink).GetAsync();
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Recursion stops when currentLevel reaches EndLevel. Example: EndLevel 1
                // processes the start folder at level 0 and each direct child at level 1, and
                // those children go no deeper.
                if (startFolder.EndLevel != null && startFolder.EndLevel > currentLevel)
                {
                    List<MailFolder> subFolderList = graphHelper.GetMailFolders(userId, parentFolder).Result;

                    Console.WriteLine("\tSub-Folder-Count: " + subFolderList.Count);

                    foreach (MailFolder subFolder in subFolderList)
                    {
                        await ProcessMailFolder(graphHelper, userId, psettings, startFolder, currentLevel + 1, subFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error processing mail folder: " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs one user through every profile that Process walks, with the helpers of the
        /// GraphHelperRegistry.
        /// </summary>
        public void ProcessUser(String userId)
        {
            foreach (String configName in GetProfileNames())
            {
                GraphHelper graphHelper;
                User user;

                // A profile without an app configuration, or whose tenant does not know the user,
                // is reported and skipped.
                try
                {
                    graphHelper = GraphHelperRegistry.GetInstance().Query(configName);
                    user = graphHelper.GetClient().Users[userId].GetAsync().Result;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    continue;
                }

                GraphMailProcessorSettings? targetSettings = m_settingList.FirstOrDefault(i => i.IsEmailMatch(user.Mail) && String.Compare(i.ProfileName, configName, true) == 0);

                if (targetSettings != null) ProcessUserFolders(graphHelper, user, targetSettings).Wait();
                else Console.WriteLine("No configuration found for user " + user.Mail);
            }
        }

        /// <summary>
        /// Processes the messages of one folder, without its sub-folders, with the first settings
        /// entry that matches the user's mail.
        /// </summary>
        public void ProcessFolder(User user, MailFolder folder)
        {
            GraphMailProcessorSettings? targetSettings = m_settingList.FirstOrDefault(i => i.IsEmailMatch(user.Mail));
            GraphHelper graphHelper;

            if (targetSettings == null)
            {
                Console.WriteLine("No configuration found for user " + user.Mail);
                return;
            }

            try
            {
                graphHelper = GraphHelperRegistry.GetInstance().Query(targetSettings.ProfileName);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
                return;
            }

            GraphMailFolder startFolder = new GraphMailFolder() { Name = folder.DisplayName, EndLevel = GraphMailFolder.DEFAULT_END_LEVEL_REGULAR_FOLDER };
            ProcessMailFolder(graphHelper, user.Id, targetSettings, startFolder, 0, folder).Wait();
        }
    }
}
