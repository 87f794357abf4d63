/*
 * Holds one row of the point-of-sale profit summary. Branch, voucher, operator, salesperson and
 * memo are text, and the amounts are nullable decimals. Each property is a plain wrapper over its
 * own backing field. The names match the aliases returned by RptProfitAnalysisPosSumAppService's
 * query, including the mixed-case profit_Amt and nolq_profit_Amt.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisPosSumDTO : BaseReportDTO
    {
        private string _branch_no;

        /// <summary>
        /// Holds the first four characters of the flow's branch number, which is the grouping key
        /// of the query.
        /// </summary>
        public string branch_no
        {
            get => _branch_no;
            set => _branch_no = value;
        }
        private string _branch_name;

        public string branch_name
        {
            get => _branch_name;
            set => _branch_name = value;
        }
        private string _voucher_no;

        public string voucher_no
        {
            get => _voucher_no;
            set => _voucher_no = value;
        }
        private string _oper_id;

        public string oper_id
        {
            get => _oper_id;
            set => _oper_id = value;
        }
        private decimal? _sale_amt;

        public decimal? sale_amt
        {
            get => _sale_amt;
            set => _sale_amt = value;
        }
        private decimal? _cost_amt;

        public decimal? cost_amt
        {
            get => _cost_amt;
            set => _cost_amt = value;
        }
        private decimal? _profit_Amt;

        public decimal? profit_Amt
        {
            get => _profit_Amt;
            set => _profit_Amt = value;
        }
        private string _memo;

        public string memo
        {
            get => _memo;
            set => _memo = value;
        }
        /// <summary>
        /// Carries the voucher's payment only on its first row; other rows of the same voucher hold
        /// 0, and vip_amt follows the same rule.
        /// </summary>
        private decimal? _lq_amt;

        public decimal? lq_amt
        {
            get => _lq_amt;
            set => _lq_amt = value;
        }
        /// <summary>
        /// Equals sale_amt less the voucher's payments under 'SHP' and 'VIP'. nolq_profit_Amt
        /// subtracts the same payments from sales minus cost.
        /// </summary>
        private decimal? _nolq_sale_amt;

        public decimal? nolq_sale_amt
        {
            get => _nolq_sale_amt;
            set => _nolq_sale_amt = value;
        }
        private decimal? _nolq_profit_Amt;

        public decimal? nolq_profit_Amt
        {
            get => _nolq_profit_Amt;
            set => _nolq_profit_Amt = value;
        }
        private decimal? _vip_amt;

        public decimal? vip_amt
        {
            get => _vip_amt;
            set => _vip_amt = value;
        }

        private string _sale_name;
        public string sale_name
        {
            get => _sale_name;
            set => _sale_name = value;
        }
    }
}
