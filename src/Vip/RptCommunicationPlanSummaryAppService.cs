/*
 * Builds a summary per plan and per sales person that counts each plan's members and how many of
 * them have status 2. After the base query runs, it fills in the completed ratio for each returned
 * row.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptCommunicationPlanSummaryAppService : RptCommunicationQueryAppService<RptCommunicationPlanSummaryDTO>
    {
        
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, 
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(" select ");
            sql.Append(" p.plan_no as plan_no, ");
            sql.Append(" isnull(vi.sale_id,'') as sale_id, ");
            sql.Append(" isnull(s.sale_name,'') as sale_name, ");
            sql.Append(" p.begin_date, ");
            sql.Append(" p.end_date, ");
            sql.Append(" count(pd.card_id) as target_task_count, ");
            sql.Append(" sum(case pd.talk_status when 2 then 1 else 0 end) as task_done_count, ");
            sql.Append(" sum(case pd.talk_status when 2 then 0 else 1 end) as task_todo_count ");
            sql.Append(" from t_vip_gt_plan_master p ");
            sql.Append(" left join t_vip_gt_plan_detail pd on p.plan_no = pd.plan_no ");
            sql.Append(" left join t_rm_vip_info vi on vi.card_id = pd.card_id ");
            sql.Append(" left join t_rm_saleman s on vi.sale_id = s.sale_id ");
            sql.Append(GetWhereString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            sql.Append(" group by p.plan_no,vi.sale_id,s.sale_name,p.begin_date,p.end_date ");
            return sql.ToString();
        }

        public override List<RptCommunicationPlanSummaryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, 
            Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, 
            bool isAreaLogin, string currentAreaNo,DateTime? time)
        {
            var lst=base.Query(beginPosition,endPosition,sort,asc,conditions,currentOperId,currentBranchNo,
                currentBranchTradeType,isAreaLogin,currentAreaNo,time);
            if (lst != null && lst.Count > 0)
            {
                foreach (var i in lst)
                {
                    // The division is done in decimal, so 1 done of 3 gives 0.3333 after rounding
                    // to four places instead of integer 0. When the target is 0 the ratio keeps
                    // its default of 0.
                    if (i.target_task_count != 0)
                        i.task_done_percent = Math.Round((decimal) i.task_done_count/i.target_task_count, 4);
                }
            }
            return lst;
        }

        protected override string GetDefaultSort()
        {
            // Names the plan_no output alias of the summary select.
            return "plan_no";
        }
    }
}
