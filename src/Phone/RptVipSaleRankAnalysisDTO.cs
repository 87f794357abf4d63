using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
   /// <summary>
   /// One row of the mobile report that ranks loyalty-member sales by card type.
   /// </summary>
   public class RptVipSaleRankAnalysisDTO:BasePhoneReportDTO
   {
	    /// <summary>
        /// 代卡类型
        /// </summary>
        private string _code_name;
        /// <summary>
        /// 代卡类型
        /// </summary>
        public string code_name
        {
            get { return _code_name; }
            set { _code_name = value; }
        }
	    /// <summary>
        /// 品种数
        /// </summary>
        private decimal? _sale_qty;
        /// <summary>
        /// 品种数
        /// </summary>
        public decimal? sale_qty
        {
            // The quantity, amount and ratio are nullable, so a row can carry no value instead of
            // zero; consumers must handle null.
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }
	    /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? _sale_money;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }
	    /// <summary>
        /// 销售量比%
        /// </summary>
        private decimal? _sale_per;
        /// <summary>
        /// 销售量比%
        /// </summary>
        public decimal? sale_per
        {
            get { return _sale_per; }
            set { _sale_per = value; }
        }
   }
}
