using System;
using Azure.Identity;
using Azure.Storage.Blobs;
using Syvitix.ResourceRepository.Common;

namespace Syvitix.ResourceRepository.Storage.Azure
{
    /// <summary>
    /// A storage that keeps its resources in a container of Azure Blob Storage.
    /// </summary>
    public class AzureBlobStorage : IStorage
    {
        private readonly BlobContainerClient _container;

        /// <summary>
        /// Creates a storage with a client for the container <paramref name="ns"/>; nothing is sent until it is used.
        /// </summary>
        /// <param name="connectionString">A native Azure connection string, or the service-principal form with ClientId, ClientSecret, TenantId and StorageAccount.</param>
        /// <param name="ns">The container name, or null for the root container.</param>
        public AzureBlobStorage(string connectionString, string ns)
        {
            var parameters = ConnectionStringUtil.GetConnectionStringParameters(connectionString, "connectionString");
            var service = parameters.ContainsKey("ClientId")
                ? new BlobServiceClient(
                    new Uri($"https://{parameters["StorageAccount"]}.blob.core.windows.net"),
                    new ClientSecretCredential(parameters["TenantId"], parameters["ClientId"], parameters["ClientSecret"]))
                : new BlobServiceClient(connectionString);
            _container = service.GetBlobContainerClient(ns ?? BlobContainerClient.RootBlobContainerName);
        }
    }
}
