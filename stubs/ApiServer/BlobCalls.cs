// Part of the web API stand-in: the blob store (signed upload, resumable upload and download URLs),
// data keys (checksum.sighash), file stores, versions (whole-file, delta and queued), downloads and
// deltas, the rsync work done with the stubs/ SharpRSync.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Duplicati.Library.SharpRSync;
using EvveLio;
using EvveLio.Request;
using EvveLio.Request.Core;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.File;
using EvveLio.Utilities;

namespace ApiStandIn
{
    public partial class ApiServer
    {
        public partial class User
        {
            // registered data by data key
            public Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
            // queued versions ("resource/checksum") and whether their check passed
            public Dictionary<string, bool> queued = new Dictionary<string, bool>();
        }

        const string bucket = "standin-blobs";
        // keys the blob URLs; a URL is good for one method and one blob key
        readonly string blobSecret = Guid.NewGuid().ToString("N");
        // blob key -> bytes: uploads ("u<user>/<datakey>"), download links and deltas
        readonly Dictionary<string, byte[]> blobs = new Dictionary<string, byte[]>();

        void addBlobRoutes()
        {
            rawRoutes["blob"] = blobStore;
            routes["file/datacheck"] = c => new FileDatacheckResponse
            {
                check_results = c.arg<List<string>>("datakeys").Select(k => c.user.data.ContainsKey(k)
                    ? new FileDataCheckResponseItem { found = true }
                    : new FileDataCheckResponseItem { signed = new GoogleSignedUpload { bucket = bucket, key = uploadKey(c.user, k), url = blobUrl("PUT", uploadKey(c.user, k)) } }).ToList()
            };
            routes["file/startupload"] = c => new FileStartUploadResponse
            {
                upload_urls = c.arg<List<string>>("datakeys").Select(k => new ResumableUploadUrl { datakey = k, url = blobUrl("PUT", uploadKey(c.user, k)) }).ToList()
            };
            routes["upload/complete"] = c => new UploadCompleteGoogleResponse
            {
                upload_results = c.arg<List<UploadCompleteGoogleRequestItem>>("uploads").Select(u =>
                {
                    string[] k = (u.datakey ?? "").Split('.');
                    bool ok = k.Length == 2 && k[0] == u.checksum && dataFor(c.user, k[0], k[1], u.size) != null;
                    return new UploadCompleteGoogleResponseItem { operation_result = ok ? OperationResult.success : OperationResult.fail };
                }).ToList()
            };
            routes["file/store"] = c => new FileStoreResponse
            {
                files = c.arg<List<FileStoreItem>>("files").Select(f => storeFile(c.user, f.parent_id, f.file_name, f.size, f.checksum, f.sighash)).ToList()
            };
            routes["file/storebypath"] = c => new FileStoreResponse
            {
                files = c.arg<List<FileStoreByPathItem>>("files").Select(f =>
                {
                    string parent = c.arg<DataSet>("dataset") == DataSet.sync ? syncRoot(c.user) : deviceRoot(c.device);
                    var folders = (f.file_path ?? "").Split('/', '\\').Where(p => p != "").ToList();
                    if (folders.Count > 0 && folders.Last() == f.file_name) folders.RemoveAt(folders.Count - 1);
                    bool created;
                    foreach (string name in folders) parent = folderIn(nodes[parent], name, out created).id;
                    return storeFile(c.user, parent, f.file_name, f.size, f.checksum, f.sighash);
                }).ToList()
            };
            routes["file/storeversion"] = c => new FileStoreVersionResponse
            {
                files = c.arg<List<FileStoreVersionRequestItem>>("files").Select(v => new FileStoreVersionResponseItem
                {
                    resource_id = v.resource_id,
                    error = attempt(() => setData(fileNode(c.user, v.resource_id), v.checksum, v.sighash, v.is_delta ? patched(c.user, v) : dataFor(c.user, v.checksum, v.sighash, v.size)))
                }).ToList()
            };
            routes["file/queueversion"] = c => new FileQueueVersionResponse
            {
                files = c.arg<List<FileQueueVersionRequestItem>>("files").Select(v => new FileQueueVersionResponseItem
                {
                    ikey = v.ikey,
                    resource_id = v.resource_id,
                    error = attempt(() =>
                    {
                        Node n = fileNode(c.user, v.resource_id);
                        byte[] data = dataFor(c.user, v.checksum, v.sighash, v.size);
                        c.user.queued[v.resource_id + "/" + v.checksum] = data != null;
                        if (data != null) setData(n, v.checksum, v.sighash, data);
                    })
                }).ToList()
            };
            routes["file/validateversion"] = c => new FileValidateVersionResponse
            {
                files = c.arg<List<FileValidateVersionRequestItem>>("files").Select(v =>
                {
                    bool passed;
                    return new FileValidateVersionResponseItem { resource_id = v.resource_id, valid = c.user.queued.TryGetValue(v.resource_id + "/" + v.checksum, out passed) && passed };
                }).ToList()
            };
            routes["file/download"] = c => new FileDownloadResponse
            {
                download_links = c.arg<List<string>>("resource_ids").Select(id => new FileDownloadResponseItem { link = link(current(fileNode(c.user, id))) }).ToList()
            };
            routes["file/delta"] = c => new FileDeltaResponse
            {
                download_links = c.arg<List<FileDeltaRequestItem>>("files").Select(f =>
                {
                    Node n = fileNode(c.user, f.resource_id);
                    byte[] old = findData(c.user, f.checksum, f.sighash);
                    if (old == null) throw new ApiException(404, "no version with checksum " + f.checksum);
                    var sig = new MemoryStream();
                    RDiffPipe.generateSignature(new MemoryStream(old), false, false, "", true, "", sig);
                    var delta = new MemoryStream();
                    new DeltaFile(new ChecksumFileReader(new MemoryStream(sig.ToArray()))).GenerateDeltaFile(new MemoryStream(current(n)), delta);
                    return new FileDeltaResponseItem { link = link(delta.ToArray()) };
                }).ToList()
            };
        }

