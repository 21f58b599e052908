/*
 * The count held of one item in one unit, under a license.
 */
namespace CommonLibrary.Models;

public class StockBookModel
{
    public ItemId ItemId { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public int StockCount { get; set; }
    public UnitId UnitId { get; set; }
}
