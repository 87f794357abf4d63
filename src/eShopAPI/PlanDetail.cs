/*
 * Describes one parameter row of a promotion plan: the plan number, a row number, a parameter name
 * and value pair, and a stop marker. All members are plain stored values.
 */
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// PlanDetail
    /// </summary>
    public class PlanDetail
    {
        private string _plan_no;
        private decimal _row_id;

        //促銷單號
        public string plan_no
        {
            // Holds a plan number string. Nothing in this class links it to a PlanMaster record
            // with the same plan_no.
            get { return _plan_no; }
            set { _plan_no = value; }
        }

        /// <summary>
        /// 行號
        /// </summary>
        public decimal row_id
        {
            // A decimal rather than an integer, and it defaults to 0 when unset.
            get { return _row_id; }
            set { _row_id = value; }
        }

        /// <summary>
        /// 促销参数
        /// </summary>
        private string _rule_para;
        public string rule_para
        {
            get { return this._rule_para; }
            set { this._rule_para = value; }
        }

        /// <summary>
        /// 促销参数的值
        /// </summary>
        private string _rule_val;
        /// <summary>
        /// Stored as free text paired with rule_para. Parsing it into a number or date is left to
        /// the caller.
        /// </summary>
        public string rule_val
        {
            get { return this._rule_val; }
            set { this._rule_val = value; }
        }

        /// <summary>
        /// 终止标记
        /// </summary>
        private string _stop_flag;
        /// <summary>
        /// The stop marker is a plain string with no checked values.
        /// </summary>
        public string stop_flag
        {
            get { return this._stop_flag; }
            set { this._stop_flag = value; }
        }
    }
}
