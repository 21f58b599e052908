/*
 * One sale line: item, unit, quantity and amount as a decimal.
 */
namespace CommonLibrary.Models;

public class SalesListModel
{
    public decimal Amount { get; set; }
    public ItemId ItemId { get; set; }
    public int Quantity { get; set; }
    public UnitId UnitId { get; set; }
}
