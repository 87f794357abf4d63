/*
 * Holds one row of the VIP trend summary report: a summary item code and name, a buyer count, a
 * purchase quantity, and the branch code and name. Each property is a plain get/set over a private
 * field.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipTendSumQuerySaveSumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string _item_no;    //汇总项目
        /// <summary>
        /// 汇总项目
        /// </summary>
        public string item_no
        {
            get { return this._item_no; }
            set { this._item_no = value; }
        }

        private string _item_name;    //汇总项目名称
        /// <summary>
        /// 汇总项目名称
        /// </summary>
        public string item_name
        {
            get { return this._item_name; }
            set { this._item_name = value; }
        }

        /// <summary>
        /// real_qty and num1 are nullable decimals matching the SUM columns in
        /// RptVipTendSumQuerySaveSumAppService, so a NULL total can be held as null instead of 0.
        /// </summary>
        private decimal? _real_qty;    //购买会员数
        /// <summary>
        /// 购买会员数
        /// </summary>
        public decimal? real_qty
        {
            get { return this._real_qty; }
            set { this._real_qty = value; }
        }

        private decimal? _num1;    //购买数量
        /// <summary>
        /// 购买数量
        /// </summary>
        public decimal? num1
        {
            get { return this._num1; }
            set { this._num1 = value; }
        }

        /// <summary>
        /// This is the field the service's default sort orders by, descending.
        /// </summary>
        private string _branch_no;    //门店编码
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no
        {
            get { return this._branch_no; }
            set { this._branch_no = value; }
        }

        private string _branch_name;    //门店名称
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name
        {
            get { return this._branch_name; }
            set { this._branch_name = value; }
        }
    }
}
