using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Alphaleonis.Win32.Vss;
using MellaTix.Utilities;

namespace VSS
{
	/// <summary>
	/// This is a starting point for using VSS (Volume Shadow Copy)
	/// It allows us to get a file path even if its being accessed by another process
	/// </summary>
	public class VSSFileAccessor : IFileAccessor
	{
		/// <summary>
		/// Shared by every static entry point and created lazily on first use. Until startVss
		/// succeeds on it, okToCopy is false and reads go to the live file.
		/// </summary>
		private static volatile MyVSS _myVSS;
		/// <summary>
		/// Starts signalled and is null until a start method runs. It is reset while a snapshot is
		/// being started and set again afterwards, so stopSnapshot can wait for a start to finish.
		/// </summary>
		public static ManualResetEvent startingDone;

		public static MyVSS vss
		{
			get
			{
				if (_myVSS == null) {
					Interlocked.CompareExchange (ref _myVSS, new MyVSS (), null);
				}
				return _myVSS;
			}
		}

		/// <summary>
		/// Return an instance to a file stream.
		/// If we do not have permission, try VSS
		/// Return null if everything fails, VSS not supported, etc.
		/// </summary>
		public static Stream getFileStream(string filePath)
		{
			return vss.getFileStream(filePath);
		}

		Stream IFileAccessor.getFileStream(string filePath) { return getFileStream(filePath); }

		public static string getFilePath(string filePath)
		{
			return vss.getFilePath (filePath);
		}

		/// <summary>
		/// Start a VSS snapshot. 
		/// </summary>
		/// <param name='rootDirsToInclude'>
		/// Root directories to include.
		/// </param>
		public static void startSnapshotAsync(List<string> rootDirsToInclude)
		{

			try {
				if (startingDone == null){
					startingDone = new ManualResetEvent (true);
				}

				// The list is handed over as the thread's start parameter and is enumerated later
				// on that thread.
				Thread startVssThread = new Thread (startVSSSnapshot);
				startVssThread.IsBackground = true;
				startVssThread.Name = "startVSnapshotThread";
				startVssThread.Priority = ThreadPriority.BelowNormal;
				// Reset here, not only on the new thread, so a stopSnapshot called right after this
				// returns waits for the start.
				startingDone.Reset ();
				startVssThread.Start (rootDirsToInclude);
			} catch (Exception e) {
				startingDone.Set ();
			}
		}

		public static void startSnapshot(List<string> rootDirsToInclude)
		{
			if (startingDone == null){
				startingDone = new ManualResetEvent (true);
			}

			startVSSSnapshot (rootDirsToInclude);
		}

		private static void startVSSSnapshot(object startParam)
		{
			// Reset before any work so that a concurrent stopSnapshot blocks until this start
			// attempt ends.
			startingDone.Reset ();

			try {

				List<string> rootDirsToInclude = startParam as List<string>;

				// A new instance always starts a snapshot. An existing one restarts only when it
				// has no ready snapshot set.
				if (_myVSS == null) {
					_myVSS = new MyVSS();
					_myVSS.startVss(rootDirsToInclude);
				}

				// Otherwise the code somewhere else would have already started or will start it
				else if(!_myVSS.okToCopy) {
					_myVSS.startVss(rootDirsToInclude);
				}
			} catch (Exception e) {
				// Failures are logged and swallowed. okToCopy then stays false, so reads fall back
				// to the live file.
				LoggerM.logException (e, LoggerM.LogFile.BACKUP);
			}
			// Set even after an exception, otherwise stopSnapshot would wait forever.
			startingDone.Set ();
		}

		public static void stopSnapshotAsync ()
		{
			try {
				Thread thread = new Thread(stopSnapshot);
				// Foreground thread, so the process keeps running until the snapshot set has been
				// deleted.
				thread.IsBackground = false;
				thread.Name = "StopVssThread";
				thread.Priority = ThreadPriority.BelowNormal;
				thread.Start();
			} catch(Exception e) {
				throw;
			}
		}

		public static void stopSnapshot ()
		{
			if (startingDone != null) {
				startingDone.WaitOne ();
			}

			if(_myVSS == null)	
				return;

			_myVSS.stopVss ();
		}
	}

