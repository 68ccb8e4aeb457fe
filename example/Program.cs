using System;
using Syvitix.Caches;
using Syvitix.ResourceRepository.Storage;
using Syvitix.ResourceRepository.Storage.Manager;

namespace Syvitix.Example
{
    /// <summary>
    /// Gets a storage for each connection string given as an argument, through a cache of two.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints the storage class of each argument, then the connection strings still cached.
        /// </summary>
        /// <param name="args">The connection strings.</param>
        public static void Main(string[] args)
        {
            var storages = new ConcurrentLruCache<string, IStorage>(2);
            foreach (var connectionString in args)
            {
                try
                {
                    Console.WriteLine($"{connectionString}: {storages.GetOrAdd(connectionString, StorageFactory.CreateStorage).GetType().Name}");
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"{connectionString}: {exception.GetBaseException().Message}");
                }
            }

            Console.WriteLine("Cached: " + string.Join(" | ", storages.Keys));
        }
    }
}
