using Microsoft.Data.Sqlite;

namespace Syvitix.ResourceRepository.Storage.SqLite
{
    /// <summary>
    /// A storage that keeps its resources in a SQLite database.
    /// </summary>
    public class SqLiteStorage : IStorage
    {
        private readonly SqliteConnection _connection;

        /// <summary>
        /// Creates a storage on a connection for <paramref name="connectionString"/>, which is not opened yet.
        /// </summary>
        /// <param name="connectionString">The native connection string of the database.</param>
        public SqLiteStorage(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
        }
    }
}