	/// <summary>
	/// Holds one VSS snapshot set over the requested roots and maps live paths to their shadow copy
	/// paths.
	/// </summary>
	public class MyVSS
	{
		private List<VolumeInformationHolder> rootDrives;
	
		private IVssImplementation vssImp;
		private IVssBackupComponents vssComps;
		private Guid snapshotSetGuid;

		/// <summary>
		/// True only after DoSnapshotSet has run and every shadow path is filled in.
		/// </summary>
		public bool okToCopy = false;

		// Start VSS
		public void startVss(List<string> rootDirs)
		{
			// Releases what an earlier start that failed part way left behind.
			stopVss ();
			// Replaced first, so if VSS is unavailable the map is empty and getVirtualFilePath
			// returns "".
			rootDrives = new List<VolumeInformationHolder> ();

			if (!canUseVSS ()) { // Not supported
				return;
			}

			LoggerM.logMessage ("Loading vss", LoggerM.LogFile.BACKUP);
			vssImp = VssUtils.LoadImplementation ();
			LoggerM.logMessage ("Loading vss comps", LoggerM.LogFile.BACKUP);
			vssComps = vssImp.CreateVssBackupComponents ();
			vssComps.InitializeForBackup (null);
			LoggerM.logMessage ("Setting vss backup", LoggerM.LogFile.BACKUP);
			// Full backup, not component mode, no bootable system state, no partial file support.
			vssComps.SetBackupState (false, false, VssBackupType.Full, false);

			LoggerM.logMessage ("Waiting for vss", LoggerM.LogFile.BACKUP);

			// Gather writer metadata
			using (IVssAsync async = vssComps.GatherWriterMetadata()) {
				async.Wait();
			}

			// CREATE SNAPSHOT SET
			LoggerM.logMessage ("Starting snapshot set", LoggerM.LogFile.BACKUP);
			snapshotSetGuid = vssComps.StartSnapshotSet ();
			foreach (string root in rootDirs) {
				LoggerM.logMessage ("Adding " + root + " to snapshot set", LoggerM.LogFile.BACKUP);
				try {
					// Each root should be a volume root such as C:\. A root that VSS rejects is
					// skipped and not mapped.
					Guid guid = vssComps.AddToSnapshotSet (root);
					rootDrives.Add (new VolumeInformationHolder (root, guid, ""));
				} catch (Exception e) {
				}
			}

			LoggerM.logMessage ("Preparing vss writters for backup", LoggerM.LogFile.BACKUP);

			// PREPARE FOR BACKUP
			using (IVssAsync async = vssComps.PrepareForBackup()) {
				async.Wait();
			}

			LoggerM.logMessage ("VSS creating Volume Shadow Copy", LoggerM.LogFile.BACKUP);
			// CREATE THE SHADOW COPY
			using (IVssAsync async = vssComps.DoSnapshotSet()) {
				async.Wait();
			}

		
			// Now that everything is ready set up all the Shadow Paths
			// THIS SHOULD BE DONE JUST BEFORE THE BACKUP STARTS
			foreach (VolumeInformationHolder root in rootDrives) {
				// The device path is only available after DoSnapshotSet has completed.
				root.vssVolumePath = vssComps.GetSnapshotProperties(root.guid).SnapshotDeviceObject;
			}

			this.okToCopy = true;
			LoggerM.logMessage ("VSS ready to copy", LoggerM.LogFile.BACKUP);
		}


		public void stopVss()
		{
			// Clean up
			okToCopy = false;

			if (vssComps != null) {
				try{
					// Deletion is forced. Any failure is ignored; the components are disposed and
					// rootDrives cleared either way.
					vssComps.DeleteSnapshotSet (snapshotSetGuid, true);
				}catch(Exception e){
				}finally{
			    	vssComps.Dispose();
					vssComps = null;
					rootDrives.Clear();
				}
			}
		}


		private bool canUseVSS()
		{
			ServiceController serviceController = null;
			try {
				serviceController = new ServiceController ("VSS");

				if (serviceController.Status == ServiceControllerStatus.Running) {
					return true;
				}

				// If the service is stopped, an attempt is made to start it and wait up to 5
				// seconds. Any failure, including a timeout, means VSS is treated as unavailable.
				var timeout = new TimeSpan (0, 0, 5);
				serviceController.Start ();
				serviceController.WaitForStatus (ServiceControllerStatus.Running, timeout);


				return true;
			} catch (Exception e) {
				okToCopy = false;
				return false;
			} finally {
				if (serviceController != null)
					serviceController.Dispose ();
			}
		}

