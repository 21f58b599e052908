namespace CommonLibrary.Models;

/// <summary>
/// A conversion from a main unit to a target unit by a double factor, with when it was added and
/// its license.
/// </summary>
public record UnitConversionModel
{
    public DateTime Added { get; set; }
    public double ConversionFactor { get; set; }
    public UnitConversionId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public UnitId MainUnitId { get; set; }
    public UnitId TargetUnitId { get; set; }
}
