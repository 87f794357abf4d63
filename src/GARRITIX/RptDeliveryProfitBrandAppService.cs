/*
 * Builds the SQL and parameters for a report that groups t_da_jxc_daysum rows by branch and item
 * brand. It sums the di and mi columns together and the mo and do columns together, and for each
 * group derives a cost amount from cost_price, a profit and a profit ratio. GetSqlString fills the
 * template's {0} with join conditions, optional request filters, the operator's branch scope and
 * an optional data-right filter. GetParams must get the same conditions, because it adds each @
 * parameter under the same test that made GetSqlString reference it. RptDeliveryProfitBrandDTO
 * holds one result row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Overrides the query hooks of BaseReportAppService and keeps no state of its own, so each
    /// call builds its SQL only from its arguments and the inherited services.
    /// </summary>
    public class RptDeliveryProfitBrandAppService : BaseReportAppService<RptDeliveryProfitBrandDTO>
    {
        /// <summary>
        /// Returns the complete SELECT text with its WHERE clause inlined. conditions holds the
        /// request filters by key, and a filter applies only when its key exists and its value is
        /// not blank after trimming.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo
            , string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Ratio example: amounts summing to 100 and quantities of 10 at cost_price 8 give a
            // cost of 80, a profit of 20 and a ratio of 0.2. When the amount sum is 0 the CASE
            // returns 0 instead of dividing by zero. HAVING drops groups whose two quantity sums
            // are both zero.
            string sql = @"
SELECT  t_da_jxc_daysum.branch_no ,
        t_bd_branch_info.branch_name ,
        t_bd_item_info.item_brand ,
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand WHERE t_bd_item_brand.item_brand = t_bd_item_info.item_brand) ,
        SUM(di_qty + mi_qty) AS mi_qty ,
        SUM(di_amt + mi_amt) AS mi_amt ,
        SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costamt ,
        SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costprofit ,
        ( CASE SUM(di_amt + mi_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price))/SUM(di_amt + mi_amt)
          END ) AS mi_costrate ,
        SUM(mo_qty + do_qty) AS mo_qty ,
        SUM(mo_amt + do_amt) AS mo_amt ,
        SUM(( mo_qty + do_qty ) * t_da_jxc_daysum.cost_price) AS mo_costamt ,
        SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty ) * t_da_jxc_daysum.cost_price) AS mo_costprofit ,
        ( CASE SUM(do_amt + mo_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty ) * t_da_jxc_daysum.cost_price)) / SUM(do_amt + mo_amt)
          END ) AS mo_costrate
FROM    t_da_jxc_daysum ,
        t_bd_item_info ,
        t_bd_branch_info
{0}
GROUP BY t_da_jxc_daysum.branch_no,
         t_bd_branch_info.branch_name,
		 t_bd_item_info.item_brand
Having  sum(di_qty + mi_qty ) <> 0 OR sum(mo_qty + do_qty) <> 0";

            // The FROM list is comma-separated, so these two conditions are the joins that tie
            // each daysum row to its item and its branch. Without them the query would form a
            // cross product.
            var where = new StringBuilder();

            where.Append(" AND t_da_jxc_daysum.item_no = t_bd_item_info.item_no");
            where.Append(" AND t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no");

            // Each filter only adds a reference to an @ parameter, and GetParams supplies its
            // value after testing the same key in the same way. A change to one method needs the
            // same change in the other, or a placeholder will have no value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_daysum.oper_date <= @endDate ");
            }

            // branch_no, item_no, item_clsno and item_brand use LIKE because GetParams appends a
            // percent sign, which makes each one a prefix match: a value of 01 matches 0101 and
            // 0199.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_daysum.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            // Branch scoping is skipped for operator 1001 and for any operator with the
            // super-grant flag. Every other operator is limited by comparing the first four
            // characters of branch_no.
            bool superGrantFlag = _grantSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001" && !superGrantFlag)
            {
                if (isAreaLogin)
                {
                    // In area login the allowed branches come from GetGrantBranch and are inserted
                    // directly as the IN list, so its result must already be a comma-separated
                    // list of SQL values.
                    string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    where.Append(" AND left(t_da_jxc_daysum.branch_no,4) IN(" + branchStr + ") ");
                }
                else
                {
                    //判断是总部
                    if (currentBranchNo == "0000")
                    {
                        where.Append("  and t_bd_branch_info.branch_header='0000'  ");
                    }
                    else
                    {
                        // Single quotes are doubled so the branch number stays inside the string
                        // literals it is concatenated into. A null branch number becomes an empty
                        // string.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        // A branch-header branch sees the branches whose branch_header is its own
                        // number, plus itself when its trade_type is 1. Any other branch sees only
                        // rows whose first four characters equal its number.
                        if(IsBranchHeader(currentBranchNo)){
                            where.Append(" and left(t_da_jxc_daysum.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='"+safeBranchNo+"' or ( trade_type='1' and branch_no='"+safeBranchNo+"')) ");
                        }else{
                            where.Append(" and left(t_da_jxc_daysum.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                        
                        
                    }
                }
            }

            #region 价格权限
            // Data rights are looked up whether or not price authorization is on, but they change
            // the query only when it is on. With authorization on and no grant, AND 1=2 returns no
            // rows.
            DataRightType dataRightType = default(DataRightType);
            string dataRightClsString = null;
            bool isOpenPriceGrant = UsePriceDataAuthorization();
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightClsString);
            if (isOpenPriceGrant)
            {
                if (hasDataGrant)
                {
                    // Only brand and class rights restrict rows. A class right passes a row when
                    // the first two characters or the first character of item_clsno appear in the
                    // granted list.
                    if (dataRightType == DataRightType.brand)
                    {
                        // When brand_one_level_6bit is 1, the whole brand code must be in the
                        // granted list. Otherwise a row passes when the first two characters or
                        // the first character of its brand are listed. The list is placed inside
                        // IN() unchanged, so it must already be valid SQL values.
                        string brandOneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel6bit == "1")
                        {
                            where.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRightClsString);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightClsString);
                        }
                        
                    }
                    else if (dataRightType == DataRightType.cls)
                    {
                        where.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightClsString);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }
            #endregion

            // where always holds the join conditions here, so the WHERE branch is always taken.
            // The 1=1 lets every appended fragment begin with AND.
            string whereSql = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string resultSql = string.Format(sql, whereSql);
            return resultSql;
        }

        /// <summary>
        /// mo_costamt and mo_costprofit exist only as aliases in the main query, so this totals
        /// list can only be evaluated over that query's rows, not over t_da_jxc_daysum.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_costamt) AS mo_costamt,SUM(mo_amt) AS mo_amt,
                     SUM(mo_costprofit) AS mo_costprofit,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Creates values for the placeholders GetSqlString emitted. time, when given, becomes the
        /// upper bound of a range that reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If converting a non-blank beginDate gives no value, the lower bound falls back
                // to a fixed early date.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDatetime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDatetime = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", beginDatetime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If no end date can be read, the bound falls back to a far-future fixed date.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    DateTime endTime = endDate.Value;
                    DateTime currentTime = DateTime.Now;
                    // An end date of today or later, with time given, uses time as the bound. Any
                    // other end date, including today's when time is null, moves to 23:59:59 of
                    // that day so the <= test keeps rows through that second. For example, a
                    // midnight end date becomes 23:59:59 on the same day.
                    if (DateTime.Compare(endTime, currentTime.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value;
                        end = end.AddHours(23);
                        end = end.AddMinutes(59);
                        end = end.AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % gives the prefix pattern for the matching LIKE.
                // item_no, item_clsno and item_brand below follow the same rule.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }
    }

    /// <summary>
    /// One row of the brand report. Each property name equals a column alias from GetSqlString, and
    /// every number is a nullable decimal.
    /// </summary>
    public class RptDeliveryProfitBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// Plain backing fields. The properties below only read and write them, with no validation.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _item_brand;
        private string _item_brandname;
        private decimal? _mo_qty;
        private decimal? _mo_costamt;
        private decimal? _mo_amt;
        private decimal? _mo_costprofit;
        private decimal? _mo_costrate;
        private decimal? _mi_qty;
        private decimal? _mi_amt;
        public string branch_no
        {
            get
            {
                return _branch_no;
            }

            set
            {
                _branch_no = value;
            }
        }

        public string branch_name
        {
            get
            {
                return _branch_name;
            }

            set
            {
                _branch_name = value;
            }
        }

        public string item_brand
        {
            get
            {
                return _item_brand;
            }

            set
            {
                _item_brand = value;
            }
        }

        public string item_brandname
        {
            get
            {
                return _item_brandname;
            }

            set
            {
                _item_brandname = value;
            }
        }

        /// <summary>
        /// Holds the query's sum of mo_qty plus do_qty for the branch and brand group.
        /// </summary>
        public decimal? mo_qty
        {
            get
            {
                return _mo_qty;
            }

            set
            {
                _mo_qty = value;
            }
        }

        public decimal? mo_costamt
        {
            get
            {
                return _mo_costamt;
            }

            set
            {
                _mo_costamt = value;
            }
        }

        public decimal? mo_amt
        {
            get
            {
                return _mo_amt;
            }

            set
            {
                _mo_amt = value;
            }
        }

        public decimal? mo_costprofit
        {
            get
            {
                return _mo_costprofit;
            }

            set
            {
                _mo_costprofit = value;
            }
        }

        /// <summary>
        /// Holds profit divided by amount for the mo and do group, for example 0.2 for a profit of
        /// 20 on 100. The query gives 0 when the amount sum is 0.
        /// </summary>
        public decimal? mo_costrate
        {
            get
            {
                return _mo_costrate;
            }

            set
            {
                _mo_costrate = value;
            }
        }

        /// <summary>
        /// Holds the query's sum of di_qty plus mi_qty. The HAVING clause makes sure that this sum
        /// and mo_qty are not both zero.
        /// </summary>
        public decimal? mi_qty
        {
            get
            {
                return _mi_qty;
            }

            set
            {
                _mi_qty = value;
            }
        }

        public decimal? mi_amt
        {
            get
            {
                return _mi_amt;
            }

            set
            {
                _mi_amt = value;
            }
        }
    }
}