        // PUT keeps the bytes when they match their Content-MD5; GET serves them back
        void blobStore(System.Net.HttpListenerContext ctx, string key)
        {
            string method = ctx.Request.HttpMethod;
            if (ctx.Request.QueryString["sig"] != RequestParams<object>.sign(method + " " + key, blobSecret))
            {
                write(ctx, 403, "bad or missing signature");
                return;
            }
            byte[] data;
            if (method == "GET")
            {
                lock (stateLock) blobs.TryGetValue(key, out data);
                if (data == null) write(ctx, 404, "no such blob"); else write(ctx, 200, data);
                return;
            }
            var body = new MemoryStream();
            ctx.Request.InputStream.CopyTo(body);
            data = body.ToArray();
            using (var md5 = MD5.Create())
            {
                // A PUT without a Content-MD5 header is refused here with 400, unlike Google Cloud
                // Storage, which accepts an upload without one and checks the digest only when it
                // is sent.
                if (ctx.Request.Headers["Content-MD5"] != Convert.ToBase64String(md5.ComputeHash(data)))
                {
                    write(ctx, 400, "Content-MD5 does not match the data");
                    return;
                }
            }
            lock (stateLock) blobs[key] = data;
            write(ctx, 200, "");
        }

        string blobUrl(string method, string key)
        {
            // The signature covers only the method and the blob key, with no expiry, so a URL here
            // never lapses, unlike a Google Cloud Storage signed URL, which carries an expiration
            // time.
            return baseUrl + "blob/" + key + "?sig=" + RequestParams<object>.sign(method + " " + key, blobSecret);
        }

        static string uploadKey(User u, string datakey)
        {
            return "u" + u.id + "/" + datakey;
        }

        // a download link to a copy of the data taken now
        string link(byte[] data)
        {
            string key = newId("dl");
            blobs[key] = data;
            return blobUrl("GET", key);
        }

