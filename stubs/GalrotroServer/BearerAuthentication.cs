// Part of the stand-in for the Galrotro server (see README): the bearer token check in front of every route but sign-in.
using CommonLibrary.Processor;

namespace GalrotroServer;

public record Caller(UserId UserId, LicenseId LicenseId);

public class BearerAuthentication(RequestDelegate next)
{
    private static readonly string[] Anonymous = ["/Login/", "/Software/", "/School/Logo/", "/SchoolFees/Receipt/"];

    public async Task InvokeAsync(HttpContext context, ServerStore store)
    {
        if (Anonymous.Any(p => context.Request.Path.StartsWithSegments(p.TrimEnd('/'))))
        {
            await next(context);
            return;
        }

        var token = context.BearerToken();
        var issued = string.IsNullOrEmpty(token) ? null : store.Tokens.FindOne(p => p.Id == token && !p.IsRefresh);
        if (issued is null || issued.Expires <= DateTimeOffset.UtcNow)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }

        context.Items[nameof(Caller)] = new Caller(issued.UserId, issued.LicenseId);
        await next(context);
    }
}

public static class CallerExtensions
{
    public static Caller Caller(this HttpContext context) => (Caller)context.Items[nameof(Caller)]!;

    public static string BearerToken(this HttpContext context)
        => context.Request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ", StringComparison.Ordinal) ? header[7..] : string.Empty;
}
