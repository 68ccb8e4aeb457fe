/*
 * xUnit tests for StorageFactory.CreateStorage. They check which storage class each StorageType
 * yields, that a base string is merged with a separate credentials string, and which inputs fail
 * with which exception. Each test instance gets its own temporary path, which is substituted for
 * {0} and removed in Dispose. Failures raised inside a storage constructor are expected to come
 * back wrapped in TargetInvocationException.
 */
using System;
using System.IO;
using System.Reflection;
using Syvitix.ResourceRepository.Storage.Manager;
using Xunit;

namespace Syvitix.Tests
{
    public class StorageFactoryTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the name unique for each test instance, because xUnit creates a new
        /// instance for every case; the path is not created here.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "syvitix-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Zip and LiteDb leave a file and Directory leaves a folder. Directory.Delete without
            // recursion removes only an empty folder.
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }
            else if (Directory.Exists(_path))
            {
                Directory.Delete(_path);
            }
        }

        // Where a string names a path ({0}), the storage creates it.
        [Theory]
        [InlineData(" StorageType = memory ;;", "MemoryStorage")]
        [InlineData("StorageType=Directory;RootPath={0}", "DirectoryStorage")]
        [InlineData("StorageType=Zip;FilePath={0};WriteMode=true", "ZipStorage")]
        [InlineData("StorageType=LiteDb;FilePath={0}", "LiteDbStorage")]
        [InlineData("StorageType=S3;AccessKeyId=id;SecretAccessKey=secret;RegionEndpoint=eu-west-1;Namespace=bucket", "AmazonS3Storage")]
        [InlineData("StorageType=Blob;DefaultEndpointsProtocol=https;AccountName=account;AccountKey=a2V5eQ==;Namespace=box", "AzureBlobStorage")]
        [InlineData("StorageType=Blob;ClientId=id;ClientSecret=secret;TenantId=tenant;SecretUri=https://localhost/secret;StorageAccount=account", "AzureBlobStorage")]
        [InlineData("StorageType=SqlServer;Server=localhost;Database=repository", "SqlServerStorage")]
        [InlineData("StorageType=PostgreSql;Host=localhost;Database=repository", "PostgreSqlStorage")]
        [InlineData("StorageType=MySql;Server=localhost;Database=repository", "MySqlStorage")]
        [InlineData("StorageType=SqLite;Data Source=:memory:", "SqLiteStorage")]
        public void CreateStorage_ReturnsStorageOfItsType(string connectionString, string className)
        {
            var storage = StorageFactory.CreateStorage(string.Format(connectionString, _path));
            Assert.Equal(className, storage.GetType().Name);
            // The path exists afterwards exactly when the string named it, so the other storage
            // kinds are shown not to create it.
            Assert.Equal(connectionString.Contains("{0}"), Path.Exists(_path));
        }

        [Theory]
        [InlineData("StorageType=S3;RegionEndpoint=eu-west-1;Namespace=bucket", "AccessKeyId=id;SecretAccessKey=secret", "AmazonS3Storage")]
        [InlineData("StorageType=Blob;DefaultEndpointsProtocol=https;AccountName=account", "AccountKey=a2V5eQ==", "AzureBlobStorage")]
        public void CreateStorage_MergesBaseAndCredentials(string baseConnectionString, string storageCredentials, string className)
        {
            Assert.Equal(className, StorageFactory.CreateStorage(baseConnectionString, storageCredentials).GetType().Name);
        }

        [Fact]
        public void CreateStorage_RejectsCredentialInBaseString()
        {
            // A credential key in the base string is expected to raise ArgumentException, not
            // FormatException.
            Assert.Throws<ArgumentException>(() => StorageFactory.CreateStorage("StorageType=S3;RegionEndpoint=eu-west-1;AccessKeyId=id", "SecretAccessKey=secret"));
        }

        [Fact]
        public void CreateStorage_RejectsNullOrEmptyString()
        {
            Assert.Throws<ArgumentNullException>(() => StorageFactory.CreateStorage(null));
            // Null raises ArgumentNullException, while a white-space-only string raises a plain
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => StorageFactory.CreateStorage(" "));
        }

        [Theory]
        [InlineData("StorageType=Memory;Junk")]
        [InlineData("StorageType=Memory;StorageType=Memory")]
        [InlineData("storagetype=Memory")]
        [InlineData("StorageType=Tape")]
        [InlineData("StorageType=Directory;RootPath=/tmp;Colour=red")]
        [InlineData("StorageType=Directory")]
        [InlineData("StorageType=S3;AccessKeyId=id;SecretAccessKey=secret")]
        [InlineData("StorageType=LiteDb")]
        [InlineData("StorageType=Blob;DefaultEndpointsProtocol=https;AccountName=account")]
        [InlineData("StorageType=Memory;Namespace=box")]
        [InlineData("StorageType=Zip;FilePath=/tmp/a.zip;WriteMode=yes")]
        public void CreateStorage_RejectsMalformedString(string connectionString)
        {
            // The cases are a segment with no '=', a repeated key, a key in the wrong case (keys
            // compare ordinally), an unknown type, an unknown parameter, a missing required
            // parameter, Blob with neither an account key nor a client id, Namespace given for
            // Memory, and a WriteMode that is not a bool.
            Assert.Throws<FormatException>(() => StorageFactory.CreateStorage(connectionString));
        }

        [Theory]
        [InlineData("StorageType=Zip;FilePath={0};WriteMode=false", typeof(FileNotFoundException))]
        [InlineData("StorageType=SqLite;Colour=red", typeof(ArgumentException))]
        public void CreateStorage_PassesOnStorageFailure(string connectionString, Type innerType)
        {
            // Here the storage itself fails: the zip file is missing in read mode, or SQLite
            // rejects an unknown keyword. The original exception is expected as the
            // InnerException.
            var exception = Assert.Throws<TargetInvocationException>(() => StorageFactory.CreateStorage(string.Format(connectionString, _path)));
            Assert.IsType(innerType, exception.InnerException);
        }
    }
}
