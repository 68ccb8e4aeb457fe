using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvitix.ResourceRepository.Common
{
    /// <summary>
    /// Reads and writes connection strings of the form <c>Key=value;Key=value</c>.
    /// </summary>
    public static class ConnectionStringUtil
    {
        /// <summary>
        /// Splits a connection string into a new dictionary of its parameters, keys compared ordinally.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>The parameters by key.</returns>
        /// <exception cref="FormatException">A segment has no key, or a key is given twice.</exception>
        public static IDictionary<string, string> GetConnectionStringParameters(string connectionString, string argumentName)
        {
            var parameters = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var segment in connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // Only the first '=' separates, since Azure account keys and SAS tokens hold '=' too.
                var separator = segment.IndexOf('=');
                var key = separator > 0 ? segment.Substring(0, separator).Trim() : string.Empty;
                if (key.Length == 0)
                {
                    throw new FormatException($"Invalid argument '{argumentName}' format. Expecting 'key=value' segments.");
                }

                if (parameters.ContainsKey(key))
                {
                    throw new FormatException($"Invalid argument '{argumentName}' format. Parameter '{key}' is given more than once.");
                }

                parameters.Add(key, segment.Substring(separator + 1).Trim());
            }

            return parameters;
        }

        /// <summary>
        /// Gets the storage type named by the <c>StorageType</c> parameter, case ignored.
        /// </summary>
        /// <param name="parameters">The connection string parameters.</param>
        /// <returns>The storage type.</returns>
        /// <exception cref="FormatException">The parameter is missing or names no storage type.</exception>
        public static StorageType GetStorageType(IDictionary<string, string> parameters)
        {
            string value;
            if (parameters.TryGetValue("StorageType", out value))
            {
                foreach (var storageType in Enum.GetValues<StorageType>())
                {
                    if (string.Equals(storageType.ToString(), value, StringComparison.OrdinalIgnoreCase))
                    {
                        return storageType;
                    }
                }
            }

            throw new FormatException($"Missing or unknown 'StorageType' value '{value}'.");
        }

        /// <summary>
        /// Joins the parameters back into a connection string.
        /// </summary>
        /// <param name="parameters">The connection string parameters.</param>
        /// <returns>The connection string, as <c>key=value;key=value</c>.</returns>
        public static string GetConnectionString(IDictionary<string, string> parameters)
        {
            return string.Join(";", parameters.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
