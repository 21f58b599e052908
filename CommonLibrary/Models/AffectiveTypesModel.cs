/*
 * Record for one named affective trait in a group; its Id type matches
 * AffectivePsychModel.AffectivePsychId.
 */
namespace CommonLibrary.Models;

public record AffectiveTypesModel
{
    public string Group { get; set; } = string.Empty;
    public AffectiveId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Name { get; set; } = string.Empty;
}
