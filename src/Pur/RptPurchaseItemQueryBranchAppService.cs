/*
 * Builds a purchase summary per branch from approved purchase-in ('PI') and return ('RO') sheets,
 * with one row for each branch and effective tax rate. GetSqlString fills a fixed grouped query
 * with a WHERE clause made from the user's filters and from branch and data permissions. GetParams
 * supplies the SqlParameters those filters refer to. Both methods test the same condition keys
 * with the same non-empty check, so each @name placed in the SQL has a matching parameter.
 * GetSumSqlString totals the query's output aliases, and GetDefaultSort names its ordering column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Report service whose query columns line up by name with the properties of
    /// RptPurchaseItemQueryBranchDTO.
    /// </summary>
    public class RptPurchaseItemQueryBranchAppService : BaseReportAppService<RptPurchaseItemQueryBranchDTO>
    {
        /// <summary>
        /// Returns the full SQL text with the {0} slot replaced by a WHERE clause built from the
        /// filters, the login branch and the data grants.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
                                               string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The tax column uses the line's tax when it is positive, else the item's
            // purchase_tax. Return amounts are negated so they net against purchases. Example: a
            // PI line with real_qty 10, valid_price 11.3 and tax 0.13 gives sub_amt_tax 13 and
            // sub_amt_notax 100, and the same RO line gives -13 and -100. Sheets are joined on the
            // first four characters of their branch_no, so sub-branch sheets roll up into the
            // 4-character branch. Because the tax expression is in GROUP BY, one branch can appear
            // on several rows.
            string sql = @"
SELECT  a.branch_no,
        a.branch_name,
        (CASE WHEN ISNULL(b.tax,0)<=0 then t_bd_item_info.purchase_tax ELSE b.tax END) as tax,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * valid_price ELSE 0 END) AS pi_amt ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * valid_price ELSE 0 END) * -1 AS return_amt ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.send_qty ELSE -b.send_qty END) AS give_qty ,
        SUM(CASE WHEN ISNULL(b.tax,0)<=0 THEN 
            (CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * t_bd_item_info.purchase_tax / ( 1 + t_bd_item_info.purchase_tax )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * b.valid_price * t_bd_item_info.purchase_tax / ( 1 + t_bd_item_info.purchase_tax ) * -1
                 ELSE 0
            END)
            ELSE (CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax ) * -1
                 ELSE 0
            END) END) AS sub_amt_tax ,
        --不含税金额(如果是采购，采购统计表无进项税则取商品进项税)
        SUM
        (
			CASE WHEN c.trans_no='PI' 
				THEN (CASE WHEN ISNULL(b.tax,0)<=0 THEN ISNULL(b.valid_price*b.real_qty/(1 + t_bd_item_info.purchase_tax),0)
						 ELSE ISNULL(b.valid_price*b.real_qty/(1 + b.tax),0) END)
			WHEN c.trans_no = 'RO'
                THEN (CASE WHEN ISNULL(b.tax,0)<=0 THEN ISNULL(b.valid_price*b.real_qty/(1 + t_bd_item_info.purchase_tax),0)*-1
						 ELSE ISNULL(b.valid_price*b.real_qty/(1 + b.tax),0)*-1 END) 
            ELSE 0 END
        ) AS sub_amt_notax,
        SUM(CASE WHEN c.trans_no = 'PI'
                 THEN b.real_qty * ( b.sale_price - b.valid_price )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * ( b.sale_price - b.valid_price ) * -1
                 ELSE 0
            END) AS plus_amt ,
        ( SUM(CASE c.trans_no
                WHEN 'PI' THEN ISNULL(b.real_qty, 0)
                ELSE -ISNULL(b.real_qty, 0)
              END) + SUM(CASE c.trans_no
                           WHEN 'PI' THEN ISNULL(b.send_qty, 0)
                           ELSE -ISNULL(b.send_qty, 0)
                         END) ) AS sub_qty ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.valid_price) AS sub_amt ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.valid_price)
        + SUM(CASE WHEN c.trans_no = 'PI'
                   THEN b.real_qty * ( b.sale_price - b.valid_price )
                   WHEN c.trans_no = 'RO'
                   THEN b.real_qty * ( b.sale_price - b.valid_price ) * -1
                   ELSE 0
              END) AS sale_amt
FROM    
t_bd_branch_info a 
INNER JOIN t_pm_sheet_master c ON a.branch_no =SUBSTRING(c.branch_no,1,4)
INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
LEFT JOIN t_bd_item_info ON t_bd_item_info.item_no = b.item_no
{0}
   GROUP BY a.branch_no,a.branch_name,(CASE WHEN ISNULL(b.tax,0)<=0 then t_bd_item_info.purchase_tax ELSE b.tax END)";
            StringBuilder sb = new StringBuilder();
            // Limiting a.branch_no to length 4 pairs with the four-character SUBSTRING join, so
            // each sheet joins at most one branch row.
            sb.Append(@"AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
		                     AND c.approve_flag = '1' and LEN(a.branch_no) = 4");
            // Each optional filter is added only when its key exists and the trimmed value is
            // non-empty. GetParams uses the same test, so the two lists of names stay matched.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%", so this is a prefix match; for example "01" selects
                // sheets of every branch whose number starts with "01".
                sb.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // Sheet type is an exact match, so it can narrow the report to 'PI' only or 'RO'
                // only within the PI/RO base filter.
                sb.Append(" AND c.trans_no =@sheet_type");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The parameter is either an exact supplier number or a prefix pattern, depending
                // on the bracket form handled in GetParams.
                sb.Append(" AND c.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND c.order_man LIKE @order_man");
            }
            // Keeps sheets whose 4-character branch belongs to a branch class starting with the
            // given area prefix.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())) //门店地区
                sb.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            // The returned text is spliced into an IN list as it stands, not passed as a
            // parameter.
            string grantBarnch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //门店登陆，加上权限控制
            if (currentOperId != "1001")
            {
                // Operator "1001" skips this branch restriction entirely. Any other operator is
                // restricted when logged in at a branch other than "0000", or at "0000" through an
                // area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // An empty grant list appends "1=2", so the report returns no rows rather than
                    // every branch.
                    if (!String.IsNullOrEmpty(grantBarnch))
                        sb.Append(" AND left(c.branch_no,4) IN(" + grantBarnch + ")");
                    else
                        sb.Append(" AND 1=2");
                }
            }
            DataRightType dataRightType;
            string grants;
            // When price data authorization is on, the item grants below must pass. Otherwise
            // "1=2" hides every row.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool checkDataGrant = CheckDataGrant(currentOperId, out dataRightType, out grants);
            if (usePriceDataAuthorization)
            {
                if (checkDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        //分类取一级类别的值
                        string isOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With the setting at "1", brands must equal a granted value exactly.
                        // Otherwise a grant matches brands by their first one or two characters;
                        // for example, grant '03' covers brand "0305".
                        if (isOneLevel6Bit == "1")
                        {
                            // Both {0} slots receive the same grants text, which is inserted into
                            // the SQL as it stands.
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grants);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grants);
                        }
                    }
                    else if (dataRightType == DataRightType.Clstype)
                    {
                        // Category grants always match on the first one or two characters of
                        // item_clsno.
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grants);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            string condition = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // string.Format treats every brace in the template as a placeholder, so the SQL
            // literal must contain no braces other than {0}.
            string sqlStr = string.Format(sql, condition);
            return sqlStr;
        }

        /// <summary>
        /// Each total refers to an alias produced by GetSqlString, so renaming a column there
        /// requires the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,SUM(sub_amt_notax) AS sub_amt_notax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt";
        }

        /// <summary>
        /// Builds the parameters for the filters GetSqlString added. Text filters except sheet_type
        /// get a trailing "%" to act as prefix patterns.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to 1900-01-01, which leaves the lower
                // bound effectively open.
                DateTime? begin_date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin_date.HasValue)
                    beginDate = begin_date.Value;
                list.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end_date = conditions["endDate"].ToObject<DateTime?>();
                // If no date is parsed, 9999-01-01 is used, which leaves the upper bound
                // effectively open.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end_date.HasValue)
                {
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the upper bound. Otherwise the date is moved to 23:59:59 of the same
                    // day, so the "<=" test covers the whole day, for example D 00:00:00 becomes D
                    // 23:59:59.
                    if ((DateTime.Compare(end_date.Value, DateTime.Now.Date) >= 0) && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = end_date.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number is sent as VarChar with size 40 and a trailing "%" for a prefix
                // match.
                SqlParameter para = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                para.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                list.Add(para);
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // 模糊查询或者精确查询
                string supplyNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with "[" and containing "]" yields the text between them as an
                // exact match. For example, "[S01]Name" gives Substring(1, 3) = "S01", and without
                // "%" the LIKE compares it exactly. Any other value becomes a prefix pattern.
                if (supplyNo.IndexOf('[')==0 && supplyNo.Contains('[') && supplyNo.Contains(']'))
                {
                    supplyNo = supplyNo.Substring(1, supplyNo.IndexOf(']') - 1);
                    list.Add(new SqlParameter("@supcust_no", supplyNo));
                }
                else
                {
                    list.Add(new SqlParameter("@supcust_no", supplyNo + "%"));
                }
            }
            // Area prefix for the branch-class subquery in GetSqlString.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())) //门店地区
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            return list;
        }

        /// <summary>
        /// Returns true when at least one supplier row matches both the number and the flag. Null
        /// arguments are sent as empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository evmetorRepository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<Entity.t_bd_supcust_info> mList = evmetorRepository.Database.SqlQuery<Entity.t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (mList.Count == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rows are ordered by branch number by default.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }

    

    /// <summary>
    /// Row type for this report. Property names match the query's column aliases, and the amounts
    /// are nullable decimals.
    /// </summary>
    public class RptPurchaseItemQueryBranchDTO : BaseReportDTO 
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        //采购数量
        public decimal? pi_qty { get; set; }
        //退货数量
        public decimal? return_qty { get; set; }
        //采购金额
        public decimal? pi_amt { get; set; }
        //退货金额
        public decimal? return_amt { get; set; }
        //赠送数量
        public decimal? give_qty { get; set; }
        //含税金额
        public decimal? sub_amt_tax { get; set; }
        //不含税金额
        public decimal? sub_amt_notax { get; set; }
        //价格差异
        public decimal? plus_amt { get; set; }
        //净数量
        public decimal? sub_qty { get; set; }
        //净金额
        public decimal? sub_amt { get; set; }
        //零售金额
        public decimal? sale_amt { get; set; }
        //供应商进项税
        public decimal? tax { get; set; }
    }

    /// <summary>
    /// Brand-level row type holding the same purchase measures keyed by item_brand. Unlike the
    /// branch row, it has no sub_amt_notax or tax property.
    /// </summary>
    public class RptPurchaseItemQueryBrandDTO : BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal? pi_qty { get; set; }
        public decimal? return_qty { get; set; }
        public decimal? pi_amt { get; set; }
        public decimal? return_amt { get; set; }
        public decimal? give_qty { get; set; }
        public decimal? sub_amt_tax { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? sub_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sale_amt { get; set; }
    }

}
