/*
 * A unit, as StockBookModel and StockListModel refer to by UnitId, with name, description, added
 * time and license.
 */
namespace CommonLibrary.Models;

public record UnitModel
{
    public DateTime Added { get; set; }
    public string Description { get; set; } = string.Empty;
    public UnitId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Name { get; set; } = string.Empty;
}
