/*
 * Holds one stored-value ledger row, and typeStr turns the numeric type into a display label.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using Core;
    using System;

    public class MRptVipSaveComsumDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        ///  储值金额
        /// </summary>
        public decimal? save_amt { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public int type { get; set; }

        public string typeStr
        {
            get
            {
                // The report's CASE expression produces only 0 or 1; any other value yields an
                // empty string.
                switch (this.type)
                {
                    case 1:
                        return "储值付款";
                    case 0:
                        return "储值充值";
                    default: 
                        return "";
                }
            }
        }
    }
}
