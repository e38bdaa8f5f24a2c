namespace GALREVAN.Framework.Cache;

/// <summary>The cache that repositories are given.</summary>
public interface ICacheService
{
}

/// <summary>A cache service that holds nothing, for hosts without a cache.</summary>
public class CacheService : ICacheService
{
}
