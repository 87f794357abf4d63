/*
 * Describes one promotion rule: its code, applicable range, a text description, a logical
 * expression, the resulting benefit, and a comparison mode. All of these are strings stored
 * unchanged. The class only carries the expression and result text. Nothing here parses or
 * evaluates rule_condition or rule_result.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// PlanRule 的摘要说明
    /// </summary>
    public class PlanRule
    {
        private string _rule_no;
        private string _range_flag;
        private string _rule_describe;
        private string _rule_condition;
        private string _rule_result;

        private string _plu_flag;

        /// <summary>
        /// 规则编码
        /// </summary>
        public string rule_no
        {
            get { return _rule_no; }
            set { _rule_no = value; }
        }

        /// <summary>
        /// 适用范围
        /// </summary>
        public string range_flag
        {
            get { return _range_flag; }
            set { _range_flag = value; }
        }

        /// <summary>
        /// 规则约束说明
        /// </summary>
        public string rule_describe
        {
            // Descriptive text, kept separate from the machine-read condition below.
            get { return _rule_describe; }
            set { _rule_describe = value; }
        }

        /// <summary>
        /// 规则逻辑表达式
        /// </summary>
        public string rule_condition
        {
            // Kept as raw text. Its syntax is whatever the consuming evaluator expects, and it is
            // not checked on assignment.
            get { return _rule_condition; }
            set { _rule_condition = value; }
        }

        /// <summary>
        /// 优惠方案
        /// </summary>
        public string rule_result
        {
            // Holds text paired with rule_condition. The class does not require either one to be
            // set when the other is.
            get { return _rule_result; }
            set { _rule_result = value; }
        }

        /// <summary>
        /// 计较方式
        /// </summary>
        public string plu_flag
        {
            // A string flag with no restricted values in this class.
            get { return _plu_flag; }
            set { _plu_flag = value; }
        }
    }
}
