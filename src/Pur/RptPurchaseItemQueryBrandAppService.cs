/*
 * Builds the SQL for a purchase report that totals approved purchase-in ('PI') and return ('RO')
 * sheet lines per item brand, through overrides of the report base class. GetSqlString builds a
 * WHERE clause from the request conditions, the operator's branch grants and optional brand or
 * class data rights, then places it into a grouped query. GetParams builds the matching
 * SqlParameters with the same key-and-non-blank test, so each placeholder the SQL names gets a
 * value. GetSumSqlString gives totals over the grouped columns, and GetDefaultSort gives the sort
 * column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购品牌查询 应用服务
    /// </summary>
    public class RptPurchaseItemQueryBrandAppService : BasePurchaseReportAppService<RptPurchaseItemQueryBrandDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Return lines are negated so net columns subtract them. For example, a PI line of 10
            // at valid_price 5 and sale_price 8 gives sub_amt 50, plus_amt 30 and sale_amt 80. A
            // tax of 0.13 on 10 at 11.3 gives sub_amt_tax 113*0.13/1.13 = 13.
            string sql = @"
SELECT  t_bd_item_info.item_brand,
        t_bd_item_brand.item_brandname,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * valid_price ELSE 0 END) AS pi_amt ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * valid_price ELSE 0 END) * -1 AS return_amt ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.send_qty ELSE -b.send_qty END) AS give_qty ,
        SUM(CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax ) * -1
                 ELSE 0
            END) AS sub_amt_tax ,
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
t_bd_supcust_info a 
INNER JOIN t_pm_sheet_master c ON a.supcust_no = c.supcust_no
INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
LEFT JOIN t_bd_item_info ON t_bd_item_info.item_no = b.item_no
LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand=t_bd_item_info.item_brand
{0}
   GROUP BY t_bd_item_info.item_brand,t_bd_item_brand.item_brandname";
            // The builder always starts with these two filters, so it is never empty and the query
            // always gets a WHERE clause.
            StringBuilder builder = new StringBuilder();
            // Only approved sheets of the two handled types are counted; the ELSE branches in the
            // template therefore stand for 'RO' lines.
            builder.Append(@"AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
		                     AND c.approve_flag = '1'");
            // A condition is applied only when its key exists and its trimmed value is not empty;
            // GetParams uses the same test, so the two methods must change together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Most text filters use LIKE, and GetParams appends '%' to their values, which
                // makes them prefix matches.
                builder.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // The sheet type is matched exactly, which narrows the report to PI or RO lines
                // only.
                builder.Append(" AND c.trans_no =@sheet_type");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND c.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                builder.Append(" AND c.order_man LIKE @order_man");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the sheet's branch number are compared with
                // the branch numbers whose class starts with the given area.
                builder.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }
            // The grant list is placed into the SQL as text, not as a parameter, and is matched
            // against the first four characters of the branch number.
            string grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips the branch restriction; any other operator with an empty grant
            // list gets "1=2", which returns no rows.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantbranch))
                    builder.Append(" AND left(c.branch_no,4) IN(" + grantbranch + ")");
                else
                    builder.Append(" AND 1=2");
            }
            DataRightType dataRightType = default(DataRightType);
            string dataRightVal = null;
            bool usePriceDataAuthorization = UsePriceDataAuthorization();//是否开启授权价控制权限
            // CheckDataGrant is called in every case, but its outcome is only used when
            // authorised-price control is on.
            bool result = CheckDataGrant(currentOperId, out dataRightType, out dataRightVal);
            if (usePriceDataAuthorization)
            {
                if (result)
                {
                    // For a brand right, the setting "1" means the granted values are full brand
                    // codes; otherwise they are compared with the first one or two characters of
                    // the brand.
                    if (dataRightType == DataRightType.FollowBrand)
                    {
                        string brandType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandType == "1")
                        {
                            builder.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRightVal);
                        }
                        else
                        {
                            builder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightVal);
                        }
                    }
                    else if (dataRightType == DataRightType.FollowClass)
                    {
                        // A class right matches the granted values against the first one or two
                        // characters of the item class number. Other right types add no filter.
                        builder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightVal);
                    }
                }
                else
                {
                    // With price control on and no data grant, "1=2" empties the report.
                    builder.Append(" AND 1=2");
                }
            }
            string whereStr = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            string sqlStr = string.Format(sql, whereStr);
            return sqlStr;
        }

        /// <summary>
        /// Totals over the grouped result; each SUM names a column alias from GetSqlString, so
        /// renaming an alias there needs the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt";

        }
        /// <summary>
        /// Builds one parameter for each condition that GetSqlString turned into a placeholder;
        /// time, when given, caps an end date that reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? startTime = conditions["beginDate"].ToObject<DateTime?>();
                // Falls back to the start of 1900 when the value converts to null, so the lower
                // bound still excludes nothing.
                DateTime beginDateTime = new DateTime(1900, 1, 1, 00, 00, 00);
                if (startTime != null)
                    beginDateTime = (DateTime)startTime;
                paras.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTime = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endTime != null)
                {
                    // An end date of today or later, with time supplied, is replaced by time
                    // itself. An earlier end day D becomes D 23:59:59, so the whole last day is
                    // included.
                    if ((DateTime)endTime >= DateTime.Now.Date && time != null)
                    {
                        endDateTime = (DateTime)time;
                    }
                    else
                    {
                        //激活到23:59:59
                        endDateTime = ((DateTime)endTime).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
              
                paras.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE in GetSqlString into a prefix match on the
                // branch number.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item pattern is sent as VarChar of size 40, unlike the other text
                // parameters, which take their type from the value.
                SqlParameter paratemp = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                paratemp.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                paras.Add(paratemp);
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // No wildcard is added, since the SQL compares sheet type with '='.
                paras.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
             //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcustNo = conditions["supcust_no"].ToObject<string>().Trim();

                // A value that starts with '[' and holds ']' is cut to the text between them, with
                // no '%', for an exact LIKE. For example, "[S01]Name" gives "S01". Any other value
                // becomes a prefix pattern.
                if (supcustNo.IndexOf('[') == 0 && supcustNo.Contains('[') && supcustNo.Contains(']'))
                {
                    supcustNo = supcustNo.Substring(1, supcustNo.IndexOf(']') - 1);
                    paras.Add(new SqlParameter("@supcust_no", supcustNo));
                }
                else
                {
                    paras.Add(new SqlParameter("@supcust_no", supcustNo + "%"));
                }
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The area value becomes a prefix pattern for the branch class in the area
                // subquery.
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return paras;

        }

        #region 查询编号信息
        /// <summary>
        /// 供应、加盟 编号
        /// </summary>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Opens its own repository and asks whether any supplier or customer row has both the
            // given number and flag; null arguments are sent as empty strings.
            EvmetorRepository repository = new EvmetorRepository();
            string sqlstr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> data = repository.Database.SqlQuery<t_bd_supcust_info>(sqlstr,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            // Returns true when one or more rows match and false when none do.
            if (data.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
        /// <summary>
        /// Sorts by brand code, one of the two columns the query groups by.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

    }
}
