/*
 * Holds one snapshotted volume: the path given to startVss, the identifier AddToSnapshotSet
 * returned, and the snapshot device path filled in after creation.
 */
using System;


using EvveLio.Utilities;

namespace VSS
{
    class VolumeInformationHolder
    {
        public string volume;
        public Guid guid;
        public string vssVolumePath;
        public VolumeInformationHolder(string volume, Guid guid, string vssVolumePath)
        {
            this.volume = volume;
            this.guid = guid;
            this.vssVolumePath = vssVolumePath;
        }
    }
}
