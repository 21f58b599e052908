namespace CommonLibrary.Processor;

public static class MapDataExtension
{
    /// <summary>A copy of the source as TDest, property by property of the same name (as <see cref="Functions.MapData{TSource, TDest}"/>).</summary>
    public static TDest MapData<TDest, TSource>(this TSource source) => Functions.MapData<TSource, TDest>(source);
}
