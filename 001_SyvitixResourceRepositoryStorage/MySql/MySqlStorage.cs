using MySqlConnector;

namespace Syvitix.ResourceRepository.Storage.MySql
{
    /// <summary>
    /// A storage that keeps its resources in a MySQL database.
    /// </summary>
    public class MySqlStorage : IStorage
    {
        private readonly MySqlConnection _connection;

        /// <summary>
        /// Creates a storage on a connection for <paramref name="connectionString"/>, which is not opened yet.
        /// </summary>
        /// <param name="connectionString">The native connection string of the database.</param>
        public MySqlStorage(string connectionString)
        {
            _connection = new MySqlConnection(connectionString);
        }
    }
}
