/*
 * Builds the ABC profit report for the current operator from the RptABCSaleSummary table.
 * GetSPSqlString and GetSPParams describe a call to sp_RptABCSaleSummary that is passed type "2"
 * and the operator id. GetSqlString selects rows of that table with the same type and operator,
 * narrowed by optional brand and class prefixes and by the operator's brand or class data rights.
 * GetParams supplies the @item_brand and @item_clsno values that the WHERE text refers to.
 * GetSumSqlString and GetDefaultSort give the totals columns and the sort.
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
    public class RptABCSaleSummaryProfitAppService : BaseReportAppService<RptABCSaleSummaryProfitDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            StringBuilder strsql = new StringBuilder();
            // The operator id is embedded as a literal with its single quotes doubled, and a null
            // id becomes ''. {0} is filled by string.Format below, so any literal brace added to
            // this text must be doubled.
            strsql.Append("SELECT * from RptABCSaleSummary WHERE rpttype='2' and oper_id='" + (currentOperId ?? "").Replace("'", "''") + "' {0} ");
            StringBuilder strWhere = new StringBuilder();
            //组织where条件
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            { strWhere.Append(" AND item_brand like @item_brand  "); }
            // Each optional filter is added only for a present, non-blank value. GetParams uses
            // the same test, so every @name in the text has a matching parameter; change both
            // together.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            { strWhere.Append(" AND item_clsno like @item_clsno "); }
            #region 处理操作员大小分类数据权限
            //按大类
            DataRightType dataRightStyle;
            string dataSet;
            // CheckDataGrant runs even when price data authorization is off, but its outputs are
            // used only when IsGrant is true.
            bool IsGrant = UsePriceDataAuthorization(); //是否启用价格数据授权
            bool hasGrant = base.CheckDataGrant(currentOperId, out dataRightStyle, out dataSet);
            // With authorization off, no rights clause is added. With it on and no grant, ' AND
            // 1=2' makes the query return no rows.
            if (IsGrant)
            {
                if (hasGrant)
                {
                    if (dataRightStyle == DataRightType.BrandGrant)
                    {
                        // brand_one_level_6bit, defaulting to "0", picks the match: "1" compares
                        // whole brand codes, and any other value compares the first two or the
                        // first character.
                        string brandLength = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandLength == "1")
                        {
                            // dataSet is spliced as-is into IN(...), so it must already be a
                            // comma-separated list of SQL literals.
                            strWhere.AppendFormat(" AND (item_brand IN({0})) ", dataSet);
                        }
                        else
                        {
                            // Example: a brand code '0312' passes when dataSet holds '03' or '0'.
                            strWhere.AppendFormat(" AND (left(item_brand,2) IN({0}) OR  left(item_brand,1) IN({0})) ", dataSet);
                        }
                    }
                    else if (dataRightStyle == DataRightType.ClsGrant) //按小类 加2位，1位判断,注意表之间关系
                    {
                        // Class rights use the same two- or one-character prefix test on
                        // item_clsno. Any other right style adds no clause.
                        strWhere.AppendFormat(" AND (left(item_clsno,2) IN({0}) OR left(item_clsno,1) IN({0})) ", dataSet);
                    }
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }
            #endregion
            string sql = string.Format(strsql.ToString(), strWhere);

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Totals of the three numeric columns, each aliased back to its own column name.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // Orders by ABC class, then by highest profit first within each class.
            return "abc_type asc,profit_amt desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParameters = new List<SqlParameter>();
            // Values are trimmed and given a trailing %, so 'AB ' becomes 'AB%' and LIKE matches
            // every code starting with AB.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            { sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%")); }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            { sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%")); }
            return sqlParameters;
        }

        protected override string GetSPSqlString()
        {
            return "exec sp_RptABCSaleSummary @branch_no,@beginDate,@endDate,@item_clsno,@item_brand,@sup_no,@branch_area,@DataGrantBranch,@RtpTyle,@oper_id";
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {

            var sqlParameters = new List<SqlParameter>();
            string grantBranchlist = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // A filter missing from conditions becomes the bare '%' wildcard. A present value gets
            // a trailing % but is neither trimmed nor checked for blank, so '' also becomes '%'.
            sqlParameters.Add(new SqlParameter("@branch_no", conditions.Keys.Contains("branch_no") ? conditions["branch_no"].ToObject<string>() + "%" : "%"));
            // Dates are passed as text. Missing bounds fall back to the fixed early literal and to
            // DateTime.MaxValue formatted as yyyy-MM-dd.
            sqlParameters.Add(new SqlParameter("@beginDate", conditions.Keys.Contains("beginDate") ? conditions["beginDate"].ToObject<string>() : "1970-01-01"));
            sqlParameters.Add(new SqlParameter("@endDate", conditions.Keys.Contains("endDate") ? conditions["endDate"].ToObject<string>() : DateTime.MaxValue.ToString("yyyy-MM-dd")));
            sqlParameters.Add(new SqlParameter("@item_clsno", conditions.Keys.Contains("item_clsno") ? conditions["item_clsno"].ToObject<string>() + "%" : "%"));
            sqlParameters.Add(new SqlParameter("@item_brand", conditions.Keys.Contains("item_brand") ? conditions["item_brand"].ToObject<string>() + "%" : "%"));
            // The supplier parameter reads the supcust_no key, not sup_no.
            sqlParameters.Add(new SqlParameter("@sup_no", conditions.Keys.Contains("supcust_no") ? conditions["supcust_no"].ToObject<string>() + "%" : "%"));
            sqlParameters.Add(new SqlParameter("@branch_area", conditions.Keys.Contains("branch_area") ? conditions["branch_area"].ToObject<string>() + "%" : "%"));
            
            // GetGrantBranch is always called, but its list is passed only when the operator id is
            // not "1001" and the branch is not "0000"; otherwise an empty string is passed.
            sqlParameters.Add(new SqlParameter("@DataGrantBranch", currentOperId != "1001" && currentBranchNo != "0000" ? grantBranchlist : ""));
            // This "2" is the same value that GetSqlString filters on as rpttype='2', and @oper_id
            // matches its oper_id test.
            sqlParameters.Add(new SqlParameter("@RtpTyle", "2"));
            sqlParameters.Add(new SqlParameter("@oper_id", currentOperId));
            return sqlParameters;
        }
    }
}
