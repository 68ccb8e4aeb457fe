using Microsoft.Data.SqlClient;

namespace Syvitix.ResourceRepository.Storage.SqlServer
{
    /// <summary>
    /// A storage that keeps its resources in a SQL Server database.
    /// </summary>
    public class SqlServerStorage : IStorage
    {
        private readonly SqlConnection _connection;

        /// <summary>
        /// Creates a storage on a connection for <paramref name="connectionString"/>, which is not opened yet.
        /// </summary>
        /// <param name="connectionString">The native connection string of the database.</param>
        public SqlServerStorage(string connectionString)
        {
            _connection = new SqlConnection(connectionString);
        }
    }
}
