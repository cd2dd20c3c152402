/*
 * Builds one page of a query as a List<T> that also knows its page number and page count. Both
 * factories run two queries, a count of all rows and a fetch of one page, then hand both to the
 * constructor. CreateAsync needs a query source with EF Core async support, while CreateListAsync
 * runs synchronous LINQ on a thread-pool thread, so it also works on in-memory queryables.
 * GetPageData copies the paging state into a plain object.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System;

namespace JalsaVel.UtilityScripts
{
    public class PaginatedList<T> : List<T>
    {
        public int pageIndex { get; private set; }
        public int totalPages { get; private set; }

        public PaginatedList(List<T> items, int count, int pageIndex, int pageSize)
        {
            this.pageIndex = pageIndex;
            // Rounds up: 45 rows at 10 per page give 5 pages, and 0 rows give 0, so
            // HasPreviousPage and HasNextPage are both false on page 1.
            this.totalPages = (int)Math.Ceiling(count / (double)pageSize);
            this.AddRange(items);
        }

        public bool HasPreviousPage
        {
            get
            {
                return (pageIndex > 1);
            }
        }

        public bool HasNextPage
        {
            get
            {
                return (pageIndex < totalPages);
            }
        }

        public static async Task<PaginatedList<T>> CreateAsync(
            IQueryable<T> source, int pageIndex, int pageSize)
        {
            var count = await source.CountAsync();
            // pageIndex counts from 1: page 3 at 10 per page skips 20 rows and takes 10.
            var items = await source.Skip(
                (pageIndex - 1) * pageSize)
                .Take(pageSize).ToListAsync();
            return new PaginatedList<T>(items, count, pageIndex, pageSize);
        }

        public static async Task<PaginatedList<T>> CreateListAsync(
            IQueryable<T> source, int pageIndex, int pageSize)
        {
            var count = await Task.Run(() => source.Count());
            var items = await Task.Run(() => source.Skip(
                (pageIndex - 1) * pageSize)
                .Take(pageSize).ToList());
            return new PaginatedList<T>(items, count, pageIndex, pageSize);
        }

        public PaginatedData GetPageData()
        {
            return new PaginatedData()
            {
                pageIndex = this.pageIndex,
                totalPages = this.totalPages,
                prevPage = this.HasPreviousPage,
                nextPage = this.HasNextPage
            };
        }
    }

    public class PaginatedData
    {
        public int pageIndex { get; set; }
        public int totalPages { get; set; }
        public bool prevPage { get; set; }
        public bool nextPage { get; set; }
    }
}
