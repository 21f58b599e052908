/*
 * Record for one item of a license: its name, default unit and visibility, and the classes it
 * applies to, an empty list by default.
 */
namespace CommonLibrary.Models;

public record ItemsModel
{
    public DateTime Added { get; set; }
    public List<ClassId> ClassIds { get; set; } = [];
    public UnitId DefaultUnitId { get; set; }
    public ItemId Id { get; set; }
    public bool IsVisible { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Name { get; set; } = string.Empty;
}