        // the registered data of a data key, else the blob uploaded under it, registered when its
        // MD5 is right; null when there is neither or its size is not the given one
        byte[] dataFor(User u, string checksum, string sighash, long size)
        {
            string k = checksum + "." + sighash;
            byte[] d;
            if (!u.data.TryGetValue(k, out d) && blobs.TryGetValue(uploadKey(u, k), out d) && FileManager.getMD5FromByteArray(d) == checksum) u.data[k] = d;
            return u.data.ContainsKey(k) && d.Length == size ? d : null;
        }

        // registered data by its data key, else by its checksum alone
        static byte[] findData(User u, string checksum, string sighash)
        {
            byte[] d;
            if (u.data.TryGetValue(checksum + "." + sighash, out d)) return d;
            return u.data.Where(e => e.Key.StartsWith(checksum + ".")).Select(e => e.Value).FirstOrDefault();
        }

        // a delta version: the stored base patched with the uploaded delta, registered when it is the new checksum
        byte[] patched(User u, FileStoreVersionRequestItem v)
        {
            byte[] old = findData(u, v.old_checksum, v.old_sighash), delta;
            string deltaKey = v.delta_checksum + "." + v.delta_sighash;
            if (!u.data.TryGetValue(deltaKey, out delta)) blobs.TryGetValue(uploadKey(u, deltaKey), out delta);
            if (old == null || delta == null) throw new ApiException(404, "no data for the delta or its base");
            if (FileManager.getMD5FromByteArray(delta) != v.delta_checksum) throw new ApiException(400, "the delta does not match its checksum");
            var result = new MemoryStream();
            new DeltaFile(new MemoryStream(delta)).PatchFile(new MemoryStream(old), result);
            byte[] data = result.ToArray();
            if (FileManager.getMD5FromByteArray(data) != v.checksum) throw new ApiException(400, "the patched file does not match the new checksum");
            return u.data[v.checksum + "." + v.sighash] = data;
        }

        // points a file at its new current data; a sync file records a change
        void setData(Node n, string checksum, string sighash, byte[] data)
        {
            if (data == null) throw new ApiException(404, "no data for " + checksum + "." + sighash);
            n.checksum = checksum;
            n.sighash = sighash;
            n.size = data.Length;
            recordChange(n, "change");
        }

        static byte[] current(Node n)
        {
            byte[] d;
            if (!n.user.data.TryGetValue(n.checksum + "." + n.sighash, out d)) throw new ApiException(404, "no data for file " + n.id);
            return d;
        }

        Node fileNode(User u, string id)
        {
            Node n;
            if (id == null || !nodes.TryGetValue(id, out n) || n.user != u || n.folder || n.state != ResourceStatus.active) throw new ApiException(404, "unknown file " + id);
            return n;
        }

        // a new file in the parent pointing at registered data; a name already there answers 412 with that file's id
        FileStoreResponseItem storeFile(User u, string parentId, string name, long size, string checksum, string sighash)
        {
            var item = new FileStoreResponseItem();
            item.error = attempt(() =>
            {
                Node parent;
                if (parentId == null || !nodes.TryGetValue(parentId, out parent) || parent.user != u || !parent.folder || parent.state != ResourceStatus.active) throw new ApiException(404, "unknown folder " + parentId);
                Node taken = nodes.Values.FirstOrDefault(n => n.parent == parentId && n.name == name && !n.folder && n.state == ResourceStatus.active);
                if (taken != null)
                {
                    item.resource_id = taken.id;
                    throw new ApiException(412, name + " is already there");
                }
                byte[] data;
                if (!u.data.TryGetValue(checksum + "." + sighash, out data) || data.Length != size) throw new ApiException(404, "no data for " + checksum + "." + sighash);
                Node f = addNode(u, parentId, name, false, parent.dataset);
                f.checksum = checksum;
                f.sighash = sighash;
                f.size = size;
                item.resource_id = f.id;
            });
            return item;
        }

        // runs one item of a call: its outcome as the item's error
        static Error attempt(Action work)
        {
            try
            {
                work();
                return err(200, "");
            }
            catch (ApiException e)
            {
                return err(e.code, e.Message);
            }
            catch (Exception e)
            {
                return err(400, e.Message);
            }
        }
    }
}
