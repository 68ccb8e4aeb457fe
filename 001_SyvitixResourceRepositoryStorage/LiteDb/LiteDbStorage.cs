using LiteDB;

namespace Syvitix.ResourceRepository.Storage.LiteDb
{
    /// <summary>
    /// A storage that keeps its resources in a LiteDB database file.
    /// </summary>
    public class LiteDbStorage : IStorage
    {
        private readonly LiteDatabase _database;

        /// <summary>
        /// Creates a storage on the database file at <paramref name="filePath"/>, which is created when missing.
        /// </summary>
        /// <param name="filePath">The path of the database file.</param>
        public LiteDbStorage(string filePath)
        {
            _database = new LiteDatabase(new ConnectionString { Filename = filePath });
        }
    }
}
