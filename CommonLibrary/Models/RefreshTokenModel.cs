/*
 * Record pairing a user's JWT with a refresh token string, its expiry time, license and last
 * change time.
 */
namespace CommonLibrary.Models;

public record RefreshTokenModel
{
    public DateTimeOffset Expired { get; set; }
    public RefreshTokenId Id { get; set; }
    public string JwtToken { get; set; } = string.Empty;
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string RefreshToken { get; set; } = string.Empty;
    public UserId UserId { get; set; }
}
