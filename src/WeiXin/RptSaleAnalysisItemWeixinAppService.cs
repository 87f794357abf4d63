/*
 * Builds the SQL and parameters for a per-branch, per-item sales report that only counts sale flow
 * rows linked through a payment to a WeiXin order bill. GetSqlString assembles one aggregate query
 * with two string.Format slots, one for the WHERE clause and one for the supplier-name expression.
 * GetParams adds each parameter under the same condition test that emits its placeholder, so the
 * two methods must change together. The other overrides supply the summed columns, grouping and
 * default sort, and Query runs the base query and can drop rows whose branch_no carries the
 * subtotal marker.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 商品销售分析服务实现(微信)
    /// </summary>
    public class RptSaleAnalysisItemWeixinAppService : BaseGroupReportAppService<RptSaleAnalysisItemWeixinDTO>
    {
        /// <summary>
        /// 查询的SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
           string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 关联查询所有表，可通过where条件过滤

            // A head-office login is branch "0000" or a branch for which GetIsSupVisible returns
            // "1". Only then is the real supplier name selected; otherwise every row shows the
            // literal '****'.
            bool isHeadOffice = false;
            //判断是否总部
            BranchService brSrv = new BranchService();
            if (currentBranchNo == "0000" || brSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                isHeadOffice = true;
            }
            System.Text.StringBuilder sqlSb = new System.Text.StringBuilder();
            // {0} and {1} are string.Format slots, so any other brace added to this text must be
            // doubled. sell_way 'A' counts as a sale and 'B' as a return; the sum columns negate
            // returns, so selling 5 and returning 2 gives sum_qty 3, and any other sell_way value
            // adds only into the sums. pre_amt is (source_price - sale_price) * qty outside
            // returns: 10, 8 and 3 give 6. At sale_tax 0.13, sale_money 113 splits into
            // not_tax_amt 100 and tax_amt 13, and a null rate counts as 0. The inner DISTINCT
            // stops one sale line being counted once per matching payment row.
            sqlSb.Append(@"
                SELECT DISTINCT t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,   
                b.item_name as item_name,
                round(sum(case a.sell_way when 'A' then a.sale_qnty else 0 end),4) as sale_qty,   
                round(sum(case a.sell_way when 'A' then a.sale_money else 0 end),4) as sale_amt,   
                round(sum(case a.sell_way when 'B' then a.sale_qnty else 0 end),4) as ret_qty,
                round(sum(case a.sell_way when 'B' then a.sale_money else 0 end),4) as ret_amt,   
                round(sum(case a.sell_way when 'B' then 0 else ((a.source_price-a.sale_price)*a.sale_qnty) end),4) as pre_amt,
                round(sum(case a.sell_way when 'B' then -a.sale_qnty else a.sale_qnty end),4) as sum_qty,
                round(sum(case a.sell_way when 'B' then -a.sale_money else a.sale_money end),4) as sum_amt,
                g.sale_price as sale_branch_price,g.price,
                b.item_subno,   
                b.item_subname,   
                b.unit_no,   
                b.item_size,
                b.item_clsno as item_clsno,
                c.item_clsname as item_clsname,            
                b.item_brand,           
                d.item_brandname as item_brandname,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta,
                f.branch_clsno,
                f.branch_clsname,
                pro_code1 = s1.code_name, 
                pro_code2 = s2.code_name,
                pro_code3 = s3.code_name,
                pro_code4 = s4.code_name,
                pro_code5 = s5.code_name,
                pro_code6 = s6.code_name,
                round(sum(case a.sell_way when 'B' then -(a.sale_money/(1 + isnull(b.sale_tax,0))) else (a.sale_money/(1 + isnull(b.sale_tax,0))) end ),4) as not_tax_amt,  --不含税金额
                round(sum(case a.sell_way when 'B' then -(a.sale_money-(a.sale_money/(1 + isnull(b.sale_tax,0)))) else (a.sale_money-(a.sale_money/(1 + isnull(b.sale_tax,0)))) end ),4) as tax_amt,    --税额
                b.sale_tax,  --税率
                (case 
					when g.sale_flag ='0' then '正常' 
					when g.sale_flag ='1' then '停售' 
					when g.sale_flag ='2' then '淘汰' 
					when g.sale_flag ='3' then '停购' 
					else '其他' end ) as sale_flag ,--商品状态
                main_supcust=ISNULL(g.supcust_no,b.main_supcust),
                {1} as sup_name
                FROM (select distinct a.flow_no, a.flow_id, a.item_no,a.branch_no,a.oper_date,a.sell_way,a.sale_money,a.sale_qnty,a.source_price,a.sale_price
FROM t_rm_saleflow a with(nolock)
inner JOIN t_rm_payflow pay with(nolock) ON a.flow_no = pay.flow_no
inner JOIN t_order_bill_weixin wx with(nolock) ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id ) a");

            // Branch prices are matched on the first four characters of the sale's branch number,
            // so all branch numbers with the same first four characters share one price row.
            // Because this is a left join, items without a price row still appear, with a null
            // price, the else text for sale_flag, and the item's main supplier.
            sqlSb.Append(" left join t_pc_branch_price g on g.branch_no = left(a.branch_no,4) and g.item_no=a.item_no inner join t_bd_item_info b on a.item_no = b.item_no ");

            //商品分类
            string classGrantSql = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The grant fragments and the item filters below are appended directly after the ON
            // condition of the inner join to t_bd_item_info. They therefore act as part of that
            // join and drop any sale row whose item fails them.
            sqlSb.Append(classGrantSql);
            string brandGrantSql = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlSb.Append(brandGrantSql);
            // Each filter here and below is emitted only when its key exists and its trimmed value
            // is non-empty. GetParams applies the same test before adding the matching parameter,
            // so a placeholder is never left without a value.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting chooses between an exact match and a prefix
                // LIKE. GetParams reads the same setting to decide whether to append "%", so both
                // branches must stay in step.
                string brandOnelevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOnelevel6bit == "1")
                {
                    sqlSb.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sqlSb.Append(" AND b.item_brand LIKE @item_brand");
                }

            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Matches the same supplier the select list shows: the branch price's supplier
                // when present, otherwise the item's main supplier.
                sqlSb.Append(" AND ISNULL(g.supcust_no,b.main_supcust) LIKE @supcust_no");
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // The parameter gets no trailing "%", so this LIKE matches the whole code unless
                // the value itself contains wildcards.
                sqlSb.Append(" AND b.combine_sta LIKE @combine_sta");
            }

            // Branch filters follow this join's ON condition in the same way, so they restrict
            // rows by the selling branch.
            sqlSb.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no ");

            //店铺分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL turns a missing branch class into an empty string, which never matches
                // the non-empty prefix pattern, so such branches drop out whenever this filter is
                // set.
                sqlSb.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps only sales whose branch number starts with the number of a branch that has
                // the requested trade_type, which comes from divOrganizationType.
                sqlSb.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");

            }
            // {0} falls between the last join and GROUP BY, so the WHERE clause filters raw sale
            // lines before they are summed. GROUP BY lists every non-aggregated column, so any
            // change to the select list must be mirrored here.
            sqlSb.Append(@" left join t_bd_item_brand d on b.item_brand=d.item_brand

                left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6      
                left join t_bd_branch_area f on f.branch_clsno = t_bd_branch_info.branch_clsno   
                
                {0}
                GROUP BY g.sale_flag,b.combine_sta,f.branch_clsno,f.branch_clsname,t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,b.item_name,g.sale_price,g.price,
                b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,d.item_brandname,s1.code_name,s2.code_name,s3.code_name, s4.code_name,s5.code_name,s6.code_name,b.sale_tax,ISNULL(g.supcust_no,b.main_supcust)");

            #endregion

            #region 条件，参数化SQL

            StringBuilder whereSqlsb = new System.Text.StringBuilder();

            // These filters go into a separate WHERE on the outer sale rows rather than into a
            // join condition. The date bounds compare against oper_date and include both ends.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSqlsb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSqlsb.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSqlsb.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSqlsb.Append(" AND a.item_no LIKE @item_no");
            }

            // The branch grant fragment is appended last, after the user filters, and its text
            // goes into the WHERE clause exactly as returned.
            string grantSql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            whereSqlsb.Append(grantSql);
            // "WHERE 1=1" lets every fragment start with AND. When no filter or grant text was
            // produced, {0} becomes empty and the query has no WHERE clause.
            string extWhere = whereSqlsb.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSqlsb.ToString()) : "";

            // Slot {0} receives the WHERE text and {1} the supplier-name expression; the result
            // still holds @-placeholders that GetParams fills.
            string baseSqlString = string.Format(sqlSb.ToString(), extWhere,
                (isHeadOffice ? "dbo.fn_get_sup_name(ISNULL(g.supcust_no,b.main_supcust), 'S')" : "'****'")
            );

            return baseSqlString;
            #endregion
        }

        /// <summary>
        /// 求和的SQL语句(没有求和前的数据比如上面的a)
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Covers only the seven quantity and amount totals; not_tax_amt, tax_amt and prices
            // are not summed. It lists the same columns as GetSumDictionary.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        /// <summary>
        /// 需要求和的列字典(没有求和前的数据比如上面的a)
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are the report's output column names, each mapped to the same SUM expression
            // used in GetSumSqlString.
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"ret_qty", new SumExpression("SUM(ret_qty)")},
                {"ret_amt", new SumExpression("SUM(ret_amt)")},
                {"pre_amt", new SumExpression("SUM(pre_amt)")},
                {"sum_qty", new SumExpression("SUM(sum_qty)")},
                {"sum_amt", new SumExpression("SUM(sum_amt)")}
            };
        }
        /// <summary>
        /// 分组的字段(没有求和前的数据比如上面的a)
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // Grouping uses branch_no alone, the same column that GetDefaultSort returns.
            List<string> groupByFields = new List<string>()
            {
                    "branch_no"
            };

            return groupByFields;
        }
        /// <summary>
        /// 排序字段
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderByFields = new List<string>();
            return orderByFields;
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            DateTime? dt;

            // A value that parses to null falls back to a very early default, which leaves the
            // lower bound effectively open.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue) beginDate = dt.Value;
                sqlParameters.Add(new SqlParameter("@beginDate", beginDate));
            }




            // A past end day D becomes D at 23:59:59, so every sale during D is included. If the
            // day is today or later and a time was passed in, that time becomes the upper bound
            // instead; without a time it also gets 23:59:59. A value that parses to null gives a
            // far-future bound.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    DateTime endDateTime = dt.Value;
                    DateTime nowDate = DateTime.Now;
                    // Compares against today's date at midnight, so any value falling on today's
                    // date counts as not earlier than today.
                    if (DateTime.Compare(endDateTime, nowDate.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = dt.Value;
                        endDate = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: branch_no "01" becomes "01%", which also matches "0101" or "012".
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brandOnelevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOnelevel6bit == "1")
                {
                    // Exact value without "%", matching the "=" chosen in GetSqlString for the
                    // same setting.
                    sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }


            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // trade_type takes the trimmed divOrganizationType value as it is, for the "="
                // comparison in the branch subquery.
                sqlParameters.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }

            // Called after all other parameters have been added, on the same list.
            FilterExactQueryFields(conditions, sqlParameters);
            return sqlParameters;
        }
        /// <summary>
        /// 缺省的排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Default sort column; it is also the only group-by field.
            return "branch_no";
        }

        /// <summary>
        /// 查询销售报表
        /// </summary>
        public override List<RptSaleAnalysisItemWeixinDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {

            // The base query runs first with every argument passed through, and the rows it
            // returns are then filtered in memory.
            List<RptSaleAnalysisItemWeixinDTO> rptSaleAnalysisItemWeixinDTO = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum defaults to true when the key is missing or null; when the key is present,
            // only the string "1" keeps it true.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            // With hasSum off, every row whose branch_no contains the subtotal marker is removed,
            // and the null check skips rows that have no branch number.
            if (!hasSum)
            {
                //移除小计列
                rptSaleAnalysisItemWeixinDTO.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
            }
            return rptSaleAnalysisItemWeixinDTO;
        }
    }
}
