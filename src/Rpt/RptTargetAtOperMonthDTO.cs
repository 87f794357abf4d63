/*
 * Holds one row of the monthly operator target report. Each property name equals a column alias in
 * the SELECT built by RptTargetAtOperMonthAppService, and each property only stores and returns
 * its backing field.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 员工月度目标达成情况DTO
    /// </summary>
    public class RptTargetAtOperMonthDTO : BaseReportDTO
    {


        /// <summary>
        /// 计划月份
        /// </summary>		
        private string _yearMonth;
        /// <summary>
        /// The target's month, compared in the query with oper_date converted to 'yyyy-mm'.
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
        /// 月计划金额
        /// </summary>		
        private decimal? _targetAmt;
        /// <summary>
        /// Copied from sale_amt of the target row.
        /// </summary>
        public decimal? targetamt
        {
            get { return this._targetAmt; }
            set { this._targetAmt = value; }
        }
        /// <summary>
        /// 月度累计完成
        /// </summary>		
        private decimal? _yearAmt;
        /// <summary>
        /// Despite the name, this is the signed t_im_flow total for the single month; it is 0, not
        /// null, when no flow rows match.
        /// </summary>
        public decimal? yearamt
        {
            get { return this._yearAmt; }
            set { this._yearAmt = value; }
        }

        /// <summary>
        /// 月度完成占比（%）
        /// </summary>		
        private decimal? _monthPer;
        /// <summary>
        /// A plain ratio such as 0.25 rather than a value times 100; it is 1 when the target is
        /// null or zero.
        /// </summary>
        public decimal? monthper
        {
            get { return this._monthPer; }
            set { this._monthPer = value; }
        }








    }
}
