/*
 * Holds one row of the cashier daily report: one property per column alias of the query that
 * RptSaleDailyDateCasherAppService builds, plus inherited base report fields. The text fields
 * identify the group, namely the four-character branch prefix, class and branch names from left
 * joins, the operator and the day. Each amount is a nullable decimal behind a plain get/set
 * property, so an amount can stay null rather than being forced to zero.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// BaseReportAppService is typed on this class, so its report rows are instances of it.
    /// </summary>
    public class RptSaleDailyDateCasherDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// Class number and name come from a left join on the branch area table and can be null for
        /// a branch that has no class.
        /// </summary>
        private string _branch_clsno;
        private string _branch_clsname;
        /// <summary>
        /// Holds only the first four characters of the flow's branch number, since the query groups
        /// on that prefix.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _oper_id;
        private string _oper_name;
        /// <summary>
        /// Text rather than a date, because the query converts the day to a ten-character
        /// yyyy-mm-dd string.
        /// </summary>
        private string _oper_date;
        /// <summary>
        /// Signed RMB and ORD amounts plus every LEV amount regardless of sell_way.
        /// </summary>
        private decimal? _sale_cash_RMB;
        private decimal? _sale_cash_HKD;
        private decimal? _sale_cash_USD;
        private decimal? _sale_bill_RMB;
        private decimal? _sale_card_BANK;
        private decimal? _sale_card_SAV;
        private decimal? _sale_card_SAV1;
        private decimal? _sale_card_SHP;
        private decimal? _sale_card_VIP;
        private decimal? _sale_cash_GZH;
        /// <summary>
        /// Sums A rows whose memo ends with the repayment text and whose pay_way is not GZH.
        /// </summary>
        private decimal? _sale_cash_GHK;
        private decimal? _sale_CHG;
        /// <summary>
        /// Counts any pay_way missing from the query's exclusion list, LEP among them, while DJF
        /// always counts zero.
        /// </summary>
        private decimal? _other_payway;
        private decimal? _trade_cash_RMB;
        private decimal? _sum_pay_RMB;
        /// <summary>
        /// Rows with pay_flag 1 add their amount as is; others multiply by coin_rate first, so a B
        /// row of 10 at rate 2 with flag 0 adds -20.
        /// </summary>
        private decimal? _sum_pay_RMB_CONVERT;
        /// <summary>
        /// Signed totals that skip SAV (except the exact repayment memo), SHP, VIP, GZH, CHG, DJF
        /// and two CFP memos. Exact repayment-memo rows count positive whatever the sell_way, and
        /// all LEP amounts are then subtracted.
        /// </summary>
        private decimal? _sum_pay_sj;
        private decimal? _sale_wzf;
        private decimal? _sale_zfb;
        private decimal? _sale_wxf;
        /// <summary>
        /// Signed by sell_way: A adds, B and D subtract, and any other sell_way counts zero.
        /// </summary>
        private decimal? _sale_cash_djf;
        /// <summary>
        /// The query computes the same sum for sale_SWX and sale_spay_swx, and likewise for
        /// sale_SZF and sale_spay_szf.
        /// </summary>
        private decimal? _sale_swx;
        private decimal? _sale_szf;
        private decimal? _sale_spay_swx;
        private decimal? _sale_spay_szf;
        private decimal? _sale_spay_sup;

        public string branch_clsno
        {
            get { return this._branch_clsno; }
            set { this._branch_clsno = value; }
        }
        public string branch_clsname
        {
            get { return this._branch_clsname; }
            set { this._branch_clsname = value; }
        }
        public string branch_no
        {
            get { return this._branch_no; }
            set { this._branch_no = value; }
        }
        public string branch_name
        {
            get { return this._branch_name; }
            set { this._branch_name = value; }
        }
        public string oper_id
        {
            get { return this._oper_id; }
            set { this._oper_id = value; }
        }
        public string oper_name
        {
            get { return this._oper_name; }
            set { this._oper_name = value; }
        }
        public string oper_date
        {
            get { return this._oper_date; }
            set { this._oper_date = value; }
        }
        public decimal? sale_cash_RMB
        {
            get { return this._sale_cash_RMB; }
            set { this._sale_cash_RMB = value; }
        }
        public decimal? sale_cash_HKD
        {
            get { return this._sale_cash_HKD; }
            set { this._sale_cash_HKD = value; }
        }
        public decimal? sale_cash_USD
        {
            get { return this._sale_cash_USD; }
            set { this._sale_cash_USD = value; }
        }
        public decimal? sale_bill_RMB
        {
            get { return this._sale_bill_RMB; }
            set { this._sale_bill_RMB = value; }
        }
        public decimal? sale_card_BANK
        {
            get { return this._sale_card_BANK; }
            set { this._sale_card_BANK = value; }
        }
        public decimal? sale_card_SAV
        {
            get { return this._sale_card_SAV; }
            set { this._sale_card_SAV = value; }
        }
        public decimal? sale_card_SAV1
        {
            get { return this._sale_card_SAV1; }
            set { this._sale_card_SAV1 = value; }
        }
        public decimal? sale_card_SHP
        {
            get { return this._sale_card_SHP; }
            set { this._sale_card_SHP = value; }
        }
        public decimal? sale_card_VIP
        {
            get { return this._sale_card_VIP; }
            set { this._sale_card_VIP = value; }
        }
        public decimal? sale_cash_GZH
        {
            get { return this._sale_cash_GZH; }
            set { this._sale_cash_GZH = value; }
        }
        public decimal? sale_cash_GHK
        {
            get { return this._sale_cash_GHK; }
            set { this._sale_cash_GHK = value; }
        }
        public decimal? sale_CHG
        {
            get { return this._sale_CHG; }
            set { this._sale_CHG = value; }
        }
        public decimal? other_payway
        {
            get { return this._other_payway; }
            set { this._other_payway = value; }
        }
        public decimal? trade_cash_RMB
        {
            get { return this._trade_cash_RMB; }
            set { this._trade_cash_RMB = value; }
        }
        public decimal? sum_pay_RMB
        {
            get { return this._sum_pay_RMB; }
            set { this._sum_pay_RMB = value; }
        }
        public decimal? sum_pay_RMB_CONVERT
        {
            get { return this._sum_pay_RMB_CONVERT; }
            set { this._sum_pay_RMB_CONVERT = value; }
        }
        public decimal? sum_pay_sj
        {
            get { return this._sum_pay_sj; }
            set { this._sum_pay_sj = value; }
        }
        public decimal? sale_wzf
        {
            get { return this._sale_wzf; }
            set { this._sale_wzf = value; }
        }
        public decimal? sale_zfb
        {
            get { return this._sale_zfb; }
            set { this._sale_zfb = value; }
        }
        public decimal? sale_wxf
        {
            get { return this._sale_wxf; }
            set { this._sale_wxf = value; }
        }
        public decimal? sale_cash_djf
        {
            get { return this._sale_cash_djf; }
            set { this._sale_cash_djf = value; }
        }
        public decimal? sale_swx
        {
            get { return this._sale_swx; }
            set { this._sale_swx = value; }
        }
        public decimal? sale_szf
        {
            get { return this._sale_szf; }
            set { this._sale_szf = value; }
        }
        public decimal? sale_spay_swx
        {
            get { return this._sale_spay_swx; }
            set { this._sale_spay_swx = value; }
        }
        public decimal? sale_spay_szf
        {
            get { return this._sale_spay_szf; }
            set { this._sale_spay_szf = value; }
        }
        public decimal? sale_spay_sup
        {
            get { return this._sale_spay_sup; }
            set { this._sale_spay_sup = value; }
        }
    }
}
