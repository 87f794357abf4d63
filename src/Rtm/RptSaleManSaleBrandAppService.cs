/*
 * Builds the SQL for a report of sold quantity and money per branch, item brand and salesman name,
 * taken from sale flow rows whose sell_way is not C, for a grouping report base class.
 * GetSqlString fills the {0} slot with filter clauses and a branch restriction chosen from the
 * current operator. GetParams supplies the @ values those filters use, gating each with the same
 * key check, except branch_no, which is added even when blank. The sum members give totals over
 * qnty and amount, and the remaining overrides name the grouping and sort columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManSaleBrandAppService : BaseGroupReportAppService<RptSaleManSaleBrandDTO>
    {
        static ISysSettingService _sysSettingService = new SysSettingService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            // Tables are listed with commas and joined in WHERE, so sale rows with no matching
            // branch, item or salesman drop out. pp_name looks up the brand name for each
            // item_brand and is NULL when no brand row exists. The lines starting with -- are SQL
            // comments inside the text, so the AND chain runs from 1=1 straight to the join
            // conditions.
            sql = @"SELECT t_rm_saleflow.branch_no,t_bd_branch_info.branch_name,
		 	t_bd_item_info.item_brand,
         pp_name = (select item_brandname from t_bd_item_brand where item_brand = t_bd_item_info.item_brand),
		 	t_rm_saleman.sale_name,
		 	qnty=sum(t_rm_saleflow.sale_qnty),   
		 	amount=sum(t_rm_saleflow.sale_money)
  	FROM t_bd_branch_info,  
       	t_bd_item_info,  
       	t_rm_saleflow,
		 	t_rm_saleman
   WHERE    1=1 and
--            ( t_bd_item_info.main_supcust like '%' ) and
--			( t_bd_item_info.item_clsno like '%' ) and
--			( t_bd_item_info.item_brand like '%' ) and
--			( t_bd_item_info.item_no like '%' ) and
--			( t_bd_branch_info.branch_no like '%' ) and
--		 	( t_rm_saleflow.sale_man like '%' ) and
--		 	( t_rm_saleflow.oper_date between '2018-07-01' and '2018-07-31' ) and
		 	( t_rm_saleflow.branch_no = t_bd_branch_info.branch_no ) and
		 	( t_rm_saleflow.item_no = t_bd_item_info.item_no ) and
		 	( t_rm_saleflow.sale_man = t_rm_saleman.sale_id ) and
         ( t_rm_saleflow.sell_way <> 'C')
            {0}
group by t_rm_saleflow.branch_no,
		 	t_bd_branch_info.branch_name,
         t_bd_item_info.item_brand,
	 	 t_rm_saleman.sale_name
                        ";
            // Each clause begins with and, so it follows the sell_way test; with no conditions
            // set, {0} becomes empty.
            StringBuilder sbcon = new StringBuilder();

            #region 过滤条件
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The LIKE patterns come from GetParams; supcust_no may be a bare code or a prefix
                // ending in %.
                sbcon.Append(" and ( t_bd_item_info.main_supcust like @supcust_no )  ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbcon.Append(" and ( t_bd_item_info.item_clsno like @item_clsno )  ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbcon.Append(" and ( t_bd_item_info.item_brand like @item_brand )  ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbcon.Append(" and ( t_bd_item_info.item_no like @item_no )  ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbcon.Append(" and ( t_bd_branch_info.branch_no like @branch_no )  ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbcon.Append(" and ( t_rm_saleflow.sale_man like @sale_man )  ");
            }

            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbcon.Append(" and   t_rm_saleflow.oper_date >= @beginDate  ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbcon.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }

            {
                // The branch restriction depends on the operator. 1001 gets none. An operator of a
                // branch other than 0000 sees its own branch, or, for a branch header, the
                // branches it heads. An area operator of 0000 sees the granted branches. Other
                // 0000 operators lose every code listed with a header other than 0000 or with
                // trade_type 1. For all operators except 1001, an empty grant list adds 1=2, which
                // returns no rows.
                string grantBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (currentOperId != "1001")
                {
                    //操作员非平台操作员
                    if (currentBranchNo != "0000")
                    {
                        //操作员属于分店
                        if (!string.IsNullOrEmpty(grantBranches))
                        {
                            // grantBranches is written into the SQL text as it stands, so whatever
                            // GetGrantBranch returns must already be valid SQL at this spot. The
                            // subquery keeps the branches headed by it, plus the branch itself
                            // when its trade_type is 1.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                //操作员属于分店,且分店为门店总店,则可以查看本门店、旗下加盟店数据
                                sbcon.AppendFormat(" AND left(t_bd_branch_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranches);
                            }
                            else
                            {
                                //操作员属于加盟店或门店普通分店 或供应商(即不是分店的)，则只能查看自己的数据
                                sbcon.AppendFormat(" AND left(t_bd_branch_info.branch_no,4)={0}", grantBranches);
                            }
                        }
                        else
                            sbcon.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        //操作员属于总部操作员,且是区域操作员， 则可以查看所属区域下数据
                        //判断区域操作员所属区域是否含有分店
                        //如果含有分店 并且 分店属于门店总店 ，则需要过滤分公司下加盟店数据
                        //如果含有分店 但是 不属于门店总店 ，则需要过滤分公司数据
                        if (!string.IsNullOrEmpty(grantBranches))
                        {
                            // Only the first four characters of branch_no are compared, so a
                            // branch numbered 0101xxxx counts as 0101. Codes of branches with
                            // trade_type 1 are then removed.
                            sbcon.AppendFormat(" AND left(t_bd_branch_info.branch_no,4) IN({0})", grantBranches);

                            //区域操作员所在分公司下旗下OEM门店店铺为门店总店 ， 则则需要过滤分公司下加盟店数据
                            sbcon.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");

                            //需要注意过滤总部
                            //没有分店的情况下 只会取得总部所属区域数据， 所以不需要过滤
                        }
                        else
                            sbcon.Append(" AND 1=2");

                    }
                    else if (currentBranchNo == "0000")
                    {
                        //操作员属于总部操作员
                        //总部可以查看旗下存在分店的 门店总店、加盟店数据
                        if (!string.IsNullOrEmpty(grantBranches))
                        {
                            // Here grantBranches only decides whether any rows show at all; the
                            // clause itself does not use its value.
                            sbcon.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                            sbcon.Append(" AND 1=2");
                    }
                }

            }

            #endregion

            // string.Format takes the StringBuilder as an object and inserts its text. Any brace
            // added to the SQL other than {0} would make the call fail.
            string sqlRetRecontent = string.Format(sql, sbcon);

            return sqlRetRecontent;
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(qnty) AS qnty,SUM(amount) AS amount    ";
        }

        /// <summary>
        /// Holds the same two totals as GetSumSqlString, keyed by output column.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> dicShow = new Dictionary<string, SumExpression>();
            dicShow.Add("qnty", new SumExpression("SUM(qnty)"));
            dicShow.Add("amount", new SumExpression("SUM(amount)"));
            return dicShow;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin date is passed as the trimmed string, so SQL Server converts it. The
                // end date below is extended to the end of that day when it has no time part.
                parms.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A date with no time part is extended to the end of that day.
                DateTime endDate = conditions["endDate"].ToObject<DateTime>();
                // Subtracting 3 ms gives 23:59:59.997, the last value a SQL Server datetime holds
                // for that day; .999 would round up to the next midnight. A value that already has
                // a time of day is used unchanged.
                parms.Add(new SqlParameter("@endDate", endDate.TimeOfDay == TimeSpan.Zero ? endDate.AddDays(1).AddMilliseconds(-3) : endDate));
            }

            //商品类型
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //分店
            if (conditions.ContainsKey("branch_no"))
            {
                // This is added whenever the key exists, even if blank, in which case the value is
                // just %. The clause that uses it appears only for non-blank input.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string strSupcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with [ and holding ] is taken as a bracketed code: [S01]Acme
                // becomes S01 and gets no trailing %, so LIKE acts as equality unless the code
                // holds wildcards. Any other value gets % for a prefix match.
                if (strSupcust_no.IndexOf('[') == 0 && strSupcust_no.Contains('[') && strSupcust_no.Contains(']'))
                {
                    strSupcust_no = strSupcust_no.Substring(1, strSupcust_no.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", strSupcust_no));
                }
                else
                {
                    parms.Add(new SqlParameter("@supcust_no", strSupcust_no + "%"));
                }
            }
            //商品名称
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //销售人员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            return parms;
        }
        protected override List<string> GetGroupByFields()
        {
            // branch_no, a column the query outputs, is the only grouping field.
            return new List<string> { { "branch_no" } };
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> orderBy = new List<string>();
            // An empty list is returned, so no order-by fields are given here.
            return orderBy;
        }

        protected override string GetDefaultSort()
        {
            // branch_name is a column the query outputs.
            return "branch_name";
        }

    }
}
