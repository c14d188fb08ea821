/*
 * Event data carrying a list of FolderDetail items, which starts as an empty list rather than
 * null.
 */
using System;
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class FolderListEventArgs : EventArgs
    {
        public List<FolderDetail> Folders { get; set; }

        public FolderListEventArgs()
        {
            Folders = new List<FolderDetail>();
        }
    }
}
