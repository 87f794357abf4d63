using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Row of the brand commission report. Property names equal the column aliases of the query in
    /// RptSaleCommissionsBrandAppService.
    /// </summary>
    public class RptSaleCommissionsBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 业务员编码
        /// </summary>
        private string _order_man;

        /// <summary>
        /// 业务员名称
        /// </summary>
        private string _oper_name;

        /// <summary>
        /// 品牌编码
        /// </summary>
        private string _item_brand;

        /// <summary>
        /// 品牌名称
        /// </summary>
        private string _brand_name;

        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? _sum_money;

        /// <summary>
        /// 提成金额
        /// </summary>
        private decimal? _dpfm_amt;

        /// <summary>
        /// 毛利额
        /// </summary>
        private decimal? _profit_amt;

        /// <summary>
        /// 业务员编码
        /// </summary>
        public string order_man
        {
            get { return _order_man; }
            set { _order_man = value; }
        }

        /// <summary>
        /// 业务员名称
        /// </summary>
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand
        {
            // When t_bd_item_brand has no record for the code, brand_name holds this same code.
            get { return _item_brand; }
            set { _item_brand = value; }
        }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name
        {
            get { return _brand_name; }
            set { _brand_name = value; }
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sum_money
        {
            // This is a net amount: rows whose db_no is not '-' subtract, so it can be negative.
            get { return _sum_money; }
            set { _sum_money = value; }
        }

        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? dpfm_amt
        {
            // Equals each signed amount times brand_rate, with a null rate counted as 0. Example:
            // 70 at 0.05 gives 3.5.
            get { return _dpfm_amt; }
            set { _dpfm_amt = value; }
        }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt
        {
            get { return _profit_amt; }
            set { _profit_amt = value; }
        }


    }
}
