using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvveLio.Request.Core;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.Resource;
using Xunit;

namespace EvveLio.Tests
{
    public class TreeTests
    {
        static string folder(Client c, string parent, string name)
        {
            return c.createFolders(new List<FolderCreateRequestItem> { item("k", parent, name) }, null).folders[0].resource_id;
        }

        static FolderCreateRequestItem item(string ikey, string parent, string name)
        {
            return new FolderCreateRequestItem { ikey = ikey, parent_id = parent, folder_name = name };
        }

        /// <summary>
        /// The checksum and signature hash expected for the three-byte file that file uploads.
        /// </summary>
        const string abc = "900150983cd24fb0d6963f7d28e17f72";

        static string file(Client c, string parent, string name)
        {
            return TestServer.upload(c, parent, name, new byte[] { 97, 98, 99 });
        }

        static List<string> ids(params string[] a) { return a.ToList(); }

        static string[] names(IEnumerable<FolderDetail> l) { return l.Select(f => f.folder_name).ToArray(); }

        [Fact]
        public void backupSessionKeepsTheStateReportedForIt()
        {
            var c = TestServer.signedIn("tree-backup");
            string id = c.InititateBackup(BackupType.incremental).backup_id;
            c.setBackupState(id, BackupStatus.running, 40, "half", 1, 2, 3, 4);
            var b = TestServer.server.backups[id];
            Assert.Equal(new object[] { "device-tree-backup", BackupType.incremental, BackupStatus.running, 40, "half", 1L, 2L, 3L, 4L },
                new object[] { b.device.id, b.backup_type, b.status, b.percent, b.comment, b.added_files, b.changed_files, b.added_folders, b.changed_folders });
            Assert.True(c.UpdateBackupProgress(id, BackupStatus.completed, 100, 9));
            // The shorter UpdateBackupProgress call empties comment, sets added_files to 9 and
            // sets changed_folders, which it is not given, to zero.
            Assert.Equal(new object[] { BackupStatus.completed, 100, "", 9L, 0L }, new object[] { b.status, b.percent, b.comment, b.added_files, b.changed_folders });
            // An unknown backup id gives false from UpdateBackupProgress but an ApiException with
            // 404 from setBackupState.
            Assert.False(c.UpdateBackupProgress("bk-unknown", BackupStatus.failed, 0));
            Assert.Equal(404, Assert.Throws<ApiException>(() => c.setBackupState("bk-unknown", BackupStatus.failed, 0, "", 0, 0, 0, 0)).code);
        }

        [Fact]
        public void createFoldersGivesBackAnExistingName()
        {
            var c = TestServer.signedIn("tree-create");
            string root = c.rootResourceId;
            // Two items ask for "docs" under root: both answer 200 with the same id, while the
            // item with an unknown parent answers 404 alone.
            var r = c.createFolders(new List<FolderCreateRequestItem> {
                item("a", root, "docs"), item("b", root, "docs"), item("c", "fo-unknown", "x") }, c.InititateBackup(BackupType.full).backup_id).folders;
            Assert.Equal(new[] { "a", "b", "c" }, r.Select(i => i.ikey));
            Assert.Equal(new[] { 200, 200, 404 }, r.Select(i => i.error.code));
            Assert.Equal(r[0].resource_id, r[1].resource_id);

            var byId = new FolderCreateByIdRequest(r[0].resource_id, "sub").execute(c.accessToken, c.tokenSecret, c.userId).result;
            var again = new FolderCreateByIdRequest(r[0].resource_id, "sub").execute(c.accessToken, c.tokenSecret, c.userId).result;
            // The second create of "sub" reports created 0 and already_exists true, and returns
            // the first one's id.
            Assert.Equal(new object[] { 1, false, 0, true, byId.resource_id }, new object[] { byId.created, byId.already_exists, again.created, again.already_exists, again.resource_id });
        }

