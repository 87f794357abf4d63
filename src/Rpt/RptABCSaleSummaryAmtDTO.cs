/*
 * Holds one row of the amount ABC sales analysis. Its property names use the same snake_case
 * spelling as the report SQL and grid fields, for example sale_amt and abc_type.
 */
using EVMETOR.ESHOP5.Application.Core;


/// <summary>
/// 日期：2014-02-18
/// 功能：金额销售分析实体类
/// 修改日期                修改人            修改内容
/// </summary>
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptABCSaleSummaryAmtDTO : BaseReportDTO
    {
        private string itemNo;

        public string item_no
        {
            get { return itemNo; }
            set { itemNo = value; }
        }

        private string itemName;

        public string item_name
        {
            get { return itemName; }
            set { itemName = value; }
        }

        private string unitNo;

        public string unit_no
        {
            get { return unitNo; }
            set { unitNo = value; }
        }

        private string itemSize;

        public string item_size
        {
            get { return itemSize; }
            set { itemSize = value; }
        }

        /// <summary>
        /// The money and quantity values are nullable decimals, so a row can have no value in them.
        /// </summary>
        private decimal? saleQty;

        public decimal? sale_qty
        {
            get { return saleQty; }
            set { saleQty = value; }
        }

        private decimal? saleAmt;

        public decimal? sale_amt
        {
            get { return saleAmt; }
            set { saleAmt = value; }
        }

        private decimal? profitAmt;

        public decimal? profit_amt
        {
            get { return profitAmt; }
            set { profitAmt = value; }
        }

        /// <summary>
        /// The grid shows amt_rate with a percent formatter as the amount share, or the profit
        /// share for the profit grid. It shows all_amt_rate as the running (cumulative) share.
        /// </summary>
        private decimal? amtRate;

        public decimal? amt_rate
        {
            get { return amtRate; }
            set { amtRate = value; }
        }

        private decimal? allAmtRate;

        public decimal? all_amt_rate
        {
            get { return allAmtRate; }
            set { allAmtRate = value; }
        }


        /// <summary>
        /// abc_type is the first key of the report's default sort.
        /// </summary>
        private string abcType;

        public string abc_type
        {
            get { return abcType; }
            set { abcType = value; }
        }

    }
}
