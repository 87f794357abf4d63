/*
 * Builds the weekly stock-and-sales movement report. It reads per-item, per-branch rows from
 * t_da_jxc_week and joins item, branch and supplier data. A branch-level main supplier, when one
 * exists, replaces the item's own main supplier. GetSqlString assembles optional LIKE and date
 * filters plus branch and price-data permission filters into a WHERE clause. GetParams supplies
 * the matching parameters, using the same presence-and-nonblank test for each condition key, so
 * any renamed key must change in both methods. GetSumSqlString and GetDefaultSort give the
 * aggregate column list and the default ordering. WeekSettleDay reads a system setting and falls
 * back to a fixed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptWeeksumAnalysisAppService : BaseReportAppService<RptWeeksumAnalysisDTO>
    {
        /// <summary>
        /// 组装sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();

            // Opening, closing and settle figures count only for items whose item_stock is '1';
            // other items show 0. Transfer-in and transfer-out quantities and amounts fold the di
            // and do columns into mi and mo. avg_profit_amt adds kb_amt2 to the stored profit.
            // nosettle_amt divides the settle amount by 1 plus purchase_tax, so 113 at a tax of
            // 0.13 gives 100. The supplier is taken from bb, matched on the first four characters
            // of branch_no, and otherwise from the item. The INNER JOIN to cc keeps only rows
            // whose resolved supplier is a supcust_flag 'S' record. Lines starting with -- are SQL
            // comments that end at their \r\n. Unlike the yearly target query, {0} receives the
            // whole WHERE clause.
            sql.Append("SELECT t_da_jxc_week.item_no,   \r\n" +
                                 "t_da_jxc_week.oper_date,   \r\n" +
                                 "t_da_jxc_week.branch_no,\r\n" +
                                 "t_bd_branch_info.branch_name,   \r\n" +
                                 "t_bd_branch_info.branch_clsno as branch_clsno,\r\n" +
                                 "( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, \r\n" +
                                 "t_da_jxc_week.cost_price,   \r\n" +
                                 "(case when t_bd_item_info.item_stock='1' then t_da_jxc_week.init_qty else 0 end ) as init_qty,   \r\n" +
                                 "(case when t_bd_item_info.item_stock='1' then t_da_jxc_week.init_amt else 0 end ) as init_amt,   \r\n" +
                                 "(case when t_bd_item_info.item_stock='1' then t_da_jxc_week.init_amt2 else 0 end ) as init_amt2,   \r\n" +
                                 "t_da_jxc_week.avg_cost_amt,   \r\n" +
                                 "--t_da_jxc_week.avg_profit_amt,   \r\n" +
                                 "(isnull(t_da_jxc_week.avg_profit_amt,0)+isnull(t_da_jxc_week.kb_amt2,0)) as avg_profit_amt , \r\n" +
                                 "isnull(t_da_jxc_week.pi_qty,0) as pi_qty,   \r\n" +
                                 "isnull(t_da_jxc_week.pi_amt,0) as pi_amt,   \r\n" +
                                 "isnull (t_da_jxc_week.so_qty,0) as so_qty,   \r\n" +
                                 "isnull(t_da_jxc_week.so_amt,0) as so_amt,   \r\n" +
                                 "isnull(t_da_jxc_week.mi_qty,0) + isnull(t_da_jxc_week.di_qty,0) as mi_qty,   \r\n" +
                                 "isnull(t_da_jxc_week.mi_amt,0) + isnull(t_da_jxc_week.di_amt,0) as mi_amt,   \r\n" +
                                 "isnull(t_da_jxc_week.mo_qty,0) + isnull(t_da_jxc_week.do_qty,0)  as mo_qty,   \r\n" +
                                 "isnull(t_da_jxc_week.mo_amt,0) + isnull(t_da_jxc_week.do_amt,0) as mo_amt,   \r\n" +
                                 "isnull(t_da_jxc_week.pos_qty,0) as pos_qty,   \r\n" +
                                 "isnull(t_da_jxc_week.pos_amt,0) as pos_amt,   \r\n" +
                                 "isnull(t_da_jxc_week.pos_ret_qty,0) as pos_ret_qty,   \r\n" +
                                 "t_da_jxc_week.pos_ret_amt,   \r\n" +
                                 "isnull(t_da_jxc_week.pos_send_qty,0) as pos_send_qty,   \r\n" +
                                 "t_da_jxc_week.sale_price*(isnull(t_da_jxc_week.pos_send_qty,0)) as pos_send_amt,   \r\n" +
                                 "isnull(t_da_jxc_week.oo_qty,0) as oo_qty,   \r\n" +
                                 "t_da_jxc_week.oo_amt,   \r\n" +
                                 "t_da_jxc_week.cost_change_amt,\r\n" +
                                 "(case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_week.settle_qty,0) else 0 end ) as settle_qty,  \r\n" +
                                 "(case when t_bd_item_info.item_stock='1' then t_da_jxc_week.settle_amt else 0 end ) as settle_amt,   \r\n" +
                                 "(case when t_bd_item_info.item_stock='1' then t_da_jxc_week.settle_amt2 else 0 end ) as settle_amt2,   \r\n" +
                                 "(case when t_bd_item_info.item_stock='1' then t_da_jxc_week.settle_amt else 0 end ) /(1+t_bd_item_info.purchase_tax) as nosettle_amt,--不含税结存成本金额\r\n" +
                                 "t_bd_item_info.sale_price,   \r\n" +
                                 "t_bd_item_info.item_name,   \r\n" +
                                 "main_supcust=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),\r\n" +
                                 "sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,t_bd_item_info.main_supcust), 'S')),\r\n" +
                                 "t_bd_item_info.item_clsno ,\r\n" +
                                 "item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno),\r\n" +
                                 "t_bd_item_info.purchase_tax ,\r\n" +
                                 "\t\t\t                        t_bd_item_info.item_brand,\r\n" +
                                 "brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),\r\n" +
                                 "-- t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6\r\n" +
                                 "               (select code_name from dbo.t_bd_base_code where type_no = 'S1' \r\n" +
                                 "                and code_id=t_bd_item_info.pro_code1) as pro_code1,\r\n" +
                                 "                (select code_name from dbo.t_bd_base_code where type_no = 'S2'\r\n" +
                                 "                 and code_id=t_bd_item_info.pro_code2) as pro_code2,  \r\n" +
                                 "                (select code_name from dbo.t_bd_base_code where type_no = 'S3' \r\n" +
                                 "                and code_id=t_bd_item_info.pro_code3) as pro_code3,  \r\n" +
                                 "                (select code_name from dbo.t_bd_base_code where type_no = 'S4'\r\n" +
                                 "                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  \r\n" +
                                 "                (select code_name from dbo.t_bd_base_code where type_no = 'S5'\r\n" +
                                 "                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  \r\n" +
                                 "                (select code_name from dbo.t_bd_base_code where type_no = 'S6' \r\n" +
                                 "                and code_id=t_bd_item_info.pro_code6) as pro_code6     \r\n" +
                                 "                ,kb_sale_amt=isnull(t_da_jxc_week.kb_amt2,0)\r\n" +
                                 "                            FROM t_da_jxc_week\r\n" +
                                 "                        INNER JOIN t_bd_item_info ON t_da_jxc_week.item_no = t_bd_item_info.item_no\r\n" +
                                 "                        INNER JOIN t_bd_branch_info ON t_da_jxc_week.branch_no = t_bd_branch_info.branch_no\r\n" +
                                 "\t\t\t\t\t\tLEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=LEFT(t_da_jxc_week.branch_no,4) AND bb.item_no = dbo.t_da_jxc_week.item_no\r\n" +
                                 "\t\t\t\t\t\tINNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust) AND cc.supcust_flag='S'\r\n" +
                                 "                        {0} ");

            // Collects " AND ..." fragments. The WHERE keyword itself is only added at the end,
            // and only when at least one fragment exists.
            StringBuilder where = new StringBuilder();

            // A week is included only when its start_date is on or after the begin date and its
            // end_date is on or before the end date, so the whole week must lie inside the range.
            // Style 112 turns the parameter into a yyyymmdd string and drops its time of day.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND convert(datetime,t_da_jxc_week.start_date)>=convert(varchar(10),@beginDate,112 )");
            }

            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND convert(datetime,t_da_jxc_week.end_date) <= convert(varchar(10),@endDate,112)");
            }

            // Each LIKE filter here and below is a prefix match, because GetParams appends "%" to
            // the trimmed value. A branch_no of "01" matches every branch number starting with
            // "01".
            if (conditions.ContainsKey("branch_no") &&
                   !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_week.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") &&
                   !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND  t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_no") &&
                   !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_week.item_no like @item_no");
            }

            // Filters on the resolved supplier, either the branch-level one or the item's main
            // supplier, not only on t_bd_item_info.main_supcust.
            if (conditions.ContainsKey("sup_no") &&
                   !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND cc.supcust_no like @sup_no");
            }

            // isnull maps a branch with no class to an empty string. A nonblank prefix therefore
            // never matches such a branch.
            if (conditions.ContainsKey("branch_area") &&
                 !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                where.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area");
            }

            //权限控制
            string branchnostr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // This follows the same branch rules as the yearly target report. A store login is
            // limited to branches whose first four characters equal branchnostr. A head-office
            // area login is limited to the IN list. An empty grant yields 1=2, and a head-office
            // login without an area is not filtered.
            if (currentOperId != "1001")//===不为超级管理员
            {
                //===如果为门店账号登陆
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchnostr))
                    {
                        where.AppendFormat(" AND left(t_da_jxc_week.branch_no,4)={0}", branchnostr);
                    }
                    else
                        where.Append(" AND 1=2");
                }//===如果为总部账号登陆，并且只能查看某些地区的数据（机构结点中是地区）
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchnostr))
                        where.AppendFormat(" AND left(t_da_jxc_week.branch_no,4) IN({0})", branchnostr);
                    else
                        where.Append(" AND 1=2");
                }
            }
            //价格控制
            DataRightType type;
            string datas;
            // The price-data filter applies only when UsePriceDataAuthorization is on. If
            // CheckDataGrant finds no grant, 1=2 hides every row. A grant of a type other than
            // Brand or TreeItem adds no filter.
            if (UsePriceDataAuthorization())
            {
                if (CheckDataGrant(currentOperId, out type, out datas))
                {
                    if (type == DataRightType.Brand)
                    {
                        // The setting brand_one_level_6bit, read with a default of "0", chooses
                        // how brand codes are matched. With "1", the whole item_brand must appear
                        // in datas. Otherwise a brand matches when its first two or first one
                        // characters do, so a grant of 12 covers brand 1234.
                        string brand_for_six = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_for_six == "1")
                        {
                            where.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", datas);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", datas);
                        }
                    }
                    else if (type == DataRightType.TreeItem)
                    {
                        where.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", datas);
                    }

                }
                else//==没有数据权限
                {
                    where.Append(" AND 1=2");
                }
            }

            // "Where 1=1" lets every collected fragment keep its leading AND. With no fragments,
            // {0} becomes empty and the query has no WHERE.
            string cond = where.Length > 0 ? string.Format("Where 1=1 {0}", where.ToString()) : "";
            string sqlstr = string.Format(sql.ToString(), cond);
            return sqlstr;
        }


        protected override string GetSumSqlString()
        {
            // Each SUM names a column alias produced by the SELECT in GetSqlString, for example
            // kb_sale_amt and the combined mi_qty. Renaming an alias there means renaming it here
            // as well.
            return "SUM(init_qty) AS init_qty,\r\n" +
                    "                     SUM(init_amt) AS init_amt,\r\n" +
                    "                     SUM(pi_qty) AS pi_qty,\r\n" +
                    "                     SUM(pi_amt) AS pi_amt,\r\n" +
                    "                     SUM(so_qty) AS so_qty,\r\n" +
                    "                     SUM(so_amt) AS so_amt,\r\n" +
                    "                     SUM(mi_qty) AS mi_qty,\r\n" +
                    "                     SUM(mi_amt) AS mi_amt,\r\n" +
                    "                     SUM(mo_qty) AS mo_qty,\r\n" +
                    "                     SUM(mo_amt) AS mo_amt,\r\n" +
                    "                     SUM(pos_qty) AS pos_qty,\r\n" +
                    "                     SUM(pos_amt) AS pos_amt,\r\n" +
                    "                     SUM(settle_qty) AS settle_qty,\r\n" +
                    "                     SUM(settle_amt) AS settle_amt,\r\n" +
                    "                     SUM(pos_ret_qty) AS pos_ret_qty,\r\n" +
                    "                     SUM(pos_ret_amt) AS pos_ret_amt,\r\n" +
                    "                     SUM(pos_send_qty) AS pos_send_qty,\r\n" +
                    "                     SUM(pos_send_amt) AS pos_send_amt,\r\n" +
                    "                     SUM(oo_qty) AS oo_qty,\r\n" +
                    "                     SUM(oo_amt) AS oo_amt,\r\n" +
                    "                     SUM(avg_cost_amt) AS avg_cost_amt,\r\n" +
                    "                     SUM(avg_profit_amt) AS avg_profit_amt,\r\n" +
                    "                     SUM(cost_change_amt) AS cost_change_amt,\r\n" +
                    "                     SUM(kb_sale_amt) AS kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            // Orders rows by oper_date and then by item number, both ascending.
            return "oper_date asc,item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlparams = new List<SqlParameter>();

            // @beginDate and @endDate are added on every call, even when no date condition is
            // present. In that case they keep these fixed far-past and far-future defaults.
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);

            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A present date that converts to null leaves the default in place.
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            sqlparams.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                // Stretches the end date to the last second of that day. A user picks the day, and
                // the parameter then reaches 23:59:59.
                if (temp.HasValue)
                    endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
            }
            sqlparams.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") &&
                   !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // These parameters exist only when GetSqlString added the matching LIKE clause,
                // because both methods use the same test. The trailing "%" is what turns the LIKE
                // into a prefix match.
                sqlparams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") &&
                   !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") &&
                   !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") &&
                   !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") &&
                 !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return sqlparams;
        }
		
		
		/// <summary>
		/// 周期结算日
		/// </summary>
		public string WeekSettleDay 
		{
            get
            {
                // Looks up the system variable WeekSettle_Day. When no such row exists, the
                // fallback is the string "2".
                t_sys_system t = Repository.t_sys_system.FirstOrDefault(e => e.sys_var_id == "WeekSettle_Day");
                if (t != null)
                    return t.sys_var_value;
                else
                    return "2";
            }
            
		}
        
    }

}
