/*
 * Builds the T-SQL for a sales summary per branch and per item, read from t_rm_daysum, and gives
 * the BaseGroupReportAppService base the other parts it needs: the parameter list, the total
 * expressions, the grouping field and the default sort. GetSqlString and GetParams read the same
 * condition keys and the same brand setting. Each @name placed in the SQL text has a matching
 * SqlParameter only while both methods test those keys in the same way. Query runs the base query
 * and then drops subtotal rows when the caller asks for none. SupGrantFlag reads an operator's
 * supplier flag from the repository.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析报表-按商品（不分组）应用层业务接口服务实现
    /// 汇总表
    /// 增加更多过滤条件（编码查询）、修改统计字段（赠送金额、现价等）
    /// </summary>
    public class RptSaleAnalysisItemNoGroupAppService : BaseGroupReportAppService<RptSaleAnalysisItemDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
                                               string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var isVersion = _sysSetSrv.GetSystemValByVarId("TradeVersions", "1");
            //供应商是否显示标志
            bool onlyOwnerData = false;
            // onlyOwnerData decides what the sup_name column shows. When it is true, the SQL calls
            // dbo.fn_get_sup_name on the branch price's supplier; otherwise every row gets the
            // literal '****'. Branch "0000" always qualifies, and other branches qualify only when
            // GetIsSupVisible returns "1".
            BranchService bll = new BranchService();
            if (currentBranchNo == "0000" || bll.GetIsSupVisible(currentBranchNo) == "1")
            {
                onlyOwnerData = true;
            }

            //部分展示
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            // Quantities and amounts are summed per group and rounded to four places. sum_qty is
            // sale + gift − return, and large_qty divides it by the item's purchase_spec: 20 sold,
            // 4 given and 0 returned with purchase_spec 12 gives sum_qty 24 and large_qty 2.
            // not_tax_amt takes the item's sale_tax out of the net amount and tax_amt is the rest:
            // net 113 at sale_tax 0.13 gives 100 and 13. {0} and {1} are filled later by
            // string.Format, so any other brace in this text or in the appended fragments must be
            // doubled.
            str.Append(@"
                SELECT t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,   
                b.item_name as item_name,
                round(sum(e.sale_qty),4) as sale_qty,   
                round(sum(e.sale_amt),4) as sale_amt,   
                round(sum(e.ret_qty),4) as ret_qty,   --去除赠送退货影响
                round(sum(e.ret_amt),4) as ret_amt,   
                round(sum(e.giv_qty),4) as giv_qty,   
                round(sum(e.giv_amt),4) as giv_amt,  
                round(sum(e.dct_amount),4) as pre_amt,
                round(sum(e.sale_qty)+sum(e.giv_qty)-sum(e.ret_qty),4) as sum_qty,
                round(sum(e.sale_qty)+sum(e.giv_qty)-sum(e.ret_qty),4)/b.purchase_spec AS large_qty,
                round(sum(e.sale_amt)-sum(e.ret_amt),4) as sum_amt,
                g.sale_price as sale_branch_price,
                b.item_subno,   
                b.item_subname,   
                b.unit_no,   
                b.item_size,
                b.item_clsno as item_clsno,
                c.item_clsname as item_clsname,            
                b.item_brand,           
                d.item_brandname as item_brandname,
                f.branch_clsno,
                f.branch_clsname,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工' end) as combine_sta,
                pro_code1 = s1.code_name, 
                pro_code2 = s2.code_name,
                pro_code3 = s3.code_name,
                pro_code4 = s4.code_name,
                pro_code5 = s5.code_name,
                pro_code6 = s6.code_name,
                round(sum(isnull((e.sale_amt - e.ret_amt)/(1 + isnull(b.sale_tax,0)),0)),4) as not_tax_amt,
                round(sum((e.sale_amt - e.ret_amt) - (isnull((e.sale_amt - e.ret_amt)/(1 + isnull(b.sale_tax,0)),0))),4) as tax_amt,
                b.sale_tax,
                g.supcust_no as main_supcust,
                {1} as sup_name  
                FROM t_rm_daysum e 
                ");
            // The item filters below are appended straight after this join, so they become part of
            // its ON clause. For an inner join this drops the sales rows of items that don't
            // match, just as a WHERE would.
            str.Append(" inner join t_bd_item_info b with(nolock) on e.item_no = b.item_no ");

            // The class and brand grant fragments land in the same ON clause, so each must be
            // empty or continue that condition with a boolean operator.
            string s1 = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            str.Append(s1);

            string s2 = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            str.Append(s2);

            // Each filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams applies the same test, so each @name written here gets a parameter.
            // GetParams adds a trailing % to these values, so these LIKEs match by prefix.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                str.Append(" AND b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                str.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                str.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When brand_one_level_6bit is "1", the brand must match exactly; any other value
                // matches brand codes that start with the given one. GetParams reads the same
                // setting to decide whether to append %.
                var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    str.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    str.Append(" AND b.item_brand LIKE @item_brand");
                }

            }
            // No % is added to this parameter, so the LIKE matches the whole code unless the input
            // itself carries wildcards.
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                //0：普通商品, 1：捆绑商品, 2：制单拆分, 3：制单组合, 4：自动转货
                str.Append(" AND b.combine_sta LIKE @combine_sta");
            }

            // Joining on the first four characters of e.branch_no rolls rows with longer branch
            // numbers up into the four-character branch they start with. For example, sales under
            // 000101 and 000102 both report as branch 0001.
            str.Append(" inner join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = left(e.branch_no,4)  ");
            //增加@branch_clsno，看json中是否传过来值
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                str.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            //直营加盟过滤
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps only branches whose four-character number is listed in t_bd_branch_info
                // with trade_type equal to the divOrganizationType value.
                str.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // These are left joins, so an item with no brand, class, property code, area or branch
            // price still appears, with nulls in those columns. The price join g uses the same
            // four-character branch rule, and g.sale_price and g.supcust_no are grouped on. {0}
            // receives the WHERE clause and sits before GROUP BY.
            str.Append(@" left join t_bd_item_brand d with(nolock) on b.item_brand=d.item_brand
                left join t_bd_item_cls c with(nolock) on c.item_clsno = b.item_clsno
                LEFT JOIN t_bd_base_code s1 with(nolock) ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                LEFT JOIN t_bd_base_code s2 with(nolock) ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                LEFT JOIN t_bd_base_code s3 with(nolock) ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                LEFT JOIN t_bd_base_code s4 with(nolock) ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                LEFT JOIN t_bd_base_code s5 with(nolock) ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                LEFT JOIN t_bd_base_code s6 with(nolock) ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6              
                left join t_bd_branch_area f with(nolock) on f.branch_clsno = t_bd_branch_info.branch_clsno    
                left join t_pc_branch_price g with(nolock) on g.branch_no = left(e.branch_no,4) and g.item_no=e.item_no
                {0}
                GROUP BY   b.combine_sta,f.branch_clsno,f.branch_clsname,t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,b.item_name,g.sale_price,
                b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,d.item_brandname,s1.code_name,s2.code_name,s3.code_name, s4.code_name,s5.code_name,s6.code_name,b.sale_tax,g.supcust_no,b.purchase_spec");

            #region 查询条件
            System.Text.StringBuilder filter = new System.Text.StringBuilder();
            // The date, branch, item and supplier filters go into WHERE rather than the join. Both
            // date bounds on e.oper_date are inclusive and are compared with the string values
            // GetParams passes.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND e.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND e.oper_date <= @endDate");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND e.item_no LIKE @item_no");
            }
            // Filtering on g.supcust_no in WHERE drops rows that found no branch price record,
            // because their supcust_no is null.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND g.supcust_no LIKE @supcust_no");
            }
            // The branch grant fragment tests the raw e.branch_no, not the four-character number
            // used for grouping.
            string s = GrantByBranch("e", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(s);

            // WHERE 1=1 lets every fragment begin with AND. With no filter and no grant text the
            // clause is left out and {0} becomes empty.
            string whereSql = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            #endregion

            // Fills {0} with the WHERE clause and {1} with the supplier-name expression chosen
            // from onlyOwnerData.
            string sql = string.Format(
                str.ToString(),
                whereSql, onlyOwnerData ? "dbo.fn_get_sup_name(g.supcust_no, 'S')" : "'****'");

            return sql;
        }

        /// <summary>
        /// These totals are sums over the aliases of the inner query, so the names must stay equal
        /// to those aliases. The sum_amt total is the sum of each row's sale_amt − ret_amt and
        /// leaves out gift amounts.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,
                     SUM(sum_amt) AS sum_amt,SUM(large_qty) as large_qty";
        }

        /// <summary>
        /// Maps each summable field to its total expression. It holds the same ten fields as
        /// GetSumSqlString, and the two lists must be kept in step by hand.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
                {
                    {"sale_qty", new SumExpression("SUM(sale_qty)")},
                    {"sale_amt", new SumExpression("SUM(sale_amt)")},
                    {"ret_qty", new SumExpression("SUM(ret_qty)")},
                    {"ret_amt", new SumExpression("SUM(ret_amt)")},
                    {"giv_qty", new SumExpression("SUM(giv_qty)")},
                    {"giv_amt", new SumExpression("SUM(giv_amt)")},
                    {"pre_amt", new SumExpression("SUM(pre_amt)")},
                    {"sum_qty", new SumExpression("SUM(sum_qty)")},
                     {"large_qty", new SumExpression("SUM(large_qty)")  },
                    {"sum_amt", new SumExpression("SUM(sum_amt)")}
                };
        }

        /// <summary>
        /// Groups on branch_no. Query later removes rows whose branch_no contains 小计, so it expects
        /// subtotal rows to carry that text in branch_no.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> groupByFields = new List<string>()
                {
                    "branch_no"
                };
            return groupByFields;
        }

        /// <summary>
        /// Returns an empty list, so no extra ordering fields are supplied.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderFields = new List<string>
                {
                    //排序字段，一般用于合计查询
                };
            return orderFields;
        }

        /// <summary>
        /// Builds one SqlParameter for each filter GetSqlString wrote into the SQL, using the same
        /// test for presence and non-empty values. Dates are passed as trimmed strings for SQL
        /// Server to convert.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> par = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix filters get a trailing %. For example, 6901 becomes 6901% and also
                // matches 690123.
                par.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            // This must follow the same setting as GetSqlString: "1" passes the brand unchanged
            // for the = test, and any other value appends % for the LIKE.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    par.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    par.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //直营加盟过滤
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The divOrganizationType value is passed as @trade_type, the name used in the
                // subquery GetSqlString writes.
                par.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                //0：普通商品, 1：捆绑商品, 2：制单拆分, 3：制单组合, 4：自动转货
                par.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            // Called after all other parameters are added, so it receives the complete list.
            FilterExactQueryFields(conditions, par);
            return par;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 从数据库中查出一页数据
        /// </summary>
        /// <param name="pageIndex">页号（1是起始）</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">升序或降序</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <returns>分页数据</returns>
        public override List<RptSaleAnalysisItemDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize,
            string sort, bool asc, Dictionary<string, JToken> conditions,
                string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,
                string currentAreaNo, DateTime? time)
        {
            // The base query runs first with every argument passed through, and only its result is
            // filtered here. hasSum is true when the key is absent or null. Once the key is given,
            // only the exact string "1" keeps subtotals, so "0", "true" or "" all remove rows
            // whose branch_no contains 小计. Rows with a null branch_no are always kept.
            var data = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions,
                currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin,
                currentAreaNo, time);
            //获得是否有小计的值
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            //删除所有小计的行
            if (!hasSum)
                data.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
            return data;
        }
        /// <summary>
        /// 获取是否有查询供应商编码t_sys_operator.sup_grant_flag的值0设置为1
        /// </summary>
        /// <param name="CurrentOperId">操作员</param>
        /// <returns>返回0或1</returns>
        public string SupGrantFlag(string CurrentOperId)
        {
            // Falls back to "0" when no operator matches; a found operator's sup_grant_flag is
            // returned as stored.
            string result = "0";
            t_sys_operator sysOper = this.Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (sysOper != null)
            {
                result = sysOper.sup_grant_flag;
            }
            // Operator 1001 always gets "0", whatever its stored flag.
            if ("1001" == CurrentOperId)
            {
                result = "0";
            }
            return result;
        }
    }
}
