namespace Syvitix.ResourceRepository.Storage
{
    /// <summary>
    /// A store of resources, as created by the storage factory from a connection string.
    /// </summary>
    public interface IStorage
    {
    }
}
