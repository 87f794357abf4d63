/*
 * Defines the row shape for the reception summary report and the service that produces it. The
 * query returns one row per record sheet with agency, branch, narrator, driver and comma-joined
 * guide names. Each row also carries a net sale count, net quantity and amount from pay and sale
 * flows, and derived averages and a sale percentage; DISTINCT collapses the duplicates that the
 * guide, pay and sale joins create. GetSqlString and GetParams must stay paired on parameter
 * names, GetSumSqlString supplies the totals row, and HandleExportDatas adds the percent sign that
 * the query leaves off sale_per.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 接团统计汇总表实体
    /// </summary>
    public class RptReceptAnalysisSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 分公司编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分公司名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 报审单编号
        /// </summary>
        public string reception_no { get; set; }
        /// <summary>
        /// 接团单号
        /// </summary>
        public string record_no { get; set; }
        /// <summary>
        /// 人数
        /// </summary>
        public int person_num { get; set; }
        /// <summary>
        /// 销售人数
        /// </summary>
        public int sale_person { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 团均收客量
        /// </summary>
        public decimal? team_amt_avg { get; set; }
        /// <summary>
        /// 客均收款额
        /// </summary>
        public decimal? sale_amt_avg { get; set; }
        /// <summary>
        /// 销售比例
        /// </summary>
        public string sale_per { get; set; }
        /// <summary>
        /// 报团单位
        /// </summary>
        public string agency_name { get; set; }
        /// <summary>
        /// 旅行团领队
        /// </summary>
        public string guide_name { get; set; }
        /// <summary>
        /// 讲解员
        /// </summary>
        public string narrator_name { get; set; }
        /// <summary>
        /// 司机
        /// </summary>
        public string driver_name { get; set; }

        /// <summary>
        /// 接待日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? recept_date { get; set; }

    }

    public class RptReceptAnalysisSummaryAppService : BaseReportAppService<RptReceptAnalysisSummaryDTO>
    {
        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions">ajax传递的条件</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前操作员所属分公司</param>
        /// <param name="currentBranchTradeType">当前操作员所属分公司经营类型</param>
        /// <param name="isAreaLogin">是否是地接社登陆</param>
        /// <param name="currentAreaNo">地接社编码（isAreaLogin为true时，表示登录地地接社地接社编码）</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            # region 查询Sql

            // Pay rows with sell_way 'B' count −1 against each 'A' row's +1 in sale_person,
            // sale_qty and the amount in subquery t. For example, 40 persons with three 'A' rows
            // and one 'B' row give sale_person 2 and sale_per '5.00'; with a net amount of 1000,
            // team_amt_avg is 25 and sale_amt_avg 500. sale_amt_avg falls back to 0 when the net
            // count is zero or below, and team_amt_avg does so when person_num is 0. guide_name
            // joins each sheet's guides with FOR XML PATH, and STUFF drops the leading comma.
            string sql = @"select distinct s.record_no,s.reception_no,a.agency_name,s.branch_no,b.branch_name,s.recept_date,s.person_num,isnull((select sum(case sell_way when 'A' then 1 when 'B' then -1 end) from t_rm_payflow where record_no=s.record_no),0) as sale_person,
isnull((select sum(case s1.sell_way when 'A' then s1.sale_qnty when 'B' then -s1.sale_qnty end) from t_rm_saleflow s1 left join (select distinct record_no, flow_no from t_rm_payflow) p1 on p1.flow_no=s1.flow_no where p1.record_no=s.record_no),0) as sale_qty,isnull(t.sale_amount,0) as sale_amt,n.narrator_name,d.driver_name,
(case s.person_num when 0 then 0 else isnull(t.sale_amount,0)/s.person_num end) as team_amt_avg,
(case when isnull((select sum(case sell_way when 'A' then 1 when 'B' then -1 end) from t_rm_payflow where record_no=s.record_no),0)<=0 then 0 else isnull(t.sale_amount,0)/isnull((select sum(case sell_way when 'A' then 1 when 'B' then -1 end) from t_rm_payflow where record_no=s.record_no),0) end) as sale_amt_avg,
cast(cast((case s.person_num when 0 then 0 else 100.0*isnull((select sum(case sell_way when 'A' then 1 when 'B' then -1 end) from t_rm_payflow where record_no=s.record_no),0)/s.person_num end) as decimal(5,2)) as varchar) as sale_per,
(select t1.guide_name from (select distinct record_no,
                            stuff((select ','+guide_name from (
                            select sg.record_no,g.guide_name from t_rm_record_sheet_guide sg
                            left join t_bd_travel_guide g on g.guide_no = sg.guide_no
                            ) a where a.record_no=t.record_no for xml path('')),1,1,'') as guide_name from (
                            select sg.record_no,g.guide_name from t_rm_record_sheet_guide sg
                            left join t_bd_travel_guide g on g.guide_no = sg.guide_no
                            ) t) t1 where t1.record_no=s.record_no) as guide_name 
from t_rm_record_sheet s 
left join t_bd_travel_agency a on a.agency_no = s.agency_no 
left join t_bd_branch_info b on b.branch_no = s.branch_no {1}
left join t_bd_travel_narrator n on n.narrator_no = s.narrator_no 
left join t_bd_travel_driver d on d.driver_no = s.driver_no 
left join t_rm_record_sheet_guide sg on sg.record_no = s.record_no 
left join t_rm_payflow p on p.record_no = s.record_no
left join t_rm_saleflow sf on sf.flow_no = p.flow_no
left join t_bd_item_info i on i.item_no = sf.item_no
left join (select record_no,sum(sale_person) as sale_person,sum(sale_amount) as sale_amount,sum(sale_qty) as sale_qty from (
select flow_no,sell_way,count(1) as sale_person,isnull((case sell_way when 'A' then sale_amount when 'B' then -sale_amount end),0) as sale_amount,
(case sell_way when 'A' then (select sum(sale_qnty) from t_rm_saleflow where flow_no=p.flow_no) when 'B' then -(select sum(sale_qnty) from t_rm_saleflow where flow_no=p.flow_no) end) as sale_qty, record_no 
from t_rm_payflow p 
where record_no is not null
group by record_no,flow_no,sale_amount,sell_way
) t1
group by record_no) t on t.record_no = s.record_no
where 1=1 and p.flow_id = 1 {0} ";

            // strWhere fills {0}, the WHERE filters including the branch rights, and strWhere2
            // fills {1}, the ON clause of the branch join.
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strWhere2 = new StringBuilder();
            string strGrantByBranch = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The rights condition is built for alias b and goes first in the WHERE tail, right
            // after p.flow_id = 1. Because that test reads a column of the left-joined pay table,
            // sheets with no pay rows never reach the result.
            strWhere.Append(strGrantByBranch);

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch and record numbers match by prefix because GetParams appends '%', so a
                // value of 01 finds both 0101 and 012.
                strWhere.Append(" AND s.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                // Filtering on the joined guide rows keeps a sheet that has this guide among
                // several. DISTINCT still returns that sheet once, and guide_name still lists all
                // of its guides because that subquery is not filtered.
                strWhere.Append(" AND sg.guide_no like @guide_no");
            }
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                // Reception, guide and agency values are sent without '%', so these like tests
                // match the whole value.
                strWhere.Append(" AND s.reception_no like @reception_no");
            }
            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND s.record_no like @record_no");
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND s.agency_no like @agency_no");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates here filter on the pay row's oper_date, so a sheet appears in a range when
                // its pay activity falls there, whatever its reception date.
                strWhere.Append(" AND p.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND p.oper_date <= @endDate");
            }
            string sqlString = string.Format(sql, strWhere,strWhere2);
            return sqlString;
            # endregion 查询Sql
        }

        protected override string GetSumSqlString()
        {
            // Totals derive the averages from the summed columns. Sheets with 10 and 30 persons,
            // sale amounts of 400 and 800, and net sale counts of 4 and 2 give team_amt_avg
            // 1200/40 = 30 and sale_amt_avg 1200/6 = 200. Each average is 0 when its divisor sums
            // to 0.
            string sumSql = @"SUM(person_num) AS person_num,SUM(sale_person) AS sale_person,SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,(CASE SUM(person_num) WHEN 0 THEN 0 ELSE (SUM(sale_amt)/SUM(person_num)) END) AS team_amt_avg,(CASE SUM(sale_person) WHEN 0 THEN 0 ELSE (SUM(sale_amt)/SUM(sale_person)) END) AS sale_amt_avg";
            return sumSql;
        }

        protected override string GetDefaultSort()
        {
            // Without a requested sort, rows come back ordered by record number.
            return "record_no";
        }

        /// <summary>
        /// 获取Sql查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
            // Both date parameters are always added, starting from a wide default range, so a
            // missing bound does not narrow the result.
            DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null leaves the default bound in place.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    beginDateTime = beginDate.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginDateTime));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    DateTime today = DateTime.Now;
                    // An end date of today or later, with a cut-off time given, uses that time as
                    // the bound. An earlier end date is pushed to 23:59:59 on that day so the
                    // whole day counts.
                    if (DateTime.Compare(endDate.Value, today.Date) >= 0 && time != null)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDate.Value;
                        endDateTime = endDateTime.AddHours(23);
                        endDateTime = endDateTime.AddMinutes(59);
                        endDateTime = endDateTime.AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDateTime));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only branch_no and record_no get the trailing '%' that turns their like test in
                // GetSqlString into a prefix match.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@reception_no", conditions["reception_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@record_no", conditions["record_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }
            return parms;
        }

        /// <summary>
        /// Changes the list in place: each sale_per gets a '%' suffix, so '5.00' from the query is
        /// exported as '5.00%', and other properties are left as they are.
        /// </summary>
        protected override void HandleExportDatas(List<RptReceptAnalysisSummaryDTO> lst)
        {
            foreach(var item in lst)
            {
                item.sale_per = item.sale_per + "%";
            }
        }
    }
}
