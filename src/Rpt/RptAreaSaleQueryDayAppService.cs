/*
 * Reports net sales and RMB cash taken per branch area and day. GetSqlString fills {0} in the
 * sales subquery with the area filter, branch rights for alias a and the operator's brand or class
 * rights. It fills {1} in the cash subquery with branch rights for alias f. GetParams supplies
 * @beginDate and @endDate, which bound both subqueries, plus @branch_area when an area is given.
 * ReportUseHisdb returns true, and GetSumSqlString totals both amounts.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptAreaSaleQueryDayAppService : BaseReportAppService<RptAreaSaleQueryDayDTO>
    {
        /// <summary>
        /// 此报表是否使用归档库
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The area filter and the item brand and class rights reach only the sales subquery, so
        /// cash is not narrowed by them. However, the left join keeps only cash rows whose area and
        /// day also appear among the sales rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Query a gives net sales per area and day. It joins only four-character branch codes
            // and matches sales rows on their first four characters. Query T gives cash per area
            // and day from t_rm_payflow, matched on the exact branch_no. The left join keeps sales
            // days with no cash, and rmb_amt is then 0 through isnull. Both days are style 120
            // 'yyyy-mm-dd' text, so they compare equal. Cash counts RMB payments with sell_way A
            // unless the memo contains 订金 or #挂账回款, sell_way B unless it contains 退订金, and every
            // sell_way D, each times coin_rate. The filters in {0} go into query a; branch data rights in {1} also limit query T.
            string sql = @"select a.branch_clsno,a.branch_clsname,a.oper_date,a.so_amt,sum(isnull(T.sale_cash_RMB,0)) as rmb_amt
                            from 
                            (
	                            SELECT D.branch_clsno as branch_clsno,D.branch_clsname as branch_clsname,
		                             convert(char(10),A.oper_date,120) as oper_date
		                             ,sum(isnull(A.so_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))  as so_amt
	                            FROM t_bd_branch_area D
		                             left join t_bd_branch_info C on C.branch_clsno=D.branch_clsno AND LEN(c.branch_no)=4
		                             left join t_da_jxc_daysum A on left(A.branch_no,4) = C.branch_no
		                             left join t_bd_item_info B on B.item_no=A.item_no
	   
	                            WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
	                                {0}
		                              and (isnull(A.pos_ret_amt,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0)
	                            GROUP BY D.branch_clsno,D.branch_clsname,convert(char(10),a.oper_date,120)
                            )a 
                            left join
                            (
                                select h.branch_clsno,convert(char(10),f.oper_date,120) as oper_date,
                                --sale_cash_RMB =  sum((case when f.pay_way='RMB' and f.sell_way='A' and isnull(f.memo,'') <> '订金' and isnull(f.memo,'') <> '#挂账回款' then isnull(pay_amount,0)
                                --             when f.pay_way='RMB' and ((f.sell_way='B'  and isnull(f.memo,'') <> '退订金') or f.sell_way='D') then isnull(pay_amount,0) else 0  end ) * coin_rate)

                                sale_cash_RMB =  sum((case when f.pay_way='RMB' and f.sell_way='A' and isnull(f.memo,'') not like '%订金%' and isnull(f.memo,'') not like  '%#挂账回款%' then isnull(pay_amount,0)
                                               when f.pay_way='RMB' and ((f.sell_way='B'  and isnull(f.memo,'') not like '%退订金%') or f.sell_way='D') then isnull(pay_amount,0) else 0  end ) * coin_rate)

                                from t_rm_payflow f,
                                      t_bd_branch_info h 	
                                where f.branch_no = h.branch_no
                                and (CONVERT(varchar(10),f.oper_date,20) between @beginDate and @endDate )  
                                and f.pay_way='RMB'
                                {1}
                                group by h.branch_clsno,convert(char(10),f.oper_date,120)
                            ) as T on T.branch_clsno=a.branch_clsno and T.oper_date=convert(char(10),a.oper_date,120)
                            group by a.branch_clsno,a.branch_clsname,a.oper_date,a.so_amt ";

            // Every clause collected here starts with AND so that it can follow the date test
            // inside the sales subquery.
            StringBuilder strWhere = new StringBuilder();
            //组织where条件
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            { strWhere.Append(" AND D.branch_clsno like @branch_area "); }
            //来源网点数据权限
            string srcBranchWhere = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // GrantByBranch is called here for alias a and again below for alias f, with the same
            // inputs.
            strWhere.Append(srcBranchWhere);
            #region 处理操作员大小分类数据权限
            //按大类
            DataRightType dataRightStyle;
            string dataSet;
            bool IsGrant = UsePriceDataAuthorization(); //是否启用价格数据授权
            // CheckDataGrant runs whether or not authorization is on. Its outputs matter only
            // inside the IsGrant branch.
            bool hasGrant = base.CheckDataGrant(currentOperId, out dataRightStyle, out dataSet);
            // When authorization is on and there is no grant, ' AND 1=2' empties the sales
            // subquery. Because that subquery is the left side of the join, the whole report is
            // then empty.
            if (IsGrant)
            {
                if (hasGrant)
                {
                    if (dataRightStyle == DataRightType.BrandGrant)
                    {
                        // brand_one_level_6bit defaults to "0", and only "1" compares whole
                        // B.item_brand codes.
                        string brandLength = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandLength == "1")
                        {
                            strWhere.AppendFormat(" AND (B.item_brand IN({0})) ", dataSet);
                        }
                        else
                        {
                            // Example: brand '0312' passes if dataSet lists '03' or '0'. dataSet
                            // is spliced as-is into IN(...).
                            strWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", dataSet);
                        }
                    }
                    else if (dataRightStyle == DataRightType.ClsGrant) //按小类 加2位，1位判断,注意表之间关系
                    {
                        // Class rights apply the same prefix test to B.item_clsno. Any other right
                        // style adds nothing.
                        strWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dataSet);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }
            #endregion
            // Fills {0} with the sales filters and {1} with the cash branch rights. Any literal
            // brace added to the SQL must be doubled for string.Format.
            string whereString = string.Format(sql, strWhere, GrantByBranch("f", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            return whereString;
        }

        protected override string GetSumSqlString()
        {
            // Totals both the cash column and the net sales column.
            return "SUM(rmb_amt) as rmb_amt,SUM(so_amt) AS so_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParameters = new List<SqlParameter>();

            #region 日期处理
            // Missing or blank dates keep these wide bounds. Both subqueries compare each row's
            // text day with the same two parameters, so one range governs sales and cash alike.
            DateTime dtStart = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? dt;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt != null)
                    dtStart = (DateTime)dt;
            }
            sqlParameters.Add(new SqlParameter("@beginDate", dtStart));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt != null)
                {
                    DateTime dtTmp = (DateTime)dt;
                    // An end day of today or later, with a time given, ends at that time;
                    // otherwise it ends at 23:59:59 of the end day. A row's text day compares as
                    // midnight, so a cut-off time today still includes today.
                    if (DateTime.Compare(dtTmp, DateTime.Now.Date) >= 0 && time != null) //当天续接时间
                    {
                        dtEnd = (DateTime)time;
                    }
                    else
                    {
                        dtEnd = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            sqlParameters.Add(new SqlParameter("@endDate", dtEnd));
            #endregion

            // Uses the same test as the LIKE clause in GetSqlString, so the parameter exists
            // exactly when the clause does.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            { sqlParameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%")); }

            return sqlParameters;
        }
    }
}
