/*
 * Locates each storage implementation at run time by assembly-qualified type name and turns its
 * public constructor into a delegate that takes an object array. Each property holds a Lazy, so
 * the type lookup and constructor search run on first use and are then reused. The Create methods
 * pack their arguments in constructor order and invoke the cached delegate. When the
 * implementation assembly cannot be found by name, the loader falls back to loading the DLL from
 * the folder of the executing assembly.
 */
using Syvitix.ResourceRepository.Storage;
using System;
using System.IO;
using System.Reflection;

namespace Syvitix.ResourceRepository.Storage.Manager
{
    internal static class StorageLoader
    {
        /// <summary>
        /// A Lazy built from a factory alone is thread-safe and also caches an exception the
        /// factory throws, so a storage whose assembly failed to load keeps throwing on later
        /// calls.
        /// </summary>
        public static Lazy<Func<object[], IStorage>> Directory { get; } = GetLoader("Directory", "DirectoryStorage", typeof(string));

        public static Lazy<Func<object[], IStorage>> Zip { get; } = GetLoader("Zip", "ZipStorage", typeof(string), typeof(bool));

        public static Lazy<Func<object[], IStorage>> LiteDb { get; } = GetLoader("LiteDb", "LiteDbStorage", typeof(string));

        /// <summary>
        /// No parameter types selects the parameterless constructor; CreateMemoryStorage passes an
        /// empty array to match.
        /// </summary>
        public static Lazy<Func<object[], IStorage>> Memory { get; } = GetLoader("Memory", "MemoryStorage");

        /// <summary>
        /// Five strings in the order access key, secret, region, namespace, encryption key;
        /// CreateAmazonS3Storage builds its array in that same order.
        /// </summary>
        public static Lazy<Func<object[], IStorage>> Amazon { get; } = GetLoader("Amazon", "AmazonS3Storage", typeof(string), typeof(string), typeof(string), typeof(string), typeof(string));

        public static Lazy<Func<object[], IStorage>> Azure { get; } = GetLoader("Azure", "AzureBlobStorage", typeof(string), typeof(string));

        public static Lazy<Func<object[], IStorage>> SqlServer { get; } = GetLoader("SqlServer", "SqlServerStorage", typeof(string));

        public static Lazy<Func<object[], IStorage>> PostgreSql { get; } = GetLoader("PostgreSql", "PostgreSqlStorage", typeof(string));

        public static Lazy<Func<object[], IStorage>> MySql { get; } = GetLoader("MySql", "MySqlStorage", typeof(string));

        public static Lazy<Func<object[], IStorage>> SqLite { get; } = GetLoader("SqLite", "SqLiteStorage", typeof(string));

        /// <summary>
        /// Resolves the same Amazon type directly, without the file fallback that GetLoader adds.
        /// </summary>
        public static Lazy<Func<object[], IStorage>> AmazonS3StorageCtor { get; } = new Lazy<Func<object[], IStorage>>(() => GetConstructor(Type.GetType("Syvitix.ResourceRepository.Storage.Amazon.AmazonS3Storage, Syvitix.ResourceRepository.Storage.Amazon", true), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string)));

        public static IStorage CreateSqlServerStorage(string connectionStr)
        {
            return SqlServer.Value(new object[] { connectionStr });
        }

        public static IStorage CreateSqLiteStorage(string connectionStr)
        {
            return SqLite.Value(new object[] { connectionStr });
        }

        public static IStorage CreateMySqlStorage(string connectionStr)
        {
            return MySql.Value(new object[] { connectionStr });
        }

        public static IStorage CreatePostgreSqlStorage(string connectionStr)
        {
            return PostgreSql.Value(new object[] { connectionStr });
        }

        public static IStorage CreateAzureBlobStorage(string connectionStr, string ns)
        {
            return Azure.Value(new object[] { connectionStr, ns });
        }

        public static IStorage CreateMemoryStorage()
        {
            return Memory.Value(new object[0]);
        }

        public static IStorage CreateLiteDbStorage(string filePath)
        {
            return LiteDb.Value(new object[] { filePath });
        }

        /// <summary>
        /// The type name is built as namespace Syvitix.ResourceRepository.Storage.{suffix}.{class}
        /// inside an assembly of the same namespace name; for example "Zip" and "ZipStorage" yield
        /// "Syvitix.ResourceRepository.Storage.Zip.ZipStorage,
        /// Syvitix.ResourceRepository.Storage.Zip".
        /// </summary>
        private static Lazy<Func<object[], IStorage>> GetLoader(string namespaceSuffix, string className, params Type[] paramTypes)
        {
            var assemblyQualifiedTypeName =
                $"Syvitix.ResourceRepository.Storage.{namespaceSuffix}.{className}, Syvitix.ResourceRepository.Storage.{namespaceSuffix}";

            return new Lazy<Func<object[], IStorage>>(
                () =>
                {
                    try
                    {
                        // With throwOnError true a missing assembly raises FileNotFoundException,
                        // handled below; a missing type inside a found assembly raises
                        // TypeLoadException, which is not caught.
                        return GetConstructor(Type.GetType(assemblyQualifiedTypeName, true), paramTypes);
                    }
                    catch (FileNotFoundException)
                    {
                        // When no directory is returned, ?? leaves Path.Combine with just the DLL
                        // file name.
                        var binDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
                        var assembly =
                            Assembly.LoadFrom(Path.Combine(binDir, $"Syvitix.ResourceRepository.Storage.{namespaceSuffix}.dll"));
                        // Passing true makes a missing type throw instead of returning null.
                        var type = assembly.GetType($"Syvitix.ResourceRepository.Storage.{namespaceSuffix}.{className}", true);
                        return GetConstructor(type, paramTypes);
                    }
                });
        }

        public static IStorage CreateDirectoryStorage(string root)
        {
            return Directory.Value(new object[] { root });
        }

        public static IStorage CreateAmazonS3Storage(string access, string secret, string regionEndPoint, string amazonNamespace, string encryptionKey)
        {
            // Null namespace or encryption key values from CreateStorage are passed through as
            // null constructor arguments.
            return Amazon.Value(new object[] { access, secret, regionEndPoint, amazonNamespace, encryptionKey });
        }

        /// <summary>
        /// Unlike the cached loaders, the Stream overload resolves the type and constructor on every
        /// call.
        /// </summary>
        public static IStorage CreateZipStorage(Stream fileStream, bool isWriteMode)
        {
            var zipType = Type.GetType("Syvitix.ResourceRepository.Storage.Zip.ZipStorage, Syvitix.ResourceRepository.Storage.Zip", true);

            // Looks for a (Stream, bool) constructor, separate from the (string, bool) one cached
            // in Zip, and has no file fallback.
            var constructor = GetConstructor(zipType, typeof(Stream), typeof(bool));
            return constructor(new object[] { fileStream, isWriteMode });
        }

        public static IStorage CreateZipStorage(string filePath, bool isWriteMode)
        {
            return Zip.Value(new object[] { filePath, isWriteMode });
        }

        public static Func<object[], IStorage> GetConstructor(Type type, params Type[] paramTypes)
        {
            // Type.GetConstructor matches only public instance constructors with exactly these
            // parameter types in this order.
            var ctor = type.GetConstructor(paramTypes);
            if (ctor == null)
            {
                throw new TypeAccessException("Could not locate requested constructor for type " + type.FullName);
            }

            // Exceptions thrown inside the constructor reach the caller wrapped in
            // TargetInvocationException, and a type that does not implement IStorage fails with
            // InvalidCastException at the cast.
            return o => (IStorage)ctor.Invoke(o);
        }
    }
}
