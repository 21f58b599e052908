// Part of the stand-in for the Galrotro server (see README): sign-in, tokens, the licence check and the user's own records.
using System.Text.Json;
using CommonLibrary.Models;
using CommonLibrary.Processor;

namespace GalrotroServer;

public static class LoginEndpoints
{
    public static void MapLogin(this WebApplication app)
    {
        app.MapPost("/Login/Login", (StaffModel user, ServerStore store) =>
        {
            var staff = store.Staff.FindOne(p => p.Email == user.Email.Trim().ToLower());
            if (staff is null || staff.Password != ServerStore.Hash(user.Password))
                return new QueryMessage { StatusCode = QueryMessage.Status.FailedToAuthenticate, Message = "Invalid Email Address or Password" };

            return new QueryMessage { StatusCode = QueryMessage.Status.Success, Message = JsonSerializer.Serialize(store.IssueTokens(staff.Id, staff.LicenseId)) };
        });

        app.MapPost("/Login/RefreshToken", (UserSignedInResponseModel tokens, ServerStore store) =>
        {
            var refresh = store.Tokens.FindOne(p => p.Id == tokens.RefreshToken && p.IsRefresh);
            if (refresh is null)
                return new QueryMessage { StatusCode = QueryMessage.Status.FailedToAuthenticate, Message = "Unknown refresh token" };
            if (refresh.Expires <= DateTimeOffset.UtcNow)
                return new QueryMessage { StatusCode = QueryMessage.Status.Expired, Message = "Refresh token expired" };

            store.Tokens.DeleteMany(p => p.Id == tokens.RefreshToken || p.Id == tokens.JwtToken);
            return new QueryMessage { StatusCode = QueryMessage.Status.Success, Message = JsonSerializer.Serialize(store.IssueTokens(refresh.UserId, refresh.LicenseId)) };
        });

        // Stands in for the licence server, which is not to be had: it never grants a licence.
        app.MapPost("/Administration/QueryLicense", (LicenseModel license, HttpContext context, ServerStore store) =>
        {
            var staff = store.Staff.FindById(context.Caller().UserId.Value);
            return new LicenseModel { Id = license.Id, SchoolName = store.SchoolName, AdminId = staff?.Id ?? UserId.Empty, IsActive = false };
        });

        app.MapPost("/User/GetDetails", (HttpContext context, ServerStore store) =>
            store.Staff.FindById(context.Caller().UserId.Value) is { } staff ? Results.Json(staff with { Password = string.Empty }) : Results.NotFound());

        app.MapGet("/User/Roles/{id:guid}", (Guid id, HttpContext context, ServerStore store) =>
        {
            var (userId, school) = (new UserId(id), context.Caller().LicenseId);
            return store.Roles.FindOne(p => p.UserId == userId && p.LicenseId == school) is { } roles ? Results.Json(roles) : Results.NotFound();
        });

        app.MapGet("/School/QuerySettings", (HttpContext context, ServerStore store) =>
            store.Settings.FindById(context.Caller().LicenseId.Value));

        app.MapGet("/Websocket/Ping", () => true);
    }
}
