/*
 * Builds the SQL, parameters, sum expression and sort for a phone report that lists summed
 * purchase and net sales quantities per item and supplier from the daily summary table, with
 * branch stock and branch prices. GetSqlString fills three template placeholders: a WHERE clause
 * from the optional filters, date conditions for a subquery in HAVING, and a four-character branch
 * code. GetParams must supply every named parameter that text can reference, using the same
 * condition keys and the same non-blank test, so the two methods change together. GetDefaultSort
 * reads the ordervalue field that GetSqlString may overwrite on the same instance.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Prc;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 手机端总部流通查询
    /// </summary>
    public class MRptSalePurAppService : BasePhoneReportAppService<MRptSalePurDTO>
    {
        /// <summary>
        /// Sort column for GetDefaultSort. Only an accepted orderby condition replaces it, and the
        /// replacement persists on this instance for later calls.
        /// </summary>
        private string ordervalue = "pi_qty";

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only a single identifier made of letters, digits and underscores, not starting with
            // a digit, is accepted, for example "pos_qty". Anything else, such as "pos_qty desc",
            // leaves the current sort column unchanged.
            if (conditions.ContainsKey("orderby") && !string.IsNullOrEmpty(conditions["orderby"].ToObject<string>().Trim()))
            {
                string orderby = conditions["orderby"].ToString().Trim();
                if (Regex.IsMatch(orderby, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    ordervalue = orderby;
            }
            string strSQL = "";



            // {0} takes the WHERE clause, {1} the date conditions for the HAVING subquery, and {2}
            // the four-character branch code as a quoted literal. A group is kept if its item's
            // purchase total in the date range is positive, or if its net sales (sales minus
            // returns plus delivered sales, nulls as zero) are positive.
            strSQL = @"
            select d.item_no,
                        b.item_name,
                        pi_qty=SUM(d.pi_qty),
                        SUM(isnull(d.pos_qty,0)-isnull(d.pos_ret_qty,0)+isnull(d.pos_send_qty,0)) as pos_qty,
                        ISNULL(dbo.fn_get_stock_qty2(@like_branch_no,d.item_no,s.supcust_no),0) as stock_qty,
                        dbo.fn_get_branch_price(d.item_no,'price',@branch_no) as price,
                        dbo.fn_get_branch_price(d.item_no,'sale_price',@branch_no) as sale_price,s.sup_name,s.sup_tel
                        from t_da_jxc_daysum d
						left join t_bd_item_info b on b.item_no=d.item_no
						left join t_bd_branch_mainsup m on m.item_no = b.item_no and m.branch_no = left(d.branch_no,4) and m.branch_no = '{2}'
						left join t_bd_supcust_info s on s.supcust_no=isnull(m.supcust_no,b.main_supcust)                   
            {0} 
            group by d.item_no,b.item_name,s.sup_name,s.sup_tel,s.supcust_no 
                having 
                (
                    (select SUM(pi_qty) from t_da_jxc_daysum where t_da_jxc_daysum.item_no like d.item_no  {1})>0  or  
                    SUM(isnull(d.pos_qty,0)-isnull(d.pos_ret_qty,0)+isnull(d.pos_send_qty,0))>0
                )
            ";

            StringBuilder strBuild = new StringBuilder();
            // Holds only the date conditions, without a table alias, because they go inside the
            // subquery over t_da_jxc_daysum.
            StringBuilder strBuildStock = new StringBuilder();

            // When no branch filter is given, the mainsup join compares against the caller's own
            // branch number.
            string distbranchno = currentBranchNo;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strBuild.Append(" AND d.oper_date >= @beginDate ");
                strBuildStock.Append(" AND oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strBuild.Append(" AND d.oper_date <= @endDate ");
                strBuildStock.Append(" AND oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strBuild.Append(" and  (d.branch_no like @branch_no)   ");
                //不指定的时候，发生方分店就比较一个就可以了
                distbranchno = conditions["branch_no"].ToObject<string>().Trim();
                // Keeps at most four characters to match left(d.branch_no,4) in the join. For
                // example, "00010203" becomes "0001", and a shorter code is kept whole.
                distbranchno = distbranchno.Substring(0, Math.Min(4, distbranchno.Length));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strBuild.Append(" and b.item_clsno like @item_clsno  ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                strBuild.Append(" and s.supcust_no like @sup_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strBuild.Append(" and (d.item_no like @item_no or b.item_name like @item_no or b.item_subno  like @item_no or b.item_rem like @item_no)  ");
            }

            // The WHERE keyword is added only when a filter exists. The 1=1 lets every condition
            // start with AND.
            string strPremise = strBuild.Length > 0 ? string.Format(" WHERE 1=1 {0}", strBuild.ToString()) : "";
            string strPremiseStock = strBuildStock.Length > 0 ? strBuildStock.ToString() : "";
            // The branch code is inserted as a literal, not as a parameter, so its single quotes
            // are doubled. A null code becomes an empty literal.
            string sqlText = string.Format(strSQL, strPremise, strPremiseStock, (distbranchno ?? "").Replace("'", "''"));
            return sqlText;
        }

        /// <summary>
        /// Refers to the column aliases of GetSqlString's select list, so renaming an alias there
        /// requires the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumstring = string.Empty;
            sumstring = @"SUM(pi_qty) AS pi_qty,SUM(pos_qty) AS pos_qty,SUM(stock_qty) AS stock_qty";
            return sumstring;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Captured once, so the end bound used for today or a later day is the moment this
            // method started.
            DateTime? time = DateTime.Now;
            List<SqlParameter> param = new List<SqlParameter>();
            DateTime? beginDate;
            DateTime? endDate;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value parses to null, the lower bound falls back to the fixed early
                // default below.
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginTime = beginDate.Value;
                param.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date on or after today becomes the current time, so the range stops
                    // at now. An earlier end date is widened to 23:59:59 of that day so the whole
                    // day is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endTime = time.Value;
                    else
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                param.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Both parameters get the same prefix pattern. @branch_no serves the WHERE clause
                // and the price functions, and @like_branch_no serves the stock function.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                param.Add(new SqlParameter("@like_branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // "%%" matches any branch. These parameters are always added because the select
                // list always calls the functions that use them.
                param.Add(new SqlParameter("@branch_no", "%%"));
                param.Add(new SqlParameter("@like_branch_no", "%%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Wrapped in "%" on both sides, so the text can match anywhere in the item number,
                // name, sub-number or remark.
                param.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string sup_no = conditions["sup_no"].ToObject<string>().Trim();
                //带中括号说明是精确查询
                if (sup_no.IndexOf('[') == 0 && sup_no.Contains('[') && sup_no.Contains(']'))
                {
                    sup_no = sup_no.Substring(1, sup_no.IndexOf(']') - 1);
                    param.Add(new SqlParameter("@sup_no", sup_no));
                }
                else
                {
                    param.Add(new SqlParameter("@sup_no", sup_no + "%"));
                }
            }
            return param;
        }

        /// <summary>
        /// Always sorts descending on the current ordervalue, for example "pi_qty desc" when no
        /// orderby was accepted.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return ordervalue + " desc";
        }
    }

    public class MRptSalePurDTO : BasePhoneReportDTO
    {
        
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 销售数量(正销售数量-反销售数量+送货销售数量)
        /// </summary>
        public decimal? pos_qty { get; set; }

        /// <summary>
        /// 商品分店库存
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 进货单价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 供应商电话
        /// </summary>
        public string sup_tel { get; set; }
    }
}
