// Stand-in for the web API's resource tree, backup sessions, deletions and sync change logs (part
// of the web API stand-in, see ApiServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using EvveLio.Request.Core;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.Resource;
using Newtonsoft.Json;

namespace ApiStandIn
{
    public partial class ApiServer
    {
        public partial class DeviceState
        {
            // ids deleted since this device last asked (device/ignore)
            public List<string> deleted = new List<string>();
        }

        // one backup session of a device, with the last state reported for it
        public class Backup
        {
            public string id;
            public DeviceState device;
            public BackupType backup_type;
            public BackupStatus status;
            public int percent;
            public string comment;
            public long added_files, added_folders, changed_files, changed_folders;
        }

        public readonly Dictionary<string, Backup> backups = new Dictionary<string, Backup>();

        void addTreeRoutes()
        {
            routes["backup/initiate"] = c =>
            {
                string id = c.arg<string>("device_id");
                DeviceState d = c.device;
                if (id != null && (!devices.TryGetValue(id, out d) || d.user != c.user)) throw new ApiException(404, "unknown device " + id);
                var b = new Backup { id = newId("bk"), device = d, backup_type = c.arg<BackupType>("backup_type") };
                backups[b.id] = b;
                return new InitiateBackupResponse { backup_id = b.id };
            };
            routes["backup/state"] = c =>
            {
                Backup b;
                if (!backups.TryGetValue(c.arg<string>("backup_id") ?? "", out b) || b.device.user != c.user) throw new ApiException(404, "unknown backup");
                JsonConvert.PopulateObject(c.body.ToString(), b); // status, percent, comment and the four counts
                return new SetBackupStateResponse();
            };

            routes["folder/create"] = c =>
            {
                var dataset = c.arg<DataSet>("dataset");
                return new FolderCreateResponse
                {
                    folders = c.arg<List<FolderCreateRequestItem>>("folders").Select(i =>
                    {
                        var p = find(c, i.parent_id, true);
                        if (p == null || p.dataset != dataset) return new FolderCreateResponseItem { ikey = i.ikey, error = err(404, "unknown parent " + i.parent_id) };
                        bool created;
                        return new FolderCreateResponseItem { ikey = i.ikey, resource_id = folderIn(p, i.folder_name, out created).id, error = err(200, "") };
                    }).ToList()
                };
            };
            routes["folder/createbyid"] = c =>
            {
                bool created;
                var f = folderIn(need(c, c.arg<string>("parent_id"), true), c.arg<string>("folder_name"), out created);
                return new FolderCreateByIdResponse { resource_id = f.id, created = created ? 1 : 0, already_exists = !created };
            };

            routes["folder/list"] = c =>
            {
                var p = need(c, c.arg<string>("parent_id"), true);
                var kids = nodes.Values.Where(n => n.parent == p.id).ToList();
                return new ListFolderResourcesResponse
                {
                    folders = c.arg<bool>("exclude_folders") ? new List<FolderDetail>() : kids.Where(n => n.folder).Select(folderDetail).ToList(),
                    files = c.arg<bool>("exclude_files") ? new List<FileDetail>() : kids.Where(n => !n.folder).Select(fileDetail).ToList()
                };
            };
            routes["folder/details"] = c => new FolderDetailsResponse { folder_data = c.arg<List<string>>("resource_ids").Select(id => folderDetail(need(c, id, true))).ToList() };
            routes["file/details"] = c => new FileDetailsResponse { file_data = c.arg<List<string>>("resource_ids").Select(id => fileDetail(need(c, id, false))).ToList() };

            routes["folder/rename"] = c => new FolderRenameResponse { folders = rename(c, "folders", true, (id, name, e) => new FolderRenameResponseItem { resource_id = id, name = name, error = e }) };
            routes["file/rename"] = c => new FileRenameResponse { files = rename(c, "files", false, (id, name, e) => new FileRenameResponseItem { resource_id = id, name = name, error = e }) };

            routes["resource/move"] = c =>
            {
                var dest = find(c, c.arg<string>("dest_resource"), true);
                return new ResourceMoveResponse
                {
                    resources = c.arg<List<string>>("resources").Select(id =>
                    {
                        var n = find(c, id, null);
                        Error e = n == null ? err(404, "unknown resource " + id)
                            : n.parent == null ? err(409, "a root cannot be moved")
                            : dest == null ? err(404, "unknown destination")
                            : dest.dataset != n.dataset ? err(409, "destination in another dataset")
                            : within(dest, n.id) ? err(409, "cannot move a resource into its own subtree")
                            : err(200, "");
                        if (e.code == 200)
                        {
                            n.parent = dest.id;
                            recordChange(n, "rename"); // its place changed: the event carries the new parent
                        }
                        return new ResourceMoveResponseItem { resource_id = id, result = e.code == 200 ? OperationResult.success : OperationResult.fail, error = e };
                    }).ToList()
                };
            };

            routes["file/remove"] = c => new FileRemoveResponse
            {
                files = c.arg<List<FileRemoveRequestItem>>("files").Select(i => new FileRemoveResponseItem { resource_id = i.resource_id, error = remove(c, i.resource_id, false) }).ToList()
            };
            routes["folder/remove"] = c => new FolderRemoveResponse
            {
                folders = c.arg<List<FolderRemoveRequestItem>>("folders").Select(i => new FolderRemoveResponseItem { resource_id = i.resource_id, error = remove(c, i.resource_id, true) }).ToList()
            };
            routes["device/ignore"] = c =>
            {
                var ids = c.device.deleted.ToArray();
                c.device.deleted.Clear();
                return new DeviceIgnoreResponse { resource_ids = ids };
            };

            routes["sync/changes"] = c =>
            {
                var events = new ChangeLog();
                double from = c.arg<double>("from");
                events.AddRange(c.user.changes.Where(e => e.microtime >= from).Take(c.arg<int>("limit")));
                return new SyncChangesResponse { events = events };
            };
        }

