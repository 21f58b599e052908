/*
 * One stock posting: who posted it and when, a narration, and its lines, each an item, unit and
 * quantity.
 */
namespace CommonLibrary.Models;

public record StockModel
{
    public StockId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }
    public LicenseId LicenseId { get; set; }
    public string Narration { get; set; } = string.Empty;
    public DateTime Posted { get; set; }
    public UserId PostedBy { get; set; }
    public List<StockListModel> Stocks { get; set; } = [];
}
