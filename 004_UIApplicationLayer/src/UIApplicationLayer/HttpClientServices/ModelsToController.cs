namespace UIApplicationLayer.HttpClientServices;

/// <summary>
/// A server route that a model is read from or sent to, by the model's name.
/// </summary>
public sealed record ModelsToController(string Controller, string Route)
{
    public static readonly ModelsToController Question = new("Question", "All");
}

public static class ModelsToControllerExtensions
{
    public static Task<T> HttpClientQueryGet<T>(this IHttpClientService client, ModelsToController route, CancellationToken cancellationToken = default)
        => client.HttpClientQueryGet<T>("", route.Controller, route.Route, cancellationToken);
}
