using System.IO;

namespace Syvitix.ResourceRepository.Storage.Directory
{
    /// <summary>
    /// A storage that keeps its resources in a folder of the file system.
    /// </summary>
    public class DirectoryStorage : IStorage
    {
        private readonly DirectoryInfo _root;

        /// <summary>
        /// Creates a storage on the <paramref name="root"/> folder, creating the folder when it is missing.
        /// </summary>
        /// <param name="root">The path of the root folder.</param>
        public DirectoryStorage(string root)
        {
            _root = new DirectoryInfo(root);
            _root.Create();
        }
    }
}
