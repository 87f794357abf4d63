using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Holds one row of the area and class sales report. Each property only wraps its private
    /// field, and the names match the query's column aliases.
    /// </summary>
    public class RptAreaSaleQueryBigClassDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string _branch_clsno;
        private string _branch_clsname;
        /// <summary>
        /// item_clsno holds only the first two characters of the item class code, as grouped by the
        /// query.
        /// </summary>
        private string _item_clsno;
        private string _item_clsname;
        /// <summary>
        /// so_amt is net sales: sales plus POS sales minus POS returns.
        /// </summary>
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

        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        public Nullable<decimal> so_amt
        {
            get { return _so_amt; }
            set { _so_amt = value; }
        }
    }
}
