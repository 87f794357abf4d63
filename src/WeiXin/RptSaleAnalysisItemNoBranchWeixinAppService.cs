/*
 * Builds the SQL and parameters for a per-item sales report that covers only sale lines paid
 * through bills in t_order_bill_weixin. GetSqlString writes one grouped query. Its optional
 * filters sit either in join ON clauses or in a WHERE clause placed through a {0} slot. GetParams
 * gives each @name a value under the same key checks. Both methods read the brand_one_level_6bit
 * setting, so the brand filter and its parameter agree on exact or prefix matching.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisItemNoBranchWeixinAppService : BaseReportAppService<RptSaleAnalysisItemNoBranchWeixinDTO>
    {
        /// <summary>
        /// Produces one row per item. Sales and returns are split by sell_way and netted, then
        /// joined with class, brand and supplier data.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The select also turns sale_flag and combine_sta codes into display text. A sale_flag
            // outside 0 to 3 shows as 其他, while an unlisted combine_sta gives null because that
            // CASE has no ELSE. Here sum_qty negates return lines, so 10 sold and 2 returned give
            // 8.
            StringBuilder sbSql = new StringBuilder();

            // DISTINCT in the inner table stops a sale line from being counted again for each
            // payment row. Here sum_qty and sum_amt are netted as sales minus returns inside the
            // aggregate. Tax comes from sale_money/(1+sale_tax), with 0 used when sale_tax is
            // null.
            sbSql.Append(@"
                SELECT a.item_no,   
                b.item_name as item_name,b.price,
                round(sum(case a.sell_way when 'A' then a.sale_qnty else 0 end),4) as sale_qty,   
                round(sum(case a.sell_way when 'A' then a.sale_money else 0 end),4) as sale_amt,   
                round(sum(case a.sell_way when 'B' then a.sale_qnty else 0 end),4) as ret_qty,
                round(sum(case a.sell_way when 'B' then a.sale_money else 0 end),4) as ret_amt,   
                round(sum(case a.sell_way when 'B' then 0 else ((a.source_price-a.sale_price)*a.sale_qnty) end),4) as pre_amt,
                round(sum(case a.sell_way when 'B' then -a.sale_qnty else a.sale_qnty end),4) as sum_qty,
                round(sum(case a.sell_way when 'B' then -a.sale_money else a.sale_money end),4) as sum_amt,
                b.item_subno,   
                b.item_subname,   
                b.unit_no,   
                b.item_size,
                b.item_clsno as item_clsno,
                c.item_clsname,
                b.item_brand,
                (case 
				when b.sale_flag ='0' then '正常' 
				when b.sale_flag ='1' then '停售' 
				when b.sale_flag ='2' then '淘汰' 
				when b.sale_flag ='3' then '停购' 
				else '其他' end )as sale_flag ,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta,
                ib.item_brandname,
                round(sum(case a.sell_way when 'B' then -(a.sale_money/(1 + isnull(b.sale_tax,0))) else (a.sale_money/(1 + isnull(b.sale_tax,0))) end ),4) as not_tax_amt,  --不含税金额
                round(sum(case a.sell_way when 'B' then -(a.sale_money-(a.sale_money/(1 + isnull(b.sale_tax,0)))) else (a.sale_money-(a.sale_money/(1 + isnull(b.sale_tax,0)))) end ),4) as tax_amt,    --税额
                b.sale_tax                
                FROM (select distinct a.flow_no, a.flow_id, a.item_no,a.branch_no,a.oper_date,a.sell_way,a.sale_money,a.sale_qnty,a.source_price,a.sale_price
FROM t_rm_saleflow a with(nolock)
inner JOIN t_rm_payflow pay with(nolock) ON a.flow_no = pay.flow_no
inner JOIN t_order_bill_weixin wx with(nolock) ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id ) a"); //用source_id=t_rm_payflow.flow_no查询
            // Text appended before the next join attaches to this ON clause. Items that fail the
            // class-right, brand-right, subno, class, brand or combine_sta checks therefore drop
            // their sale lines.
            sbSql.Append(@" inner join t_bd_item_info b on a.item_no = b.item_no ");
            //无小组权限条件判断
            var itemClsCondition = this.GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(itemClsCondition);
            var itemBrandCondition = this.GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbSql.Append(itemBrandCondition);
            // item_subno and item_clsno are prefix matches because GetParams adds a trailing %.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbSql.Append(@" AND b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbSql.Append(@" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting is read with a default of 0. A value of 1 compares brand codes
                // exactly, and any other value matches them as a prefix. GetParams reads the same
                // setting to decide whether to add %.
                var brandLen = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit","0",true);
                if (brandLen == "1")
                {
                    sbSql.Append(@" AND b.item_brand = @item_brand");
                }
                else
                {
                    sbSql.Append(@" AND b.item_brand LIKE @item_brand");
                }
            }
            // GetParams adds no % to combine_sta, so this LIKE matches a code such as 1 as a
            // whole.
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                sbSql.Append(@" AND b.combine_sta LIKE @combine_sta");
            }
            sbSql.Append(@" inner join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no ");
            // ISNULL makes a branch with no class compare as empty text, which a prefix such as
            // 01% never matches.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbSql.Append(@" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            // The branch main-supplier row is found by the first four characters of branch_no and
            // by the item. When no such row exists, the item's main_supcust is used instead. The
            // inner join with supcust_flag S then drops lines whose chosen supplier has no such
            // row, and {0} puts the WHERE before GROUP BY.
            sbSql.Append(@" left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                left join t_bd_item_brand ib on ib.item_brand = b.item_brand

               LEFT JOIN dbo.t_bd_branch_mainsup bb ON bb.branch_no = LEFT(a.branch_no,4) AND bb.item_no = a.item_no
			   INNER JOIN dbo.t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
                {0}
                GROUP BY b.sale_flag,b.combine_sta,a.item_no, b.item_name,b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,ib.item_brandname,b.sale_tax,b.price"); //明细
            StringBuilder sbWhere = new StringBuilder();
            // supcust_no filters on the supplier chosen in the joins above, so a branch main
            // supplier takes the place of the item's own.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND cc.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }

            // item_no is a prefix match on the sale line's item number.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_no LIKE @item_no");
            }
            // Branch rights use the alias a, like the branch_no filter.
            var branchCondition = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(branchCondition);
            // WHERE 1=1 lets each collected condition start with AND. When nothing was collected,
            // no WHERE is written.
            var whereClause = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            var sql = string.Format(sbSql.ToString(), whereClause);

            return sql;
        }

        /// <summary>
        /// Totals for seven columns. not_tax_amt and tax_amt get none here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? t = conditions["beginDate"].ToObject<DateTime?>();
                // When the begin date does not parse, this fixed early date is used instead.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (t.HasValue) beginDate = t.Value;
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? t = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (t.HasValue)
                {
                    // Uses the time argument for an end date of today or later. Otherwise the
                    // bound is the end date plus 23:59:59, so a midnight value covers that whole
                    // day.
                    if (DateTime.Compare(t.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = t.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Reads the same setting as GetSqlString, so = gets the bare brand code and LIKE
                // gets the code plus %.
                var brandLen = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit","0",true);
                if (brandLen == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier prefix is matched against the supplier chosen through the branch
                // main-supplier fallback.
                parms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            // FilterExactQueryFields runs last, after all the parameters above are in parms.
            FilterExactQueryFields(conditions, parms);
            return parms;
        }

        /// <summary>
        /// The default order is by item_no, a grouped column of the select.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
