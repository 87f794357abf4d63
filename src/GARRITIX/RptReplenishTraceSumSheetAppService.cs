/*
 * Builds the SQL Server text and parameters for a report that sums quantities and amounts from two
 * kinds of sheet detail, grouped by branch, counterpart branch, sheet and item, and adds item,
 * category, supplier and stock columns. GetSqlString fills four placeholder slots in a nested
 * query with WHERE fragments built from the request conditions and the operator's data rights.
 * GetParams declares the named parameters those fragments use, so both methods must test each
 * condition key the same way. GetSumSqlString and GetDefaultSort give the base report class its
 * totals expression and sort order. Two branch lookup methods build LINQ queries over branch info,
 * filtered by area or organisation rights and by trade type lists, and project each branch to
 * BranchDTO with the name of its applying branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Report service typed on RptReplenishTraceSumSheetDTO; it only supplies SQL text, parameters,
    /// totals and sort to BaseReportAppService, apart from the two branch lookup methods.
    /// </summary>
    public class RptReplenishTraceSumSheetAppService : BaseReportAppService<RptReplenishTraceSumSheetDTO>
    {
        /// <summary>
        /// Returns the finished query text with slots {0} to {3} replaced by WHERE clauses; values
        /// from conditions are referenced only as @ parameters, which GetParams must supply for the
        /// same keys.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo)
        {
            // Three layers: the innermost UNION ALL reads t_pm and t_im sheets, the middle layer
            // joins item and branch info and derives large_qty, and the outer layer adds
            // descriptive columns and regroups; the t_im half swaps branch_no and d_branch_no and
            // returns an empty valid_date so both halves share one column layout.
            string sql = @"
SELECT
        a.branch_no,
        a.branch_name,
        a.d_branch_no,
        dbo.fn_get_branch_name(A.d_branch_no) AS d_branch_name,
        a.valid_date,
        a.oper_date,
        a.sheet_no,
        a.sheet_amt,
        a.item_no ,
        b.item_name ,
        b.unit_no ,
        b.item_size ,
        b.item_subno ,
        d.item_clsname ,
        b.item_clsno ,
        SUM(a.real_qty) AS real_qty ,
        SUM(a.real_amt) AS real_amt ,";
            // Correlated subquery: sums stock over every stock row for the item whose branch_no
            // starts with the report row's branch_no, e.g. report branch '0102' picks up stock
            // rows '010201' and '010202'.
            sql += "    (select sum(isnull(stock_qty,0)) from t_im_branch_stock where a.item_no = t_im_branch_stock.item_no AND left(t_im_branch_stock.branch_no,4)=a.branch_no) as stock_qty,";
            // Same stock sum expressed in purchase units: divided by purchase_spec when it is
            // non-zero, e.g. 120 units with purchase_spec 12 gives 10; with a zero or null spec
            // the raw sum is returned to avoid division by zero.
            sql += "    (select ( CASE WHEN ISNULL(b.purchase_spec, 0) = 0 THEN sum(isnull(stock_qty,0))  ELSE sum(isnull(stock_qty,0)) / ISNULL(b.purchase_spec, 0) END ) from t_im_branch_stock where a.item_no = t_im_branch_stock.item_no AND left(t_im_branch_stock.branch_no,4)=a.branch_no) as stock_large_qty,";
            // Each pro_code column is replaced by its code_name from t_bd_base_code under type S1
            // to S6; the supplier is the branch-specific main supplier from t_bd_branch_mainsup
            // when one exists, otherwise the item's main_supcust, and sup_name is '' when no
            // supplier row with flag 'S' matches.
            sql += @" SUM(a.large_qty) AS large_qty ,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=b.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=b.pro_code2) as pro_code2,
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=b.pro_code3) as pro_code3,
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=b.pro_code4) as pro_code4,
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=b.pro_code5) as pro_code5,
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=b.pro_code6) as pro_code6,
        ISNULL(bb.supcust_no,b.main_supcust) as main_supcust,ISNULL(e.sup_name,'') as sup_name
FROM    ( SELECT    A.branch_no ,
                    D.branch_name ,
                    A.item_no ,
                    A.d_branch_no,
                    A.valid_date,
                    A.oper_date,
                    A.sheet_no,
                    A.sheet_amt,
                    SUM(A.real_qty) AS real_qty ,
                    SUM(A.real_amt) AS real_amt,
                            ( CASE WHEN ISNULL(C.purchase_spec, 0) = 0
                           THEN SUM(A.real_qty)
                           ELSE SUM(A.real_qty) / ISNULL(C.purchase_spec, 0)
                      END ) AS large_qty
          FROM      ( SELECT    branch_no ,
                                d_branch_no,
                                c.valid_date,
                                oper_date,
                                c.sheet_no,
                                SUM(c.sheet_amt) AS sheet_amt,
                                item_no ,
                                SUM(b.real_qty) AS real_qty ,
                                SUM( b.real_qty * b.valid_price) AS real_amt
                      FROM      t_pm_sheet_detail b
                                INNER JOIN t_pm_sheet_master c ON b.sheet_no = c.sheet_no
                      {0}
                      GROUP BY  branch_no ,
                                d_branch_no,
                                c.valid_date,
                                oper_date,
                                c.sheet_no,
                                item_no
                      UNION ALL
                      SELECT    d_branch_no AS branch_no,
                                branch_no as d_branch_no,
                                '' as valid_date,
                                oper_date,
                                c.sheet_no,
                                SUM(c.sheet_amt) AS sheet_amt,
                                item_no ,
                                SUM(b.real_qty) AS real_qty ,
                                SUM( b.real_qty * b.valid_price) AS real_amt
                      FROM      t_im_sheet_detail b
                                INNER JOIN t_im_sheet_master c ON b.sheet_no = c.sheet_no
                      {1}
                      GROUP BY  d_branch_no ,
                                branch_no ,
                                valid_date,
                                oper_date,
                                c.sheet_no,
                                item_no
                    ) AS A ";
            // Slot {2} filters the middle layer after the item (C) and branch (D) joins, so item
            // class, brand, item number and branch class filters apply to both sheet sources at
            // once.
            sql += @"    LEFT JOIN t_bd_item_info C ON A.item_no = C.item_no
                    LEFT JOIN t_bd_branch_info D ON A.branch_no = D.branch_no
                    {2}
          GROUP BY  A.branch_no ,
                    A.item_no,
                    C.purchase_spec,
                    D.branch_name,
                    A.d_branch_no,
                    A.valid_date,
                    A.oper_date,
                    A.sheet_no,
                    A.sheet_amt
        ) a
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_bd_item_cls d ON b.item_clsno = d.item_clsno
        LEFT JOIN dbo.t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
        LEFT JOIN t_bd_supcust_info e ON  e.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND e.supcust_flag='S'
        {3}
GROUP BY
        a.branch_no,
        a.branch_name,
        a.d_branch_no,
        a.valid_date,
        a.oper_date,
        a.sheet_no,
        a.sheet_amt,
        b.item_clsno ,
        d.item_clsname ,
        a.item_no ,
        b.purchase_spec,
        b.item_name ,
        b.item_subno ,
        b.unit_no ,
        b.item_size,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,ISNULL(bb.supcust_no,b.main_supcust),e.sup_name";

            // Fragment for slot {0}, the t_pm half of the union.
            StringBuilder sqlJoin = new StringBuilder();
            // Fragment for slot {1}, the t_im half of the union.
            StringBuilder sqlOnJoin = new StringBuilder();
            // Fragment for slot {2}, the middle layer with aliases A, C and D.
            StringBuilder sqlLeftJoin = new StringBuilder();
            // Fragment for slot {3}, the outer query with aliases a and b.
            StringBuilder sqlMasterWhere = new StringBuilder();


            // Every fragment item starts with AND, because the slot is later prefixed with WHERE
            // 1=1.
            sqlJoin.Append(" AND c.trans_no = 'DY'");
            sqlJoin.Append(" AND c.order_status <>'5' ");
            sqlJoin.Append(" AND c.approve_flag = '1'");

            // Both sides are converted to 'yyyy-MM-dd' text, so only the date part counts and
            // sheets whose valid_date is today are still included.
            sqlJoin.Append(" AND CONVERT(VARCHAR(10), c.valid_date, 121) >= CONVERT(VARCHAR(10), GETDATE(), 121)");
            sqlJoin.Append(" AND c.order_status <>'3' ");

            // The t_im half has its own fixed filters and no valid_date test, since that half
            // outputs an empty valid_date.
            sqlOnJoin.Append(" AND c.trans_no = 'AP'");
            sqlOnJoin.Append(" AND c.approve_flag = '1'");
            sqlOnJoin.Append(" AND c.order_status <> '3'");

            // Always appended, so slot {3} is never empty and rows whose summed quantity is zero
            // are always dropped.
            sqlMasterWhere.Append(" AND a.real_qty<>0");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range applies to work_date in both halves with the same @beginDate and
                // @endDate parameters.
                sqlJoin.Append(" AND c.work_date >= @beginDate ");
                sqlOnJoin.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlJoin.Append(" AND  c.work_date <= @endDate ");
                sqlOnJoin.Append(" AND  c.work_date <= @endDate ");
            }
            // Because the t_im half swaps branch columns, filtering t_pm on d_branch_no and t_im
            // on branch_no both restrict what becomes the report's d_branch_no column.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlJoin.Append(" AND c.d_branch_no LIKE @branch_no");
                sqlOnJoin.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                // Mirror of the branch_no case: both halves end up filtering the report's
                // branch_no column.
                sqlJoin.Append(" AND c.branch_no LIKE @d_branch_no");
                sqlOnJoin.Append(" AND c.d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlLeftJoin.Append(" AND C.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlLeftJoin.Append(" AND C.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlLeftJoin.Append(" AND A.item_no LIKE @item_no");
            }
            // Exact match, unlike the other filters, so GetParams adds no % wildcard for
            // branch_clsno.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlLeftJoin.Append(" AND  D.branch_clsno=@branch_clsno ");
            }

            //数据权限  默认品类权限

            string sqlGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the branch number can be embedded as a T-SQL literal,
            // e.g. ab'c becomes ab''c.
            string branchNoLiteral = (currentBranchNo ?? string.Empty).Replace("'", "''");
            DataRightType dataType = DataRightType.ItemClassification;
            string inStr = "";
            bool isPriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant reports whether the operator has a data grant and returns its kind in
            // dataType and a list of values in inStr, which is spliced into the IN lists below.
            bool isCurrentOperGrant = CheckDataGrant(currentOperId, out dataType, out inStr);
            // For operator id "1001" no branch restriction is added.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area login: the first four characters of the row's branch must be among the
                    // branches returned by GetGrantBranch.
                    sqlMasterWhere.Append(@" AND left(a.branch_no,4) IN(" + sqlGrantBranch + ")");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // Login branch '0000': rows whose branch prefix is any four-character
                        // branch with branch_header '0000'.
                        sqlMasterWhere.Append(@" and (left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='0000' and len(branch_no)=4 ))");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Header branch: its subordinate branches, plus itself when its
                            // trade_type is '1'.
                            sqlMasterWhere.Append(@" and left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoLiteral + @"' or ( trade_type='1' and branch_no='" + branchNoLiteral + @"')) ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "2")
                            {
                                // For trade type "2" a row is visible when either the branch or
                                // the counterpart branch starts with the login branch.
                                sqlMasterWhere.Append(@" and (left(a.branch_no,4) = '" + branchNoLiteral + @"'  or left(a.d_branch_no,4) ='" + branchNoLiteral + "'\t) ");
                            }
                            else
                            {
                                sqlMasterWhere.Append(@" and left(a.branch_no,4) = '" + branchNoLiteral + @"' ");
                            }
                        }
                    }
                }
            }

            // When price data authorization is on, rows are limited by brand or item class prefix;
            // if the grant type is neither, nothing is added.
            if (isPriceDataAuthorization)
            {
                if (isCurrentOperGrant)
                {
                    /*1:按品牌；0:按品类*/
                    if (dataType == DataRightType.ItemBrand)
                    {                        

                        // System value brand_one_level_6bit chooses between exact brand matching
                        // ("1") and matching on the brand's first two or first character.
                        string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (value == "1")
                        {
                            sqlMasterWhere.AppendFormat(" AND (b.item_brand IN({0})) ", inStr);
                        }
                        else
                        {
                            sqlMasterWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", inStr);
                        }
                    }
                    else if (dataType == DataRightType.ItemClassification)
                    {
                        // Matches on the first two or first character of item_clsno, e.g. class
                        // '0304' passes when inStr holds '03' or '0'.
                        sqlMasterWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", inStr);
                    }
                }
                else
                {
                    //1=2 中没有权限，品牌和品类  不显示库存数量
                    sqlMasterWhere.Append(" AND 1=2");
                }
            }

            // An empty builder leaves its slot empty; otherwise WHERE 1=1 lets the leading AND be
            // valid. Since string.Format fills the slots, any literal brace added to the SQL text
            // must be doubled.
            string sqlNStr1 = sqlJoin.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlJoin.ToString()) : "";
            string sqlNStr2 = sqlOnJoin.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlOnJoin.ToString()) : "";
            string sqlNStr3 = sqlLeftJoin.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlLeftJoin.ToString()) : "";
            string sqlNStr4 = sqlMasterWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlMasterWhere.ToString()) : "";
            var sqlStr = string.Format(sql, sqlNStr1, sqlNStr2, sqlNStr3, sqlNStr4);
            return sqlStr;
        }

        /// <summary>
        /// Totals expression over the outer query's column names, for the base report's summary
        /// row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(large_qty) AS large_qty,SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt";
        }

        /// <summary>
        /// Rows are listed by branch, then by sheet.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,sheet_no";
        }

        /// <summary>
        /// Builds one parameter for each condition that GetSqlString turned into an @ reference,
        /// using the identical key and non-blank test so every reference is declared.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null conversion result falls back to 1900-01-01, so the lower bound still
                // excludes nothing.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    begindate = beginDate.Value;

                sqlParams.Add(new SqlParameter("@beginDate", begindate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // A null conversion result falls back to year 9999, so the upper bound excludes
                // nothing.
                var enddate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date now or in the future is replaced by the supplied time when one
                    // is given.
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        var tmpEnd = endDate.Value;
                        // An end date carrying a time of day is kept as given; a bare date at
                        // midnight is widened to 23:59:59 of that day so the whole day is
                        // included.
                        if (tmpEnd.TimeOfDay.Ticks > 0)
                        {
                            enddate = endDate.Value;
                        }
                        else
                        {
                            tmpEnd = endDate.Value;
                            tmpEnd = tmpEnd.AddHours(23);
                            tmpEnd = tmpEnd.AddMinutes(59);
                            enddate = tmpEnd.AddSeconds(59);
                        }
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", enddate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the LIKE into a prefix match, e.g. "01" becomes "01%".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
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
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // No wildcard here, matching the = comparison in the SQL.
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }

        /// <summary>
        /// Looks up open branches whose number contains id, limits them by area or organisation
        /// rights and by trade type, and returns them with their applying branch; a blank id
        /// returns null rather than an empty list.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType,
           string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {

            if (string.IsNullOrEmpty(id.Trim())) return null;


            var query = from b in Repository.t_bd_branch_info
                        where b.IsClose != "1"
                                && b.branch_no.Contains(id.Trim())
                       select b;

            // Area login with an area number: branches in that exact branch class, then narrowed
            // by chainStoreType.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))                           
            {
                query = query.Where(b => b.branch_clsno == areaNo.Trim());

                // Numbers of all trade_type '1' branches, loaded into a list so the filters below
                // can test a branch's four-character prefix against it.
                var chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                switch (chainStoreType)
                {
                    // "1": branches headed by '0000' that are not trade type '1' and whose prefix
                    // is not a trade_type '1' branch; "0": branches headed by '0000' or under a
                    // trade_type '1' prefix; any other value adds no filter.
                    case "1":
                        query = query
                            .Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        query = query
                            .Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                #region 不是区域权限，就判断组织权限
                // Non-'0000' login: a trade type "1" login also sees branches it heads and every
                // trade type '0' or '2' branch; other logins see only branches under their own
                // prefix.
                if (branchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        query = query.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() ||
                                        b.branch_header == branchNo.Trim() ||
                                        b.trade_type == "0" ||
                                        b.trade_type == "2");
                    }
                    else
                    {
                        query = query.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                else
                {                    
                    // Login '0000' with an operator other than "1001" gets the same chainStoreType
                    // filter as an area login; operator "1001" is not restricted.
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                query = query
                                    .Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                query = query
                                    .Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
                #endregion
            }

            #region 交易类型
            if (!string.IsNullOrEmpty(tradeType))
            {
                // Pipe-separated lists, e.g. "1|2" keeps only trade types 1 and 2; filterTradeType
                // removes the listed types.
                var tradeTypeList = tradeType.Split('|').ToList();
                query = query.Where(s => tradeTypeList.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var filterTypeList = filterTradeType.Split('|').ToList();
                query = query.Where(s => !filterTypeList.Contains(s.trade_type));
            }

            // Contains is a substring test, so any tradeType text with a 5 drops branches of trade
            // type '8' and '6' and orders by branch number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                query = from b in query
                        join b1 in Repository.t_bd_branch_info on b.branch_no equals b1.branch_no
                        where b1.trade_type != "8" && b1.trade_type != "6"
                        orderby b.branch_no
                        select b;
            }
            #endregion

            var temp3 = from b in query
                        select b;
            var temp4 = from b in Repository.t_bd_branch_info
                        where b.branch_no != "" && b.branch_no != null
                        select b;
            // Left join on apply_branch_no: apply_branch_no and apply_branch_name come back null
            // when no matching branch exists.
            var query3 = from p in temp3
                         join left1 in temp4 on p.apply_branch_no equals left1.branch_no into left1_join
                         from left1 in left1_join.DefaultIfEmpty()
                         select new BranchDTO()
                         {
                             id = p.branch_no,
                             name = p.branch_name,
                             man = p.branch_man,
                             tel = p.branch_tel,
                             apply_branch_no = left1.branch_no,
                             apply_branch_name = left1.branch_name
                         };
            return query3.ToList();
        }

        /// <summary>
        /// Pages through open branches matching a keyword on number or name and a branch class
        /// prefix, with the same rights and trade type rules as QueryBranchById; total returns the
        /// unpaged count.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, 
            string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize,
            out int total, string currentOperId, string chainStoreType = "0")
        {

            total = 1;

            var queryiff = from b in Repository.t_bd_branch_info
                           where b.IsClose != "1"
                           select b;

            //关键字过滤
            if (!string.IsNullOrEmpty(query.Trim())&&!string.IsNullOrWhiteSpace(query.Trim()))
                queryiff = queryiff.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            // clsNo is a prefix match on branch_clsno.
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
                queryiff = queryiff.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {                
                // Area filter compares the leading part of branch_clsno of the same length as
                // areaNo, i.e. a prefix match, unlike the exact match in QueryBranchById.
                queryiff = queryiff.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();


                switch (chainStoreType)
                {
                    case "1":
                        queryiff = queryiff
                            .Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        queryiff = queryiff
                            .Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }

            }
            else
            {
                #region 不是区域权限，就判断组织权限
                // Same organisation rules as QueryBranchById, keyed on loginBranchNo.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        queryiff = queryiff.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                                        e.branch_header == loginBranchNo.Trim() ||
                                        e.trade_type == "0" ||
                                        e.trade_type == "2");
                    }
                    else
                    {
                        queryiff = queryiff.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {                    
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();


                        switch (chainStoreType)
                        {
                            case "1":
                                queryiff = queryiff
                                    .Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                queryiff = queryiff
                                    .Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
                #endregion
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // contrainTradeTypes keeps only the pipe-separated trade types listed.
                var contrainTypeList = contrainTradeTypes.Split('|').ToList();
                queryiff = queryiff.Where(s => contrainTypeList.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var filterTypeList = filterTradeTypes.Split('|').ToList();

                // Rows survive only when their trimmed number matches a branch whose trade type is
                // not in the filter list.
                queryiff = from q1 in queryiff
                           join r in this.Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !filterTypeList.Contains(t.trade_type))
                               on q1.branch_no.Trim() equals r.branch_no.Trim()
                           select q1;
            }

            var temp2 = from e in queryiff
                        select e;

            var temp3 = from b in Repository.t_bd_branch_info
                        where b.branch_no != "" && b.branch_no != null
                        select b;
            var query3 = from p in temp2
                         join left1 in temp3 on p.apply_branch_no equals left1.branch_no into left1_join
                         from left1 in left1_join.DefaultIfEmpty()
                         select new BranchDTO()
                         {
                             id = p.branch_no,
                             name = p.branch_name,
                             man = p.branch_man,
                             tel = p.branch_tel,
                             apply_branch_no = left1.branch_no,
                             apply_branch_name = left1.branch_name
                         };
            // Counted before paging so total reflects all matches; pageIndex is 1-based, e.g. page
            // 3 of size 20 skips 40 and takes 20, and ordering by id applies only when both paging
            // values are given.
            total = query3.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
                query3 = query3.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

            return query3.ToList();
        }

    }
}