        static Error err(int code, string message)
        {
            return new Error { code = code, message = message };
        }

        // the caller's own node of that kind (either kind when folder is null), else null
        Node find(Call c, string id, bool? folder)
        {
            Node n;
            return id != null && nodes.TryGetValue(id, out n) && n.user == c.user && (folder == null || n.folder == folder) ? n : null;
        }

        Node need(Call c, string id, bool folder)
        {
            var n = find(c, id, folder);
            if (n == null) throw new ApiException(404, "unknown " + (folder ? "folder " : "file ") + id);
            return n;
        }

        // the active folder of that name under the parent, else a new one
        Node folderIn(Node parent, string name, out bool created)
        {
            var f = nodes.Values.FirstOrDefault(n => n.parent == parent.id && n.folder && n.name == name && n.state == ResourceStatus.active);
            created = f == null;
            return f ?? addNode(parent.user, parent.id, name, true, parent.dataset);
        }

        // whether the node is id or lies under it
        bool within(Node n, string id)
        {
            for (; n != null; n = n.parent == null ? null : nodes[n.parent])
            {
                if (n.id == id) return true;
            }
            return false;
        }

        static FolderDetail folderDetail(Node n)
        {
            return new FolderDetail { resource_id = n.id, folder_name = n.name, parent = n.parent, state = n.state, microtime = n.microtime };
        }

        static FileDetail fileDetail(Node n)
        {
            return new FileDetail { resource_id = n.id, name = n.name, parent = n.parent, state = n.state, checksum = n.checksum, sighash = n.sighash, size = n.size, microtime = n.microtime };
        }

        List<T> rename<T>(Call c, string list, bool folder, Func<string, string, Error, T> item)
        {
            return c.body[list].Select(i =>
            {
                string id = (string)i["resource_id"], name = (string)i["name"];
                var n = find(c, id, folder);
                if (n == null) return item(id, null, err(404, "unknown resource " + id));
                n.name = name;
                recordChange(n, "rename");
                return item(id, name, err(200, ""));
            }).ToList();
        }

        // marks the node and its subtree deleted, each deletion queued for every device of the user
        Error remove(Call c, string id, bool folder)
        {
            var n = find(c, id, folder);
            if (n == null) return err(404, "unknown resource " + id);
            delete(n, c.arg<bool>("register_sync"));
            return err(200, "");
        }

        void delete(Node n, bool registerSync)
        {
            if (n.state != ResourceStatus.deleted)
            {
                n.state = ResourceStatus.deleted;
                n.microtime = microtime();
                if (registerSync) recordChange(n, "delete");
                foreach (var d in devices.Values.Where(d => d.user == n.user)) d.deleted.Add(n.id);
            }
            foreach (var child in nodes.Values.Where(x => x.parent == n.id).ToList()) delete(child, registerSync);
        }
    }
}
