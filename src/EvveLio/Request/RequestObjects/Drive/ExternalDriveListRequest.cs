/*
 * Gets the drives from drive/list with no parameters. Each item has the fields
 * ExternalDriveCreateRequest sends (name, serial, size) plus the two its answer returns (drive_id,
 * root_resource_id), so a listed drive can be tied back to the one created.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects.Drive
{
    /// <summary>
    /// Lists the user's external drives.
    /// </summary>
    public class ExternalDriveListRequest : RequestParams<ExternalDriveListResponse>
    {
        internal override string endPoint
        {
            get { return "drive/list"; }
        }
    }

    public class ExternalDriveListResponse
    {
        public List<ExternalDriveListItem> drives { get; set; }
    }

    public class ExternalDriveListItem
    {
        public string drive_id { get; set; }
        public string root_resource_id { get; set; }
        public string name { get; set; }
        public string serial { get; set; }
        public long size { get; set; }
    }
}
