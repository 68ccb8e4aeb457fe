/*
 * Turns a storage connection string into a concrete IStorage: the string is parsed into a
 * key/value dictionary, its StorageType is read, the keys are checked against per-type rules, and
 * the matching StorageLoader method is called with the values it needs. A second entry point takes
 * the same keys split into a base part and a credentials part. It checks that each S3 or Blob key
 * sits in the right part, merges the two dictionaries and sends the result back through the
 * single-string path. Validation runs before construction, so the constructor switch can index
 * required keys directly. The helpers that build native connection strings remove keys from the
 * parsed dictionary they receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvitix.ResourceRepository.Common;
using Syvitix.ResourceRepository.Storage;

namespace Syvitix.ResourceRepository.Storage.Manager
{ 
    public static class StorageFactory
    { 
        /// <summary>
        /// Blob and S3 compare the parameter count with &gt;=, so optional keys may be added;
        /// Directory, Zip and Memory compare with ==, so their counts are exact.
        /// </summary>
        private const int CloudStorageMinimumParameterCount = 4;
        private const int DirectoryStorageMinimumParameterCount = 2;
        private const int ZipStorageMinimumParameterCount = 3;
        private const int MemoryStorageMinimumParameterCount = 1;

        /// <summary>
        /// Allowed keys per storage type; ValidateKnownParameters tests them with Contains on the
        /// list, which uses ordinal string equality, so key names must match in exact case.
        /// </summary>
        private static readonly List<string> ValidDirectoryParameters = new List<string> { "StorageType", "RootPath" };
        private static readonly List<string> ValidZipParameters = new List<string> { "StorageType", "FilePath", "WriteMode" };
        private static readonly List<string> ValidAzureParameters = new List<string> { "StorageType", "Namespace", "AccountName", "AccountKey", "DefaultEndpointsProtocol", "ClientId", "ClientSecret", "TenantId", "SecretUri", "StorageAccount", "SharedAccessSignature" };
        private static readonly List<string> ValidAmazonParameters = new List<string> { "StorageType", "Namespace", "AccessKeyId", "SecretAccessKey", "RegionEndpoint", "EncryptionKey" };
        /// <summary>
        /// These split lists are used only by ValidateParameterCategories for the two-argument
        /// overload; for Blob the base list plus AccountKey is the only split accepted, so the
        /// ClientId/ClientSecret key set cannot be passed that way.
        /// </summary>
        private static readonly List<string> ValidAzureBaseParameters = new List<string> { "StorageType", "Namespace", "AccountName", "DefaultEndpointsProtocol" };
        private static readonly List<string> ValidAzureStorageCredentialsParameters = new List<string> { "AccountKey" };
        private static readonly List<string> ValidAmazonBaseParameters = new List<string> { "StorageType", "Namespace", "RegionEndpoint", "EncryptionKey" };
        private static readonly List<string> ValidAmazonStorageCredentialsParameters = new List<string> { "AccessKeyId", "SecretAccessKey" };

        /// <summary>
        /// Create a new storage object defined by the connection string.
        /// </summary>
        public static IStorage CreateStorage(string connectionString)
        {
            Validator.ValidateArgument(connectionString, "connectionString");
            var connectionStringParameters = ConnectionStringUtil.GetConnectionStringParameters(connectionString, "connectionString");
            var storageType = ConnectionStringUtil.GetStorageType(connectionStringParameters);
            // Runs before the switch so each case can read required keys with the indexer without
            // a KeyNotFoundException; for example an S3 string without RegionEndpoint fails here
            // with a FormatException.
            ValidateConnectionStringParameters(connectionStringParameters, "connectionString");

            switch (storageType)
            {
                case Common.StorageType.Blob:
                    {
                        string ns = null;
                        // Namespace is optional and must be read before GetAzureConnectionString,
                        // which removes it from this same dictionary; read afterwards it would
                        // always be null.
                        connectionStringParameters.TryGetValue("Namespace", out ns);
                        return StorageLoader.CreateAzureBlobStorage(GetAzureConnectionString(connectionStringParameters), ns);
                    }

                case Common.StorageType.S3:
                    {
                        // EncryptionKey and Namespace are optional and are passed as null when
                        // absent; the three keys read with the indexer below are required by
                        // validation.
                        string encryptionKey = null;
                        connectionStringParameters.TryGetValue("EncryptionKey", out encryptionKey);

                        string ns = null;
                        connectionStringParameters.TryGetValue("Namespace", out ns);

                        return StorageLoader.CreateAmazonS3Storage(
                            connectionStringParameters["AccessKeyId"],
                            connectionStringParameters["SecretAccessKey"],
                            connectionStringParameters["RegionEndpoint"],
                            ns,
                            encryptionKey
                        );
                    }

                case Common.StorageType.Directory:
                    {
                        return StorageLoader.CreateDirectoryStorage(connectionStringParameters["RootPath"]);
                    }

                case Common.StorageType.Zip:
                    {
                        // bool.Parse accepts only true or false text, ignoring case, so a
                        // WriteMode such as 1 or yes throws FormatException here rather than
                        // during validation.
                        var writeMode = bool.Parse(connectionStringParameters["WriteMode"]);
                        return StorageLoader.CreateZipStorage(connectionStringParameters["FilePath"], writeMode);
                    }

                case Common.StorageType.Memory:
                    {
                        // No values are needed; validation has already required exactly one
                        // parameter.
                        return StorageLoader.CreateMemoryStorage();
                    }

                case Common.StorageType.SqlServer:
                    {
                        // Validation checks no keys for the database types, so every key except
                        // StorageType goes into the native connection string unchanged.
                        return StorageLoader.CreateSqlServerStorage(GetDbConnectionString(connectionStringParameters));
                    }

                case Common.StorageType.SqLite:
                    {
                        return StorageLoader.CreateSqLiteStorage(GetDbConnectionString(connectionStringParameters));
                    }

                case Common.StorageType.MySql:
                    {
                        return StorageLoader.CreateMySqlStorage(GetDbConnectionString(connectionStringParameters));
                    }

                case Common.StorageType.PostgreSql:
                    {
                        return StorageLoader.CreatePostgreSqlStorage(GetDbConnectionString(connectionStringParameters));
                    }

                case Common.StorageType.LiteDb:
                    {
                        return StorageLoader.CreateLiteDbStorage(connectionStringParameters["FilePath"]);
                    }

                default:
                    throw new ArgumentException(string.Format("Unknown storage type '{0}'.", storageType));
            }
        }

        /// <summary>
        /// Builds one connection string from a base string and a separate credentials string, for
        /// example StorageType, Namespace and RegionEndpoint in the base plus AccessKeyId and
        /// SecretAccessKey in the credentials for S3.
        /// </summary>
        public static IStorage CreateStorage(string baseConnectionString, string storageCredentials)
        {
            Validator.ValidateArgument(baseConnectionString, "baseConnectionString");
            Validator.ValidateArgument(storageCredentials, "storageCredentials");
            var baseParameters = ConnectionStringUtil.GetConnectionStringParameters(baseConnectionString, "baseConnectionString");
            var credentialParameters = ConnectionStringUtil.GetConnectionStringParameters(storageCredentials, "storageCredentials");
            // For S3 and Blob a key found in the wrong half throws ArgumentException; for every
            // other type nothing is checked here and the later CreateStorage call does all
            // validation.
            ValidateParameterCategories(baseParameters, credentialParameters);
            // Union drops pairs identical in both key and value, but a key present in both halves
            // with different values makes ToDictionary throw ArgumentException. The merged
            // dictionary is turned back into a string and parsed again by CreateStorage.
            var completeConnectionString = ConnectionStringUtil.GetConnectionString(baseParameters.Union(credentialParameters).ToDictionary(pair => pair.Key, pair => pair.Value));
            return CreateStorage(completeConnectionString);
        }


        /// <summary>
        /// Verifies the required and optional parameters for the underlying storages constructors.
        /// </summary>
        /// <param name="parameters">The dictionary of parameters.</param>
        /// <param name="argumentName">The name of the argument.</param>
        public static void ValidateConnectionStringParameters(IDictionary<string, string> parameters, string argumentName)
        {
            Validator.ValidateNotNull(parameters, "parameters");
            var storageType = ConnectionStringUtil.GetStorageType(parameters);

            switch (storageType)
            {
                case Common.StorageType.Blob:
                    // Blob accepts either the ClientId, ClientSecret, SecretUri and StorageAccount
                    // set or the DefaultEndpointsProtocol, AccountName and AccountKey set. The
                    // second set alone gives a count of 3, so one more key, such as StorageType,
                    // is needed to reach the minimum of 4.
                    ValidateKnownParameters(storageType, argumentName, parameters, ValidAzureParameters);
                    if ((parameters.Count >= CloudStorageMinimumParameterCount && parameters.ContainsKey("ClientId") && parameters.ContainsKey("ClientSecret") && parameters.ContainsKey("SecretUri") && parameters.ContainsKey("StorageAccount")) ||
                        (parameters.Count >= CloudStorageMinimumParameterCount && parameters.ContainsKey("DefaultEndpointsProtocol") && parameters.ContainsKey("AccountName") && parameters.ContainsKey("AccountKey")))
                    {
                        break;
                    }

                    throw new FormatException(string.Format(
                        "Invalid argument '{0}' format for '{1}' storage. Expecting minimum '{2}' parameters: '[{3}, {4}, {5}, {6}, {7}] or [{8}, {9}, {10}, {11}]'.",
                        argumentName,
                        storageType,
                        CloudStorageMinimumParameterCount,
                        "StorageType", "ClientId", "ClientSecret", "SecretUri", "StorageAccount",
                        "StorageType", "AccountName", "AccountKey", "DefaultEndpointsProtocol"));

                case Common.StorageType.S3:
                    ValidateKnownParameters(storageType, argumentName, parameters, ValidAmazonParameters);
                    // The three required keys give a count of 3, so one further allowed key is
                    // needed to reach 4; Namespace and EncryptionKey remain optional.
                    if (parameters.Count >= CloudStorageMinimumParameterCount && parameters.ContainsKey("AccessKeyId") &&
                        parameters.ContainsKey("SecretAccessKey") && parameters.ContainsKey("RegionEndpoint"))
                    {
                        break;
                    }

                    throw new FormatException(string.Format(
                        "Invalid argument '{0}' format for '{1}' storage. Expecting minimum '{2}' parameters: '{3}, {4}, {5}, {6}'.",
                        argumentName,
                        storageType,
                        CloudStorageMinimumParameterCount,
                        "StorageType", "AccessKeyId", "SecretAccessKey", "RegionEndpoint"));

                case Common.StorageType.Directory:
                    ValidateKnownParameters(storageType, argumentName, parameters, ValidDirectoryParameters);
                    // An exact count of 2, RootPath present and the known-key check together mean
                    // the dictionary holds exactly StorageType and RootPath.
                    if (parameters.Count == DirectoryStorageMinimumParameterCount && parameters.ContainsKey("RootPath"))
                    {
                        break;
                    }

                    throw new FormatException(string.Format(
                        "Invalid argument '{0}' format for '{1}' storage. Expecting '{2}, {3}' parameter.",
                        argumentName,
                        storageType,
                        "StorageType", "RootPath"));

                case Common.StorageType.Zip:
                    ValidateKnownParameters(storageType, argumentName, parameters, ValidZipParameters);
                    // The exact count of 3 leaves exactly StorageType, FilePath and WriteMode; the
                    // WriteMode value itself is not checked here but by bool.Parse in
                    // CreateStorage.
                    if (parameters.Count == ZipStorageMinimumParameterCount && parameters.ContainsKey("FilePath") &&
                        parameters.ContainsKey("WriteMode"))
                    {
                        break;
                    }

                    throw new FormatException(string.Format(
                        "Invalid argument '{0}' format for '{1}' storage. Expecting '{2}, {3}, {4}' parameter.",
                        argumentName,
                        storageType,
                        "StorageType", "FilePath", "WriteMode"));

                case Common.StorageType.Memory:
                    // Memory skips the known-key check and tests only the count, so any single
                    // entry passes and a second entry of any name fails.
                    if (parameters.Count == MemoryStorageMinimumParameterCount)
                    {
                        break;
                    }

                    throw new FormatException(string.Format("Invalid argument '{0}' format for '{1}' storage. Expecting '{2}' parameter.", argumentName, storageType, "StorageType"));

                case Common.StorageType.LiteDb:
                    // No count check here: FilePath is required and StorageType is the only other
                    // key allowed.
                    ValidateKnownParameters(storageType, argumentName, parameters, new[] { "StorageType", "FilePath" });
                    
                    if (parameters.ContainsKey("FilePath"))
                    {
                        break;
                    }

                    throw new FormatException(
                        $"FilePath must be specified for StorageType={Common.StorageType.LiteDb}");


                case Common.StorageType.SqlServer:
                case Common.StorageType.PostgreSql:
                case Common.StorageType.MySql:
                case Common.StorageType.SqLite:
                    // The database types are accepted with any set of keys; their content is left
                    // to the storage constructor.
                    break;

                default:
                    throw new FormatException(string.Format("Unknown StorageType value '{0}'.", storageType));
            }
        }


        /// <summary>
        /// Gets the connection string for Azure Blob and Storage without non Azure storage specific values.
        /// </summary>
        /// <param name="connectionStringElements">The connection string elements.</param>
        /// <returns>The native Azure Blob Storage connection string.</returns>
        private static string GetAzureConnectionString(IDictionary<string, string> connectionStringElements)
        {
            Validator.ValidateNotNull(connectionStringElements, "connectionStringElements");
            // Removes keys from the caller's dictionary in place, so values needed later must be
            // read first; Remove on an absent key just returns false.
            connectionStringElements.Remove("StorageType");
            connectionStringElements.Remove("Namespace");
            return ConnectionStringUtil.GetConnectionString(connectionStringElements);
        }

        /// <summary>
        /// Gets the native database connection string without the storage type value.
        /// </summary>
        /// <param name="connectionStringElements">The connection string elements.</param>
        /// <returns>The database connection string.</returns>
        private static string GetDbConnectionString(IDictionary<string, string> connectionStringElements)
        {
            Validator.ValidateNotNull(connectionStringElements, "connectionStringElements");
            // Only StorageType is stripped; every other key, including ones unknown to the
            // storage, stays in the native string.
            connectionStringElements.Remove("StorageType");
            return ConnectionStringUtil.GetConnectionString(connectionStringElements);
        }

        /// <summary>
        /// Validates the <paramref name="givenParameters"/> contains only <paramref name="knownParameters"/> otherwise throws a <see cref="FormatException"/>.
        /// </summary>
        /// <param name="storageType">The storage type.</param>
        /// <param name="argumentName">The name of the argument.</param>
        /// <param name="givenParameters">The given parameters.</param>
        /// <param name="knownParameters">The known parameters.</param>
        /// <exception cref="System.FormatException">Unexpected '{2}' parameter.</exception>
        private static void ValidateKnownParameters(Common.StorageType storageType, string argumentName, IDictionary<string, string> givenParameters, ICollection<string> knownParameters)
        {
            // Stops at the first unknown key in enumeration order, so one offending key is
            // reported per call; an empty dictionary passes.
            foreach (var param in givenParameters)
            {
                string paramName = param.Key;
                if (!knownParameters.Contains(paramName))
                {
                    throw new FormatException($"Invalid argument '{argumentName}' format for '{storageType}' storage. Unexpected '{paramName}' parameter.");
                }
            }
        }

        private static void ValidateParameterCategories(IDictionary<string,string> baseDictionary, IDictionary<string, string> credentialsDictionary)
        {
            List<string> baseList;
            List<string> credentialsList;
            // The type is read from the base half only, and since neither credentials list
            // contains StorageType, putting it in the credentials fails for S3 and Blob.
            var storageType = ConnectionStringUtil.GetStorageType(baseDictionary);

            switch (storageType)
            {
                case Common.StorageType.S3:
                    baseList = ValidAmazonBaseParameters;
                    credentialsList = ValidAmazonStorageCredentialsParameters;
                    break;

                case Common.StorageType.Blob:
                    baseList = ValidAzureBaseParameters;
                    credentialsList = ValidAzureStorageCredentialsParameters;
                    break;

                default:
                    // Other storage types get no category check.
                    return;
            }

            // FirstOrDefault gives null when every key is allowed, including for an empty
            // dictionary; missing required keys are caught later by
            // ValidateConnectionStringParameters.
            var errorKey = baseDictionary.Keys.FirstOrDefault(k => !baseList.Contains(k));
            if (errorKey != null)
            {
                throw new ArgumentException("The parameter '" + errorKey + "' is not a valid base connection string parameter.");
            }
            errorKey = credentialsDictionary.Keys.FirstOrDefault(k => !credentialsList.Contains(k));
            if (errorKey != null)
            {
                throw new ArgumentException("The parameter '" + errorKey + "' is not a valid storage credential parameter.");
            }
        }
    }
}
