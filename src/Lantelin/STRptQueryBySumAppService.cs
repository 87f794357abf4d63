/*
 * Builds the store item sales summary. Sales-flow rows in the date range are joined to item and
 * branch data and grouped per item, with separate quantity and amount totals for sell_way A, B and
 * C and an average price over all rows. GetSqlString produces the statement, GetParams binds the
 * dates and filter patterns it uses, GetSumSqlString totals the grouped columns, and
 * GetDefaultSort orders by item. The login branch is written into the text as a LIKE prefix, while
 * the user's filters become LIKE parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 门店商品销售汇总表
    /// </summary>
    public class STRptQueryBySumAppService : BaseReportAppService<STRptQueryBySumDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// 获取SQL字符串
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId">登录人ID</param>
        /// <param name="currentBranchNo">登录人门店或部门</param>
        /// <param name="currentBranchTradeType">登录人门店类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前登录区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder strSql = new StringBuilder();

            // The comma-listed tables act as inner joins, so flow rows with no matching item or
            // branch record are dropped. ret_qty and ret_amt go through abs and come out
            // non-negative whatever sign the rows store. avg_saleprice divides total money by
            // total quantity across all sell ways, e.g. rows of 3 for 30 and -1 for -10 give 20 /
            // 2 = 10.0000, and it is 0 when the quantities sum to zero. The labelled item_name
            // expression is repeated in GROUP BY because a selected expression must match a
            // grouped one.
            strSql.Append(@"                                      
                        SELECT a.item_no,   
         CASE WHEN a.suit_flag='Y' THEN '[主]' +  b.item_name 
		 WHEN a.suit_flag = 'N' THEN '[套]'+ b.item_name 
		 ELSE b.item_name  END AS item_name,
         sum(CASE WHEN a.sell_way='A' then a.sale_qnty  ELSE 0 end) AS sale_qty,   
         sum(CASE WHEN a.sell_way='A' then a.sale_money ELSE 0 end) sale_amt ,   
         sum(abs(CASE WHEN a.sell_way= 'B' THEN a.sale_qnty ELSE 0 END )) ret_qty,   
         sum(abs(CASE WHEN a.sell_way= 'B' THEN a.sale_money ELSE 0 END ) ) ret_amt,   
         sum(CASE WHEN a.sell_way='C' then a.sale_qnty  ELSE 0 end) giv_qty,   
         sum(CASE WHEN a.sell_way='C' then a.sale_money ELSE 0 end) giv_amt, 
		 b.sale_price,
		 CASE WHEN sum(a.sale_qnty) = 0 THEN 0
		 ELSE CONVERT(DECIMAL(14,4), sum(a.sale_money)/ SUM(a.sale_qnty)) END  avg_saleprice,
         b.item_subno,  
         b.item_subname,   
         b.unit_no,   
			b.item_clsno as item_clsno,
		   b.item_size,
			b.pro_code1,
			b.pro_code2,
			b.pro_code3,
			b.pro_code4,
			b.pro_code5,
			b.pro_code6
			
    FROM dbo.t_rm_saleflow a,   
         t_bd_item_info b ,
			t_bd_branch_info e
   WHERE ( a.oper_date BETWEEN @beginDate AND @endDate )  and 
         ( a.item_no = b.item_no ) and  
			a.branch_no = e.branch_no  
          AND ( a.branch_no LIKE '{1}'  {0} )
			 and
        ( a.suit_flag IN ('N','Y'))   
GROUP BY a.item_no,   
         CASE WHEN a.suit_flag='Y' THEN '[主]' +  b.item_name 
		 WHEN a.suit_flag = 'N' THEN '[套]'+ b.item_name 
		 ELSE b.item_name  END ,
         b.item_subno,   
         b.item_subname,   
         b.unit_no,   
         b.item_size,
			b.item_clsno,
         b.item_size,
			b.pro_code1,
			b.pro_code2,
			b.pro_code3,
			b.pro_code4,
			b.pro_code5,
			b.pro_code6,
		b.sale_price
  ");

            sql = strSql.ToString();

            string whereSql = "";

            // Each filter below is appended only when its value is non-blank after trimming. The
            // same test in GetParams decides whether the matching parameter carries the user's
            // prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql += "  AND a.branch_no LIKE @branch_no";
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereSql += " and b.item_subno like @item_subno  ";
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql += " and b.item_clsno like @item_clsno  ";
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql += " and b.item_no like @item_no  ";
            }

            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                whereSql += " and b.main_supcust like @main_supcust  ";
            }

            // Operator id "1001" clears the login branch, so {1} becomes "%" and all branches are
            // included.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }

            // {0} receives the collected filter clauses inside the same parentheses as the
            // login-branch match {1}, joined by AND so each filter narrows it. Single quotes in
            // the branch are doubled because it lands inside a quoted literal; with branch "01"
            // the match reads a.branch_no LIKE '01%'. A literal brace added to the SQL text must
            // be doubled or string.Format throws.
            string sqlString = string.Format(sql, whereSql, (currentBranchNo ?? "").Replace("'", "''") + "%");

            return sqlString;
        }


        protected override string GetSumSqlString()
        {
            // The column names here are the aliases of the grouped query, so renaming one there
            // means changing it here too; sale_price and avg_saleprice are not totalled.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sps = new List<SqlParameter>();

            // The defaults run from 1900 to the year 9999, so a range end stays open when its date
            // is missing or blank.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0), endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? dt;
            //增加时分秒,按时分秒进行查询
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                    beginDate = dt.Value;
            }
            sps.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // An end date of today or later, together with a caller-supplied time, ends
                    // the range at that time. Earlier dates end at 23:59:59 of the chosen day: a
                    // date-only value at 00:00:00 has 23h 59m 59s added.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {//查询日期为当前或以后
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sps.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns each user value into a prefix match, so a branch "01"
                // binds "01%".
                sps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // A blank or missing filter binds a bare '%' instead. GetSqlString adds no clause
                // in that case, so the value does not change which rows come back.
                sps.Add(new SqlParameter("@item_subno", '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sps.Add(new SqlParameter("@item_clsno", '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sps.Add(new SqlParameter("@item_no", '%'));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                sps.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sps.Add(new SqlParameter("@main_supcust", '%'));
            }

            return sps;
        }

        protected override string GetDefaultSort()
        {
            // item_no is the first grouped column, so by default the rows come out in item order.
            return "item_no";
        }


    }
}
