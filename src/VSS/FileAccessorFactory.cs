using EvveLio.Request.RequestObjects;

namespace VSS
{
    public static class FileAccessorFactory
    {
        // Backup and sync both read through VSS, which falls back to the live file.
        public static IFileAccessor getFileAccessor(DataSet dataset)
        {
            return new VSSFileAccessor();
        }
    }
}
