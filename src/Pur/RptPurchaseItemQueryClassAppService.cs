/*
 * Builds the T-SQL and parameters for a purchase report that groups approved PI and RO sheet lines
 * by item class, netting RO quantities and amounts against PI ones. GetSqlString fills the {0}
 * slot of a fixed SELECT with a WHERE clause made of the user's filters plus branch and
 * brand/class data-rights restrictions. GetParams creates the SqlParameters those filter clauses
 * name, so both methods must test each condition key the same way. GetSumSqlString and
 * GetDefaultSort supply the totals-row aggregates and the default ordering column to the inherited
 * report base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Pur;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Supplies the class-level query pieces to BasePurchaseReportAppService, with
    /// RptPurchaseItemQueryClassDTO as the row type.
    /// </summary>
    public class RptPurchaseItemQueryClassAppService :
        BasePurchaseReportAppService<RptPurchaseItemQueryClassDTO>
    {
        /// <summary>
        /// 获取 sql
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Amounts are signed by trans_no: PI rows add and RO rows subtract, so sub_amt is net
            // purchases minus returns at valid_price, and sale_amt is sub_amt plus plus_amt, that
            // is net quantity times sale_price. For a PI line with real_qty 10, valid_price 11,
            // sale_price 15 and tax 0.1, the results are pi_amt 110, sub_amt_tax 110*0.1/1.1 = 10,
            // sub_amt_notax 110/1.1 = 100, plus_amt 10*(15-11) = 40 and sale_amt 150. Only PI
            // lines feed sub_amt_notax; a zero or null line tax falls back to the item's
            // purchase_tax, and with neither the gross amount is kept.
            string sql = @"
SELECT  t_bd_item_info.item_clsno,
        t_bd_item_cls.item_clsname,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * valid_price ELSE 0 END) AS pi_amt ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * valid_price ELSE 0 END) * -1 AS return_amt ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.send_qty ELSE -b.send_qty END) AS give_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.send_qty * valid_price ELSE -b.send_qty * valid_price END) AS give_amt ,
        SUM(CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax ) * -1
                 ELSE 0
            END) AS sub_amt_tax ,
        --不含税金额(如果是采购，采购统计表无进项税则取商品进项税)
        SUM
        (
			CASE WHEN c.trans_no='PI' 
				THEN 
					CASE WHEN ISNULL(b.tax,0)<=0 AND ISNULL(t_bd_item_info.purchase_tax,0)<=0 THEN ROUND(ISNULL((b.valid_price*b.real_qty),0),4)
						 WHEN ISNULL(b.tax,0)<=0 THEN ROUND(ISNULL(b.valid_price*b.real_qty/(1 + t_bd_item_info.purchase_tax),0),4)
						 ELSE ROUND(ISNULL(b.valid_price*b.real_qty/(1 + b.tax),0),4) END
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
t_bd_supcust_info a 
INNER JOIN t_pm_sheet_master c ON a.supcust_no = c.supcust_no
INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
LEFT JOIN t_bd_item_info ON t_bd_item_info.item_no = b.item_no
LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno=t_bd_item_info.item_clsno
{0}
   GROUP BY t_bd_item_info.item_clsno,t_bd_item_cls.item_clsname";

            // Every fragment starts with AND so it can follow the WHERE 1=1 built at the end,
            // which lands in the {0} slot ahead of GROUP BY; this first fragment is always
            // appended and limits rows to approved PI and RO sheets.
            var sbWhere = new StringBuilder();
     
            //添加限制条件
            sbWhere.Append(
                          @" AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
		                     AND c.approve_flag = '1'"
                      );

            // A clause is added only when its key exists and its trimmed value is non-empty, the
            // same test GetParams uses, so each @name written here has a matching parameter;
            // changing one side alone leaves an undeclared or unused parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the LIKE values, so these filters match by prefix; a
                // branch_no of 01 matches 0101 and 0102.
                sbWhere.Append(" AND c.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
           

            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // sheet_type uses = and gets no wildcard, so it narrows the PI/RO rows to exactly
                // one type.
                sbWhere.Append(" AND c.trans_no =@sheet_type");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.order_man LIKE @order_man");
            }

            if (conditions.ContainsKey("branch_area") &&
                !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The first four characters of the sheet's branch_no must be a branch whose
                // branch_clsno starts with the given area value.
                sbWhere.Append(" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }

            #region 数据权限
            string currentBranchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Operator "1001" skips the branch restriction; for anyone else an empty grant list
            // appends 1=2, which returns no rows rather than all rows.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(currentBranchList))
                    sbWhere.Append(" AND left(c.branch_no,4) IN(" + currentBranchList + ")");
                else
                    sbWhere.Append(" AND 1=2");
            }
            #endregion

            #region 按品牌分类数据权限
            DataRightType type = new DataRightType();
            string typeValue;
            // The brand/class restriction applies only when UsePriceDataAuthorization returns
            // true; CheckDataGrant reports through its out values which kind of grant the operator
            // has and the code list to compare against.
            var opValue = UsePriceDataAuthorization();//检查管控价档的数据权限
            var grant = CheckDataGrant(currentOperId, out type, out typeValue);//是否拥有数据权限
            if (opValue)//如果开启数据权限
            {
                if (grant)//如果商品分类关联群组
                {
                    if (type == DataRightType.Brand)
                    {
                        var level6Set = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With brand_one_level_6bit set to 1, brands are matched whole; otherwise
                        // a brand passes when its first two or first one characters are in
                        // typeValue, so a granted code 1 or 12 covers brand 12345.
                        if (level6Set == "1")
                        {
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", typeValue);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", typeValue);
                        }
                    }
                    else if (type == DataRightType.Class)
                    {
                        // Class grants use the same one- or two-character prefix test on
                        // item_clsno, so a granted 03 covers class 0301.
                        sbWhere.AppendFormat(@" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", typeValue);
                    }
                }
                else//如果商品分类未关联群组
                {
                    // Data rights are on but no group is linked, so 1=2 empties the report; a
                    // grant whose type is neither Brand nor Class adds no clause at all.
                    sbWhere.Append(" AND 1=2");
                }
            }
            #endregion

            // sbWhere is never empty here because the PI/RO clause is always appended, so the
            // query always gets WHERE 1=1 followed by the fragments.
            var whereCase = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            var queryString = string.Format(sql, whereCase);

            return queryString;
        }

        /// <summary>
        /// 获取合计行的 SQL
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Rolls the per-class result columns into one totals row; each name must stay equal to
            // an alias produced by GetSqlString, and give_amt is not totalled here.
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
                     SUM(sub_amt_notax) AS sub_amt_notax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt";
        }

        /// <summary>
        /// 获取 sql参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // LIKE values get a trailing % for prefix matching, while dates, sheet_type and a
            // bracketed supplier code are passed without one.
            var list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value does not convert to a date-time, the early fallback date keeps the
                // lower bound effectively open.
                DateTime beginTime = new DateTime(1900, 1, 1, 00, 00, 00);

                if (beginDate != null)
                    beginTime = beginDate.Value;

                list.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 00, 00, 00);

                // An end date of today or later, with a time supplied, uses that time as the
                // bound; otherwise the bound is 23:59:59 on the end date, so a date-only value
                // covers that whole day. An unconvertible value keeps the far-future fallback.
                if (endDate != null)
                {
                    //如果是查询当天数据则为当前时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date)>=0 && time != null)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no is sent as a VarChar parameter of size 40, unlike the others, which take
                // their type from the value.
                SqlParameter param = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                list.Add(param);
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
                // A value that starts with [ and contains ] is an exact code: [S01]Name becomes
                // S01 with no wildcard, so LIKE matches only S01. Any other value, such as S01,
                // becomes S01% and matches by prefix.
                string str = conditions["supcust_no"].ToObject<string>().Trim();

                //判断字符串是否是 [123] 的格式
                if (str.IndexOf('[') == 0 && str.Contains('[') && str.Contains(']'))
                {
                    str = str.Substring(1, str.IndexOf(']') - 1);
                    list.Add(new SqlParameter("@supcust_no", str));
                }
                else
                {
                    list.Add(new SqlParameter("@supcust_no", str + "%"));
                }

            }

            if (conditions.ContainsKey("branch_area") &&
                !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return list;
        }

        /// <summary>
        /// Returns whether t_bd_supcust_info has a row with both the given supcust_no and
        /// supcust_flag, passing null arguments as empty strings; it queries through its own new
        /// EvmetorRepository.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            var rep = new Infrastructure.Repositories.EvmetorRepository();
            string sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var rst = rep.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (rst.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 获取默认的排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Sorting falls back to item_clsno, the class code that the query selects and groups
            // on.
            return "item_clsno";
        }

    }
}
