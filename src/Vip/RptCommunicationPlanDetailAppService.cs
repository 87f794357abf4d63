/*
 * Builds a detail report of contact sheets, one row per member line on each sheet. Each row adds
 * the plan the sheet belongs to, that plan's detail entry for the same member, the member record
 * and lookup names. Three optional filters (sheet number prefix, contact status and contact
 * channel) are added on top of the base filters. They appear once as where fragments and once as
 * SQL parameters. Every status and channel code in the fetched rows is then turned into display
 * text for export.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptCommunicationPlanDetailAppService : RptCommunicationQueryAppService<RptCommunicationPlanDetailDTO>
    {
        
        /// <summary>
        /// Starts from the sheet master, so a sheet with no lines still yields one row with null
        /// line columns. The plan detail join matches on both plan and member, so it picks that
        /// member's entry in the sheet's plan. The sales person comes from the sheet, not from the
        /// member record as in the plan report.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, 
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(" select ");
            sql.Append(" p.mk_no, ");
            sql.Append(" t.plan_no as plan_no, ");
            sql.Append(" p.approve_flag as plan_approve_flag, ");
            sql.Append(" t.sheet_no as sheet_no, ");
            sql.Append(" t.approve_flag as sheet_approve_flag, ");
            sql.Append(" t.sale_id, ");
            sql.Append(" s.sale_name, ");
            sql.Append(" vt.[type_name] as card_type_name, ");
            sql.Append(" m.talk_type as plan_talk_type, ");
            sql.Append(" p.begin_date, ");
            sql.Append(" p.end_date, ");
            sql.Append(" p.talk_content, ");
            sql.Append(" td.card_id, ");
            sql.Append(" vi.card_no, ");
            sql.Append(" vi.vip_name, ");
            sql.Append(" vi.vip_sex, ");
            sql.Append(" td.talk_date, ");
            sql.Append(" td.talk_type, ");
            sql.Append(" td.talk_status, ");
            sql.Append(" td.talk_result, ");
            sql.Append(" vi.mobile, ");
            sql.Append(" bi.branch_name ");
            sql.Append(" from t_vip_ta_flow_master t ");
            sql.Append(" left join t_vip_ta_flow_detail td on t.sheet_no = td.sheet_no ");
            sql.Append(" left join t_vip_gt_plan_master p on t.plan_no = p.plan_no ");
            sql.Append(" left join t_vip_gt_plan_detail pd on pd.plan_no = p.plan_no and pd.card_id = td.card_id ");
            sql.Append(" left join t_vip_gt_model m on p.model_no = m.model_no ");
            sql.Append(" left join t_rm_saleman s on t.sale_id = s.sale_id ");
            sql.Append(" left join t_rm_vip_info vi on td.card_id = vi.card_id ");
            sql.Append(" left join t_rm_vip_type vt on vi.card_type = vt.[type_id] ");
            sql.Append(" left join t_bd_branch_info bi on vi.branch_no = bi.branch_no ");
            sql.Append(GetWhereString(conditions,currentOperId,currentBranchNo,currentBranchTradeType,isAreaLogin,currentAreaNo));
            return sql.ToString();
        }

        protected override string GetDefaultSort()
        {
            // Resolves to p.mk_no, which the select exposes under the plain name mk_no.
            return "mk_no";
        }

        /// <summary>
        /// Extends the base filter text. Each added fragment begins with "and", so it only forms
        /// valid SQL after a where clause from the base text. A key counts only when it is present
        /// and, read as a string, is not null, empty or whitespace.
        /// </summary>
        public override string GetWhereString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, 
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder where = new StringBuilder();
            where.Append(base.GetWhereString(conditions,currentOperId,currentBranchNo,currentBranchTradeType,isAreaLogin,currentAreaNo));

            // These three checks must stay the same as those in GetParams; otherwise the SQL names
            // a parameter that is never supplied, or a parameter is added that is never used.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrWhiteSpace(conditions["sheet_no"].ToObject<string>()))
            {
                where.Append(" and t.sheet_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("talk_status") && !string.IsNullOrWhiteSpace(conditions["talk_status"].ToObject<string>()))
            {
                where.Append(" and td.talk_status = @talk_status");
            }

            if (conditions.ContainsKey("talk_type") && !string.IsNullOrWhiteSpace(conditions["talk_type"].ToObject<string>()))
            {
                where.Append(" and td.talk_type = @talk_type");
            }

            return where.ToString();
        }
        
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Starts from the base list, so the shared filters keep their values and only the
            // three local ones are added here.
            List<SqlParameter> parms = base.GetParams(conditions, time);
            
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrWhiteSpace(conditions["sheet_no"].ToObject<string>()))
            {
                // The trimmed input gets a trailing %, which makes the LIKE a prefix match. For
                // example, " GT01 " becomes "GT01%" and matches every sheet number starting with
                // GT01.
                parms.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("talk_status") && !string.IsNullOrWhiteSpace(conditions["talk_status"].ToObject<string>()))
            {
                // Exact match on the trimmed code, compared as text.
                parms.Add(new SqlParameter("@talk_status", conditions["talk_status"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("talk_type") && !string.IsNullOrWhiteSpace(conditions["talk_type"].ToObject<string>()))
            {
                parms.Add(new SqlParameter("@talk_type", conditions["talk_type"].ToObject<string>().Trim()));
            }

            return parms;
        }
        
        /// <summary>
        /// Rewrites each row in place, and any code outside the listed values, null included,
        /// becomes an empty string. Unlike the plan report, talk_status gets no default in the
        /// select, so a sheet with no line shows an empty status.
        /// </summary>
        protected override void HandleExportDatas(List<RptCommunicationPlanDetailDTO> lst)
        {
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

                // Sheet flags use the same four labels as plan flags.
                if (i.sheet_approve_flag == "0")
                    i.sheet_approve_flag = "待审核";
                else if (i.sheet_approve_flag == "1")
                    i.sheet_approve_flag = "已审核";
                else if (i.sheet_approve_flag == "2")
                    i.sheet_approve_flag = "已终止";
                else if (i.sheet_approve_flag == "3")
                    i.sheet_approve_flag = "已完成";
                else
                    i.sheet_approve_flag = "";

                // The plan channel from the model and the channel actually used on the sheet line
                // share one code list, 0 to 4.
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

                if (i.talk_type == "0")
                    i.talk_type = "电话";
                else if (i.talk_type == "1")
                    i.talk_type = "短信";
                else if (i.talk_type == "2")
                    i.talk_type = "微信";
                else if (i.talk_type == "3")
                    i.talk_type = "QQ";
                else if (i.talk_type == "4")
                    i.talk_type = "邮件";
                else
                    i.talk_type = "";

                // Same status labels as the plan report, applied to the status of the sheet line.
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