		/// <summary>
		/// Returns a filestream of the shadow file.
		/// If VSS not supported or some other problem return null 
		/// </summary>
		public FileStream getFileStream(string filePath)
		{	
			string virtualFilePath = getVirtualFilePath (filePath);
			// If we don't have to force VSS and can open a normal stream go for that, as when no
			// snapshotted root covers the file.
			if ((shouldForceVSS (filePath) == false && CanOpenFileNormaly (filePath)) || !okToCopy || virtualFilePath == "") {
				return new FileStream (filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}

			return Alphaleonis.Win32.Filesystem.File.Open(virtualFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

		}


		/// <summary>
		/// Some files should be opened using VSS even if we can open it normally
		/// </summary>
		static bool shouldForceVSS (string path)
		{
			return true;
		}


		public string getFilePath(string filePath)
		{
			if (String.IsNullOrEmpty (filePath))
				return "";

			// A file that fails this probe is mapped into the shadow copy. The result is "" when
			// no snapshotted root covers it.
			if (CanOpenFileNormaly (filePath)) {
				return filePath;
			}

			// We couldn't open the file normaly so it must be locked.
			// Try VSS
			return getVirtualFilePath(filePath);	
		}

		private string getVirtualFilePath(string filePath)
		{
			if (String.IsNullOrEmpty (filePath) || this.rootDrives == null) {
				return "";
			}

			string path;
			try {
				foreach (var root in rootDrives) {
					if (filePath.StartsWith (root.volume, StringComparison.OrdinalIgnoreCase)) {
						// Prefix matching ignores case, as Windows paths do. Example: with
						// volume "C:\" and vssVolumePath
						// "\\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy20", "C:\Windows\a.log"
						// becomes "...ShadowCopy20\Windows\a.log". Trimming the volume keeps the
						// leading backslash on the remainder.
						path = filePath.Substring ((root.volume.TrimEnd (new char[]{ '\\' })).Length, filePath.Length - (root.volume.TrimEnd (new char[]{ '\\' })).Length);
						return root.vssVolumePath + path;
					}
				}
			} catch (Exception e) {
				return "";
			}


			return "";
		}

		// Example: MFT file, Hiberfil.sys file and pagefile.sys file
		// Windows locks certain files. We need to copy these files manually  
		public static bool CanOpenFileNormaly (string filePath)
		{
			if (String.IsNullOrEmpty (filePath)) {
				return false;
			}
	
				try
				{
					// FileShare.Read makes this fail whenever another handle has the file open for
					// writing, so such files count as not openable.
					using (FileStream fs = new FileStream (filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					}
					return true;
				} catch (Exception e) {
				}
					return false;
		}
	}

	internal class VolumeInformationHolder
	{
		public string volume { get; set; } // C:\
		// The snapshot id of this volume
		public Guid guid { get; set; }
		/// A litle confusing what this means, but when we 
		/// We will have a virtual path like this
		/// \\?\globalroot\Device\HarddiskVolumeShadowCopy20\WINDOWS\Logs\DPX
		/// that corrisponds to the drives in volume, this field
		/// should only be C:\ not C:\WINDOWS\Logs
		public string vssVolumePath { get; set; }

		/// <summary>
		/// vssVirtualVolume is passed as "" here and filled in by startVss once the snapshot set
		/// exists.
		/// </summary>
		public VolumeInformationHolder(string volume, Guid guid, string vssVirtualVolume)
		{
			this.volume = volume;
			this.guid = guid;
			this.vssVolumePath = vssVirtualVolume;
		}
	}

	class VSSConf
	{
		// Some files should be processed using VSS: MFT file, Hiberfil.sys file and pagefile.sys file
		private static List<String> _alwaysUseVssExtensions = new List<String>() { "PST" };

		public static List<string> AlwaysUseVSSForExtensions{
			get{ return _alwaysUseVssExtensions; }
		}
	}
}
