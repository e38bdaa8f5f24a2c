namespace GALREVAN.Framework.Business;

/// <summary>
/// The user on whose behalf an operation runs; handed to interceptors.
/// </summary>
public class RequestUser
{
}
