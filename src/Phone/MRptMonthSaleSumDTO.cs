/*
 * Holds one row of a monthly sales summary (branch name, sale count, sales amount, profit amount
 * and operation date), each in a plain backed property, and derives a profit-ratio string from the
 * amounts each time it is read.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptMonthSaleSumDTO : EVMETOR.ESHOP5.Application.Core.BasePhoneReportDTO
    {
        private string branch_name1;
        public string branch_name
        {
            get { return branch_name1; }
            set { branch_name1 = value; }
        }
        private decimal? sale_cnt1;
        public decimal? sale_cnt
        {
            get { return sale_cnt1; }
            set { sale_cnt1 = value; }
        }
        private decimal? sale_amt1;
        public decimal? sale_amt
        {
            get { return sale_amt1; }
            set { sale_amt1 = value; }
        }
        private decimal? profit_amt1;
        public decimal? profit_amt
        {
            get { return profit_amt1; }
            set { profit_amt1 = value; }
        }
        private string oper_date1;
        public string oper_date
        {
            get { return oper_date1; }
            set { oper_date1 = value; }
        }
        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_ratio
        {
            get
            {
                // A zero sales amount returns the bare string "0" with no percent sign; a null
                // sales or profit amount passes this test and ends up as "0.00%", because
                // Convert.ToDecimal turns the null quotient into 0.
                if (sale_amt == 0)
                {
                    return "0";
                }
                else
                {
                    // Example: profit_amt 25 and sale_amt 200 give 0.125, times 100 is 12.5,
                    // formatted as "12.50%".
                    return (Convert.ToDecimal(profit_amt / sale_amt) * 100).ToString("f2") + "%";                    
                }
            }
        }
    }
}
