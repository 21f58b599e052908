using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using LiteDB;

namespace CommonLibrary.Processor;

/// <summary>
/// A Guid id with a type of its own (ClassId, UserId...): written as the bare Guid in JSON and in LiteDB, ordered as its Guid.
/// </summary>
public interface IStronglyTypedId<TSelf> : IComparable<TSelf> where TSelf : struct, IStronglyTypedId<TSelf>
{
    Guid Value { get; }

    static abstract TSelf From(Guid value);

    int IComparable<TSelf>.CompareTo(TSelf other) => Value.CompareTo(other.Value);
}

public sealed class IdJsonConverter<T> : JsonConverter<T> where T : struct, IStronglyTypedId<T>
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.TokenType == JsonTokenType.Null ? default : T.From(reader.GetGuid());

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.Value);

    public override T ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => T.From(Guid.Parse(reader.GetString()!));

    public override void WriteAsPropertyName(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WritePropertyName(value.Value.ToString());
}

public static class IdMapping
{
    private static int _registered;

    /// <summary>
    /// Maps every id type to a Guid, and DateOnly to a date, in LiteDB's global mapper (the one each local database uses).
    /// </summary>
    public static void RegisterLiteDbIds()
    {
        if (Interlocked.Exchange(ref _registered, 1) == 1)
            return;

        foreach (var type in typeof(IdMapping).Assembly.GetTypes().Where(t => t.IsValueType && t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IStronglyTypedId<>))))
        {
            var value = type.GetProperty("Value")!;
            var from = type.GetMethod("From", BindingFlags.Public | BindingFlags.Static)!;
            BsonMapper.Global.RegisterType(type, o => new BsonValue((Guid)value.GetValue(o)!), b => from.Invoke(null, [b.IsNull ? Guid.Empty : b.AsGuid])!);
        }

        BsonMapper.Global.RegisterType(d => new BsonValue(d.ToDateTime(TimeOnly.MinValue)), b => DateOnly.FromDateTime(b.AsDateTime));

        // The school's settings have no id of their own: there is one record per licence.
        BsonMapper.Global.Entity<Models.SchoolSettingsModel>().Id(p => p.LicenseId, false);
        // The stock book has one record per item.
        BsonMapper.Global.Entity<Models.StockBookModel>().Id(p => p.ItemId, false);

        // LiteDB 5.0.21 shows a type's mapper to other threads before it has all its members (its issue 2536), so two syncs of
        // one type at once could store a record without its id: every record type is mapped here, before any thread uses it.
        var entity = typeof(BsonMapper).GetMethod(nameof(BsonMapper.Entity))!;
        foreach (var type in typeof(IdMapping).Assembly.GetTypes().Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
            entity.MakeGenericMethod(type).Invoke(BsonMapper.Global, null);
    }
}
