using System.Collections.ObjectModel;

namespace privoLio.AIIntegration.StatusApp
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Sorts the collection in place, largest key first, by moving items, so bound views keep
        /// their item containers.
        /// </summary>
        public static void SortDesc<TSource, TKey>(this ObservableCollection<TSource> collection, Func<TSource, TKey> keySelector)
        {
            var sorted = collection.OrderByDescending(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = collection.IndexOf(sorted[i]);
                if (oldIndex != i)
                {
                    collection.Move(oldIndex, i);
                }
            }
        }
    }
}
