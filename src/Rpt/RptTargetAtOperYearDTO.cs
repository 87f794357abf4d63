/*
 * Holds one row of the yearly operator target report. Each property name equals a column alias in
 * the SELECT built by RptTargetAtOperYearAppService, and each property only stores and returns its
 * backing field.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 员工年度目标达成情况DTO
    /// </summary>
    public class RptTargetAtOperYearDTO : BaseReportDTO
    {


        /// <summary>
        /// 计划年份
        /// </summary>		
        private string _yearMonth;
        /// <summary>
        /// Despite the name, holds the 'yyyy' year string that the query compares with the flow
        /// year.
        /// </summary>
        public string year_month
        {
            get { return this._yearMonth; }
            set { this._yearMonth = value; }
        }


        /// <summary>
        /// 员工ID
        /// </summary>		
        private string _codeId;
        public string code_id
        {
            get { return this._codeId; }
            set { this._codeId = value; }
        }

        /// <summary>
        /// 员工
        /// </summary>		
        private string _codeName;
        /// <summary>
        /// Filled from t_sys_operator.oper_name.
        /// </summary>
        public string codeName
        {
            get { return this._codeName; }
            set { this._codeName = value; }
        }
        /// <summary>
        /// 年度计划金额
        /// </summary>		
        private decimal? _targetAmt;
        /// <summary>
        /// Copied from the target row's sale_amt.
        /// </summary>
        public decimal? targetamt
        {
            get { return this._targetAmt; }
            set { this._targetAmt = value; }
        }
        /// <summary>
        /// 自然年度累计完成
        /// </summary>		
        private decimal? _yearAmt;
        /// <summary>
        /// Signed t_im_flow total for the year; 0 rather than null when no rows match.
        /// </summary>
        public decimal? yearamt
        {
            get { return this._yearAmt; }
            set { this._yearAmt = value; }
        }

        /// <summary>
        /// 自然年度累计完成占比（%）
        /// </summary>		
        private decimal? _yearPer;
        /// <summary>
        /// A ratio such as 0.25, not times 100; it is 1 when the target is null or zero.
        /// </summary>
        public decimal? yearper
        {
            get { return this._yearPer; }
            set { this._yearPer = value; }
        }








    }
}
