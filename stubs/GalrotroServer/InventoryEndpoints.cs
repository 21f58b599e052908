// Part of the stand-in for the Galrotro server (see README): inventory and student sales — deletions of units, conversions,
// items, stock received and sales, and the stock book, each item's quantity in its own unit, kept from the stock and the sales.
using CommonLibrary.Models;
using CommonLibrary.Processor;
using LiteDB;

namespace GalrotroServer;

public static class InventoryEndpoints
{
    public static void MapInventory(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<ServerStore>();

        app.MapDelete("/Inventory/DeleteUnit/{id:guid}", (Guid id, HttpContext context) => Delete<UnitModel>(store, context, id, ClientServerSyncType.UnitMeasurement, "Unit"));
        app.MapDelete("/Inventory/DeleteUnitConv/{id:guid}", (Guid id, HttpContext context) => Delete<UnitConversionModel>(store, context, id, ClientServerSyncType.UnitConverter, "Unit conversion"));
        app.MapDelete("/Inventory/DeleteItem/{id:guid}", (Guid id, HttpContext context) => Delete<ItemsModel>(store, context, id, ClientServerSyncType.Items, "Item"));
        app.MapDelete("/Inventory/DeleteStock/{id:guid}", (Guid id, HttpContext context) => Delete<StockModel>(store, context, id, ClientServerSyncType.Stock, "Stock"));
        app.MapDelete("/Sales/DeleteStudentSales/{id:guid}", (Guid id, HttpContext context) => Delete<StudentSalesModel>(store, context, id, ClientServerSyncType.Sales, "Sales"));
    }

    private static QueryMessage Delete<T>(ServerStore store, HttpContext context, Guid id, ClientServerSyncType type, string name)
    {
        var school = context.Caller().LicenseId;
        if (store.Records(typeof(T)).FindOne(Query.And(Query.EQ("_id", id), Query.EQ(nameof(LicenseId), school.Value))) is null)
            return new QueryMessage { StatusCode = QueryMessage.Status.HttpError, Message = $"{name} not found" };

        store.RecordDeletion(school, type, id);
        if (type is ClientServerSyncType.Stock or ClientServerSyncType.Sales)
            PostStockBooks(store, school);
        return new QueryMessage { StatusCode = QueryMessage.Status.Success, Message = $"{name} deleted" };
    }

    /// <summary>
    /// The stock book of every item of the school: the stock received less the sales, each line turned into the item's
    /// default unit through the conversions (a line in a unit that none converts is left out). Only changed books are stamped.
    /// </summary>
    public static void PostStockBooks(ServerStore store, LicenseId school)
    {
        var conversions = store.Changed<UnitConversionModel>(school);
        var lines = store.Changed<StockModel>(school).SelectMany(p => p.Stocks).Select(p => (p.ItemId, p.UnitId, Quantity: (double)p.Quantity))
            .Concat(store.Changed<StudentSalesModel>(school).SelectMany(p => p.Sales).Select(p => (p.ItemId, p.UnitId, Quantity: -(double)p.Quantity)))
            .ToList();
        store.Store(school, store.Changed<ItemsModel>(school).Select(item => new StockBookModel
        {
            ItemId = item.Id, UnitId = item.DefaultUnitId,
            StockCount = (int)Math.Round(lines.Where(p => p.ItemId == item.Id).Sum(p => p.Quantity * Factor(conversions, p.UnitId, item.DefaultUnitId)))
        }));
    }

    /// <summary>How many of one unit make one of another: 1 when they are the same, the factor of a conversion either way, else 0.</summary>
    public static double Factor(List<UnitConversionModel> conversions, UnitId from, UnitId to)
        => from == to ? 1
            : conversions.FirstOrDefault(p => p.MainUnitId == from && p.TargetUnitId == to)?.ConversionFactor
              ?? 1 / (conversions.FirstOrDefault(p => p.MainUnitId == to && p.TargetUnitId == from)?.ConversionFactor ?? double.PositiveInfinity);
}