        [Fact]
        public void listsSortFilterAndRecurseOnlyIntoActiveFolders()
        {
            var c = TestServer.signedIn("tree-list");
            // Folders are made in the order b, c, a, so creation order and name order differ; c
            // and its child inner are removed below.
            string root = c.rootResourceId, b = folder(c, root, "b"), gone = folder(c, root, "c"), a = folder(c, root, "a");
            folder(c, a, "deep");
            folder(c, gone, "inner");
            string f = file(c, root, "f.txt");
            c.removeFolders(ids(gone));

            // Unsorted, the list keeps creation order and still includes the deleted c.
            Assert.Equal(new[] { "b", "c", "a" }, names(c.getFolderList(root)));
            Assert.Equal(new[] { "a", "b", "c" }, names(c.getFolderList(root, true)));
            // The status argument excludes folders in that state: passing deleted drops c.
            Assert.Equal(new[] { "a", "b" }, names(c.getFolderList(root, true, ResourceStatus.deleted)));
            // any shared flag removes: active|deleted leaves nothing
            Assert.Empty(c.getFolderList(root, false, ResourceStatus.active | ResourceStatus.deleted));

            var files = c.getFileList(root);
            Assert.Equal(new object[] { 1, f, "f.txt", ResourceStatus.active, 3L }, new object[] { files.Count, files[0].resource_id, files[0].name, files[0].state, files[0].size });
            // Passing active excludes the active f.txt, leaving the list empty.
            Assert.Empty(c.getFileList(root, ResourceStatus.active));

            // "c" is deleted: listed, but its "inner" is not looked for
            Assert.Equal(new[] { "b", "c", "a", "deep" }, names(c.getFoldersRecursive(root, true)));
        }

        [Fact]
        public void detailsOfFoldersAndFiles()
        {
            var c = TestServer.signedIn("tree-details");
            string root = c.rootResourceId, d = folder(c, root, "d"), f = file(c, d, "f.bin");
            var fd = c.getFolderDetails(ids(d, root)).folder_data;
            // Details come back in the order the ids were asked, and the root folder is named
            // after the device id.
            Assert.Equal(new[] { "d", "device-tree-details" }, names(fd));
            Assert.Equal(new object[] { root, ResourceStatus.active }, new object[] { fd[0].parent, c.getFolderDetail(d).state });
            var file1 = c.getFileDetail(f);
            Assert.Equal(new object[] { "f.bin", d, abc, abc, 3L }, new object[] { file1.name, file1.parent, file1.checksum, file1.sighash, file1.size });
            // A folder id given to getFileDetail is answered 404.
            Assert.Equal(404, Assert.Throws<ApiException>(() => c.getFileDetail(d)).code);
        }

        [Fact]
        public void renamesAnswerPerItemAndAreSyncChanges()
        {
            // The sync data set is used because the renames are read back from the sync change
            // log.
            var c = TestServer.signedIn("tree-rename", DataSet.sync);
            string root = c.rootResourceId, d = folder(c, root, "old"), f = file(c, d, "old.txt");
            var r = c.renameFolders(new List<FolderRenameRequestItem> { new FolderRenameRequestItem(d, "new"), new FolderRenameRequestItem("fo-unknown", "x") }).folders;
            // Renames are answered per item: d gets its new name, and the unknown folder gets 404
            // and no name.
            Assert.Equal(new object[] { "new", 200, null, 404 }, new object[] { r[0].name, r[0].error.code, r[1].name, r[1].error.code });
            Assert.Equal("new2", c.renameFolder(d, "new2").name);
            Assert.Equal("new.txt", c.renameFile(f, "new.txt").name);
            // Each rename, of a folder or a file, leaves a "rename" event in the log in call
            // order.
            Assert.Equal(new[] { "new", "new2", "new.txt" }, c.getSyncChangeLog(0).Where(e => e.@event == "rename").Select(e => e.resource_name));
        }

