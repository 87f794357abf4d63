/*
 * Builds the SQL for a monthly purchase-sales-stock report whose totals are grouped by supplier.
 * GetSqlString returns a per-branch, per-item row query over t_da_jxc_month, with a WHERE clause
 * assembled from the request conditions, branch grants and optional brand or item-class data
 * rights. GetParams supplies the matching @ parameters, so both methods must test the same
 * condition keys the same way. GetSumSqlString and GetSumDictionary name the total expressions
 * over the query's columns, GetGroupByFields groups those totals by main_supcust, and
 * GetDefaultSort orders the rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存情况汇总(供应商)服务接口
    /// </summary>
    public class RptMonthJXCAnalysisGroupAppService : BaseGroupReportAppService<RptMonthJXCAnalysisDTO>
    {
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员代码</param>
        /// <param name="currentBranchNo">当前经营点</param>
        /// <param name="currentBranchTradeType">当前经营点交易类型</param>
        /// <param name="isAreaLogin">是否是大区账号登录</param>
        /// <param name="currentAreaNo">当前大区账套</param>
        /// <returns>生成的SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, 
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each row is one t_da_jxc_month record for a branch and item. main_supcust takes the
            // branch-specific supplier from t_bd_branch_mainsup when there is one, else the item's
            // main supplier; the inner join to t_bd_supcust_info with supcust_flag 'S' drops rows
            // whose resolved supplier is not found there. Opening and closing stock (init_*,
            // settle_*) are zero unless item_stock is '1'. avg_profit_amt adds kb_amt2, reading
            // nulls as 0. nottax_amt divides settle_amt by 1 plus purchase_tax: 113 with tax 0.13
            // gives 100. The {0} marker receives the WHERE clause, so any literal brace added here
            // must be doubled.
            string sql = @"SELECT a.branch_no,   
                                 a.item_no,   
                                 b.item_subno,   
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 b.item_name, 
			                     b.item_clsno,
			                     main_supcust=ISNULL(bb.supcust_no,b.main_supcust),
			                     item_sup_flag = (case  cc.sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
			                     b.item_stock,  
                                 a.oper_date,   
                                 a.cost_price, 
			                     (case when b.item_stock='1' then a.init_qty else 0 end ) as init_qty,
			                     (case when b.item_stock='1' then a.init_amt else 0 end ) as init_amt,
                                 (case when b.item_stock='1' then a.init_amt2 else 0 end ) as init_amt2,
	                              (a.pi_qty ) as pi_qty,
                                 (a.pi_amt ) as pi_amt,
	                              (a.so_qty) as so_qty,
                                 (a.so_amt) as so_amt,
                                 a.mi_qty,   
                                 a.mi_amt, 
                                 a.oo_qty,   
                                 a.oo_amt, 
                                 a.avg_cost_amt,   
                                 --a.avg_profit_amt,
                                 (isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0)) as avg_profit_amt, 
                                 (case when b.item_stock='1' then a.settle_qty else 0 end ) as settle_qty,  
			                     (case when b.item_stock='1' then a.settle_amt else 0 end ) as settle_amt,  
 			                     (case when b.item_stock='1' then a.settle_amt2 else 0 end ) as settle_amt2,  
                                 (case when b.item_stock='1' then a.settle_amt else 0 end )/(1+ isnull(b.purchase_tax,0)) as nottax_amt,
                                 a.pi_amt/(1+ isnull(b.purchase_tax,0)) as pi_nottax_amt,
			                     a.pos_price ,
			                     b.sale_price,
			                     b.item_size,
                                 b.unit_no,
			                     (a.mo_qty) as mo_qty,   
                                 (a.mo_amt) as mo_amt, 
			                     (a.pos_qty  ) as pos_qty,
                                 (a.pos_amt  ) as pos_amt,
                                 cost_change_amt,
                                 isnull(a.oo_cost_amt,0) as oo_cost_amt,
                                 isnull(a.mo_cost_amt,0) as mo_cost_amt,
                                 isnull(a.cost_price,0) *  isnull(a.mi_qty,0) as mi_cost_amt,
                                 ((case when b.item_stock='1' then a.init_amt else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then a.settle_amt else 0 end ) as diff_cost_amt, 
                                 adj_amt =   cost_change_amt, 
                                 compute_settle_amt=(case when b.item_stock='1' then a.settle_amt else 0 end )- ((case when b.item_stock='1' then a.init_amt else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt),
                                 sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,b.main_supcust), 'S')),
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
     (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=b.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=b.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=b.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=b.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=b.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=b.pro_code6) as pro_code6,
                c.item_brand as brand,
                c.item_brandname as brandname
                , kb_sale_amt=isnull(a.kb_amt2,0)
                FROM t_da_jxc_month a 
                     INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
                     INNER JOIN t_bd_item_brand c ON c.item_brand=b.item_brand
                     INNER JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = a.branch_no
					 LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
					 INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
          {0}";

            // These two fixed filters are always appended, so whereSql is never empty when the
            // WHERE clause is put together.
            StringBuilder whereSql = new StringBuilder();
            // 不读组合品
            whereSql.Append(" AND b.combine_sta<>'1'");
            // 代销结算单不读
            whereSql.Append(" AND b.sale_flag<>'2' ");

            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty; GetParams applies the same test, so a placeholder appears exactly when
            // its parameter is supplied. A filter added here without its twin in GetParams leaves
            // an undeclared @ variable in the SQL.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // Month is the one exact match; the other filters use LIKE with a trailing % added
                // in GetParams, giving prefix matching.
                whereSql.Append(" AND a.oper_date = @month");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND cc.supcust_no LIKE @sup_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            // Rows with no branch_clsno become '' here, which never matches a non-empty prefix, so
            // they drop out whenever this filter is set.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }

            // 处理经营点权限控制
            string grantTable = GrantByBranch("a", "branch_no", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The fragment GrantByBranch builds for alias a and its branch_no column is appended
            // as returned, after the condition filters.
            whereSql.Append(grantTable);

            // 处理商品授权
            if (UsePriceDataAuthorization())
            {
                DataRightType dataRightType;
                string authorizationValue;
                // CheckDataGrant reports whether the operator holds a data right and, if so, its
                // type and the value list used below.
                bool isAuthorized = CheckDataGrant(currentOperId, out dataRightType, out authorizationValue);
                if (isAuthorized)
                {
                    // Only Brand and ItemCls rights add a filter; any other type leaves items
                    // unrestricted. For ItemCls, an item passes when the first two or first one
                    // characters of item_clsno appear in the list.
                    if (dataRightType == DataRightType.Brand)
                    {
                        // 品牌授权
                        var useOneLevelBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With brand_one_level_6bit set to '1' (read as '0' when not set),
                        // item_brand must appear in the list as a whole code.
                        if(useOneLevelBrand == "1") //只根据1位品牌授权
                        {
                            whereSql.AppendFormat(" AND (b.item_brand IN({0})) ", authorizationValue);
                        }
                        else
                        {
                            // Otherwise an item passes when the first two or first one characters
                            // of item_brand are in the list; with a list holding '01', brand
                            // '0123' passes through its two-character prefix. authorizationValue
                            // is placed verbatim inside IN(...), so it must already be a valid SQL
                            // value list.
                            whereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", authorizationValue);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemCls)
                    {
                        // 商品小类授权
                        whereSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", authorizationValue);
                    }
                }
                else
                {
                    // An operator without a data right gets an always-false condition, so the
                    // report returns no rows at all.
                    whereSql.Append(" AND 1=2");
                }
            }

            // Because the fixed filters always fill whereSql, the result is always ' WHERE 1=1 '
            // followed by fragments that each begin with AND.
            string strWhere = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            // The WHERE clause replaces {0} at the end of the query, after all the joins.
            string replacedSql = string.Format(sql, strWhere);

            return replacedSql;
        }

        /// <summary>
        /// Totals over the columns produced by GetSqlString, using the same aliases, so renaming a
        /// column there means renaming it here. SUM(diff_cost_amt) adds up each row's cost gap:
        /// opening 100 plus purchase 50 minus sales cost 60, with the other cost terms 0, gives 90
        /// expected, so a closing amount of 90 gives 0 and 85 gives 5.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt)  AS nottax_amt,SUM(pi_nottax_amt) as pi_nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        /// <summary>
        /// Rows are listed by resolved supplier, then branch, then item, which keeps each
        /// supplier's rows together as the main_supcust grouping does.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "main_supcust asc,branch_no asc,item_no asc";
        }

        /// <summary>
        /// Builds the @ parameters for the filters chosen in GetSqlString, using the same key and
        /// non-empty checks. Values are trimmed, and all but month get a trailing % so LIKE matches
        /// by prefix.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A branch_no of ' 01 ' becomes '01%', matching every branch code that starts with
                // 01.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }


        protected override List<string> GetGroupByFields()
        {
            // Totals are grouped by main_supcust, giving one summary row per supplier.
            return new List<string> { "main_supcust" };
        }

        /// <summary>
        /// No extra order-by fields are supplied; the list is empty.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            var obf = new List<string> { };
            return obf;
        }

        /// <summary>
        /// Maps each total column name to its SUM expression, mirroring GetSumSqlString except that
        /// kb_sale_amt has no entry here.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> sumDict = new Dictionary<string, SumExpression>
            {
                { "init_qty", new SumExpression("SUM(init_qty)")},
                { "init_amt", new SumExpression("SUM(init_amt)")},
                { "init_amt2", new SumExpression("SUM(init_amt2)")},
                { "pi_qty", new SumExpression("SUM(pi_qty)")},
                { "pi_amt", new SumExpression("SUM(pi_amt)")},
                { "so_qty", new SumExpression("SUM(so_qty)")},
                { "so_amt", new SumExpression("SUM(so_amt)")},
                { "pos_qty", new SumExpression("SUM(pos_qty)")},
                { "pos_amt", new SumExpression("SUM(pos_amt)")},
                { "avg_cost_amt", new SumExpression("SUM(avg_cost_amt)")},
                { "mi_qty", new SumExpression("SUM(mi_qty)")},
                { "mi_amt", new SumExpression("SUM(mi_amt)")},
                { "mo_qty", new SumExpression("SUM(mo_qty)")},
                { "mo_amt", new SumExpression("SUM(mo_amt)")},
                { "oo_qty", new SumExpression("SUM(oo_qty)")},
                { "oo_amt", new SumExpression("SUM(oo_amt)")},
                { "settle_qty", new SumExpression("SUM(settle_qty)")},
                { "settle_amt", new SumExpression("SUM(settle_amt)")},
                { "settle_amt2", new SumExpression("SUM(settle_amt2)")},
                { "cost_change_amt", new SumExpression("SUM(cost_change_amt)")},
                { "avg_profit_amt", new SumExpression("SUM(avg_profit_amt)")},
                { "nottax_amt", new SumExpression("SUM(nottax_amt)")},
                { "mo_cost_amt", new SumExpression("SUM(mo_cost_amt)")},
                { "mi_cost_amt", new SumExpression("SUM(mi_cost_amt)")},
                { "oo_cost_amt", new SumExpression("SUM(oo_cost_amt)")},
                { "diff_cost_amt", new SumExpression("SUM(diff_cost_amt)")},
                { "pi_nottax_amt", new SumExpression("SUM(pi_nottax_amt)")},
            };
            return sumDict;
        }
    }
}
