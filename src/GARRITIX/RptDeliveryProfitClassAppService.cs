/*
 * Builds the SQL and parameters for a report that groups t_da_jxc_daysum rows by branch and item
 * class, looking up each class name in t_bd_item_cls. For the di plus mi columns and for the mo
 * plus do columns, it sums quantity and amount, costs the quantity at cost_price, and derives a
 * profit and a profit ratio. GetSqlString builds the WHERE clause from joins, request filters,
 * branch scope and data rights. GetParams supplies values for exactly the @ placeholders that
 * GetSqlString referenced, so both must read the same conditions. RptDeliveryProfitClassDTO holds
 * one grouped row.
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
    /// Has no fields of its own. Each override works only from its arguments and the inherited
    /// _grantSrv and _sysSetSrv services.
    /// </summary>
    public class RptDeliveryProfitClassAppService : BaseReportAppService<RptDeliveryProfitClassDTO>
    {
        /// <summary>
        /// Returns the SELECT text with its WHERE clause already inlined. A request filter counts
        /// only when its key is present and its trimmed value is not empty.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo
            , string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // item_clsname is a correlated subquery per group and yields NULL when the class has
            // no row in t_bd_item_cls. Ratio example: an amount of 200 against a cost of 150 gives
            // a profit of 50 and a ratio of 0.25. A zero amount sum gives 0, and groups whose two
            // quantity sums are both zero are left out.
            string sql = @"
SELECT  t_da_jxc_daysum.branch_no ,
        t_bd_branch_info.branch_name ,
        t_bd_item_info.item_clsno ,
        item_clsname = ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) ,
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
        SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty )* t_da_jxc_daysum.cost_price) AS mo_costprofit ,
        ( CASE SUM(do_amt + mo_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty )* t_da_jxc_daysum.cost_price))/SUM(do_amt + mo_amt)
          END ) AS mo_costrate
FROM    t_da_jxc_daysum ,
        t_bd_item_info ,
        t_bd_branch_info
{0}
GROUP BY t_da_jxc_daysum.branch_no,
         t_bd_branch_info.branch_name,
		 t_bd_item_info.item_clsno
Having  sum(di_qty + mi_qty ) <> 0 OR sum(mo_qty + do_qty) <> 0";

            // These two conditions are the joins for the comma-separated FROM list. Removing
            // either would multiply rows across items or branches.
            var where = new StringBuilder();

            where.Append(" AND t_da_jxc_daysum.item_no = t_bd_item_info.item_no");
            where.Append(" AND t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no");

            // Each condition here only names a placeholder. GetParams adds the matching value
            // under the identical key test, so both must change together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_da_jxc_daysum.oper_date <= @endDate ");
            }

            // The four code filters compare with LIKE against a value that GetParams ends with %,
            // so entering 02 matches every code starting with 02.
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

            // Operator 1001 and any operator with the super-grant flag see all branches. Everyone
            // else is limited by the first four characters of branch_no.
            bool superGrantFlag = _grantSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001" && !superGrantFlag)
            {
                if (isAreaLogin)
                {
                    // GetGrantBranch's result is placed directly inside IN(), so it must be a
                    // comma-separated list of SQL values.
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
                        // Doubling single quotes keeps the branch number inside the quoted
                        // literals below. A null branch number is treated as empty.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        // A branch-header branch sees the branches headed by its number, plus
                        // itself when its trade_type is 1. Other branches match only their own
                        // four-character prefix.
                        if(IsBranchHeader(currentBranchNo)){
                            where.Append(" and left(t_da_jxc_daysum.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='"+safeBranchNo+"' or ( trade_type='1' and branch_no='"+safeBranchNo+"')) ");
                        }else{
                            where.Append(" and left(t_da_jxc_daysum.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                        
                        
                    }
                }
            }

            #region 价格权限
            // Data rights matter only when price authorization is on. Then an operator without a
            // grant gets AND 1=2 and therefore an empty report.
            DataRightType dataRightType = default(DataRightType);
            string dataRightClsString = null;
            bool isOpenPriceGrant = UsePriceDataAuthorization();
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightClsString);
            if (isOpenPriceGrant)
            {
                if (hasDataGrant)
                {
                    // Brand and class are the only right types that add a filter. A class right
                    // accepts a row when item_clsno's first two characters or its first character
                    // are in the granted list.
                    if (dataRightType == DataRightType.brand)
                    {
                        // brand_one_level_6bit set to 1 requires the whole brand code in the list.
                        // Any other value accepts a match on the brand's first two characters or
                        // its first character. The list is inserted into IN() unchanged.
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

            // The join conditions keep where non-empty, so WHERE is always emitted, and 1=1 lets
            // each fragment begin with AND.
            string whereSql = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string resultSql = string.Format(sql, whereSql);
            return resultSql;
        }

        /// <summary>
        /// The aliases mo_costamt and mo_costprofit exist only in the main query's output, so these
        /// totals are computed over the report rows.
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
        /// Returns the values for the placeholders GetSqlString added. time may replace the upper
        /// bound when the range reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If beginDate gives no DateTime value, a fixed early date is used as the lower
                // bound.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDatetime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDatetime = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", beginDatetime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If no end date value is read, a far-future fixed date is the bound.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    DateTime endTime = endDate.Value;
                    DateTime currentTime = DateTime.Now;
                    // When the end date is today or later and time is present, time is the cutoff.
                    // Otherwise the end date moves to 23:59:59, so a midnight value keeps that
                    // day's rows up to the last whole second.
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
                // Adding % after the trimmed value makes a prefix pattern. The item_no, item_clsno
                // and item_brand parameters below are built the same way.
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
    /// One row of the class report. Its property names equal the query's column aliases, and its
    /// numbers are nullable decimals.
    /// </summary>
    public class RptDeliveryProfitClassDTO : BaseReportDTO
    {
        /// <summary>
        /// Backing fields that the properties only read and write, with no checks.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _item_clsno;
        private string _item_clsname;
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

        public string item_clsno
        {
            get
            {
                return _item_clsno;
            }

            set
            {
                _item_clsno = value;
            }
        }

        public string item_clsname
        {
            get
            {
                return _item_clsname;
            }

            set
            {
                _item_clsname = value;
            }
        }

        /// <summary>
        /// Holds the sum of mo_qty plus do_qty for one branch and class.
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
        /// Holds profit over amount for the mo and do group, such as 0.25 for 50 on 200. The value
        /// is 0 when that amount sum is 0.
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
        /// Holds the sum of di_qty plus mi_qty. HAVING ensures that this sum and mo_qty are not
        /// both zero for any row.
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
