/*
 * One row of a per-salesperson sales analysis report. It holds branch and employee identity, days
 * employed, sales and daily average, customer, item and member counts, profit and return amounts,
 * and ratios such as branch share, return rate, price per customer, items per customer and profit
 * rate. Counts are decimal, except days employed, which is an int.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSalemanSaleAnalysisDTO : BaseReportDTO
    {
        //门店编号
        public string branch_no{ get; set; }

        //门店名称
        public string branch_name { get; set; }

        //员工编号
        public string sale_id { get; set; }

        //员工名称
        public string sale_name { get; set; }

        //在职天数
        public int in_sale_day { get; set; }

        //销售金额
        public decimal sale_amt { get; set; }

        //日均销售额
        public decimal day_sale_amt { get; set; }

        //客户数
        public decimal cust_num { get; set; }

        //单品数
        public decimal item_num { get; set; }

        //vip数
        public decimal vip_num { get; set; }

        //毛利额
        public decimal profit_amt { get; set; }

        //退货额
        public decimal ret_amt { get; set; }

        //门店占比
        public decimal sale_branch_rate { get; set; }

        //退货率
        public decimal ret_rate { get; set; }

        //客单价
        public decimal cust_price { get; set; }

        //平均件数
        public decimal cust_item_avg { get; set; }

        //毛利率
        public decimal profit_rate { get; set; }
    }
}
