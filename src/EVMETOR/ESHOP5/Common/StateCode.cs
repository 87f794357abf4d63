using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Outcome code of a service result.
    /// </summary>
    public enum StateCode
    {
        Success = 0,
        Failure = 1,
        /// <summary>The same code as <see cref="Failure"/>.</summary>
        Failt = Failure,
        ArgumentNotValid = 2
    }

    public static class StateCodeExtension
    {
        /// <summary>true → Success, false → Failure.</summary>
        public static StateCode ToStateCode(this bool succeeded)
        {
            return succeeded ? StateCode.Success : StateCode.Failure;
        }
    }

    /// <summary>
    /// Paging request of a grid: page number from 1 and page size. A page size of 0 or less asks
    /// for every row (<see cref="IgoredPager"/>).
    /// </summary>
    public class GridPager
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public bool IgoredPager
        {
            get { return PageSize <= 0; }
        }

        /// <summary>Rows to skip before the page: (PageIndex - 1) * PageSize.</summary>
        public int RowFrom
        {
            get { return (PageIndex < 1 ? 0 : PageIndex - 1) * PageSize; }
        }

        /// <summary>Rows to take after RowFrom: one page (the callers page with Skip(RowFrom).Take(RowTo)).</summary>
        public int RowTo
        {
            get { return PageSize; }
        }
    }

    /// <summary>
    /// One page of rows with the total count of all matching rows.
    /// </summary>
    public class ListPage<T>
    {
        public ListPage(List<T> rows, GridPager pager, int total)
        {
            Rows = rows ?? new List<T>();
            Total = total;
            if (pager != null)
            {
                PageIndex = pager.PageIndex;
                PageSize = pager.PageSize;
            }
        }

        public List<T> Rows { get; private set; }

        public int Total { get; private set; }

        public int PageIndex { get; private set; }

        public int PageSize { get; private set; }
    }
}
