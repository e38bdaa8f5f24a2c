namespace GALREVAN.Framework.Business.Interceptors;

/// <summary>
/// Called, in Order, after an entity of an application was deleted.
/// </summary>
public interface IAfterDeletedInterceptor<T>
{
    int Order { get; }
    Task Intercept(Guid applicationId, T deletedNode, RequestUser actor);
}
