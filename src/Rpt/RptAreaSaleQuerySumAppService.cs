/*
 * Reports net sales per branch area over a date range. GetSqlString builds a grouped query with an
 * optional area filter, branch data rights from GrantByBranch and the operator's brand or class
 * rights. GetParams supplies @beginDate, @endDate and, only when an area is given, @branch_area.
 * GetSumSqlString totals net sales and GetDefaultSort orders by area code. Unlike the big-class
 * and daily area reports, this class does not override ReportUseHisdb.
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
    public class RptAreaSaleQuerySumAppService : BaseReportAppService<RptAreaSaleQuerySumDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Net sales add so_amt and pos_amt and subtract pos_ret_amt, with nulls as 0. Rows
            // where all three are zero or null are skipped. Sales match branches on the first four
            // characters of A.branch_no. The WHERE test on A's date removes areas that have no
            // sales, despite the left joins.
            string sql = @"SELECT D.branch_clsno as branch_clsno,D.branch_clsname as branch_clsname,
                             sum(isnull(A.so_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))  as so_amt
                        FROM t_bd_branch_area D
                             left join t_bd_branch_info C on C.branch_clsno=D.branch_clsno
                             left join t_da_jxc_daysum A on left(A.branch_no,4) = C.branch_no
                             left join t_bd_item_info B on B.item_no=A.item_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {0}
                              and (isnull(A.pos_ret_amt,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0)
                        GROUP BY D.branch_clsno,D.branch_clsname";

            // Every clause starts with AND so that it can slot in after the date test.
            StringBuilder strWhere = new StringBuilder();
            //组织where条件
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            { strWhere.Append(" AND D.branch_clsno like @branch_area "); }
            //来源网点数据权限
            string srcBranchWhere = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Adds the branch data-rights clause for alias a's branch_no.
            strWhere.Append(srcBranchWhere);
            #region 处理操作员大小分类数据权限
            //按大类
            DataRightType dataRightStyle;
            string dataSet;
            bool IsGrant = UsePriceDataAuthorization(); //是否启用价格数据授权
            // CheckDataGrant runs even with authorization off, in which case its result is
            // ignored.
            bool hasGrant = base.CheckDataGrant(currentOperId, out dataRightStyle, out dataSet);
            // When authorization is on and there is no grant, ' AND 1=2' gives an empty report.
            if (IsGrant)
            {
                if (hasGrant)
                {
                    if (dataRightStyle == DataRightType.BrandGrant)
                    {
                        // brand_one_level_6bit defaults to "0". The value "1" matches whole brand
                        // codes; anything else matches on the first two or the first character.
                        string brandLength = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandLength == "1")
                        {
                            strWhere.AppendFormat(" AND (B.item_brand IN({0})) ", dataSet);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", dataSet);
                        }
                    }
                    else if (dataRightStyle == DataRightType.ClsGrant) //按小类 加2位，1位判断,注意表之间关系
                    {
                        // Class rights apply the same prefix test to B.item_clsno. dataSet is
                        // spliced as-is, so it must already be SQL list text.
                        strWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dataSet);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }
            #endregion
            // Fills {0}. Literal braces added to the SQL would need doubling.
            string whereString = string.Format(sql, strWhere);
            return whereString;
        }

        protected override string GetSumSqlString()
        {
            return "SUM(so_amt) AS so_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParameters = new List<SqlParameter>();

            #region 日期处理
            // An absent or blank date keeps these wide bounds, leaving that side of the range
            // open.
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
                    // An end day of today or later, with a time given, ends the range at that
                    // time. Otherwise the range ends at 23:59:59 of the end day, so the full day
                    // counts.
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

            // Added under the same test as the LIKE clause, so the parameter and its placeholder
            // appear together. For example, 'N1 ' becomes 'N1%'.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            { sqlParameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%")); }

            return sqlParameters;
        }
    }
}
