/*
 * Builds the sales-by-category report for sales that can be linked to t_order_bill_weixin bills,
 * grouped per branch class, branch and item class. GetSqlString assembles one SQL text, and
 * GetParams adds the matching SqlParameters under the same condition checks. The remaining
 * overrides give the base class the sum expressions, group-by fields and default sort. Query runs
 * the base query and may then strip subtotal rows. The SQL text and the parameter list must stay
 * in step: each @name the text uses is added only when GetParams sees the same non-blank
 * condition.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisClassWeixinAppService : BaseGroupReportAppService<RptSaleAnalysisClassWeixinDTO>
    {
        /// <summary>
        /// The SQL has two layers: the inner select filters and groups sale rows and computes
        /// totals per group, and the outer select adds net quantity and net amount. Item-class,
        /// brand and branch filters extend the ON conditions of inner joins, which drops rows just
        /// as WHERE would. Date, branch and branch-grant filters fill the {0} WHERE slot.
        /// </summary>
        protected override string GetSqlString(
            Dictionary<string, JToken> conditions, 
            string currentOperId, 
            string currentBranchNo, 
            string currentBranchTradeType,
            bool isAreaLogin, 
            string currentAreaNo)
        {
            // The first fragment selects distinct sale flow rows that join a pay flow whose
            // flow_no or voucher_no equals a bill's source_id, so DISTINCT stops a row from
            // counting once per matching pay row or bill. Rows with sell_way 'A' feed sale_*, 'B'
            // feed ret_*, and pre_amt sums (source_price - sale_price) * sale_qnty over every
            // non-'B' row. The tax split divides sale_money by 1 + sale_tax: 113 at 0.13 gives
            // not_tax_amt 100 and tax_amt 13, which a 'B' row negates to -100 and -13. Each sum is
            // rounded to four places.
            StringBuilder builder = new StringBuilder();

            /*
             *  t_bd_branch_info  门店信息
             *  t_bd_item_info  商品信息
             *  t_bd_item_cls  商品分类
             *  t_rm_saleflow 销售流水
             */

            builder.Append(@"
                select         cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                          
	                           cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty ) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt                 --税额  
                        FROM
                        ( SELECT
                               t_bd_branch_info.branch_clsno,
                               t_bd_branch_area.branch_clsname, 
                               a.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,                              
                               round(sum(case a.sell_way when 'A' then a.sale_qnty else 0 end),4) as sale_qty,   
                               round(sum(case a.sell_way when 'A' then a.sale_money else 0 end),4) as sale_amt,   
                               round(sum(case a.sell_way when 'B' then a.sale_qnty else 0 end),4) as ret_qty,
                               round(sum(case a.sell_way when 'B' then a.sale_money else 0 end),4) as ret_amt,   
                               round(sum(case a.sell_way when 'B' then 0 else ((a.source_price-a.sale_price)*a.sale_qnty) end),4) as pre_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) else (a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0))) end ),4) as not_tax_amt,
                               round(sum(case a.sell_way when 'B' then -(a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) else (a.sale_money-(a.sale_money/(1 + isnull(t_bd_item_info.sale_tax,0)))) end ),4) as tax_amt
                          FROM (select distinct a.flow_no, a.flow_id, a.item_no,a.branch_no,a.oper_date,a.sell_way,a.sale_money,a.sale_qnty,a.source_price,a.sale_price
FROM t_rm_saleflow a with(nolock)
inner JOIN t_rm_payflow pay with(nolock) ON a.flow_no = pay.flow_no
inner JOIN t_order_bill_weixin wx with(nolock) ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id ) a");

            // Everything appended from here to the branch join extends this join's ON condition,
            // so it removes sale rows whose item fails the class prefix or the text returned by
            // GrantByClass and GrantByBrand.
            builder.Append(" inner join t_bd_item_info on a.item_no = t_bd_item_info.item_no ");

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // @item_clsno carries a trailing %, so this is a prefix match: '01' keeps classes
                // 01, 0101, 0102 and so on.
                builder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            // The returned text is appended directly after an ON condition, so it must be empty or
            // begin with an operator such as AND to keep the SQL valid.
            string itemBranchScope = this.GrantByClass(
                "t_bd_item_info", "item_clsno", conditions, 
                currentOperId, 
                currentBranchNo,
                currentBranchTradeType, 
                isAreaLogin, 
                currentAreaNo);
            builder.Append(itemBranchScope);

            // Called with the item table and its item_brand column, and appended under the same
            // rule as the class fragment.
            string brandBranchScope = this.GrantByBrand(
                "t_bd_item_info", "item_brand", 
                conditions, 
                currentOperId, 
                currentBranchNo,
                currentBranchTradeType, 
                isAreaLogin, 
                currentAreaNo);
            builder.Append(brandBranchScope);

            // The branch-class and trade-type filters below extend this join's ON condition.
            builder.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no ");

            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Prefix match, because @branch_clsno also ends in %.
                builder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            // 企业类型，根据 供应商的组织类型进行取值
            if (conditions.ContainsKey("divOrganizationType")
                && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps a branch when the first four characters of its branch_no equal the
                // branch_no of some branch with the requested trade_type. For example, branch
                // 00010203 is kept if branch 0001 has that trade type.
                builder.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // Item class and branch area are left joins, so a sale with no class or area row is
            // still counted, with null names in its group. {0} is the WHERE slot filled by
            // string.Format at the end, so the built text must hold no other braces, or Format
            // would read them as placeholders.
            builder.Append(@" left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno                            
                            left join t_bd_branch_area on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                t_bd_branch_area.branch_clsname,
                                a.branch_no,
                                t_bd_branch_info.branch_name,                                
                                t_bd_item_cls.item_clsno,
                                t_bd_item_cls.item_clsname
                        ) cls ");
           

            // 取当前查询参数
            StringBuilder whereBuilder = new StringBuilder();
            // Both date bounds are inclusive and compare against oper_date of the distinct sale
            // rows.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match, because @branch_no ends in %.
                whereBuilder.Append(" AND a.branch_no LIKE @branch_no");
            }

            // Branch grants apply to alias a, the sale rows, and therefore go into the WHERE slot,
            // not a join condition.
            string brnachGrantStr = this.GrantByBranch(
                "a", "branch_no",
                conditions,
                currentOperId,
                currentBranchNo,
                currentBranchTradeType,
                isAreaLogin,
                currentAreaNo);
            whereBuilder.Append(brnachGrantStr);


            // WHERE 1=1 lets every fragment start with AND. With no fragments the slot becomes an
            // empty string and the inner query gets no WHERE.
            string oparStr = whereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereBuilder.ToString()) : "";
            string sql = string.Format(builder.ToString(), oparStr);
            return sql;
        }

        /// <summary>
        /// sum_qty and sum_amt are summed from each row's net value, which equals total sales minus
        /// total returns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Keys are the outer select's column names, each paired with the same SUM expression used
        /// in GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>{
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
        /// Branch class first, then branch, the same order as GetDefaultSort.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>
            {
                "branch_clsno", "branch_no"
            };
        }

        /// <summary>
        /// Returns no fields.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> fields = new List<string>();
            return fields;
        }

        /// <summary>
        /// 得到条件
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same non-blank test that made GetSqlString
            // reference it.
            List<SqlParameter> sps = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
               && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text converts to null, the fixed early default below is used instead.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tmpBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    tmpBeginDate = beginDate.Value;
                sps.Add(new SqlParameter("@beginDate", tmpBeginDate));
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime tmpEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and the caller passes time, that moment
                    // is the upper bound. Otherwise 23:59:59 is added, so an end date at midnight
                    // covers its whole day. A null conversion keeps the far-future default.
                    if (endDate.Value.Date >= DateTime.Now.Date && time.HasValue)
                    {
                        tmpEndDate = time.Value;
                    }
                    else
                    {
                        tmpEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sps.Add(new SqlParameter("@endDate", tmpEndDate));
            }

            if (conditions.ContainsKey("branch_no")
               && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the branch number into a prefix for the LIKE in the WHERE
                // slot.
                sps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("divOrganizationType")
                && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Passed without %, because trade_type is compared with =.
                sps.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }

            return sps;
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        public override List<RptSaleAnalysisClassWeixinDTO> Query(
            Dictionary<int, object> mapping, 
            int? pageIndex, 
            int? pageSize, 
            string sort, 
            bool asc, 
            Dictionary<string, JToken> conditions, 
            string currentOperId, 
            string currentBranchNo, 
            string currentBranchTradeType, 
            bool isAreaLogin, 
            string currentAreaNo, 
            DateTime? time)
        {
            // isDetail is true when hasSum is absent or null. Otherwise it is true only when
            // hasSum is exactly "1".
            List<RptSaleAnalysisClassWeixinDTO> list = base.Query(
                mapping, pageIndex, pageSize, sort, asc, conditions, 
                currentOperId, currentBranchNo, currentBranchTradeType,
                isAreaLogin, currentAreaNo, time);
            bool isDetail = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!isDetail)
            {
                // For any other hasSum value, rows whose branch_no or branch_clsno contains 小计
                // (subtotal) are removed from the list, so only detail rows remain.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return list;
        }
    }
}
