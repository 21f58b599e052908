/*
 * Record for one named arm of a class, tied to its ClassId and license, with the times it was
 * added and last modified.
 */
namespace CommonLibrary.Models;

public record ClassArmsModel
{
    public DateTime Added { get; set; }
    public ClassId ClassId { get; set; }
    public ClassArmId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Name { get; set; } = string.Empty;
}
