/*
 * Event data carrying a list of FileDetail items, which starts as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class FileListEventArgs : EventArgs
    {
        public List<FileDetail> Files { get; set; }
        
        public FileListEventArgs()
        {
            Files = new List<FileDetail>();
        }
    }
}
