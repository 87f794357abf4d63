/*
 * Row shape for the store-and-item loss detail report, filled from select-list columns of the same
 * names, with quantities as nullable decimals and jo_rate as display text.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptLossQueryItemDetailDTO: EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        private string branch_no_field;
        /// <summary>
        /// First four characters of the sheet's branch number, not the full branch code.
        /// </summary>
        public string branch_no
        {
            get { return this.branch_no_field; }
            set { this.branch_no_field = value; }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        private string branch_name_field;
        public string branch_name
        {
            get { return this.branch_name_field; }
            set { this.branch_name_field = value; }
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        private string item_no_field;
        public string item_no
        {
            get { return this.item_no_field; }
            set { this.item_no_field = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        private string item_name_field;
        public string item_name
        {
            get { return this.item_name_field; }
            set { this.item_name_field = value; }
        }
        /// <summary>
        /// 商品小码
        /// </summary>
        private string item_subno_field;
        /// <summary>
        /// Comes straight from t_bd_item_info, like item_name, unit_no and item_size; all of these
        /// are also grouping columns, so they must stay in the query's group by.
        /// </summary>
        public string item_subno
        {
            get { return this.item_subno_field; }
            set { this.item_subno_field = value; }
        }
        /// <summary>
        /// 商品规格
        /// </summary>
        private string item_size_field;
        public string item_size
        {
            get { return this.item_size_field; }
            set { this.item_size_field = value; }
        }
        /// <summary>
        /// 单位
        /// </summary>
        private string unit_no_field;
        public string unit_no
        {
            get { return this.unit_no_field; }
            set { this.unit_no_field = value; }
        }
        /// <summary>
        /// 商品调整单数量
        /// </summary>
        private Nullable<decimal> di_qty_field;
        /// <summary>
        /// Sum of pi_qty plus di_qty from daysum rows for this store and item in the period; null
        /// when no such rows exist, which the rate logic shows as '0.00%'.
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
        /// Sum of real_qty over the approved JO sheet lines for this store and item.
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
        /// Holds the query's fixed '0.00%' until the export handlers replace it with jo_qty over
        /// di_qty as a percent.
        /// </summary>
        public string jo_rate
        {
            get { return this.jo_rate_field; }
            set { this.jo_rate_field = value; }
        }
    }
}
