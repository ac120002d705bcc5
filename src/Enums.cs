/*
 * Defines shared enumerations and one callback interface used by the mail, permission and app
 * code. MailHandleEnum is a flags set: each single option from Export to CreateBatchFolders is a
 * distinct power of two from 1 to 512, so options combine with a bitwise or, and Default is 0,
 * meaning none. Metadata equals 12, the union of Json and Xml, so a HasFlag test for Metadata is
 * true only when both are set. Members without explicit values take 0, 1, 2 and so on in
 * declaration order, so inserting or reordering them changes their numeric values.
 * IGraphMailProcessorHandler has one method that receives one GraphMailItem.
 */
namespace Belveza.Azure.Graph
{

    /// <summary>
    /// MS Graph age unit
    /// </summary>
    public enum AgeUnit
    {
        /// <summary>
        /// los segundos
        /// </summary>
        Seconds,
        /// <summary>
        /// los minutos
        /// </summary>
        Minutes,
        /// <summary>
        /// los horas
        /// </summary>
        Hours,
        /// <summary>
        /// los días
        /// </summary>
        Days,
    }

    /// <summary>
    /// Conflict behavior: fail, rename or replace
    /// </summary>
    public enum ConflictBehavior { Fail, Rename, Replace };

    /// <summary>
    /// Handler for processed mail items
    /// </summary>
    public interface IGraphMailProcessorHandler
    {
        /// <summary>
        /// Handles a mail item
        /// </summary>
        /// <param name="mi"></param>
        void HandleItem(GraphMailItem mi);
    }

    /// <summary>
    /// The available options that can be specified when handling items using the GraphMailProcessor.Process method
    /// </summary>
    [System.Flags]
    public enum MailHandleEnum
    {
        /// <summary>
        /// Its the default
        /// </summary>
        /// <remarks>Nur nachrichten metadata liefern</remarks>
        Default = 0,
        /// <summary>
        /// Save save the message as .msg file
        /// </summary>
        /// <remarks>Emails als EML exportieren</remarks>
        Export = 1,
        /// <summary>
        /// Save message body only (.htm)
        /// </summary>
        /// <remarks>Nachrichteninhalt ausgeben</remarks>
        MessageContent = 2,
        /// <summary>
        /// Save message metadata as json
        /// </summary>
        /// <remarks>Nachrichteninhalt als Json ausgeben</remarks>
        Json = 4,
        /// <summary>
        /// Save message metadata as XML
        /// </summary>
        /// <remarks>Nachrichteninhalt als Xml ausgeben</remarks>
        Xml = 8,

        /// <summary>
        /// Export attachment content
        /// </summary>
        /// <remarks>Anhänge extrahieren</remarks>
        Attachments = 16,
        /// <summary>
        /// ReExportes an MSG file, so that its assigned to the item, that was exported first.
        /// </summary>
        /// <remarks>Die json/xml/export Dateien werden wiederholt geschrieben, selbst wenn diese bereits existieren.</remarks>
        ReExport = 32,

        /// <summary>
        /// Purges items to deleted objects.
        /// </summary>
        /// <remarks>Die Nachricht wird nach der verarbeitung aus dem mailordner entfernt. (Dazu die Message Bearbeiten rechte erforderlich)</remarks>
        Purge = 64,

        /// <summary>
        /// If a mapping tag was specified, this switch causes the processor to use the tag value as file name. This is only an option, if the processor is restricted to process single messages
        /// </summary>
        /// <remarks>Die Mail Tags Value Eigenschaft wird als zweitname fuer exportierte mails verwendet</remarks>
        TagValueAsFileName = 128,

        /// <summary>
        /// Export inline attachments under the same file name, the message gets ( only aktive if attachments switch is set)
        /// </summary>
        /// <remarks>Die Attachments auch dann schreiben, wenn diese inline verwendet werden.</remarks>
        InlineAttachments = 256,

        /// <summary>
        /// Create folder per item and place exported items there
        /// </summary>
        CreateBatchFolders = 512,

        /// <summary>
        /// Export metadata
        /// </summary>
        Metadata = Json | Xml,
    }

    /// <summary>
    /// Well known mail folders; Graph names each by its member name in lower case, for example
    /// deleteditems or msgfolderroot.
    /// </summary>
    public enum WellKnownMailFolders
    {
        /// <summary>
        /// Archieve
        /// </summary>
        Archive,
        /// <summary>
        /// Clutter
        /// </summary>
        Clutter,
        /// <summary>
        /// Conflicts
        /// </summary>
        Conflicts,
        /// <summary>
        /// Deleted Items
        /// </summary>
        DeletedItems,
        /// <summary>
        /// Drafts
        /// </summary>
        Drafts,
        /// <summary>
        /// Inbox
        /// </summary>
        Inbox,
        /// <summary>
        /// Junk Email
        /// </summary>
        JunkEmail,
        /// <summary>
        /// Local Failures
        /// </summary>
        LocalFailures,
        /// <summary>
        /// MsgFolderRoot
        /// </summary>
        MsgFolderRoot,
        /// <summary>
        /// Outbox
        /// </summary>
        Outbox,
        /// <summary>
        /// RecoverableItemsDeletions
        /// </summary>
        RecoverableItemsDeletions,
        /// <summary>
        /// Scheduled
        /// </summary>
        Scheduled,
        /// <summary>
        /// Search Folders
        /// </summary>
        SearchFolders,
        /// <summary>
        /// Sent Items
        /// </summary>
        SentItems,
        /// <summary>
        /// Server Failures
        /// </summary>
        ServerFailures,
        /// <summary>
        /// Sync Issues
        /// </summary>
        SyncIssues,
    }

    /// <summary>
    /// Extended property type. The string type seens to be the only in use.
    /// </summary>
    public enum ExtendedPropertyType
    {
        /// <summary>
        /// The only member, value 0; LegacyExtendedProperty.GetGraphId writes this member's name
        /// into the property id, so renaming it changes every id and filter built there.
        /// </summary>
        String,
    }

    /// <summary>
    /// Actors that can require permissions to access Graph data
    /// </summary>
    public enum GraphPermissionType
    {
        /// <summary>
        /// Delegated (scope): When a client app uses the delegated permission type, it must make API calls on behalf of a signed-in user.
        /// </summary>
        Delegated,
        /// <summary>
        /// Application (role): When a client app uses the application permission type, it can make API calls without a signed-in user.
        /// </summary>
        Application,
        /// <summary>
        /// Resource specific (application policy): When a client app uses the resource specific permission, it can make API calls with either applicaiton or delegated context.
        /// </summary>
        ResourceSpecific,
    }

    /// <summary>
    /// Platform types for redirect uris
    /// </summary>
    public enum GraphAzureRedirectUriType
    {
        /// <summary>
        /// Values are implicit, Web 0 through Desktop 4 in this order, so moving a member changes
        /// the number of every member below it.
        /// </summary>
        Web,
        SPA,
        Android,
        IOS,
        Desktop,
    }

}
