/*
 * Holds one signed-in session as plain settable properties, registered as a singleton so login,
 * services and pages share it; only the role list is guarded, by a lock that every role method
 * takes. Roles() hands out copies, so callers can enumerate while another thread merges or clears.
 */
using System.Globalization;
using CommonLibrary.Models.ApplicationRoles;
using Radzen;

namespace CommonLibrary.Processor;

/// <summary>
/// The signed-in user's session: one instance shared by the login, the services and the pages.
/// </summary>
public class UserLocalData
{
    private readonly List<Roles> _roles = [];
    private readonly Lock _rolesLock = new();

    public UserId UserId { get; set; }
    public UserId AdminId { get; set; }
    public LicenseId LicenseId { get; set; }
    public SessionId SessionId { get; set; }
    public TermId TermId { get; set; }
    public string SchoolName { get; set; } = string.Empty;
    public string PageTitle { get; set; } = string.Empty;
    public string JwtToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public bool IsLoggedIn { get; set; }
    public bool IsDefaultPassword { get; set; }
    public bool IsInternetAvailable { get; set; }
    public string? ServerUrl { get; set; }
    public string CurrentTheme { get; set; } = string.Empty;
    public string ApplicationVersion { get; set; } = string.Empty;
    public string ApplicationName { get; set; } = string.Empty;
    public bool CanUpdate { get; set; }
    public CultureInfo DefaultCulture { get; set; } = CultureInfo.GetCultureInfo("en-NG");
    public CultureInfo DefaultCultureInfo { get; set; } = CultureInfo.GetCultureInfo("en-GB");
    public FlexWrap FlexWrap { get; set; } = FlexWrap.Wrap;

    public List<Roles> Roles()
    {
        lock (_rolesLock)
            return [.. _roles];
    }

    public List<Roles> Roles(IEnumerable<Roles> roles)
    {
        lock (_rolesLock)
        {
            // Roles already held are skipped by the Roles type's own equality, so holding [A] and
            // passing [A, B] leaves [A, B], and a copy of that is returned.
            _roles.AddRange(roles.Where(r => !_roles.Contains(r)));
            return [.. _roles];
        }
    }

    public void ClearRoles()
    {
        // Clearing does not touch lists already handed out, since those are copies.
        lock (_rolesLock)
            _roles.Clear();
    }
}
