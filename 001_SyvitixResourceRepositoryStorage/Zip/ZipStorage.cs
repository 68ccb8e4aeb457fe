using System.IO;
using System.IO.Compression;

namespace Syvitix.ResourceRepository.Storage.Zip
{
    /// <summary>
    /// A storage that keeps its resources in a zip archive.
    /// </summary>
    public class ZipStorage : IStorage
    {
        private readonly ZipArchive _archive;

        /// <summary>
        /// Creates a storage on the zip archive in <paramref name="fileStream"/>.
        /// </summary>
        /// <param name="fileStream">The stream of the archive.</param>
        /// <param name="isWriteMode">Whether the archive is opened for update rather than read only.</param>
        public ZipStorage(Stream fileStream, bool isWriteMode)
        {
            _archive = new ZipArchive(fileStream, isWriteMode ? ZipArchiveMode.Update : ZipArchiveMode.Read);
        }

        /// <summary>
        /// Creates a storage on the zip file at <paramref name="filePath"/>, which is created when missing in write mode.
        /// </summary>
        /// <param name="filePath">The path of the zip file.</param>
        /// <param name="isWriteMode">Whether the archive is opened for update rather than read only.</param>
        /// <exception cref="FileNotFoundException">The file is missing in read mode.</exception>
        public ZipStorage(string filePath, bool isWriteMode)
            : this(isWriteMode ? new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite) : File.OpenRead(filePath), isWriteMode)
        {
        }
    }
}
