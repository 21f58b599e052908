namespace CommonLibrary.Processor.CustomAuthorized;

/// <summary>
/// Marks a model property that the local database indexes.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class MemberIndexer : Attribute;
