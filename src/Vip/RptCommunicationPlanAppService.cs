/*
 * Builds the SQL text for a report that lists each member attached to a communication plan, then
 * turns the status and channel codes of the fetched rows into display text before export. The
 * select list is followed by the filter text from GetWhereString, and HandleExportDatas rewrites
 * the loaded rows in place.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptCommunicationPlanAppService : RptCommunicationQueryAppService<RptCommunicationPlanDTO>
    {
        
        /// <summary>
        /// Starts from the plan master and left-joins the plan detail, so a plan yields one row per
        /// member in its detail. A plan with no detail still yields one row, with null member
        /// columns. The filter text is appended last, so its conditions can use the aliases p, pd,
        /// m, vi, s, vt and bi declared above.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, 
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(" select ");
            sql.Append(" p.mk_no as mk_no, ");
            sql.Append(" p.plan_no, ");
            sql.Append(" p.approve_flag as plan_approve_flag, ");
            sql.Append(" p.talk_content, ");
            sql.Append(" p.begin_date, ");
            sql.Append(" p.end_date, ");
            sql.Append(" m.talk_type as plan_talk_type, ");
            // A null status, as on a plan with no detail row, comes out as '0', which the export
            // then shows as not contacted.
            sql.Append(" isnull(pd.talk_status,'0') as talk_status, ");
            sql.Append(" vi.sale_id, ");
            sql.Append(" s.sale_name, ");
            sql.Append(" vt.[type_name] as card_type_name, ");
            sql.Append(" pd.card_id, ");
            sql.Append(" vi.card_no, ");
            sql.Append(" vi.vip_name, ");
            sql.Append(" vi.vip_sex, ");
            sql.Append(" vi.mobile, ");
            sql.Append(" bi.branch_name ");
            sql.Append(" from t_vip_gt_plan_master p ");
            sql.Append(" left join t_vip_gt_plan_detail pd on p.plan_no = pd.plan_no ");
            sql.Append(" left join t_vip_gt_model m on p.model_no = m.model_no ");
            sql.Append(" left join t_rm_vip_info vi on pd.card_id = vi.card_id ");
            sql.Append(" left join t_rm_saleman s on vi.sale_id = s.sale_id ");
            sql.Append(" left join t_rm_vip_type vt on vi.card_type = vt.[type_id] ");
            sql.Append(" left join t_bd_branch_info bi on vi.branch_no = bi.branch_no ");
            sql.Append(GetWhereString(conditions,currentOperId,currentBranchNo,currentBranchTradeType,isAreaLogin,currentAreaNo));
            return sql.ToString();
        }

        protected override string GetDefaultSort()
        {
            // Names the mk_no output alias of the select list, so it stays valid as an order key.
            return "mk_no";
        }
        
        protected override void HandleExportDatas(List<RptCommunicationPlanDTO> lst)
        {
            // Each row is changed in place, and any code outside the listed values, null included,
            // becomes an empty string. Plan flags 0 to 3 read pending review, approved, terminated
            // and completed.
            foreach (var i in lst)
            {
                if (i.plan_approve_flag == "0")
                    i.plan_approve_flag = "待审核";
                else if (i.plan_approve_flag == "1")
                    i.plan_approve_flag = "已审核";
                else if (i.plan_approve_flag == "2")
                    i.plan_approve_flag = "已终止";
                else if (i.plan_approve_flag == "3")
                    i.plan_approve_flag = "已完成";
                else
                    i.plan_approve_flag = "";

                // Channel codes 0 to 4 read phone, SMS, WeChat, QQ and email.
                if (i.plan_talk_type == "0")
                    i.plan_talk_type = "电话";
                else if (i.plan_talk_type == "1")
                    i.plan_talk_type = "短信";
                else if (i.plan_talk_type == "2")
                    i.plan_talk_type = "微信";
                else if (i.plan_talk_type == "3")
                    i.plan_talk_type = "QQ";
                else if (i.plan_talk_type == "4")
                    i.plan_talk_type = "邮件";
                else
                    i.plan_talk_type = "";

                // Contact status codes 0 to 3 read not contacted, in contact, completed and
                // terminated.
                if (i.talk_status == "0")
                    i.talk_status = "未联系";
                else if (i.talk_status == "1")
                    i.talk_status = "联系中";
                else if (i.talk_status == "2")
                    i.talk_status = "已完成";
                else if (i.talk_status == "3")
                    i.talk_status = "已终止";
                else
                    i.talk_status = "";
            }
        }
    }
}
