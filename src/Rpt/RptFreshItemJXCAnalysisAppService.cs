/*
 * Builds a daily item movement report query with one row per item, branch and day from
 * t_da_jxc_daysum, widened with item, branch, supplier, class, brand and code names. Two derived
 * tables add a per-day sell_way 'C' amount and a per-day net sales total. GetSqlString adds a
 * WHERE clause from the same filter keys that GetParams turns into parameters. It then narrows
 * rows by the operator's branch grant and, when price data authorization is on, by brand or class
 * rights. GetParams must always supply @beginDate and @endDate, because the per-day total subquery
 * refers to them even without a date filter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ISHOP4.BLL.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Quartz;
using System.Data.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptFreshItemJXCAnalysisAppService : BaseReportAppService<RptFreshItemJXCAnalysisDTO>
    {
        /// <summary>
        /// Returns the full query text with its WHERE clause filled in, built from the filter
        /// conditions and from the operator, branch and area login details.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The query joins two derived tables. e sums source_price*sale_qnty of sell_way 'C'
            // sale lines per branch, item and day, and is matched on left(e.branch_no,4), so
            // longer branch codes roll into their four-character branch and feed pos_send_amt. ff
            // totals net sales per day over the date range with no other filter, and rate divides
            // each row's net sales by that day's total, giving 0 when the total is 0.
            StringBuilder sqlSB = new StringBuilder();
          
            // Per row, init and settle columns become 0 unless item_stock is '1', mi and mo add
            // the di and do values, avg_profit_amt adds kb_amt2, and main_supcust prefers the
            // branch supplier from t_bd_branch_mainsup. compute_settle_amt is settle_amt minus
            // stock rebuilt from movements: settle 100, init 50, pi 40, avg_cost 30, mi 10, mo 5,
            // oo 0 gives 100-65 = 35. The inner join to t_bd_supcust_info with flag 'S' drops rows
            // whose resolved supplier is absent. {0} takes the WHERE text, so literal braces added
            // here would break string.Format.
            sqlSB.Append(" SELECT t_da_jxc_daysum.item_no,   \r\n                                 t_da_jxc_daysum.oper_date,   \r\n                                 t_da_jxc_daysum.branch_no,\r\n                                 t_bd_branch_info.branch_name,   \r\n                                t_bd_branch_info.branch_clsno as branch_clsno,\r\n                               ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, \r\n                                 t_da_jxc_daysum.cost_price,   \r\n                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.init_qty,0) else 0 end) as init_qty,   \r\n                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.init_amt,0) else 0 end) as init_amt,   \r\n                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.init_amt2,0) else 0 end) as init_amt2,   \r\n                                 t_da_jxc_daysum.avg_cost_amt,   \r\n                                 --t_da_jxc_daysum.avg_profit_amt,   \r\n                                 (isnull(t_da_jxc_daysum.avg_profit_amt,0)+isnull(t_da_jxc_daysum.kb_amt2,0)) as avg_profit_amt, \r\n                                 isnull(t_da_jxc_daysum.pi_qty,0) as pi_qty,   \r\n                                 isnull(t_da_jxc_daysum.pi_amt,0) as pi_amt,   \r\n                                 isnull (t_da_jxc_daysum.so_qty,0) as so_qty,   \r\n                                 isnull(t_da_jxc_daysum.so_amt,0) as so_amt,   \r\n                                 isnull(t_da_jxc_daysum.mi_qty,0) + isnull(t_da_jxc_daysum.di_qty,0) as mi_qty,   \r\n                                 isnull(t_da_jxc_daysum.mi_amt,0) + isnull(t_da_jxc_daysum.di_amt,0) as mi_amt,   \r\n                                 isnull(t_da_jxc_daysum.mo_qty,0) + isnull(t_da_jxc_daysum.do_qty,0)  as mo_qty,   \r\n                                 isnull(t_da_jxc_daysum.mo_amt,0) + isnull(t_da_jxc_daysum.do_amt,0) as mo_amt,   \r\n                                 isnull(t_da_jxc_daysum.pos_qty,0) as pos_qty,   \r\n                                 isnull(t_da_jxc_daysum.pos_amt,0) as pos_amt,   \r\n                                 isnull(t_da_jxc_daysum.pos_ret_qty,0) as pos_ret_qty,   \r\n                                 t_da_jxc_daysum.pos_ret_amt,   \r\n                                 isnull(t_da_jxc_daysum.pos_send_qty,0) as pos_send_qty,   \r\n                                 isnull(e.giv_amt,0)  as  pos_send_amt,   \r\n                                 isnull(t_da_jxc_daysum.oo_qty,0) as oo_qty,   \r\n                                 t_da_jxc_daysum.oo_amt,   \r\n                                  (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_qty,0) else 0 end) as settle_qty,\r\n                                  isnull(t_da_jxc_daysum.cost_change_amt,0) as cost_change_amt,   \r\n                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_amt,0) else 0 end) as settle_amt,   \r\n                                 (case when t_bd_item_info.item_stock='1' then isnull(t_da_jxc_daysum.settle_amt2,0) else 0 end) as settle_amt2, \r\n                                compute_settle_amt=t_da_jxc_daysum.settle_amt- (t_da_jxc_daysum.init_amt+isnull(t_da_jxc_daysum.pi_amt,0) - isnull(t_da_jxc_daysum.avg_cost_amt,0) \r\n                                +(isnull(t_da_jxc_daysum.mi_amt,0) + isnull(t_da_jxc_daysum.di_amt,0))- (isnull(t_da_jxc_daysum.mo_amt,0) + isnull(t_da_jxc_daysum.do_amt,0)) + isnull(t_da_jxc_daysum.oo_amt,0)),  \r\n                                (t_da_jxc_daysum.settle_amt) /(1+t_bd_item_info.purchase_tax) as nosettle_amt,--不含税结存成本金额\r\n                                 (Case t_da_jxc_daysum.offline_flag when '1' then '有离线跨天上传数据' else '' end ) as offline_memo,\r\n                                 t_bd_item_info.sale_price,   \r\n                                 t_bd_item_info.item_name,   \r\n                                 main_supcust=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),\r\n                                 sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,t_bd_item_info.main_supcust), 'S')),\r\n                                 t_bd_item_info.item_clsno ,\r\n                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno),\r\n                                 t_bd_item_info.purchase_tax ,\r\n                                 isnull(t_da_jxc_daysum.pi_amt,0)/(1+isnull(t_bd_item_info.purchase_tax,0)) as pi_amt_notax,\r\n\t\t\t                     t_bd_item_info.item_brand,\r\n                                 brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),\r\n                                 --t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,t_bd_item_info.pro_code5,t_bd_item_info.pro_code6\r\n                (select code_name from dbo.t_bd_base_code where type_no = 'S1'\r\n                and code_id=t_bd_item_info.pro_code1) as pro_code1,\r\n                (select code_name from dbo.t_bd_base_code where type_no = 'S2'\r\n                 and code_id=t_bd_item_info.pro_code2) as pro_code2,  \r\n                (select code_name from dbo.t_bd_base_code where type_no = 'S3'\r\n                and code_id=t_bd_item_info.pro_code3) as pro_code3,  \r\n                (select code_name from dbo.t_bd_base_code where type_no = 'S4'\r\n                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  \r\n                (select code_name from dbo.t_bd_base_code where type_no = 'S5'\r\n                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  \r\n                (select code_name from dbo.t_bd_base_code where type_no = 'S6'\r\n                and code_id=t_bd_item_info.pro_code6) as pro_code6             \r\n                ,sale_total = (ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))  --销售合计列\r\n                ,kb_sale_amt=isnull(t_da_jxc_daysum.kb_amt2,0),(case (t_da_jxc_daysum.so_amt+t_da_jxc_daysum.pos_amt-t_da_jxc_daysum.pos_ret_amt) when 0 then 0 else ((t_da_jxc_daysum.avg_profit_amt)/(t_da_jxc_daysum.so_amt+t_da_jxc_daysum.pos_amt-t_da_jxc_daysum.pos_ret_amt)) end) as profit_per,\r\n                (case ((ISNULL(t_da_jxc_daysum.oo_qty,0) * isnull(t_da_jxc_daysum.cost_price,0))+(ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))+isnull(t_da_jxc_daysum.pi_amt,0)) when 0 then 0.00 else \r\n                t_da_jxc_daysum.oo_amt/((ISNULL(t_da_jxc_daysum.oo_qty,0) * isnull(t_da_jxc_daysum.cost_price,0))+(ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))+isnull(t_da_jxc_daysum.pi_amt,0)) end) as jo_rate,\r\n                (case ISNULL(ff.rate,0) when 0 then 0.00 else (t_da_jxc_daysum.so_amt + t_da_jxc_daysum.pos_amt - t_da_jxc_daysum.pos_ret_amt )/ISNULL(ff.rate,0) end) as rate\r\n                FROM    t_da_jxc_daysum WITH ( NOLOCK )\r\n\t\t\t            INNER JOIN t_bd_item_info WITH ( NOLOCK ) ON t_da_jxc_daysum.item_no = t_bd_item_info.item_no\r\n                        INNER JOIN t_bd_branch_info WITH ( NOLOCK ) ON t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no \r\n                        left join  \r\n\t\t\t                        (\r\n\t\t\t\t                        select branch_no,item_no,convert(char(10),oper_date,120) oper_date,sum(source_price * sale_qnty) giv_amt\r\n\t\t\t\t                        from t_rm_saleflow\r\n\t\t\t\t                        where sell_way = 'C'\r\n\t\t\t\t                        group by branch_no,item_no,convert(char(10),oper_date,120)\r\n\t\t\t                        ) e  on t_da_jxc_daysum.item_no = e.item_no and  t_da_jxc_daysum.oper_date = e.oper_date and  t_da_jxc_daysum.branch_no =  left(e.branch_no ,4)\r\n                        LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=t_da_jxc_daysum.branch_no AND bb.item_no=t_da_jxc_daysum.item_no\r\n\t\t\t\t\t\tINNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust) AND cc.supcust_flag='S'\r\n                        left join (select oper_date,sum(ISNULL(so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0)) as rate  \r\n                        from t_da_jxc_daysum WITH ( NOLOCK ) where oper_date BETWEEN @beginDate and @endDate group by oper_date) ff on t_da_jxc_daysum.oper_date=ff.oper_date\r\n                        {0} ");
            // Every fragment starts with AND, so their order is free and the 1=1 added later
            // anchors them.
            StringBuilder whereSql = new StringBuilder();
            // Date filters apply only when given, but the date parameters exist anyway for the ff
            // subquery.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_da_jxc_daysum.oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_da_jxc_daysum.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_brand = @item_brand");
            }
            // The LIKE tests rely on GetParams appending %, so a branch_no of 01 matches every
            // branch code starting with 01.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_da_jxc_daysum.item_no like @item_no");
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // The supplier filter runs against cc, the resolved supplier, so a branch-level
                // supplier overrides the item's main supplier here as well.
                whereSql.Append(" AND cc.supcust_no like @sup_no");
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A branch with no class compares as empty text, so it never matches a non-blank
                // area filter.
                whereSql.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area");
            }

            // The granted branch text is written straight into the SQL: as a single value compared
            // with = for a branch login, and as an IN list for an area login.
            string branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //非总部权限登录限制门店权限
            if (currentOperId != "1001")
            {
                //门店登录可带出管理的门店数据
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        whereSql.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", branchNoStr);
                    }
                    else
                    {
                        // An empty grant appends 1=2, which returns no rows rather than all
                        // branches.
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // Branch 0000 with area login uses the IN list; branch 0000 without area login
                    // falls through with no branch restriction.
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        whereSql.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", branchNoStr);
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }


            // CheckDataGrant runs whether or not the setting is on, but its result matters only
            // inside the if below.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            DataRightType currDataRightType;
            string currDataSourceID;
            bool Ok = CheckDataGrant(currentOperId, out currDataRightType, out currDataSourceID);
            if (usePriceDataAuthorization)
            {
                if (Ok)
                {
                    if (currDataRightType == DataRightType.Brand)
                    {
                        // The brand_one_level_6bit setting, read with default 0, chooses between
                        // exact brand codes and one- or two-character brand prefixes.
                        string useOneLevelB6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (useOneLevelB6 == "1")
                        {
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", currDataSourceID);
                        }
                        else
                        {
                            // Brand 0105 passes if the granted list holds 01 or 0.
                            // currDataSourceID is inserted as text into both IN lists, so it must
                            // already be valid list syntax.
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", currDataSourceID);
                        }
                    }
                    else if (currDataRightType == DataRightType.Product)
                    {
                        // Product rights use the same one- or two-character prefix test on
                        // item_clsno; any other right type adds no filter.
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", currDataSourceID);
                    }
                }
                else
                {
                    // When price data authorization is on, a failed grant check returns no rows.
                    whereSql.Append(" AND 1=2");
                }
            }
            // With no fragments the query gets no WHERE clause at all, and {0} is replaced by
            // empty text.
            string sqlWhereString = whereSql.Length > 0 ? String.Format("Where 1=1 {0}", whereSql.ToString()) : "";
            string sqlString = string.Format(sqlSB.ToString(), sqlWhereString);
            return sqlString;
        }


        protected override string GetSumSqlString()
        {
            // These totals use the row query's aliases. profit_per and jo_rate are rebuilt from
            // sums: oo_amt 20 over oo_qty 2 times cost_price 10 plus net sales 100 plus pi_amt 60
            // gives 20/180, about 0.11. A zero denominator gives 0.
            string lstSQL = @"
                     SUM(pi_qty) AS pi_qty,
                     SUM(pi_amt) AS pi_amt,
                     SUM(so_qty) AS so_qty,
                     SUM(so_amt) AS so_amt,
                     SUM(mi_qty) AS mi_qty,
                     SUM(mi_amt) AS mi_amt,
                     SUM(mo_qty) AS mo_qty,
                     SUM(mo_amt) AS mo_amt,
                     SUM(pos_qty) AS pos_qty,
                     SUM(pos_amt) AS pos_amt,
                     SUM(pos_ret_qty) AS pos_ret_qty,
                     SUM(pos_ret_amt) AS pos_ret_amt,
                     SUM(pos_send_qty) AS pos_send_qty,
                     SUM(pos_send_amt) AS pos_send_amt,
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     SUM(cost_change_amt) AS cost_change_amt,
                     SUM(compute_settle_amt) as compute_settle_amt,
                     SUM(sale_total) as sale_total,
                     SUM(kb_sale_amt) as kb_sale_amt,
                     (case SUM(isnull(so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0)) when 0 then 0 else 
                     (SUM(avg_profit_amt)/SUM(isnull(so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0))) end) as profit_per,
                     (case SUM((ISNULL(oo_qty,0) * isnull(cost_price,0))+(ISNULL(so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0))+isnull(pi_amt,0)) when 0 then 0.00 else 
                     SUM(oo_amt)/SUM((ISNULL(oo_qty,0) * isnull(cost_price,0))+(ISNULL(so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0))+isnull(pi_amt,0)) end) as jo_rate";

            return lstSQL;
        }
        protected override string GetDefaultSort()
        {
            // Both sort columns are selected by the row query.
            return "oper_date asc,item_no asc";
        }

        protected override List<SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, JToken> conditions, DateTime? time)
        {
            var prms = new List<SqlParameter>();
            // The default bounds keep both date parameters present, because the ff subquery needs
            // them even when no date filter is sent.
            DateTime minBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime maxBeginDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? dtparam;
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-empty value that cannot be read as a date makes ToObject throw.
                dtparam = conditions["beginDate"].ToObject<DateTime?>();
                if (dtparam != null) minBeginDate = dtparam.Value;
            }
            prms.Add(new SqlParameter("@beginDate", minBeginDate));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dtparam = conditions["endDate"].ToObject<DateTime?>();
                if (dtparam != null)
                {
                    DateTime endDate = dtparam.Value;
                    DateTime dtNow = DateTime.Now;
                    if (DateTime.Compare(endDate, dtNow.Date) >= 0 && time != null) //大于或等于当前日期（即截止到当前时间）
                    {
                        // With a time given, an end date of today or later stops at that moment
                        // instead of at midnight.
                        maxBeginDate = time.Value;
                    }
                    else
                    {
                        // A past end date, or any end date when time is null, runs to 23:59:59 of
                        // that day, so oper_date <= @endDate covers the whole day.
                        maxBeginDate = dtparam.Value;
                        maxBeginDate = maxBeginDate.AddHours(23);
                        maxBeginDate = maxBeginDate.AddMinutes(59);
                        maxBeginDate = maxBeginDate.AddSeconds(59);
                    }
                }
            }
            prms.Add(new SqlParameter("@endDate", maxBeginDate));
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // item_brand stays exact, matching the = test in GetSqlString.
                prms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix filters get a trailing %, pairing with the LIKE tests in GetSqlString.
                // The key checks here must match those there, or the SQL would refer to a
                // parameter that was never added.
                prms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                prms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                prms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                prms.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                prms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // The list always holds the two date parameters, followed by whichever optional
            // filters were set.
            return prms;
        }
    }
}
