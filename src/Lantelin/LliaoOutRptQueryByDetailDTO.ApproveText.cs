/*
 * Adds to LliaoOutRptQueryByDetailDTO a read-only display text telling whether approve_flag marks
 * the row approved.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Lliao查询报表DTO(按明细)
    /// </summary>
    public partial class LliaoOutRptQueryByDetailDTO
    {














        /// <summary>
        /// 审核文本
        /// </summary>
        public string approve_text
        {
            get
            {
                // Only the exact value "1" gives the approved text; null, empty or any other flag
                // gives the unapproved text.
                if (!string.IsNullOrEmpty(approve_flag) && approve_flag == "1")
                {
                    return "已审批";
                }
                else
                {
                    return "未审批";
                }
            }
        }

    }
}
