/*
 * Builds the SQL, parameters and total expressions for a sales report by branch and item. It
 * counts only sale flows that have a pay row linked to a WeiXin order bill. GetSqlString puts
 * together the query text with named placeholders. GetParams supplies values for those
 * placeholders under the same per-condition checks, so a filter added to one method must also be
 * added to the other. The remaining overrides give BaseGroupReportAppService the summed columns,
 * the grouping field and the default sort. Query runs the base query, then can drop subtotal rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
	public class RptSaleAnalysisItemWeixinNoGroupAppService : BaseGroupReportAppService<RptSaleAnalysisItemWeixinDTO>
	{
		/// <summary>
		/// Builds the query in two stages. sqlBuilder holds the whole SELECT with {0} for the WHERE
		/// clause and {1} for the supplier-name expression, and string.Format fills both at the
		/// end. Any literal brace added to the SQL text must therefore be doubled.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// bl controls whether supplier names are shown. It is true for branch "0000" or when
			// GetIsSupVisible returns "1"; otherwise sup_name is the literal '****'.
			bool bl = false;
			var branchsrv = new Domain.Bas.Implement.BranchService();
			if (currentBranchNo == "0000" || branchsrv.GetIsSupVisible(currentBranchNo) == "1")
			{
				bl = true;
			}

			var sqlBuilder = new StringBuilder();

			// The inner select uses DISTINCT because a sale flow joined to several pay rows, or to
			// an order matched by both flow_no and voucher_no, would repeat the same sale line and
			// double its sums. flow_id keeps two equal lines of one flow apart.
			sqlBuilder.Append(@"
                SELECT DISTINCT t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,   
                b.item_name as item_name,
                round(sum(case a.sell_way when 'A' then a.sale_qnty else 0 end),4) as sale_qty,   
                round(sum(case a.sell_way when 'A' then a.sale_money else 0 end),4) as sale_amt,   
                round(sum(case a.sell_way when 'B' then a.sale_qnty else 0 end),4) as ret_qty,
                round(sum(case a.sell_way when 'B' then a.sale_money else 0 end),4) as ret_amt,   
                round(sum(case a.sell_way when 'B' then 0 else ((a.source_price-a.sale_price)*a.sale_qnty) end),4) as pre_amt,
                round(sum(case a.sell_way when 'B' then -a.sale_qnty else a.sale_qnty end),4) as sum_qty,
                round(sum(case a.sell_way when 'B' then -a.sale_money else a.sale_money end),4) as sum_amt,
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
                round(sum(case a.sell_way when 'B' then -(a.sale_money/(1 + isnull(b.sale_tax,0))) else (a.sale_money/(1 + isnull(b.sale_tax,0))) end ),4) as not_tax_amt,
                round(sum(case a.sell_way when 'B' then -(a.sale_money-(a.sale_money/(1 + isnull(b.sale_tax,0)))) else (a.sale_money-(a.sale_money/(1 + isnull(b.sale_tax,0)))) end ),4) as tax_amt,
                b.sale_tax,
                b.main_supcust,
                {1} as sup_name  
                FROM (select distinct a.flow_no, a.flow_id, a.item_no,a.branch_no,a.oper_date,a.sell_way,a.sale_money,a.sale_qnty,a.source_price,a.sale_price
FROM t_rm_saleflow a with(nolock)
inner JOIN t_rm_payflow pay with(nolock) ON a.flow_no = pay.flow_no
inner JOIN t_order_bill_weixin wx with(nolock) ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id ) a");
			// The item filters below are appended straight after this ON clause, so they become
			// part of the item join's condition rather than the WHERE. Because the join is inner,
			// a sale line whose item fails a filter is dropped. They must stay before the next
			// join.
			sqlBuilder.Append(" inner join t_bd_item_info b on a.item_no = b.item_no ");
			//商品类别授权
			var tempClassStr = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			sqlBuilder.Append(tempClassStr);

			//商品品牌授权
			var tempBrandStr = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			sqlBuilder.Append(tempBrandStr);

			if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
				sqlBuilder.Append(" AND b.item_subno LIKE @item_subno");
			if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
				sqlBuilder.Append(" AND b.item_clsno LIKE @item_clsno");
			if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				//是否只有1级品牌
				var _1levelstr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
				// The brand_one_level_6bit setting switches between an exact brand match and a
				// prefix LIKE. GetParams reads the same setting to decide whether to append "%",
				// so the two stay in step.
				if (_1levelstr == "1") sqlBuilder.Append(" AND b.item_brand = @item_brand");
				else sqlBuilder.Append(" AND b.item_brand LIKE @item_brand");
			}
			if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
				sqlBuilder.Append(" AND b.main_supcust LIKE @supcust_no");
			// GetParams passes combine_sta without a trailing "%". This LIKE therefore matches
			// only the exact code, unless the caller's value holds its own wildcards.
			if (conditions.ContainsKey("combine_sta") && !String.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
				sqlBuilder.Append(" AND b.combine_sta LIKE @combine_sta");

			// The branch_clsno and divOrganizationType filters that follow attach to this join's
			// ON clause. Like the item filters, they remove non-matching sale lines.
			sqlBuilder.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = a.branch_no ");
			if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
				sqlBuilder.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");

			// Keeps a sale only when the first four characters of its branch_no equal the
			// branch_no of some branch whose trade_type is @trade_type. That parameter is filled
			// from divOrganizationType.
			if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
				sqlBuilder.Append(@" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");

			// These lookups are left joins, so a missing brand, class, code or area row leaves the
			// sale line in place with NULL names. The branch price g is matched on the first four
			// characters of the sale's branch_no. Every non-aggregated column in the SELECT must
			// also appear in the GROUP BY, so a new output column needs adding in both places.
			sqlBuilder.Append(@" left join t_bd_item_brand d on b.item_brand=d.item_brand
                left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6              
                left join t_bd_branch_area f on f.branch_clsno = t_bd_branch_info.branch_clsno    
                left join t_pc_branch_price g on g.branch_no = left(a.branch_no,4) and g.item_no=a.item_no
                {0}
                GROUP BY   b.combine_sta,f.branch_clsno,f.branch_clsname,t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,b.item_name,g.sale_price,
                b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,d.item_brandname,s1.code_name,s2.code_name,s3.code_name, s4.code_name,s5.code_name,s6.code_name,b.sale_tax,b.main_supcust");

			// sbSearch collects filters on the derived table a's own columns. They land in the {0}
			// slot, after all joins and before GROUP BY.
			var sbSearch = new StringBuilder();
			if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
				sbSearch.Append(" AND a.oper_date >= @beginDate ");
			if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
				sbSearch.Append(" AND a.oper_date <= @endDate ");
			if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
				sbSearch.Append(" AND a.branch_no LIKE @branch_no");
			if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
				sbSearch.Append(" AND a.item_no LIKE @item_no");

			// The branch grant fragment is applied to a.branch_no in the same WHERE, after the
			// date, branch and item filters.
			string branchStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
			sbSearch.Append(branchStr);

			// With no filters at all, no WHERE clause is emitted. "1=1" lets every fragment start
			// with AND.
			string whereStr = sbSearch.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbSearch.ToString()) : "";

			// Slot {0} gets the WHERE text, and slot {1} gets either the supplier-name function
			// call or the masked literal, depending on bl.
			var sql = string.Format(sqlBuilder.ToString(), whereStr, bl ? "dbo.fn_get_sup_name(b.main_supcust, 'S')" : "'****'");
			return sql;
		}

		/// <summary>
		/// Totals only the quantity and amount aliases from the SELECT. not_tax_amt and tax_amt are
		/// not included here.
		/// </summary>
		protected override string GetSumSqlString()
		{
			return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
		}

		protected override Dictionary<string, SumExpression> GetSumDictionary()
		{
			// Each key is a column alias produced by GetSqlString, mapped to the same SUM
			// expression that GetSumSqlString uses.
			var sumDic = new Dictionary<string, SumExpression>
						     {
							     {"sale_qty", new SumExpression("SUM(sale_qty)")},
							     {"sale_amt", new SumExpression("SUM(sale_amt)")},
							     {"ret_qty", new SumExpression("SUM(ret_qty)")},
							     {"ret_amt", new SumExpression("SUM(ret_amt)")},
							     {"pre_amt", new SumExpression("SUM(pre_amt)")},
							     {"sum_qty", new SumExpression("SUM(sum_qty)")},
							     {"sum_amt", new SumExpression("SUM(sum_amt)")},
						     };
			return sumDic;
		}

		protected override List<string> GetGroupByFields()
		{
			// Groups only on branch_no, which is also the default sort column.
			var groupList = new List<string> { "branch_no" };
			return groupList;
		}

		protected override List<string> GetOrderByFields()
		{
			var orderList = new List<string> { };
			return orderList;
		}

		/// <summary>
		/// Adds one parameter for each placeholder that GetSqlString emitted, using the same
		/// key-present and non-blank test. A placeholder without its parameter fails when SQL
		/// Server runs the query. Most text values get "%" appended for prefix matching; for
		/// example, branch_no "01" becomes "01%".
		/// </summary>
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			var paras = new List<SqlParameter>();
			if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				var beginDate = conditions["beginDate"].ToObject<DateTime?>();
				// If the beginDate token converts to null, the lower bound falls back to 1900.
				var tempDate = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate.HasValue) tempDate = beginDate.Value;
				paras.Add(new SqlParameter("@beginDate", tempDate));
			}

			if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				var endDate = conditions["endDate"].ToObject<DateTime?>();
				// If the endDate token converts to null, the upper bound falls back to 9999, which
				// in practice leaves it unbounded.
				var tempDate = new DateTime(9999, 1, 1, 0, 0, 0);
				if (endDate.HasValue)
				{
					// When endDate is today or later and a time is supplied, that time becomes the
					// upper bound. Otherwise the bound is the end of endDate's day: add one day,
					// then subtract one second, giving 23:59:59 of the same day.
					if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
					{
						tempDate = time.Value;
					}
					else
					{
						tempDate = endDate.Value.AddDays(1);
						tempDate = tempDate.AddSeconds(-1);
					}
				}
				paras.Add(new SqlParameter("@endDate", tempDate));
			}

			if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

			if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));

			if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));

			if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

			if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				//是否只有1级品牌
				var _1levelstr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
				if (_1levelstr == "1") paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
				else paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));

			if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));

			if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));

			if (conditions.ContainsKey("combine_sta") && !String.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
				paras.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));

			FilterExactQueryFields(conditions, paras);

			return paras;
		}

		protected override string GetDefaultSort()
		{
			return "branch_no";
		}

		/// <summary>
		/// Runs the base query first, then filters its result in memory.
		/// </summary>
		public override List<RptSaleAnalysisItemWeixinDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
		{
			var list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

			// hasSum defaults to true when the key is missing or null. Only the value "1" keeps
			// subtotal rows; for example, "0" removes every row whose branch_no contains "小计".
			var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
			if (!hasSum)
				list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));

			return list;
		}
	}
}
