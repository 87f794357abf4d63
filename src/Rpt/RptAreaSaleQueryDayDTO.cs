/*
 * Holds one row of the area daily report: area code and name, the day, RMB cash and net sales.
 * Each property only wraps its private field.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptAreaSaleQueryDayDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string _branch_clsno;
        private string _branch_clsname;
        /// <summary>
        /// oper_date is a string because the query returns the day as 'yyyy-mm-dd' text through
        /// convert style 120.
        /// </summary>
        private string _oper_date;
        /// <summary>
        /// The query sets rmb_amt to 0, not null, for days with no matching cash.
        /// </summary>
        private Nullable<decimal> _rmb_amt;
        private Nullable<decimal> _so_amt;

        public string branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }

        public string branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }

        public string oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        public Nullable<decimal> rmb_amt
        {
            get { return _rmb_amt; }
            set { _rmb_amt = value; }
        }

        public Nullable<decimal> so_amt
        {
            get { return _so_amt; }
            set { _so_amt = value; }
        }
    }
}
