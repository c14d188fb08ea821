namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Starts a backup session of a type; a null device_id means the signed-in device.
    /// </summary>
    public class InitiateBackupRequest : RequestParams<InitiateBackupResponse>
    {
        internal override string endPoint
        {
            get { return "backup/initiate"; }
        }

        public string device_id { get; set; }
        public BackupType backup_type { get; set; }

        public InitiateBackupRequest(string deviceId, BackupType backupType)
        {
            device_id = deviceId;
            backup_type = backupType;
        }
    }

    public class InitiateBackupResponse
    {
        public string backup_id { get; set; }
    }
}
