namespace CommonLibrary.Models;

/// <summary>One condition of a query: the named property equals the value (GeneralQuery.GetExpression).</summary>
public class QueryFilter(string propertyName, object value)
{
    public string PropertyName { get; } = propertyName;
    public object Value { get; } = value;
}
