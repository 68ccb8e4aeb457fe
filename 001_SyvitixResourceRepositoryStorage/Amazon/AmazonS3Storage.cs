using Amazon;
using Amazon.S3;

namespace Syvitix.ResourceRepository.Storage.Amazon
{
    /// <summary>
    /// A storage that keeps its resources in Amazon S3.
    /// </summary>
    public class AmazonS3Storage : IStorage
    {
        private readonly AmazonS3Client _client;

        private readonly string _namespace;

        private readonly string _encryptionKey;

        /// <summary>
        /// Creates a storage with an S3 client for the given keys and region; nothing is sent until it is used.
        /// </summary>
        /// <param name="accessKeyId">The access key id.</param>
        /// <param name="secretAccessKey">The secret access key.</param>
        /// <param name="regionEndpoint">The system name of the region, for example <c>eu-west-1</c>.</param>
        /// <param name="ns">The namespace, or null.</param>
        /// <param name="encryptionKey">The encryption key, or null.</param>
        public AmazonS3Storage(string accessKeyId, string secretAccessKey, string regionEndpoint, string ns, string encryptionKey)
        {
            _client = new AmazonS3Client(accessKeyId, secretAccessKey, RegionEndpoint.GetBySystemName(regionEndpoint));
            _namespace = ns;
            _encryptionKey = encryptionKey;
        }
    }
}
