/*
 * Record for a registration number setup: a list of RegNumberFormatter entries, the classes it
 * covers, and whether it is active.
 */
namespace CommonLibrary.Models;

public record RegistrationNumberModel
{
    public DateTime Added { get; set; }
    public List<ClassId> ClassIds { get; set; } = [];
    public List<RegNumberFormatter> Formats { get; set; } = [];
    public RegNumberId Id { get; set; }
    public bool IsActive { get; set; }
    public LicenseId LicenseId { get; set; }
}
