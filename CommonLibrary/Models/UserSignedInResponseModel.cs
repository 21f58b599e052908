/*
 * What sign-in returns: a JWT, a refresh token and when it expires, and the license.
 */
namespace CommonLibrary.Models;

public class UserSignedInResponseModel
{
    public string JwtToken { get; set; } = string.Empty;
    public LicenseId LicenseId { get; set; }
    public DateTimeOffset RefreshExpired { get; set; }
    public string RefreshToken { get; set; } = string.Empty;
}
