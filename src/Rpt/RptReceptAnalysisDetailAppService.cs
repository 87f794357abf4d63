/*
 * Builds the SQL and parameters for a line-level report of sales and returns tied to reception
 * records. GetSqlString joins payment flows to their sale lines, records, agencies, branches and
 * items, then merges a branch grant clause and optional filters into the template. GetParams
 * supplies the matching SqlParameter values under the same key tests, so a filter added to one
 * method needs its partner in the other. GetSumSqlString and GetDefaultSort give a totals column
 * list and a sort column named after the query's aliases. Returns (sell_way 'B') come out as
 * negative quantities and amounts, so totals net them out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Carries one output row of the query below; its property names match that query's column
    /// aliases, and sale_qnty and sale_money arrive already negated for returns.
    /// </summary>
    public class RptReceptAnalysisDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 分公司代码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 分公司名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 合同编号
        /// </summary>
        public string reception_no { get; set; }

        /// <summary>
        /// 接待编号
        /// </summary>
        public string record_no { get; set; }

        /// <summary>
        /// 销售方向
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 商品代码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }

        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qnty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 组团社名称
        /// </summary>
        public string agency_name { get; set; }

        /// <summary>
        /// 导游姓名
        /// </summary>
        public string guide_name { get; set; }

        /// <summary>
        /// 商品单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 大类代码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 大类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 子类编号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 销售日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }


    }
    /// <summary>
    /// Each override supplies one piece of the report: the query text, its parameters, the totals
    /// columns and the default sort column.
    /// </summary>
    public class RptReceptAnalysisDetailAppService : BaseReportAppService<RptReceptAnalysisDetailDTO>
    {
        /// <summary>
        /// The guide_name column is a correlated subquery that joins all guide names of the record
        /// with commas through FOR XML PATH and strips the leading comma with STUFF, so guides X
        /// and Y give 'X,Y'. A record with no guide yields no row there, so guide_name is null. The
        /// sell_way CASE maps 'A' and 'B' to display labels; any other code gives null. A filter
        /// clause is appended only when its key exists and its trimmed text is non-empty, which is
        /// the same test GetParams uses before adding the parameter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {1} holds the branch grant text and {0} the optional filters; both are added to
            // the WHERE.
            string sqlStr = @"select  b.branch_no,b.branch_name,(case s.sell_way when 'A' then '销售' when 'B' then '退货' end) as sell_way,rs.record_no,rs.reception_no,ta.agency_name,p.flow_no,p.oper_date,
i.item_no,i.item_subno,s.source_price,s.sale_price,(case s.sell_way when 'A' then s.sale_qnty when 'B' then -s.sale_qnty end) as sale_qnty,(case s.sell_way when 'A' then s.sale_money when 'B' then -s.sale_money end) as sale_money,i.unit_no,i.item_size,i.item_clsno,c.item_clsname,
(select t1.guide_name from (select distinct record_no,
                            stuff((select ','+guide_name from (
                            select sg.record_no,g.guide_name from t_rm_record_sheet_guide sg
                            left join t_bd_travel_guide g on g.guide_no = sg.guide_no
                            ) a where a.record_no=t.record_no for xml path('')),1,1,'') as guide_name from (
                            select sg.record_no,g.guide_name from t_rm_record_sheet_guide sg
                            left join t_bd_travel_guide g on g.guide_no = sg.guide_no
                            ) t) t1 where t1.record_no=rs.record_no) as guide_name  
from t_rm_payflow p
left join t_rm_saleflow s on s.flow_no = p.flow_no
left join t_rm_record_sheet rs on rs.record_no = p.record_no 
left join t_bd_travel_agency ta on ta.agency_no = rs.agency_no
left join t_bd_branch_info b on b.branch_no = rs.branch_no 
left join t_bd_item_info i on i.item_no = s.item_no
left join t_bd_item_cls c on c.item_clsno = i.item_clsno
where p.record_no is not null and p.flow_id = 1  {0} {1} ";

            StringBuilder whereStr = new StringBuilder();
            StringBuilder grantStr = new StringBuilder();
            // The alias b and the column branch_no passed here point the branch restriction at the
            // joined branch table's key.
            string branchWhereStr = this.GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            grantStr.Append(branchWhereStr);

            // branch_no is a prefix match because GetParams appends '%', so '01' matches both '01'
            // and '0102'.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND rs.branch_no like @branch_no");
            }

            // exists keeps one output row per sale line even when several guides are on the
            // record, where a join to the guide table would repeat lines.
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND exists (select 1 from t_rm_record_sheet_guide sg where sg.record_no = rs.record_no and sg.guide_no like @guide_no)");
            }

            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND rs.reception_no like @reception_no");
            }

            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND rs.record_no like @record_no");
            }

            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND rs.agency_no like @agency_no");
            }

            // Both date bounds compare against p.oper_date, the payment time, not the reception
            // date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND p.oper_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND p.oper_date <= @endDate");
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND p.flow_no like @flow_no");
            }

            // Only fixed clause text goes through string.Format; user-entered values stay in the @
            // parameters filled by GetParams.
            string sql = string.Format(sqlStr, whereStr, grantStr);

            return sql;
        }

        /// <summary>
        /// The aliases refer to the main query's output columns, where returns are already
        /// negative, so these sums are net. For example, a sale of 3 and a return of 1 total 2.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Sorting by record_no keeps the lines of one reception record together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "record_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parames = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    beginDate = date.Value;
                }
            }
            parames.Add(new SqlParameter("@beginDate", beginDate));
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    DateTime ddd = date.Value;
                    DateTime sjsj = DateTime.Now;
                    // Compare is made against today's midnight. An end date of today or later,
                    // when time is given, is replaced by time, which caps the range at that
                    // moment. Otherwise the end moves to 23:59:59 of the given day so that whole
                    // day is included; an end date of yesterday, for example, becomes yesterday
                    // 23:59:59.
                    int result = System.DateTime.Compare(ddd, sjsj.Date);

                    if (result >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                    {
                        sjsj = date.Value;
                        sjsj = sjsj.AddHours(23);
                        sjsj = sjsj.AddMinutes(59);
                        endDate = sjsj.AddSeconds(59);
                    }
                }
            }
            parames.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the like clause into a prefix match.
                parames.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@reception_no", conditions["reception_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@record_no", conditions["record_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // flow_no is also matched as a prefix.
                parames.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }

            return parames;
        }
    }
}
