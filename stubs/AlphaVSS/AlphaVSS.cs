// Stands in for AlphaVSS (namespace Alphaleonis.Win32.Vss), the .NET wrapper of the Windows Volume
// Shadow Copy Service, which no package registry serves. It holds only the members MyVSS
// (src/VSS/VSSFileAccessor.cs) calls. VSS is a Windows service and is not rebuilt here:
// LoadImplementation throws. MyVSS only gets there when the VSS service runs, which it never does
// under Mono (ServiceController throws), so every read goes to the live file.
using System;

namespace Alphaleonis.Win32.Vss
{
    public enum VssBackupType
    {
        Full
    }

    public static class VssUtils
    {
        public static IVssImplementation LoadImplementation()
        {
            throw new PlatformNotSupportedException("Volume Shadow Copy is a Windows service and is not available here.");
        }
    }

    public interface IVssImplementation
    {
        IVssBackupComponents CreateVssBackupComponents();
    }

    public interface IVssBackupComponents : IDisposable
    {
        void InitializeForBackup(string xml);
        void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport);
        IVssAsync GatherWriterMetadata();
        Guid StartSnapshotSet();
        Guid AddToSnapshotSet(string volumeName);
        IVssAsync PrepareForBackup();
        IVssAsync DoSnapshotSet();
        VssSnapshotProperties GetSnapshotProperties(Guid snapshotId);
        void DeleteSnapshotSet(Guid snapshotSetId, bool forceDelete);
    }

    public interface IVssAsync : IDisposable
    {
        void Wait();
    }

    public class VssSnapshotProperties
    {
        // The shadow copy's device path, e.g. \\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy20
        public string SnapshotDeviceObject { get; set; }
    }
}
