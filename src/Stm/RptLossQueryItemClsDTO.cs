/*
 * Row shape for the class-level loss report, one instance per two-character item class, filled
 * from query columns of the same names.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptLossQueryItemClsDTO: EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 商品类别(编码)
        /// </summary>
        private string item_clsno_field;
        public string item_clsno
        {
            get { return this.item_clsno_field; }
            set { this.item_clsno_field = value; }
        }
        /// <summary>
        /// 商品类别名称
        /// </summary>
        private string item_clsname_field;
        public string item_clsname
        {
            get { return this.item_clsname_field; }
            set { this.item_clsname_field = value; }
        }
        /// <summary>
        /// 商品调整单数量
        /// </summary>
        private Nullable<decimal> di_qty_field;
        /// <summary>
        /// Null when no daysum rows count toward the class; the rate logic then shows '0.00%'.
        /// </summary>
        public Nullable<decimal> di_qty
        {
            get { return this.di_qty_field; }
            set { this.di_qty_field = value; }
        }
        /// <summary>
        /// 商品损耗单数量
        /// </summary>
        private Nullable<decimal> jo_qty_field;
        /// <summary>
        /// Sum of real_qty over the approved JO sheet lines of the class's items.
        /// </summary>
        public Nullable<decimal> jo_qty
        {
            get { return this.jo_qty_field; }
            set { this.jo_qty_field = value; }
        }
        /// <summary>
        /// 损耗率
        /// </summary>
        private string jo_rate_field;
        /// <summary>
        /// Holds the query's fixed '0.00%' until the export handlers write jo_qty over di_qty as a
        /// percent.
        /// </summary>
        public string jo_rate
        {
            get { return this.jo_rate_field; }
            set { this.jo_rate_field = value; }
        }
    }
}
