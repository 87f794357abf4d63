/*
 * Holds one row of the class report. The property names match the aliases of
 * MCRptQueryByClassAppService's query. The sums are nullable decimals because a SQL SUM whose
 * inputs are all NULL yields NULL.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByClassDTO : BaseReportDTO
    {
        public string item_clsno
        {
            get;
            set;
        }

        public string item_clsname
        {
            get;
            set;
        }

        public decimal? com_item_qty
        {
            get;
            set;
        }

        public decimal? tax_money
        {
            get;
            set;
        }

        public decimal? real_qty
        {
            get;
            set;
        }

        public decimal? mrin_money
        {
            get;
            set;
        }

        /// <summary>
        /// Tax-inclusive amount minus tax share, each rounded to two decimals in the query before
        /// subtracting.
        /// </summary>
        public decimal? excluding_tax_money
        {
            get;
            set;
        }

    }
}
