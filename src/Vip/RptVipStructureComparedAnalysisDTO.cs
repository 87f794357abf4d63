/*
 * Holds one row of a VIP structure comparison report, keyed by a grade (sort_id) and a card type,
 * with paired figures for a first and a second side: member count, share of members, purchase
 * amount and per-head amount. It also has a compare value for the count, the amount and the
 * per-head amount, plus a card count. Every property is a plain get/set over its private backing
 * field, with no checks and no computing. So the compare and percent values agree with the paired
 * figures only if whoever fills the row sets them that way.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipStructureComparedAnalysisDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// Together with card_type this is the row's grouping key; both are strings and stay null
        /// until set.
        /// </summary>
        private string _sort_id;    //优质等级
        /// <summary>
        /// 优质等级
        /// </summary>
        public string sort_id
        {
            get { return this._sort_id; }
            set { this._sort_id = value; }
        }

        private string _card_type;    //优质类型
        /// <summary>
        /// 优质类型
        /// </summary>
        public string card_type
        {
            get { return this._card_type; }
            set { this._card_type = value; }
        }

        /// <summary>
        /// Numeric fields are decimal, not nullable, so a figure that is never set reads 0 rather
        /// than null.
        /// </summary>
        private decimal _vip_num1;    //会员数1
        /// <summary>
        /// 会员数1
        /// </summary>
        public decimal vip_num1
        {
            get { return this._vip_num1; }
            set { this._vip_num1 = value; }
        }

        private decimal _vip_num2;    //会员数2
        /// <summary>
        /// 会员数2
        /// </summary>
        public decimal vip_num2
        {
            get { return this._vip_num2; }
            set { this._vip_num2 = value; }
        }

        /// <summary>
        /// Set by the caller alongside vip_num1 and vip_num2; nothing here derives it from them, so
        /// changing either count does not update it.
        /// </summary>
        private decimal _vip_num_compare;    //会员对比差异
        /// <summary>
        /// 会员对比差异
        /// </summary>
        public decimal vip_num_compare
        {
            get { return this._vip_num_compare; }
            set { this._vip_num_compare = value; }
        }

        /// <summary>
        /// The two percent fields hold whatever scale the caller writes; this class does not fix
        /// whether 0.25 or 25 means a quarter.
        /// </summary>
        private decimal _vip_num_percent1;    //占比1
        /// <summary>
        /// 占比1
        /// </summary>
        public decimal vip_num_percent1
        {
            get { return this._vip_num_percent1; }
            set { this._vip_num_percent1 = value; }
        }

        private decimal _vip_num_percent2;    //占比2
        /// <summary>
        /// 占比2
        /// </summary>
        public decimal vip_num_percent2
        {
            get { return this._vip_num_percent2; }
            set { this._vip_num_percent2 = value; }
        }

        private decimal _buy_amount1;    //购买额1
        /// <summary>
        /// 购买额1
        /// </summary>
        public decimal buy_amount1
        {
            get { return this._buy_amount1; }
            set { this._buy_amount1 = value; }
        }

        private decimal _buy_amount2;    //购买额2
        /// <summary>
        /// 购买额2
        /// </summary>
        public decimal buy_amount2
        {
            get { return this._buy_amount2; }
            set { this._buy_amount2 = value; }
        }

        /// <summary>
        /// Like vip_num_compare, this is stored as given and is not recomputed when buy_amount1 or
        /// buy_amount2 change.
        /// </summary>
        private decimal _buy_amount_compare;    //购买额差额
        /// <summary>
        /// 购买额差额
        /// </summary>
        public decimal buy_amount_compare
        {
            get { return this._buy_amount_compare; }
            set { this._buy_amount_compare = value; }
        }

        private decimal _per_amount1;    //人均购买额1
        /// <summary>
        /// 人均购买额1
        /// </summary>
        public decimal per_amount1
        {
            get { return this._per_amount1; }
            set { this._per_amount1 = value; }
        }

        private decimal _per_amount2;    //人均购买额2
        /// <summary>
        /// 人均购买额2
        /// </summary>
        public decimal per_amount2
        {
            get { return this._per_amount2; }
            set { this._per_amount2 = value; }
        }

        private decimal _per_amount_compare;    //人均额差异
        /// <summary>
        /// 人均额差异
        /// </summary>
        public decimal per_amount_compare
        {
            get { return this._per_amount_compare; }
            set { this._per_amount_compare = value; }
        }

        private decimal _vip_count;    //会员卡张数
        /// <summary>
        /// 会员卡张数
        /// </summary>
        public decimal vip_count
        {
            get { return this._vip_count; }
            set { this._vip_count = value; }
        }
    }
}
