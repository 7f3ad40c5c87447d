namespace Oblatix.ManicTime.Shared.General;

public static class EnumerableExtensions
{
    /// <summary>
    /// Splits the items into batches of at most <paramref name="size"/>, in order.
    /// </summary>
    public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int size) => items.Chunk(size);
}
