/*
 * Builds the SQL and parameters for a report of sales quantity and money per branch, item and
 * salesperson, taken from the sale flow and excluding rows whose sell_way is 'C'. GetSqlString
 * turns the caller's condition dictionary into AND clauses and adds branch-access clauses that
 * depend on the current operator, branch and area login. It then splices all of them into the
 * query's {0} placeholder. GetParams reads the same condition keys and supplies the @-parameters
 * those clauses name, mostly as prefix patterns ending in %. The remaining overrides give the base
 * report class the column sums, grouping field and default sort for rows shaped like
 * RptSaleManSaleDetailDTO.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	public class RptSaleManSaleDetailAppService : BaseGroupReportAppService<RptSaleManSaleDetailDTO>
	{
		#region Private Field
		private static ISysSettingService _sysSettingService = new SysSettingService();
		#endregion
		#region Override



		/// <summary>
		/// Filter values stay as @-parameters, so the returned text must run with the list from
		/// GetParams; only the value from GetGrantBranch is written into the text itself.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			string _strSql = "";

			// The four pro_code columns show names from t_bd_base_code, looked up under types S1
			// to S4. Grouping is on the raw codes, so each row is one combination of branch, item
			// and salesperson. The {0} marker receives the AND clauses built below.
			_strSql = @"SELECT t_rm_saleflow.branch_no,t_bd_branch_info.branch_name,
		 	t_bd_item_info.item_no, 
		 	t_bd_item_info.item_name,
		 	t_rm_saleman.sale_name,
			pro_code1 = (select  code_name   from  t_bd_base_code where  type_no = 'S1'  and  code_id = t_bd_item_info.pro_code1),
			pro_code2 = (select  code_name   from  t_bd_base_code where  type_no = 'S2'  and  code_id = t_bd_item_info.pro_code2),
			pro_code3 = (select  code_name   from  t_bd_base_code where  type_no = 'S3'  and  code_id = t_bd_item_info.pro_code3),
			pro_code4 = (select  code_name   from  t_bd_base_code where  type_no = 'S4'  and  code_id = t_bd_item_info.pro_code4),
		 	qnty=sum(t_rm_saleflow.sale_qnty),   
		 	amount=sum(t_rm_saleflow.sale_money)
  	FROM t_bd_branch_info,  
       	t_bd_item_info,  
       	t_rm_saleflow,
		 	t_rm_saleman
   WHERE    1=1 and 
--            ( t_bd_item_info.main_supcust like '%' ) and
--			( t_bd_item_info.item_clsno like '%' ) and
--		( t_bd_item_info.item_brand like '%' ) and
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
		 	t_bd_item_info.item_no,
		 	t_bd_item_info.item_name,
	 	 	t_rm_saleman.sale_name,
		 	t_bd_item_info.pro_code1,
		 	t_bd_item_info.pro_code2,
		 	t_bd_item_info.pro_code3,
		 	t_bd_item_info.pro_code4

                        ";


			StringBuilder builder = new StringBuilder();
			//主供应商
			if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
			{
				// GetParams gives either an exact supplier code or a prefix ending in %, so LIKE
				// serves both forms.
				builder.Append(" and ( t_bd_item_info.main_supcust like @supcust_no )  ");
			}

			//分类查询
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				builder.Append(" and ( t_bd_item_info.item_clsno like @item_clsno )  ");
			}

			//品牌
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				builder.Append(" and ( t_bd_item_info.item_brand like @item_brand )  ");
			}

			//货号
			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				builder.Append(" and ( t_bd_item_info.item_no like @item_no )  ");
			}

			//门店编码
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				builder.Append(" and ( t_bd_branch_info.branch_no like @branch_no )  ");
			}

			//业务员
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				builder.Append(" and ( t_rm_saleflow.sale_man like @sale_man )  ");
			}

			//日期
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				// Both date bounds are inclusive; GetParams stretches a bare end date to the last
				// moment of its day.
				builder.Append(" and   t_rm_saleflow.oper_date >= @beginDate  ");
            }
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
				builder.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }

            #region 归属门店限制
            // This value is placed into the SQL text as it stands rather than bound as a
            // parameter.
            string grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch clause at all, so it sees every branch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // With no granted branch, the 1=2 clause below makes the query return no rows
                    // instead of all rows.
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        // A branch header sees branches whose branch_header is the granted value,
                        // plus the granted branch itself when its trade_type is '1'. Any other
                        // branch sees only rows whose first four branch_no characters equal the
                        // granted value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            builder.AppendFormat(" AND left(t_bd_branch_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantbranch);
                        }
                        else
                        {
                            builder.AppendFormat(" AND left(t_bd_branch_info.branch_no,4)={0}", grantbranch);
                        }
                    }
                    else
                    {
                        builder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // For branch 0000 on an area login, rows are limited to the granted list, and
                    // any branch with trade_type '1' is dropped.
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        builder.AppendFormat(" AND left(t_bd_branch_info.branch_no,4) IN({0})", grantbranch);
                        builder.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        builder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Here the granted value is only tested for emptiness. The clause keeps
                    // branches whose four-character prefix is neither a trade_type '1' branch nor
                    // one whose branch_header is not 0000.
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        builder.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        builder.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            // The SQL holds no other braces, so Format only replaces {0}; an empty builder leaves
            // the base query without extra filters.
            string strSql = string.Format(_strSql, builder);

            return strSql;
		}


		/// <summary>
		/// Sum columns for the grouped rows, named to match the query's qnty and amount aliases.
		/// </summary>
		protected override string GetSumSqlString()
		{
			return "SUM(qnty) AS qnty,SUM(amount) AS amount    ";
		}

		protected override Dictionary<string, SumExpression> GetSumDictionary()
		{
			return new Dictionary<string, SumExpression>
			{
				{"qnty", new SumExpression("SUM(qnty)")},
				{"amount", new SumExpression("SUM(amount)")},
			};
		}

		/// <summary>
		/// Builds the parameters for GetSqlString's clauses from the same condition keys; each
		/// string value is trimmed first.
		/// </summary>
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				//开始日期
				sqlParams.Add(new SqlParameter("@beginDate", $"{conditions["beginDate"].ToObject<string>().Trim() ?? ""}"));
			}

			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				//截止日期
				// A date with no time part is extended to the end of that day.
				DateTime endDate = conditions["endDate"].ToObject<DateTime>();
				// Example: an end date at midnight becomes 23:59:59.997 of that day, so the whole
				// day passes the <= bound; a value that has a time keeps it.
				sqlParams.Add(new SqlParameter("@endDate", endDate.TimeOfDay == TimeSpan.Zero ? endDate.AddDays(1).AddMilliseconds(-3) : endDate));
			}

			// 分类
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				// The trailing % makes a prefix match, so class 01 also matches 0101.
				sqlParams.Add(new SqlParameter("@item_clsno", $"{conditions["item_clsno"].ToObject<string>().Trim()}%"));
			}

			//门店
			if (conditions.ContainsKey("branch_no"))
			{
				// This parameter is added whenever the key exists. The branch code becomes a
				// prefix pattern.
				sqlParams.Add(new SqlParameter("@branch_no", $"{conditions["branch_no"].ToObject<string>().Trim()}%"));
			}


            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string para_supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with [ and contains ] is read as a bracketed code. For
                // example, [S01]Foo gives S01 via Substring(1, 3) and is matched exactly; any
                // other value becomes a prefix pattern.
                if (para_supcust_no.IndexOf('[') == 0 && para_supcust_no.Contains('[') && para_supcust_no.Contains(']'))
                {
                    para_supcust_no = para_supcust_no.Substring(1, para_supcust_no.IndexOf(']') - 1);
                    sqlParams.Add(new SqlParameter("@supcust_no", $"{para_supcust_no}"));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@supcust_no", $"{para_supcust_no}%"));
                }
            }

            //目录
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				sqlParams.Add(new SqlParameter("@item_no", $"{conditions["item_no"].ToObject<string>().Trim()}%"));
			}

			// 品牌
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				sqlParams.Add(new SqlParameter("@item_brand", $"{conditions["item_brand"].ToObject<string>().Trim()}%"));
			}

			//业务员
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				sqlParams.Add(new SqlParameter("@sale_man", $"{conditions["sale_man"].ToObject<string>().Trim()}%"));
			}

			return sqlParams;
		}

		/// <summary>
		/// Names branch_no as the only grouping field handed to the base report.
		/// </summary>
		protected override List<string> GetGroupByFields()
		{
            return new List<string>
            {
				"branch_no"
            };
		}

		/// <summary>
		/// Returns an empty list, so no order-by fields are supplied here.
		/// </summary>
		protected override List<string> GetOrderByFields()
		{
			var retVal = new List<string>();

			return retVal;
		}

		/// <summary>
		/// branch_name is one of the query's output columns.
		/// </summary>
		protected override string GetDefaultSort()
		{
			return "branch_name";
		}
		#endregion
	}

	/// <summary>
	/// One report row, whose property names match the column names the query returns.
	/// </summary>
	public class RptSaleManSaleDetailDTO : BaseReportDTO
	{
		public string branch_name { get; set; }

		public string item_no { get; set; }

		public string item_name { get; set; }

		public string sale_name { get; set; }

		public string pro_code1 { get; set; }
		public string pro_code2 { get; set; }
		public string pro_code3 { get; set; }
		public string pro_code4 { get; set; }

		/// <summary>
		/// Nullable, holding the sums of sale_qnty and sale_money for the row.
		/// </summary>
		public decimal? qnty { get; set; }

		public decimal? amount { get; set; }

	}


}
