using System.IO;

namespace VSS
{
    /// <summary>
    /// Opens a file for reading, through a shadow copy where the accessor has one.
    /// </summary>
    public interface IFileAccessor
    {
        Stream getFileStream(string filePath);
    }
}
