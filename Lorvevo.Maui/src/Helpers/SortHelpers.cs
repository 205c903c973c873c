/*
 * Sorts folder and album lists in place, by label or by creation date, in either direction. The
 * two public helpers only choose which fields to read. They then pass the list to the shared
 * generic sort. That sort leaves a null list or Custom order untouched, and keeps the incoming
 * order for ties.
 */
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using System;
using System.Collections.Generic;

namespace Lorvevo.Helpers
{
    // Tri des dossiers sur place : Custom garde l'ordre du serveur
    public static class FolderSortHelper
    {
        public static void SortList(List<FolderDetail> folders, FoldersSorting sorting, SortDirection direction)
        {
            SortHelper.Sort(folders, sorting, direction, f => f.Label, f => f.CreatedDate);
        }
    }

    // Tri des albums sur place : Custom garde l'ordre du serveur
    public static class AlbumSortHelper
    {
        public static void SortList(List<AlbumDetail> albums, FoldersSorting sorting, SortDirection direction)
        {
            SortHelper.Sort(albums, sorting, direction, a => a.Label, a => a.CreatedDate);
        }
    }

    internal static class SortHelper
    {
        /// <summary>
        /// Pairs each item with its position, sorts the pairs, then writes the items back into the
        /// same list, so callers holding that list see the new order.
        /// </summary>
        public static void Sort<T>(List<T> list, FoldersSorting sorting, SortDirection direction, Func<T, string> label, Func<T, long> creationDate)
        {
            if (list == null || sorting == FoldersSorting.Custom)
                return;

            // Any sorting value other than Name or Custom sorts by creation date. Names compare
            // ignoring case, under the current culture.
            Comparison<T> comparison = sorting == FoldersSorting.Name
                ? (x, y) => string.Compare(label(x), label(y), StringComparison.CurrentCultureIgnoreCase)
                : (x, y) => creationDate(x).CompareTo(creationDate(y));

            // Tri stable : à égalité, l'ordre du serveur est gardé
            var indexed = new List<(T Item, int Index)>(list.Count);
            for (int i = 0; i < list.Count; i++)
                indexed.Add((list[i], i));

            // Descending flips only the key comparison, not the index tie-break: two equal names
            // at positions 2 and 5 keep the item from 2 first in both directions.
            int sign = direction == SortDirection.Descending ? -1 : 1;
            indexed.Sort((a, b) =>
            {
                int result = comparison(a.Item, b.Item) * sign;
                return result != 0 ? result : a.Index.CompareTo(b.Index);
            });

            for (int i = 0; i < list.Count; i++)
                list[i] = indexed[i].Item;
        }
    }
}
