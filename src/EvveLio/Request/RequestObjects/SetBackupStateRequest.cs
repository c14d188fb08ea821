/*
 * Sends a backup session's state to backup/state, keyed by backup_id: its status, a percent, a
 * free comment, and four counts of added and changed files and folders.
 */
namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Reports the status, progress and counts of a backup session.
    /// </summary>
    public class SetBackupStateRequest : RequestParams<SetBackupStateResponse>
    {
        internal override string endPoint
        {
            get { return "backup/state"; }
        }

        public string backup_id { get; set; }
        public BackupStatus status { get; set; }
        /// <summary>
        /// Sent as given; nothing here keeps it within 0 to 100.
        /// </summary>
        public int percent { get; set; }
        public string comment { get; set; }
        public long added_files { get; set; }
        public long added_folders { get; set; }
        public long changed_files { get; set; }
        public long changed_folders { get; set; }

        /// <summary>
        /// The four long counts come last, in the order addedFiles, addedFolders, changedFiles,
        /// changedFolders; a swap compiles unnoticed.
        /// </summary>
        public SetBackupStateRequest(string backupId, BackupStatus status, int percent, string comment,
                                     long addedFiles, long addedFolders, long changedFiles, long changedFolders)
        {
            backup_id = backupId;
            this.status = status;
            this.percent = percent;
            this.comment = comment;
            added_files = addedFiles;
            added_folders = addedFolders;
            changed_files = changedFiles;
            changed_folders = changedFolders;
        }
    }

    // an unknown backup comes back as an error; a success carries nothing
    public class SetBackupStateResponse
    {
    }
}
