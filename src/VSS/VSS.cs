/*
 * Takes a Volume Shadow Copy snapshot of chosen volumes and redirects file reads into it, so files
 * that fail a normal shared-read open can still be read. startVss runs the VSS requester sequence
 * and records each volume's snapshot device path. getFileStream and getFilePath then rewrite a
 * path onto that device through getVirtualFilePath, and fall back to the live path when that
 * fails. okToCopy and rootDrives are state set by startVss and cleared by stopVss, which also
 * deletes the snapshot set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using Alphaleonis.Win32.Vss;
using MellaTix.Utilities;
using Alphaleonis.Win32;

namespace VSS
{
    public class VSS{
        /// <summary>
        /// One entry per volume that was added to the snapshot set, in rootDirs order. It is empty
        /// until then and cleared by stopVss, after which getVirtualFilePath returns paths
        /// unchanged.
        /// </summary>
        private List<VolumeInformationHolder> rootDrives;
        private IVssImplementation vssImp;
        private IVssBackupComponents vssComps;
        /// <summary>
        /// Set by StartSnapshotSet and used by stopVss to delete the same set.
        /// </summary>
        Guid snapshotSetGuid;
        /// <summary>
        /// Set only after the whole snapshot sequence succeeds; getFileStream reads from the
        /// snapshot only while it is true.
        /// </summary>
        public bool okToCopy = false;

        /// <summary>
        /// Steps follow the order the VSS API requires of a backup requester: initialize, set the
        /// backup state, gather writer metadata, start the set, add volumes, prepare, create the
        /// snapshot, then read its properties. Exceptions from any step other than adding a volume
        /// reach the caller.
        /// </summary>
        public void startVss(List<string> rootDirs)
        {
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Starting vss for: {0}", string.Join(",",rootDirs.ToArray()));
            // Reset before the service check, so an early return leaves an empty list and path
            // lookups fall back to the live path.
            rootDrives = new List<VolumeInformationHolder>();
            if (!canUseVSS())
            {
                return;
            }
            LoggerM.logMessage("Loading vss", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Loading vss");
            vssImp = VssUtils.LoadImplementation();
            LoggerM.logMessage("Loading vss comps", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Loading vss components");
            vssComps = vssImp.CreateVssBackupComponents();
            vssComps.InitializeForBackup(null);
            LoggerM.logMessage("Setting vss backup", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Settings vss backup state");
            // Full backup, with no component selection, no bootable system state and no partial
            // file support.
            vssComps.SetBackupState(false, false, VssBackupType.Full, false);

            //gather writers (needed to make shadow copies)
            LoggerM.logMessage("Waiting for vss", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Waiting for VSS writers");
            // Wait blocks until the asynchronous VSS operation finishes, and the using block
            // disposes its handle afterward.
            using (IVssAsync r = vssComps.GatherWriterMetadata())
            {
                r.Wait();
            }

            //start the snapshot set to aggregate all the volumes we should be snapshotting at once
            LoggerM.logMessage("Starting snapshot set", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Startung snapshot set");
            snapshotSetGuid = vssComps.StartSnapshotSet();
            foreach (string drive in rootDirs)
            {
                LoggerM.logMessage("Adding " + drive + " to snapshot set", LoggerM.LogFile.BACKUP);
                EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Adding {0} to snapshot set", drive);
                // A volume that cannot be added is logged and skipped, so it gets no holder and
                // paths on it are never redirected.
                try
                {
                    Guid volumeGuid = vssComps.AddToSnapshotSet(drive);
                    rootDrives.Add(new VolumeInformationHolder(drive, volumeGuid, ""));
                }
                catch(Exception e)
                {
                    EvveLio.Utilities.LoggerC.logException(EvveLio.Utilities.LogCFile.BACKUP, e);
                }
                
            }

            //tell all the writers to get ready for backup.
            LoggerM.logMessage("Preparing vss writters for backup", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Preparing vss writers for backup");
            using (IVssAsync op = vssComps.PrepareForBackup())
            {
                op.Wait();
            }
            
            LoggerM.logMessage("VSS creating Volume Shadow Copy", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "VSS creating volume shadow copy");
            using (IVssAsync ab = vssComps.DoSnapshotSet())
            {
                ab.Wait();
            }

            // Device paths exist only once DoSnapshotSet has completed, so this lookup has to come
            // last.
            foreach (VolumeInformationHolder holder in rootDrives)
            {
                holder.vssVolumePath = vssComps.GetSnapshotProperties(holder.guid).SnapshotDeviceObject;
            }

            okToCopy = true;
            LoggerM.logMessage("VSS ready to copy", LoggerM.LogFile.BACKUP);
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "VSS ready to copy");
            //Do not forget to call stopVss();
        }

        /// <summary>
        /// If startVss never created components, this only clears okToCopy. Otherwise the set is
        /// deleted with force set to true, and the components are disposed.
        /// </summary>
        public void stopVss()
        {
            okToCopy = false;
            EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "Deleting snapshot set");
            if (vssComps != null)
            {
                try
                {
                    vssComps.DeleteSnapshotSet(snapshotSetGuid, true);
                }
                catch (Exception e)
                {
                    EvveLio.Utilities.LoggerC.logException(EvveLio.Utilities.LogCFile.BACKUP, e);
                }
                finally
                {
                    // Released and forgotten even when the delete fails.
                    vssComps.Dispose();
                    rootDrives.Clear();
                }
            }
        }
        /// <summary>
        /// Returns true if the VSS service is already running or reaches Running within five
        /// seconds. A start failure or a timeout throws, and that is logged and turned into false.
        /// </summary>
        private bool canUseVSS()
        {
            ServiceController sc = null;
            try
            {
                //The volume shadow copy service is called VSS which is a service we can check the status of.
                //Status 4 = running.
                sc = new ServiceController("VSS");
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                return true;
            }
            catch (Exception e)
            {
                EvveLio.Utilities.LoggerC.logException(EvveLio.Utilities.LogCFile.BACKUP, e);
                okToCopy = false;
                return false;
            }
            finally
            {
                if (sc != null)
                {
                    sc.Dispose();
                }
            }
        }
        /// <summary>
        /// Because shouldForceVSS returns true for every path, the normal-open probe is skipped and
        /// the snapshot copy is opened whenever okToCopy is set. A failure there is logged and the
        /// live file is opened instead; if okToCopy is false the live file is opened directly. That
        /// final open can still throw to the caller.
        /// </summary>
        public FileStream getFileStream(string filePath)
        {
            try
            {
                if (shouldForceVSS(filePath) || !VSS.CanOpenFileNormaly(filePath))
                {
                    if (okToCopy)
                    {
                        string virtFilePath = getVirtualFilePath(filePath);
                        // ReadWrite sharing allows other processes to keep the file open for
                        // writing.
                        return Alphaleonis.Win32.Filesystem.File.Open(virtFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
                    }
                }
            }
            catch (Exception)
            {
                LoggerM.logMessage(String.Format("failed to open ({0}) using vss, falling back to normal open method)", filePath), LoggerM.LogFile.FILE_ACCESS_ERRORS);
            }
            return new FileStream(filePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
        }
        private static bool shouldForceVSS(string path)
        {
            //yes or no depending if we should use vss as default or not.
            return true;
        }
        /// <summary>
        /// Tries the live path first, the reverse of getFileStream. Only a path that fails a
        /// shared-read open is mapped into the snapshot, and a path on no snapshotted volume comes
        /// back unchanged.
        /// </summary>
        public string getFilePath(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return "";
            }
            if (CanOpenFileNormaly(filePath) == true)
            {
                return filePath;
            }
            else
            {
                return getVirtualFilePath(filePath);
            }
        }
        /// <summary>
        /// Replaces the volume prefix with the snapshot device path. Example: volume "C:\" trims to
        /// "C:", length 2, so "C:\data\a.txt" becomes the device path plus "\data\a.txt". The first
        /// matching holder in rootDirs order wins.
        /// </summary>
        private string getVirtualFilePath(string filePath)
        {
            if (String.IsNullOrEmpty(filePath) || rootDrives == null)
            {
                LoggerM.logMessage("path or root drives is null, using standard file path for: " + filePath, LoggerM.LogFile.VSS);
                EvveLio.Utilities.LoggerC.logMessage(EvveLio.Utilities.LogCFile.BACKUP, "path or root drives is null, using standard file path for: {0}", filePath);
                return filePath;
            }
            try
            {
                foreach (VolumeInformationHolder holder in rootDrives)
                {
                    // Prefix match ignores case, as Windows paths do, so "c:\" maps under "C:\".
                    if (filePath.StartsWith(holder.volume, StringComparison.OrdinalIgnoreCase))
                    {
                        // Trimming the trailing backslash keeps it at the start of the remainder,
                        // where it separates the remainder from the device path.
                        int length = holder.volume.TrimEnd(new char[] { '\\' }).Length;
                        return holder.vssVolumePath + filePath.Substring(length, filePath.Length - length);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.VSS);
                EvveLio.Utilities.LoggerC.logException(EvveLio.Utilities.LogCFile.BACKUP, e);
            }
            return filePath; //fall back to original filePath
        }

        /// <summary>
        /// Opens the file and closes it at once with read sharing. A missing file, denied access,
        /// or a sharing violation from a process writing to the file all give false, as does a null
        /// or empty path.
        /// </summary>
        public static bool CanOpenFileNormaly(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    using (FileStream stream = new FileStream(filePath, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                    }
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
    }
}
