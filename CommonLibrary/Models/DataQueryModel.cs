namespace CommonLibrary.Models;

/// <summary>
/// A sync request: what to do (TypeEnum), the records (Data) or the time of the client's last copy (LastModified).
/// </summary>
public class DataQueryModel<T>
{
    public QueryTypeEnum TypeEnum { get; set; }
    public T Data { get; set; } = default!;
    public DateTimeOffset LastModified { get; set; }
}

public enum QueryTypeEnum
{
    GetAll,
    GetAllSinceLastUpdated,
    Create,
    Insert,
    Update,
    InsertUpdateOrDelete
}