        [Fact]
        public void removalsMarkSubtreesDeletedAndQueueThemForEveryDevice()
        {
            var c = TestServer.signedIn("tree-remove", DataSet.sync);
            // A second device of the same user, which must receive the same deletions separately.
            var other = new Client("", "app", Path.GetTempPath(), DataSet.sync, false, "", "http") { username = "tree-remove", deviceId = "device-tree-remove-2" };
            other.getAuthToken("app secret", 1);
            other.userId = c.userId;
            string root = c.rootResourceId, d = folder(c, root, "d"), sub = folder(c, d, "sub"), f = file(c, sub, "f"), g = file(c, root, "g");

            // Removing d also marks sub and the file f inside it deleted, as getFileDetail(f)
            // shows.
            Assert.Equal(new[] { 200 }, c.removeFolders(ids(d)).folders.Select(i => i.error.code));
            Assert.Equal(new[] { 200, 404 }, c.removeFiles(ids(g, "fi-unknown")).files.Select(i => i.error.code));
            Assert.Equal(ResourceStatus.deleted, c.getFileDetail(f).state);

            var deleted = new[] { d, sub, f, g };
            // Deleted ids come in the order d, sub, f, g and are handed out once per device: c's
            // second call is empty while other still gets all four.
            Assert.Equal(deleted, c.getDeletedResources().ToArray());
            Assert.Empty(c.getDeletedResources());
            Assert.Equal(deleted, other.getDeletedResources().ToArray());
            Assert.Equal(deleted, c.getSyncChangeLog(0).Where(e => e.@event == "delete").Select(e => e.resource_id));
        }

        [Fact]
        public void moveResources()
        {
            var c = TestServer.signedIn("tree-move");
            string root = c.rootResourceId, x = folder(c, root, "x"), y = folder(c, root, "y"), xx = folder(c, x, "xx");
            // Moving x into xx, its own child, is refused with 409; y moves; the unknown id gets
            // 404.
            var r = new ResourceMoveRequest(ids(x, y, "fo-unknown"), xx).execute(c.accessToken, c.tokenSecret, c.userId).result.resources;
            Assert.Equal(new[] { OperationResult.fail, OperationResult.success, OperationResult.fail }, r.Select(i => i.result).ToArray());
            Assert.Equal(new[] { 409, 200, 404 }, r.Select(i => i.error.code));
            Assert.Equal(xx, c.getFolderDetail(y).parent);
            // An unknown target folder fails the move too.
            Assert.Equal(OperationResult.fail, new ResourceMoveRequest(ids(y), "fo-unknown").execute(c.accessToken, c.tokenSecret, c.userId).result.resources[0].result);
        }

        [Fact]
        public void syncChangeLogSinceATimeWithCleanNamesElseASnapshot()
        {
            var c = TestServer.signedIn("tree-sync", DataSet.sync);
            // The folder and the file share the name p\q:r, and the log cleans it differently for
            // each.
            string root = c.rootResourceId, d = folder(c, root, "p\\q:r"), f = file(c, root, "p\\q:r"), gone = folder(c, d, "gone");
            c.removeFolders(ids(gone));
            var all = c.getSyncChangeLog(0);
            Assert.Equal(new[] { "add", "add", "add", "delete" }, all.Select(e => e.@event));
            // The folder keeps its backslash and loses the colon, giving p\q_r, while the file
            // loses both, giving p_q_r.
            Assert.Equal(new[] { "p\\q_r", "p_q_r" }, all.Take(2).Select(e => e.resource_name));
            // The start time is inclusive: starting at gone's add returns that add and gone's
            // delete.
            Assert.Equal(new[] { gone, gone }, c.getSyncChangeLog(all[2].microtime).Select(e => e.resource_id));

            // 249 renames of d to its own name, each logged after the delete.
            c.renameFolders(Enumerable.Range(0, 249).Select(i => new FolderRenameRequestItem(d, "p\\q:r")).ToList());
            // Starting just after the delete leaves 249 events, still returned as a list.
            Assert.Equal(249, c.getSyncChangeLog(all[3].microtime + 1e-6).Count);
            // 250 events: a snapshot instead, one item per resource, the deleted one as "delete"
            var snap = c.getSyncChangeLog(all[3].microtime);
            // Starting at the delete gives 250 events, so a snapshot comes back instead, here
            // ordered f, d, gone.
            Assert.Equal(new[] { f, d, gone }, snap.Select(e => e.resource_id));
            Assert.Equal(new[] { "add", "add", "delete" }, snap.Select(e => e.@event));
            Assert.Equal(new[] { "p_q_r", "p\\q_r" }, snap.Take(2).Select(e => e.resource_name));
            // a new client of the user, whose root is not known yet, gets the same snapshot
            Assert.Equal(snap.Select(e => e.resource_id), TestServer.signedIn("tree-sync", DataSet.sync).getSyncFolderChangeLogSnapshot().Select(e => e.resource_id));
        }
    }
}
