/*
 * One line of a stock posting: an item, its unit and a quantity.
 */
namespace CommonLibrary.Models;

public class StockListModel
{
    public ItemId ItemId { get; set; }
    public int Quantity { get; set; }
    public UnitId UnitId { get; set; }
}
