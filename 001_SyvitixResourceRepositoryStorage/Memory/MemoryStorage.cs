using System.Collections.Generic;

namespace Syvitix.ResourceRepository.Storage.Memory
{
    /// <summary>
    /// A storage that keeps its resources in the memory of the process.
    /// </summary>
    public class MemoryStorage : IStorage
    {
        private readonly Dictionary<string, byte[]> _resources;

        /// <summary>
        /// Creates an empty storage.
        /// </summary>
        public MemoryStorage()
        {
            _resources = new Dictionary<string, byte[]>();
        }
    }
}
