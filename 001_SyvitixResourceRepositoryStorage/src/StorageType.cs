namespace Syvitix.ResourceRepository.Common
{
    /// <summary>
    /// The kinds of storage a connection string can name in its <c>StorageType</c> value.
    /// </summary>
    public enum StorageType
    {
        /// <summary>Azure Blob Storage.</summary>
        Blob,

        /// <summary>Amazon S3.</summary>
        S3,

        /// <summary>A folder of the file system.</summary>
        Directory,

        /// <summary>A zip file.</summary>
        Zip,

        /// <summary>The process memory.</summary>
        Memory,

        /// <summary>A SQL Server database.</summary>
        SqlServer,

        /// <summary>A SQLite database.</summary>
        SqLite,

        /// <summary>A MySQL database.</summary>
        MySql,

        /// <summary>A PostgreSQL database.</summary>
        PostgreSql,

        /// <summary>A LiteDB database file.</summary>
        LiteDb
    }
}
