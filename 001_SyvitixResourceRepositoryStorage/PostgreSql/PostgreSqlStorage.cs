using Npgsql;

namespace Syvitix.ResourceRepository.Storage.PostgreSql
{
    /// <summary>
    /// A storage that keeps its resources in a PostgreSQL database.
    /// </summary>
    public class PostgreSqlStorage : IStorage
    {
        private readonly NpgsqlConnection _connection;

        /// <summary>
        /// Creates a storage on a connection for <paramref name="connectionString"/>, which is not opened yet.
        /// </summary>
        /// <param name="connectionString">The native connection string of the database.</param>
        public PostgreSqlStorage(string connectionString)
        {
            _connection = new NpgsqlConnection(connectionString);
        }
    }
}
