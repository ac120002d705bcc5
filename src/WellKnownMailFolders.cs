namespace Belveza.Azure.Graph
{
    public enum WellKnownMailFolders
    {
        /// <summary>
        /// archive
        /// </summary>
        Archive = 0,
        /// <summary>
        /// clutter
        /// </summary>
        Clutter = 1,
        /// <summary>
        /// conflicts
        /// </summary>
        Conflicts = 2,
        /// <summary>
        /// deleteditems
        /// </summary>
        DeletedItems = 3,
        /// <summary>
        /// drafts
        /// </summary>
        Drafts = 4,
        /// <summary>
        /// inbox
        /// </summary>
        Inbox = 5,
        /// <summary>
        /// junkemail
        /// </summary>
        JunkEmail = 6,
        /// <summary>
        /// localfailures
        /// </summary>
        LocalFailures = 7,
        /// <summary>
        /// msgfolderroot
        /// </summary>
        MsgFolderRoot = 8,
        /// <summary>
        /// outbox
        /// </summary>
        Outbox = 9,
        /// <summary>
        /// recoverableitemsdeletions
        /// </summary>
        RecoverableItemsDeletions = 10,
        /// <summary>
        /// scheduled
        /// </summary>
        Scheduled = 11,
        /// <summary>
        /// searchfolders
        /// </summary>
        SearchFolders = 12,
        /// <summary>
        /// sentitems
        /// </summary>
        SentItems = 13,
        /// <summary>
        /// serverfailures
        /// </summary>
        ServerFailures = 14,
        /// <summary>
        /// syncissues
        /// </summary>
        SyncIssues = 15
    }
}
