using System;
using System.Collections.Generic;
using System.IO;
using EvveLio.Request;
using EvveLio.DataTransfer;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using EvveLio.Utilities;
using Duplicati.Library.SharpRSync.Streaming;
using System.Collections;
using EvveLio.Request.RequestObjects;
using MPCBClient.Utilities;
using EvveLio.Request.Core;
using VSS;
using System.ComponentModel;
using System.Net;
using Amazon.S3.Model;
using Amazon.S3;
using MellaTix.Utilities;
using System.Threading;

namespace EvveLio
{
    public class Client
    {
        public string accessToken { get; set; }
        /// <summary>
        /// Named event, created signalled and auto-reset. Because it has a name, other processes
        /// on the machine that open the same name share it. It lets one reader at a time into the
        /// token secret getter and is set again in the getter's finally block.
        /// </summary>
        static EventWaitHandle _tokenWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, "evvelio.tokensecretgen.waithandle");
        private const string EncryptionKey = "TOKEN_ENCRYPTION_KEY";
        string _tokenSecret = null; //holds the token due to the massive amount of time it was taking to read from the file every time.
        public string tokenSecret
        {
            get
            {
                // Blocks until the event is signalled. The finally block below signals it again on
                // every exit path, including early returns and exceptions.
                _tokenWaitHandle.WaitOne();
                try
                {
                    string retval = "";

                    // Once a non-empty secret is cached it is returned without touching the disk.
                    // Only a null or empty cache causes the files to be read again.
                    if (!string.IsNullOrEmpty(_tokenSecret))
                    {                        
                        return _tokenSecret;
                    }

                    LoggerM.logMessage("reading token value", LoggerM.LogFile.AUTH);
                    
                    // Both token files live in a Config folder next to the executing assembly, not
                    // in the working directory.
                    string tokpath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),"Config");
                    string tsfilepath = Path.Combine(tokpath, "api.ts"); //legacy using insecure base64
                    string tsfilepath2 = Path.Combine(tokpath, "api.ts2"); //updated with 3DES
                    
                    bool migrate = false;
                    
                    // The legacy file takes precedence. The newer file is only read when the
                    // legacy one is absent, because of the else below.
                    if (File.Exists(tsfilepath))
                    {
                        LoggerM.logMessage("found tsfile", LoggerM.LogFile.AUTH);
                        //is base64
                        try
                        {
                            using (StreamReader sr = new StreamReader(tsfilepath))
                            {
                                retval = StringProtect.unprotect(sr.ReadToEnd(), "tsec");
                                // A legacy value shorter than 10 characters is discarded as
                                // unusable. That leaves retval empty, so a fresh secret is
                                // generated below. A value of 10 characters or more is kept and
                                // rewritten in the newer format.
                                if (retval.Length >= 10)
                                {
                                    LoggerM.logMessage("tsfile requires migration", LoggerM.LogFile.AUTH);
                                    migrate = true;
                                }
                                else
                                {
                                    retval = "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed legacy read leaves retval empty, which also leads to a new
                            // secret being generated.
                            LoggerM.logException(ex, LoggerM.LogFile.AUTH);
                            //be quiet
                        }
                        
                    }
                    else
                    try
                    {
                        // Reached only when the legacy file does not exist.
                        if (File.Exists(tsfilepath2))
                        {
                            LoggerM.logMessage("found ts2file", LoggerM.LogFile.AUTH);                            
                            using (StreamReader sr = new StreamReader(tsfilepath2))
                            {
                                retval = Encryption.DecryptStringTDES(sr.ReadToEnd(), EncryptionKey);
                                LoggerM.logMessage("ts2 len = " + retval.Length, LoggerM.LogFile.AUTH);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed decrypt of the newer file leaves retval empty, so a new secret
                        // replaces the old one.
                        LoggerM.logException(ex, LoggerM.LogFile.AUTH);
                        //forget your token
                    }
                    
                    // Entered when nothing usable was read, or when a legacy value must be moved
                    // to the newer file.
                    if ((string.IsNullOrEmpty(retval))||(migrate))
                    {
                        bool _generate = false;
                        //not deleting the old token file causes problems in the case of a corrupt token file so its from there into the ether
                        if (string.IsNullOrEmpty(retval))
                        {
                            LoggerM.logMessage("generating ts and writing tsfile", LoggerM.LogFile.AUTH);
                            _generate = true;
                            // A new secret is the MD5 of a fresh GUID's text, so every generation
                            // yields a different value.
                            retval = Hash.MD5(Guid.NewGuid().ToString());
                        }

                        if ((_generate)||(migrate))
                        {
                            // The new file is written before the legacy file is deleted. If the
                            // write throws, the legacy file is left in place for the next attempt.
                            try
                            {
                                if (!Directory.Exists(tokpath))
                                {
                                    LoggerM.logMessage("creating tsdir", LoggerM.LogFile.AUTH);
                                    Directory.CreateDirectory(tokpath);
                                }
                                File.WriteAllText(tsfilepath2, Encryption.EncryptStringTDES(retval, EncryptionKey));

                                // Deleting the legacy file makes later reads go to the newer file,
                                // since the legacy file would otherwise always be checked first.
                                if (File.Exists(tsfilepath))
                                {
                                    LoggerM.logMessage("removing tsfile", LoggerM.LogFile.AUTH);
                                    File.Delete(tsfilepath);
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggerM.logException(ex, LoggerM.LogFile.AUTH);
                                // This rethrow is caught by the outer handler, so _tokenSecret
                                // stays unset and the next read tries again.
                                throw;
                            }
                        }
                    }

                    // The cache is set only when no exception escaped the steps above.
                    _tokenSecret = retval;

                }
                catch (Exception)
                {
                }
                finally {
                    // Always re-signal, so callers waiting on the event are never left blocked
                    // after a failure.
                    _tokenWaitHandle.Set();
                }

                // Null when no value has ever been cached successfully, for example when the first
                // write of a new secret failed.
                return _tokenSecret;
            }
        }

        public string username { get; set; }

        public string appNameKey { get; set; }
        public long userId { get; set; }

        DataTransfer.Downloader asyncDownloader;
        public event System.Net.DownloadProgressChangedEventHandler progressChanged;
        public event System.ComponentModel.AsyncCompletedEventHandler downloadComplete;
        #region properties

        /// <summary>
        /// Default upload thread count is twice the logical processor count. For example, 4
        /// processors gives 8 threads.
        /// </summary>
        int _uploadThreadCount = Environment.ProcessorCount * 2;  //default threading
        S3StorageClass _storageClass = S3StorageClass.ReducedRedundancy;//the default at time of release

        IFileAccessor fileAccessor;
        public string workingDirectory {
            get
            {
                return FileManager.getWorkingDir();
            }
            set
            {
                // A path that does not exist is ignored silently, and the previous working
                // directory stays in effect.
                if (!Directory.Exists(value)) return;
                
                FileManager.setWorkingDir(value);
            }
        }
        string _deviceId = null;

        

        string _rootResourceId = null;
        /// <summary>
        /// Gets the root resource id. If none is privided to the constructor it will fetch it from the API 
        /// </summary>
        public string rootResourceId {
            get {
                // Fetched lazily, only when userId is positive and a deviceId is set. Any failure
                // is swallowed, so callers may get null or empty back and should check.
                if (string.IsNullOrEmpty(_rootResourceId))
                {
                    try
                    {
                        if ((userId > 0) && (!string.IsNullOrEmpty(deviceId)))
                        {
                            createRootResource();
                        }
                    }
                    catch { }//pff
                }
                return _rootResourceId;
            }
            set {
                _rootResourceId = value;
            }
        }
        EvveLio.Request.RequestObjects.DataSet _dataset;
        public EvveLio.Request.RequestObjects.DataSet dataset
        {
            get { return _dataset; }
        }
        #endregion

        #region Constructor & Dispose

        /// <summary>
        /// The chained constructor runs first and sets the dataset to backup and builds a file
        /// accessor for it. This body then replaces both with the given dataset. Like the overload
        /// it chains to, it defaults to "https".
        /// </summary>
        public Client(string clientToken, string appNameKey, string workingDirectory, EvveLio.Request.RequestObjects.DataSet dataset, bool useRRS, string rootResourceId = "", string protocol = "https"):this(clientToken,appNameKey,workingDirectory,useRRS,protocol)
        {
            _rootResourceId = rootResourceId;
            _dataset = dataset;
            fileAccessor = FileAccessorFactory.getFileAccessor(_dataset);

        }
        /// <summary>
        /// in this one storage class is passed as a bool if false then its S3StorageClass.Standard
        /// </summary>
        /// <param name="clientToken"></param>
        /// <param name="appNameKey"></param>
        /// <param name="workingDirectory"></param>
        /// <param name="useRRS"></param>
        /// <param name="protocol"></param>
        public Client(string clientToken, string appNameKey, string workingDirectory, bool useRRS, string protocol = "https"):this(workingDirectory, (useRRS ?  S3StorageClass.ReducedRedundancy : S3StorageClass.Standard), appNameKey, protocol)
        {
            accessToken = clientToken;
        }
        /// <summary>
        /// AppKey and Protocol are written to static RequestConfig. They therefore apply
        /// process-wide, and the last constructed Client decides them for every instance.
        /// </summary>
        public Client(string workingDirectory, S3StorageClass storageClass, string appNameKey, string protocol="https")
        {
            _storageClass = storageClass;
            this.appNameKey = appNameKey;
            EvveLio.Request.RequestConfig.AppKey = appNameKey;
            _dataset = EvveLio.Request.RequestObjects.DataSet.backup;
            fileAccessor = FileAccessorFactory.getFileAccessor(_dataset);
            // Assigned through the property, so a directory that does not exist leaves the shared
            // working directory unchanged.
            this.workingDirectory = workingDirectory;
            RequestConfig.Protocol = protocol;
            this.asyncDownloader = new Downloader();
            // The downloader's events are re-raised by this Client through the handlers at the
            // bottom of the class.
            this.asyncDownloader.downloadComplete += new AsyncCompletedEventHandler(asyncDownloader_downloadComplete);
            this.asyncDownloader.progressChanged += new DownloadProgressChangedEventHandler(asyncDownloader_progressChanged);
        }

        public void Dispose() 
        {
        }
        #endregion

        #region GridPing


        public UploadCredentialsResponse getS3UploadCredentials()
        {
            UploadCredentialsRequest r = new UploadCredentialsRequest();
            return r.execute(accessToken,tokenSecret,userId).result;
        }
        /// <summary>
        /// perform a GridPing
        /// </summary>
        /// <returns></returns>
        public GridPingResponse pingGrid()
        {
            GridPingRequest r = new GridPingRequest();
            return r.execute(accessToken, tokenSecret, userId).result;
        }
        #endregion

        #region Backup Api
        /// <summary>
        /// Gets a full sync backup currentBackupId
        /// </summary>
        /// <returns></returns>
        public InitiateBackupResponse InititateBackup(BackupType backupType)
        {
            InitiateBackupRequest ibr = new InitiateBackupRequest(null, backupType);
            return ibr.execute(accessToken, tokenSecret, userId).result;
        }
        
        ///
        /// <summary>
        /// Performs SetBackupState call
        /// </summary>
        /// <param name="currentBackupId"></param>
        /// <param name="backupStatus"></param>
        /// <returns></returns>
        public SetBackupStateResponse setBackupState(string currentBackupId, BackupStatus backupStatus , int percent, string comment, long addedFiles, long changedFiles, long addedFolders, long changedFolders)
        {
            SetBackupStateRequest r = new SetBackupStateRequest(currentBackupId, backupStatus,percent,comment,addedFiles,addedFolders,changedFiles,changedFolders);
            return r.execute(accessToken, tokenSecret, userId).result;
        }

        /// <summary>
        /// create the root resource for this device and store it for subsiquent calls
        /// </summary>
        internal void createRootResource()
        {
            // Does nothing without an access token or when a root is already known. Any failure
            // leaves _rootResourceId empty, so a later read of rootResourceId tries again.
            if (!string.IsNullOrEmpty(accessToken) && string.IsNullOrEmpty(_rootResourceId))
            {
                try
                {
                    RootResourcesRequest r = new RootResourcesRequest();
                    Response<RootResourcesResponse> resp = r.execute(accessToken, tokenSecret, userId);
                    // The sync dataset maps to the sync root. Backup and any other dataset map to
                    // the device root.
                    switch (_dataset)
                    {
                        case DataSet.backup:
                            _rootResourceId = resp.result.device_root;
                            break;
                        case DataSet.sync:
                            _rootResourceId = resp.result.sync_root;
                            break;
                        default:
                            _rootResourceId = resp.result.device_root;
                            break;
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        #endregion

        #region File Api

        /// <summary>
        /// Create folders on the server
        /// </summary>
        /// <param name="folders"></param>
        /// <param name="backupId"></param>
        /// <returns></returns>
        public FolderCreateResponse createFolders(List<FolderCreateRequestItem> folders, string backupId)
        {
            FolderCreateRequest req = new FolderCreateRequest(_dataset,folders, backupId);
            return req.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// Check to see if ime datakeys are present on the server and return the signed upload if not
        /// </summary>
        /// <param name="keysToCheck"></param>
        /// <returns></returns>
        public FileDatacheckResponse fileDataCheck(List<string> keysToCheck)
        {
            FileDatacheckRequest req = new FileDatacheckRequest(keysToCheck);
            return req.execute(accessToken, tokenSecret, userId).result; 
        }
        /// <summary>
        /// register several uploads against the api
        /// </summary>
        /// <param name="uploads"></param>
        /// <returns></returns>
        public UploadCompleteGoogleResponse completeUploads(List<UploadCompleteGoogleRequestItem> uploads)
        {
            UploadCompleteGoogleRequest req = new UploadCompleteGoogleRequest(uploads);
            return req.execute(accessToken, tokenSecret, userId).result;
        }

        /// <summary>
        /// commit a file store operation to the api
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public FileStoreResponse commitFileStore(List<FileStoreItem> files)
        {
            FileStoreRequest req = new FileStoreRequest(files,dataset);
            return req.execute(accessToken, tokenSecret, userId).result;
        }

        public FileStoreVersionResponse storeFileVersion(List<EvveLio.Request.RequestObjects.FileStoreVersionRequestItem> files)
        {
            FileStoreVersionRequest req = new FileStoreVersionRequest(files, dataset);
            return req.execute(accessToken, tokenSecret, userId).result;
        }


        /// <summary>
        /// a new api method to request a file version store wtih validation on the server
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public FileQueueVersionResponse queueFileVersion(List<FileQueueVersionRequestItem> files)
        {
            FileQueueVersionRequest req = new FileQueueVersionRequest(files, dataset);
            return req.execute(accessToken, tokenSecret, userId).result;
        }

        /// <summary>
        /// test to see if the file check has succeeded
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public EvveLio.Request.RequestObjects.File.FileValidateVersionResponse validateQueuedVersion(List<EvveLio.Request.RequestObjects.File.FileValidateVersionRequestItem> files)
        {
            // Validation retries indefinitely on web exceptions, so this call may not return while
            // the network is unavailable.
            var req = new EvveLio.Request.RequestObjects.File.FileValidateVersionRequest(){files=files,infiniteRetryOnWebException=true};
            return req.execute(accessToken, tokenSecret, userId).result;
        }
        
        /// <summary>
        /// method for uploading a file and storing it redirects through to UploadFile cos it makes more sense to do that.
        /// </summary>
        /// <param name="filePath">Full path to the file</param>
        /// <param name="parentResourceId">Resource Id of the folder in which to save the file</param>
        /// <param name="sigHash">MD5 hash of the file signature</param>
        /// <param name="checksum">MD5 hash of the file</param>
        /// <param name="size">File size in bytes</param>
        /// <returns></returns>
        public FileStoreResponseItem uploadFile(string filePath, string parentResourceId, string sigHash, string checksum, long size)
        {
            // Forwards the current deviceId property as the device id.
            return UploadFile(filePath, parentResourceId, deviceId, sigHash, checksum, size);
        }

        /// <summary>
        /// Upload a file as a version to an existing resource. A version is falsey because the whole file is uploaded as if its a new resource
        /// and then stored on the server as a version of an existing file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="resourceId"></param>
        /// <param name="checksum"></param>
        /// <param name="sigHash"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public FileStoreVersionResponseItem uploadFileVersion(string filePath, string resourceId, string checksum, string sigHash, long size)
        {
            // The local file must exist before any API call is made. Otherwise
            // FileNotFoundException is thrown.
            if (!File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException();
            }
            
            List<string> keysToExist = new List<string>();
            // A data key is the file checksum and the signature hash joined by a dot. For example,
            // checksum "ab12" and sigHash "cd34" give "ab12.cd34".
            keysToExist.Add(checksum + "." + sigHash);
            FileDatacheckRequest dataCheck = new FileDatacheckRequest(keysToExist);
            Response<FileDatacheckResponse> dataCheckResponse = dataCheck.execute(accessToken, tokenSecret, userId);
            // Only one key was checked, so the single result is at index 0.
            GoogleSignedUpload signedUpload = dataCheckResponse.result.check_results[0].signed;
            // "unknown" is sent as the bucket when the server already holds the data and nothing
            // was uploaded.
            string bucket = "unknown";

            if (dataCheckResponse.result.check_results[0].found == false)
            {
                // FileShare.ReadWrite lets the file be read while other processes still have it
                // open for writing.
                using (Stream input = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    GoogleUploader.upload(input, signedUpload, input.Length, checksum, null,null);//path as default
                }
                bucket = signedUpload.bucket;
            }

            List<FileStoreVersionRequestItem> fileList = new List<FileStoreVersionRequestItem>();
            // Non-delta version: the delta and old-hash fields are null and only the new size,
            // checksum and sigHash describe the data.
            fileList.Add(new FileStoreVersionRequestItem("a1", resourceId, false, null, null, null, null, size, checksum, sigHash, null,bucket));
            FileStoreVersionRequest fstr = new FileStoreVersionRequest(fileList, _dataset);
            return fstr.execute(accessToken, tokenSecret, userId).result.files[0];
        }
        
        /// <summary>
        /// Uploads a file to Google Blobstore. Creates the resource record on the API is the datakey is not already present. 
        /// if it is present on the server then it creates a new resource as a link to that datakey.
        /// </summary>
        /// <param name="filePath">Full path to the file</param>
        /// <param name="parentResourceId">Resource Id of the folder in which to save the file</param>
        /// <param name="deviceId">Device id of the current device</param>
        /// <param name="sigHash">MD5 hash of the file signature</param>
        /// <param name="checksum">MD5 hash of the file</param>
        /// <param name="size">File size in bytes</param>
        /// <returns></returns>
        internal FileStoreResponseItem UploadFile(string filePath, string parentResourceId, string deviceId, string sigHash, string checksum, long size)
        {
            if (!File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException();
            }
            string fileName = Path.GetFileName(filePath);

            List<string> keysToExist = new List<string>();
            keysToExist.Add(checksum + "." + sigHash);
            FileDatacheckRequest dataCheck = new FileDatacheckRequest(keysToExist);
            Response<FileDatacheckResponse> dataCheckResponse = dataCheck.execute(accessToken, tokenSecret, userId);
            GoogleSignedUpload signedUpload = dataCheckResponse.result.check_results[0].signed;

            // Data is uploaded and registered only when the server reports the key as not found.
            // Otherwise the new resource just links to the existing data.
            if (dataCheckResponse.result.check_results[0].found == false)
            {
                using (Stream input = File.OpenRead(filePath))
                {
                    GoogleUploader.upload(input, signedUpload, input.Length, checksum,null,null);//path as default
                }

                UploadCompleteGoogleRequest ucgr = new UploadCompleteGoogleRequest(new List<UploadCompleteGoogleRequestItem>() { new UploadCompleteGoogleRequestItem(checksum + "." + sigHash, signedUpload.bucket, size, checksum, false, signedUpload.key) });
                UploadCompleteGoogleResponse r1 = ucgr.execute(accessToken, tokenSecret, userId).result;
                // A failed completion throws before any resource record is created.
                if (r1.upload_results[0].operation_result == OperationResult.fail)
                {
                    throw new Exception("Failed to complete upload");
                }
            }

            List<FileStoreItem> fileSaveList = new List<FileStoreItem>();
            // The dataset is sent as the text "backup" or "sync". Anything other than backup
            // counts as sync.
            fileSaveList.Add(new FileStoreItem("a0", fileName, parentResourceId, size, checksum, sigHash,(_dataset==DataSet.backup?"backup":"sync"),filePath));

            FileStoreRequest fileRequest = new FileStoreRequest(fileSaveList, dataset);
            FileStoreResponseItem reqResp = fileRequest.execute(accessToken, tokenSecret, userId).result.files[0];
            // If the follow-up version store reports 200, the 412 is rewritten to a 200 success on
            // the returned item. Otherwise the original 412 item is returned unchanged.
            if (reqResp.error.code == 412)//file exists but datacheck said it didnt
            {
                //upload a version itll then register the data key as being present on the server
                List<FileStoreVersionRequestItem> fileVersionList = new List<FileStoreVersionRequestItem>();
                fileVersionList.Add(new FileStoreVersionRequestItem("a1", reqResp.resource_id, false, null, null, null, null, size, checksum, sigHash,null,"unknown"));
                FileStoreVersionRequest vReq = new FileStoreVersionRequest(fileVersionList, _dataset);
                FileStoreVersionResponse vResp = vReq.execute(accessToken, tokenSecret, userId).result;
                if (vResp.files[0].error.code == 200)
                {
                    reqResp.error.code = 200;
                    reqResp.error.message = "";
                    return reqResp;
                }
            }
            return reqResp;
            
        }

        /// <summary>
        /// Uploads a file as a delta signed version of an existing file on the cloud.
        /// </summary>
        /// <param name="filePath">Full path to the file</param>
        /// <param name="resourceId">Current file resource id</param>
        /// <param name="oldSignature">Previous file signature as a byte array</param>
        /// <param name="storedChecksum">MD5 hash of the stored server file</param>
        /// <param name="checksum">MD5 hash of the new file on disk</param>
        /// <param name="sigHash">MD5 hash of the file signature</param>
        /// <param name="fileSize">Stored file size in bytes</param>
        /// <returns></returns>
        public FileStoreVersionResponseItem uploadDelta(string filePath, string resourceId, byte[] oldSignature, string storedChecksum, string checksum, string sigHash, long fileSize) 
        {
            return UploadDelta(filePath, resourceId, oldSignature, storedChecksum, checksum, sigHash, fileSize);
        }

        /// <summary>
        /// Uploads a file as a delta signed version of an existing file on the cloud.
        /// </summary>
        /// <param name="filePath">Full path to the file</param>
        /// <param name="resourceId">Current file resource id</param>
        /// <param name="oldSignature">Previous file signature as a byte array</param>
        /// <param name="storedChecksum">MD5 hash of the stored server file</param>
        /// <param name="checksum">MD5 hash of the new file on disk</param>
        /// <param name="sigHash">MD5 hash of the file signature</param>
        /// <param name="fileSize">Stored file size in bytes</param>
        /// <returns></returns>
        internal FileStoreVersionResponseItem UploadDelta(string filePath, string resourceId, byte[] oldSignature, string storedChecksum, string checksum, string sigHash, long fileSize)
        {
            // An empty signature is rejected before any disk or network work. A null signature
            // throws NullReferenceException here.
            if (oldSignature.Length == 0)
            {
                throw new Exception("old signature cannot be zero length");
            }
            if (!File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException();
            }
           
            FileDetailsRequest detail = new FileDetailsRequest(new List<string>() { resourceId });
            FileDetail file_data = detail.execute(accessToken, tokenSecret, userId).result.file_data[0];
            
            string createdDeltaPath = "";
            // The delta is created from the old signature and the current file contents.
            // createdDeltaPath receives the path of the delta file.
            GenerateDeltaResult generateDeltaResult = RDiffPipe.generateDelta(oldSignature, filePath, out createdDeltaPath, fileAccessor);

            // An empty output path is how a failed delta generation shows here.
            if (string.IsNullOrEmpty(createdDeltaPath))
            {
                throw new Exception("error creating delta for file: " + filePath);
            }

            // The old signature's MD5 identifies the base version that the delta applies to.
            string oldSigHash = FileManager.getMD5FromByteArray(oldSignature);

            long deltaFilesize = new FileInfo(createdDeltaPath).Length;
            List<string> deltaKeyList = new List<string>();
            // The delta's data key uses the same checksum.sigHash form as whole-file keys, built
            // from the delta's own hashes.
            deltaKeyList.Add(generateDeltaResult.deltaHash + "." + generateDeltaResult.deltaSighash);
            FileDataCheckResponseItem fileItem = this.fileDataCheck(deltaKeyList).check_results[0];
            
            GoogleSignedUpload deltaSignedUpload = fileItem.signed;
            // As in uploadFileVersion: a delta the server already holds is not uploaded again.
            string bucket = "unknown";
            if (fileItem.found == false)
            {
                using (Stream input = File.OpenRead(createdDeltaPath))
                {
                    GoogleUploader.upload(input, deltaSignedUpload, input.Length, generateDeltaResult.deltaHash,null,null);//path as default
                }
                bucket = deltaSignedUpload.bucket;
            }
            // The item carries both sets of hashes. storedChecksum and oldSigHash name the base
            // the delta applies to, while checksum, sigHash and fileSize describe the result after
            // patching.
            FileStoreVersionRequestItem vr = new FileStoreVersionRequestItem("a0",resourceId,true,generateDeltaResult.deltaHash,generateDeltaResult.deltaSighash,storedChecksum,oldSigHash,fileSize,checksum,sigHash,"",bucket);
            FileStoreVersionRequest versionRequest = new FileStoreVersionRequest(new List<FileStoreVersionRequestItem>() { vr }, dataset);
            return versionRequest.execute(accessToken, tokenSecret, userId).result.files[0];
        }

        #region Resumable Upload methods

        /// <summary>
        /// initialize resumable upload
        /// </summary>
        /// <param name="datakey"></param>
        /// <returns></returns>
        public EvveLio.Request.RequestObjects.File.ResumableUploadUrl initiateResumableUpload(string datakey)
        {
            // Only one key is sent, so the single URL is at index 0.
            return initiateResumableUploads(new List<string>() { datakey }).upload_urls[0];
        }
        /// <summary>
        /// initiate one or more resumable uploads
        /// </summary>
        /// <param name="datakeys"></param>
        /// <returns></returns>
        public EvveLio.Request.RequestObjects.File.FileStartUploadResponse initiateResumableUploads(List<string> dataKeys)
        {
            var req = new EvveLio.Request.RequestObjects.File.FileStartUploadRequest(dataKeys);
            return req.execute(accessToken, tokenSecret, userId).result;
        }

        #endregion 

        /// <summary>
        /// Gets a list of resources that have been deleted from the server since the last call
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> getDeletedResources()
        {
            DeviceIgnoreRequest req = new DeviceIgnoreRequest();
            string[] retVal = new string[0];
            // Each call returns resources deleted since the previous call. The loop stops at the
            // first empty batch. Since this is an iterator, no request is made until enumeration
            // starts, and stopping enumeration early stops the calls.
            while ((retVal = req.execute(accessToken, tokenSecret, userId).result.resource_ids).Length > 0)
            {
                foreach (string s in retVal)
                {
                    yield return s;
                }
            }

        }
        #endregion

        public string deviceId { get { return _deviceId; } set{ _deviceId=value;}}

        public string getAuthToken(string appSecret, long partnerId)
        {
            // Trims the username. A null username throws before any request is sent.
            EvveLio.Request.RequestObjects.AuthRequest ar = new EvveLio.Request.RequestObjects.AuthRequest(username.Trim(), appSecret, appNameKey,"",deviceId,partnerId);
            AuthResponse resp=ar.execute(accessToken, tokenSecret, userId).result;
            // The new token is kept on the client and used by every later call.
            accessToken = resp.token;
            return resp.token;
        }

        /// <summary>
        /// Sends an app time to server which extends users trial period if eligible
        /// </summary>
        /// <param name="appTime"></param>
        /// <returns></returns>
        public EvveLio.Request.RequestObjects.Account.FreeGigUpdateResponse upgradeToFreeAccount(long appTime, string verify)
        {
            EvveLio.Request.RequestObjects.Account.FreeGigUpdateRequest upgrade = new EvveLio.Request.RequestObjects.Account.FreeGigUpdateRequest(verify);
            return upgrade.execute(accessToken, tokenSecret, userId, appTime).result;
        }

        public List<Device> getUserDevices()
        {
            return new ListAccountDevicesRequest().execute(accessToken, tokenSecret, userId).result.devices;
        }

        public bool UpdateBackupProgress(string backupId, BackupStatus backupState, int percent, long addedFiles = 0, long addedFolders = 0, long changedFiles = 0, long changedFolders = 0)
        {
            try
            {
                SetBackupStateRequest r = new SetBackupStateRequest(backupId, backupState, percent, "", addedFiles, addedFolders, changedFiles, changedFolders);
                r.execute(accessToken, tokenSecret, userId);
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }


        /// <summary>
        /// Get a list of Folders on the server held in the parent resource
        /// </summary>
        /// <param name="sort">sort alphabetically</param>
        /// <param name="filterResourceStatusFlags">remove resources matching the filter criteria</param>
        /// <returns>A list of folders as FolderDetail Objects</returns>
        public List<FolderDetail> getFolderList(string parentFolder, bool sort = false, ResourceStatus filterResourceStatusFlags = ResourceStatus.none)
        {
            ListFolderResourcesRequest fdr = new ListFolderResourcesRequest(parentFolder);
            fdr.exclude_files = true;
            fdr.include_detail = true;
            ListFolderResourcesResponse resp = fdr.execute(accessToken, tokenSecret, userId).result;
            
            // Sorts in place, and only when there are at least two folders. The sort uses
            // string.Compare, so ordering follows current culture rules.
            if ((sort) && (resp.folders.Count > 1))
            {
                int ct = resp.folders.Count;
                for (int i = 0; i < ct; i++)
                {
                    for (int j = 0; j < ct; j++)
                    {
                        if (string.Compare(resp.folders[j].folder_name, resp.folders[i].folder_name) == 1)
                        {
                            FolderDetail f = resp.folders[j];
                            resp.folders[j] = resp.folders[i];
                            resp.folders[i] = f;
                        }
                    }

                }                
            }

            // A folder is removed when its state shares any bit with the filter, not only when it
            // matches all of the flags.
            if (filterResourceStatusFlags!=ResourceStatus.none)
            {
                // Walks backwards so RemoveAt does not shift entries that have not been checked
                // yet.
                for (int i = resp.folders.Count - 1; i >= 0; i--)
                {
                    if ((resp.folders[i].state & filterResourceStatusFlags) != 0)
                    {
                        resp.folders.RemoveAt(i);
                    }
                }
            }
            return resp.folders;
        }
        /// <summary>
        /// Get a list of all files on the server held in the parent resource
        /// </summary>
        /// <param name="filterResourceStatusFlags">remove resources matching the filter criteria</param>
        /// <returns>A list of files as FileDetail Objects</returns>
        public List<FileDetail> getFileList(string parentResource, ResourceStatus filterResourceStatusFlags = ResourceStatus.none)
        {
            ListFolderResourcesRequest fdr = new ListFolderResourcesRequest(parentResource);
            fdr.exclude_folders = true;
            fdr.include_detail = true;
            ListFolderResourcesResponse resp = fdr.execute(accessToken, tokenSecret, userId).result;

            if (filterResourceStatusFlags!= ResourceStatus.none)
            {
                // Walks backwards for the same reason as the folder filter. Any shared flag bit
                // removes the file.
                for (int i = resp.files.Count - 1; i >= 0; i--)
                {
                    if ((resp.files[i].state & filterResourceStatusFlags) != 0)
                    {
                        resp.files.RemoveAt(i);
                    }
                }
            }
            return resp.files;
        }

        #region Account Calls


        public AccountLicenceResponse getAccountLicence()
        {
            AccountLicenceRequest licence = new AccountLicenceRequest();
            return licence.execute(accessToken, tokenSecret, userId).result;
        }

        public AccountDetailsResponse getAccountDetails()
        {
            AccountDetailsRequest details = new AccountDetailsRequest();
            return details.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// get the account space and file count usage data
        /// </summary>
        /// <returns></returns>
        public AccountUsageResponse getAccountUsage()
        {

            AccountUsageRequest usage = new AccountUsageRequest();
            return usage.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// get the default extension exclusion lists
        /// </summary>
        /// <returns></returns>
        public EvveLio.Request.RequestObjects.Account.AccountDefaultExtensionExclusionsResponse getDefaultFileExtensionExclusions()
        {
            var exclusions = new EvveLio.Request.RequestObjects.Account.AccountDefaultExtensionExclusionRequest();
            return exclusions.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// get the licence in relation to this device
        /// </summary>
        /// <returns></returns>
        public DeviceLicenceResponse getDeviceLicence()
        {
            DeviceLicenceRequest licence = new DeviceLicenceRequest();
            return licence.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// Return stored space (quota usage) and number of files in cloud vault for this device
        /// </summary>
        /// <returns></returns>
        public DeviceUsageResponse getDeviceUsage()
        {
            DeviceUsageRequest usage = new DeviceUsageRequest();
            return usage.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// Set the device type (how device is recognised on web interface) and device name
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public DeviceUpdateResponse setDeviceSettings(string deviceName, DeviceType deviceType)
        {
            DeviceUpdateRequest settings = new DeviceUpdateRequest(deviceName, deviceType);
            return settings.execute(accessToken, tokenSecret, userId).result;
        }

        #endregion Account Calls

        #region External Drive calls
        public EvveLio.Request.RequestObjects.Drive.ExternalDriveListResponse getExternalDriveList()
        {
            EvveLio.Request.RequestObjects.Drive.ExternalDriveListRequest r=new EvveLio.Request.RequestObjects.Drive.ExternalDriveListRequest();
            return r.execute(accessToken, tokenSecret, userId).result;
        }

        /// <summary>
        /// sends the updated external device details to the server. External devices are registered and backups happen normally on the device but saving resources is a special api call
        /// </summary>
        /// <param name="externalDeviceRequest"></param>
        /// <returns></returns>
        public EvveLio.Request.RequestObjects.Drive.ExternalDriveCreateResponse sendExternalDeviceDetails(EvveLio.Request.RequestObjects.Drive.ExternalDriveCreateRequest externalDeviceRequest)
        {
            return externalDeviceRequest.execute(accessToken, tokenSecret, userId).result;
        }
        #endregion External Drive calls

        #region File Downloads

        /// <summary>
        /// Downloads a resource to a specified location on the file system
        /// </summary>
        /// <param name="resourceId">The Resource Id of the resource in the cloud</param>
        /// <param name="destinationPath">The local file system (full file path) destination</param>
        public bool downloadResource(string resourceId, string destinationPath, string newChecksum)
        {
            FileDownloadRequest fdr = new FileDownloadRequest();
            fdr.resource_ids = new List<string>() { resourceId };
            
            FileDownloadResponse resp = fdr.execute(accessToken, tokenSecret, userId).result;
            string url = resp.download_links[0].link;
            Downloader d = new Downloader();
            return d.downloadFile(url, destinationPath, newChecksum);       
        }
        /// <summary>
        /// Download a file and patch it overwriting the existing version of the file
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="newFilePath"></param>
        /// <param name="sigHash"></param>
        /// <param name="checksum"></param>
        /// <param name="newChecksum"></param>
        /// <returns></returns>
        public bool patchFile(string resourceId, string newFilePath, string sigHash, byte[] sig, string checksum, string newChecksum)
        {
            Downloader d = new Downloader();
            List<FileDeltaRequestItem> fdri = new List<FileDeltaRequestItem>();
            fdri.Add(new FileDeltaRequestItem(resourceId, checksum, sigHash));
            FileDeltaRequest fdr = new FileDeltaRequest(fdri);
            FileDeltaResponseItem resp = fdr.execute(accessToken, tokenSecret, userId).result.download_links[0];
            return d.downloadAndPatch(resp.link, checksum, sig, newFilePath, newChecksum);
        }
       
        /// <summary>
        /// Download a resource asycnchronously
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="destinationPath"></param>
        /// <param name="userState"></param>
        /// <param name="persistentRetry">ignored</param>
        /// <returns></returns>
        public bool downloadResourceAsync(string resourceId, string destinationPath, object userState, bool persistentRetry)
        {
            FileDownloadRequest fdr = new FileDownloadRequest();
            // This request retries indefinitely on web exceptions, so the call can block for as
            // long as the network is down.
            fdr.infiniteRetryOnWebException = true;
            fdr.resource_ids = new List<string>();
            fdr.resource_ids.Add(resourceId);
            
            
            FileDownloadResponse resp = fdr.execute(accessToken, tokenSecret, userId).result;
            string url = resp.download_links[0].link;
            return asyncDownloader.downloadFileAsync(url, destinationPath, userState);
        }


        #endregion File Down

        #region File Removal

        /// <summary>
        /// Remove a file from the 'backup' filesystem
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <returns></returns>
        public FileRemoveResponse removeFiles(List<string> resourceIds)
        {
            // The second argument is true only for the sync dataset.
            FileRemoveRequest frr = new FileRemoveRequest(dataset, dataset == DataSet.sync, new List<FileRemoveRequestItem>());
            foreach (string s in resourceIds)
            {
                frr.files.Add(new FileRemoveRequestItem(s));
            }
            return frr.execute(accessToken, tokenSecret, userId).result;
        }

        /// <summary>
        /// Remove a folder from the 'backup' filesystem
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <returns></returns>
        public FolderRemoveResponse removeFolders(List<string> resourceIds)
        {
            // The second argument is true only for the sync dataset.
            FolderRemoveRequest frr = new FolderRemoveRequest(dataset,dataset==DataSet.sync, new List<FolderRemoveRequestItem>());
            foreach (string s in resourceIds)
            {
                frr.folders.Add(new FolderRemoveRequestItem(s));
            }
            return frr.execute(accessToken, tokenSecret, userId).result;
        }
        #endregion

        #region Renames


        public FolderRenameResponse renameFolders(List<FolderRenameRequestItem> folders)
        {
            FolderRenameRequest frr = new FolderRenameRequest(folders,dataset);
            return frr.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// rename a single folder and return the api call response item for it.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public FolderRenameResponseItem renameFolder(string resourceId, string newName)
        {
            return renameFolders(new List<FolderRenameRequestItem>() { new FolderRenameRequestItem(resourceId, newName) }).folders[0];
        }

        public FileRenameResponse renameFiles(List<FileRenameRequestItem> files)
        {
            FileRenameRequest frr = new FileRenameRequest(files,dataset);
            return frr.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// rename a single file and return the api call response item for it.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public FileRenameResponseItem renameFile(string resourceId, string newName)
        {
            return renameFiles(new List<FileRenameRequestItem>() { new EvveLio.Request.RequestObjects.FileRenameRequestItem(resourceId, newName) }).files[0];
        }
        #endregion

        #region Object Details
        /// <summary>
        /// Get the details of one or more folders
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <returns></returns>
        public FolderDetailsResponse getFolderDetails(List<string> resourceIds)
        {
            FolderDetailsRequest fdr = new FolderDetailsRequest(resourceIds);
            return fdr.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// Gets the details of one folder and returns it as a FolderDetail object
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public FolderDetail getFolderDetail(string resourceId)
        {
            return getFolderDetails(new List<string>() { resourceId }).folder_data[0];
        }

        /// <summary>
        /// Gets the details of one or more files and returns them as a FileDetailsResponse object
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <returns></returns>
        public FileDetailsResponse getFileDetails(List<string> resourceIds)
        {
            FileDetailsRequest fdr = new FileDetailsRequest(resourceIds);
            return fdr.execute(accessToken, tokenSecret, userId).result;
        }

        /// <summary>
        /// Gets the details of one resource and returns them as a FileDetail object
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public FileDetail getFileDetail(string resourceId)
        {
            return getFileDetails(new List<string>() { resourceId }).file_data[0];
        }

        #endregion

        #region other calls

        public DevicePollResponse sendDevicePoll()
        {
            DevicePollRequest poll = new DevicePollRequest("1.4.0.18");
            return poll.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// Send restore stats to the server
        /// </summary>
        /// <param name="filesRestored"># of files being restored in bulk</param>
        /// <param name="bytesRestored">restore size in bytes</param>
        /// <param name="startTime">start time</param>
        /// <param name="endTime">end time</param>
        /// <param name="fullRestore">is it a full restore</param>
        /// <param name="deviceId">what's the device id to restore from</param>
        /// <returns></returns>
        public SendDeviceRestoreStatsResponse sendRestoreStats(long filesRestored, long bytesRestored, DateTime startTime, DateTime endTime, bool fullRestore, string deviceId)
        {
            SendDeviceRestoreStatsRequest r = new SendDeviceRestoreStatsRequest(filesRestored,bytesRestored,startTime,endTime,fullRestore,deviceId);
            return r.execute(accessToken, tokenSecret, userId).result;
        }
        /// <summary>
        /// Get's the number of invites that this user has available
        /// </summary>
        /// <returns></returns>
        public int getInvitesRemaining()
        {
            InvitesRemainingRequest ir = new InvitesRemainingRequest(userId);
            InvitesRemainingResponse resp = ir.execute(accessToken, tokenSecret, userId).result;
            return resp.invites_left;
        }

        
        protected string safeAppVersion(string appVersion)
        {
            try
            {
                // Normalises each numeric part. For example, "01.002.0" becomes "1.2.0". The
                // result is assigned only after every part parses, so any non-numeric part returns
                // the input unchanged. A null input is also returned as is.
                string[] parts = appVersion.Split('.');
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = int.Parse(parts[i]).ToString();
                }
                appVersion = string.Join(".", parts);
            }
            catch (Exception e)
            {
            }
            return appVersion;
        }

        #endregion

        #region sync calls
        /// <summary>
        /// create a listing of the users sync folder as a set of change log entrys as if a download had happened
        /// used on the start of a sync session to populate the database and see what has been added or removed
        /// since the client was shut down 
        /// </summary>
        /// <returns></returns>
        public ChangeLog getSyncFolderChangeLogSnapshot()
        {
            ChangeLog cl = new ChangeLog();
            // Root files are listed through the property, which fetches the root when not yet known.
            List<FileDetail> files= getFileList(rootResourceId);
            foreach (FileDetail f in files)
            {
                cl.Add(f.convertToChangeLogItem());
            }

            
            //the recursion makes sure that all child folders and their child folders are evaluated 
            //as opposed to relying on the parent resource to be correct. This method relies on one
            // api call per folder however.
            List<EvveLio.Request.RequestObjects.FolderDetail> folders = getFoldersRecursive(this.rootResourceId, false);
            // Every folder is logged, including inactive ones, so deletions show up in the change
            // log.
            foreach (FolderDetail f in folders)
            {
                cl.Add(f.convertToChangeLogItem());
                //don't get files that are deleted
                if (f.state == ResourceStatus.active)
                {
                    // Files are listed only for active folders. This costs one API call per active
                    // folder on top of the folder walk.
                    List<FileDetail> fl = getFileList(f.resource_id);
                    foreach (FileDetail f2 in fl)
                    {
                        cl.Add(f2.convertToChangeLogItem());
                    }
                }
            }
            // Names are cleaned so they are valid locally. Files get file-name rules and
            // everything else gets path rules.
            foreach (var c in cl)
            {
                if (c.resource_type == ResourceType.file)
                {
                    c.resource_name = MPCBClient.Utilities.StringUtil.cleanIllegalFileChars(c.resource_name);
                }
                else {
                    c.resource_name = MPCBClient.Utilities.StringUtil.cleanIllegalPathChars(c.resource_name,true);
                }
            }
            return cl;                        
        }
        
        /// <summary>
        /// Get a list of files with state and an event type called a change log, starting from the given
        /// last modified time. Falls back to a full snapshot when too many changes are returned.
        /// </summary>
        /// <param name="fromLastModified"></param>
        /// <returns></returns>
        public ChangeLog getSyncChangeLog(double fromLastModified)
        {

            // Requests at most 250 events since the given time.
            SyncChangesRequest scr = new SyncChangesRequest(fromLastModified,250);
            ChangeLog cl = scr.execute(accessToken, tokenSecret, userId).result.events;
            // A full page means more changes may exist beyond it, so a complete snapshot is built
            // instead.
            if (cl.Count >= 250)
            {
                return getSyncFolderChangeLogSnapshot();
            }

            // Walks backwards so removals do not skip entries. Events older than fromLastModified
            // are dropped, and the rest get local-safe names.
            for (int i = cl.Count - 1; i >= 0; i--)
            {
                if (cl[i].microtime < fromLastModified)
                {
                    cl.RemoveAt(i);
                }
                else if (cl[i].resource_type == ResourceType.file)
                {
                    cl[i].resource_name = MPCBClient.Utilities.StringUtil.cleanIllegalFileChars(cl[i].resource_name);
                }
                else {
                    cl[i].resource_name = MPCBClient.Utilities.StringUtil.cleanIllegalPathChars(cl[i].resource_name,true);
                }
            }

            return cl;
        }

        public List<FolderDetail> getFoldersRecursive(string startFolderId, bool recurceIntoInactive)
        {
            List<FolderDetail> ret = new List<FolderDetail>();
            
            // One API call per folder visited, so the cost grows with the number of folders in the
            // tree.
            List<FolderDetail> children =  getFolderList(startFolderId);
            ret.AddRange(children);
            foreach (FolderDetail fd in children)
            {
                // Only active folders are descended into. Inactive folders are returned but their
                // children are not.
                if (fd.state == ResourceStatus.active)
                {
                    ret.AddRange(getFoldersRecursive(fd.resource_id, recurceIntoInactive));
                }
            }
            return ret;
        }
        #endregion


        public void sendRiskFiles(string files)
        {
            GhostFilesRequest gfr = new GhostFilesRequest(files);
            gfr.execute(accessToken, tokenSecret, userId);
        }

        public void sendDeviceDebug(List<DeviceDebugListItem> debugInfo)
        {
            //fire and forget
            try
            {
                DeviceDebugRequest ddr = new DeviceDebugRequest();
                ddr.keys = debugInfo;
                // Failures are swallowed, so debug reporting never interrupts the caller.
                ddr.execute(accessToken, tokenSecret, userId);
            }
            catch (Exception ex)
            {
            }
        }
        public void tryCancelAsyncDownload()
        {
            try
            {
                // Errors while cancelling are swallowed.
                asyncDownloader.cancelDownloads();
            }
            catch (Exception e)
            {
            }
        }
        public void tryCancelAsyncUpload()
        {
            //stub
        }

        void asyncDownloader_progressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Re-raised with this Client as sender rather than the internal downloader.
            if (progressChanged != null)
            {
                progressChanged(this, e);
            }
        }

        void asyncDownloader_downloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // Re-raised with this Client as sender. Nothing is raised when no handler is attached.
            if (downloadComplete != null)
            {
                downloadComplete(this, e);
            }
        }
    }
}
