/*
 * Builds a replenishment report that totals item quantities from two kinds of approved sheets,
 * compares them with stock held under the current branch's four-character code, and suggests how
 * much to order. GetSqlString fills a five-placeholder SQL template with WHERE fragments built
 * from the conditions dictionary and the login context. GetParams supplies the named parameters
 * those fragments use, so both methods must test the same keys the same way. GetSumSqlString and
 * GetDefaultSort supply the totals clause and the default sort key to the base report class.
 * QueryBranchById and QueryBranches are separate branch lookups that narrow the branch table by
 * login context and trade-type lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Report service whose row type is RptReplenishTraceSumDTO; the three overrides in the first
    /// region feed the base report class, and the second region holds branch lookups.
    /// </summary>
    public class RptReplenishTraceSumAppService : BaseReportAppService<RptReplenishTraceSumDTO>
    {
        #region implemented method

        /// <summary>
        /// 拼接SQL语句
        /// </summary>
        /// <param name="conditions">查询条件对象</param>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Doubles single quotes because the branch code is pasted straight into SQL string
            // literals below; a null code stays null and concatenates as an empty string, giving
            // the literal ''.
            string branchNoSql = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");

            // Template layers, innermost first: t_pm_sheet rows grouped by
            // branch_no/d_branch_no/item_no are UNION ALLed with t_im_sheet rows whose two branch
            // columns are swapped, so both halves align on the same side. Each group gets real_amt
            // = sum(real_qty * valid_price) and large_qty = real_qty / purchase_spec, or real_qty
            // when the spec is 0 or null. The outer layer adds stock for the current branch prefix
            // and clamps the shortfall at zero, e.g. real_qty 30 and stock 12 give 18, stock 40
            // gives 0. Placeholders: {0} pm sheets, {1} im sheets, {2} item/branch filters, {3}
            // final filters, {4} an extra ON condition.
            string normalSql = @"
select h.item_no ,
        h.item_name ,
        h.unit_no ,
        h.item_size ,
        h.item_subno ,
        h.item_clsname ,
        h.item_clsno,
        h.real_qty,
        h.real_amt,
        h.stock_qty,
        h.stock_large_qty,
        (case when (h.real_qty-h.stock_qty)<0 then 0 else h.real_qty-h.stock_qty end) as suggest_qty,
        (case when (h.large_qty-h.stock_large_qty)<0 then 0 else h.large_qty-h.stock_large_qty end) as suggest_large_qty,
        h.large_qty,
        h.pro_code1,
        h.pro_code2,
        h.pro_code3,
        h.pro_code4,
        h.pro_code5,
        h.pro_code6,
        h.main_supcust,
        h.sup_name
from (
SELECT  a.item_no ,
        b.item_name ,
        b.unit_no ,
        b.item_size ,
        b.item_subno ,
        d.item_clsname ,
        b.item_clsno ,
        SUM(a.real_qty) AS real_qty ,
        SUM(a.real_amt) AS real_amt ,
    isnull((select sum(isnull(stock_qty,0)) from t_im_branch_stock where a.item_no = t_im_branch_stock.item_no AND left(t_im_branch_stock.branch_no,4)='" + branchNoSql + @"'),0) as stock_qty,
    isnull((select ( CASE WHEN ISNULL(b.purchase_spec, 0) = 0 THEN sum(isnull(stock_qty,0))  ELSE sum(isnull(stock_qty,0)) / ISNULL(b.purchase_spec, 0) END ) from t_im_branch_stock where a.item_no = t_im_branch_stock.item_no AND left(t_im_branch_stock.branch_no,4)='" + branchNoSql + @"'),0) as stock_large_qty,
 SUM(a.large_qty) AS large_qty ,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=b.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=b.pro_code2) as pro_code2,
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=b.pro_code3) as pro_code3,
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=b.pro_code4) as pro_code4,
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=b.pro_code5) as pro_code5,
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=b.pro_code6) as pro_code6,
        ISNULL(bb.supcust_no,b.main_supcust) as main_supcust,e.sup_name
FROM    ( SELECT    A.branch_no ,
					A.d_branch_no,
                    D.branch_name ,
                    A.item_no ,
                    SUM(A.real_qty) AS real_qty ,
                    SUM(A.real_amt) AS real_amt,
                            ( CASE WHEN ISNULL(C.purchase_spec, 0) = 0
                           THEN SUM(A.real_qty)
                           ELSE SUM(A.real_qty) / ISNULL(C.purchase_spec, 0)
                      END ) AS large_qty
          FROM      ( SELECT    branch_no ,
								d_branch_no,
                                item_no ,
                                SUM(b.real_qty) AS real_qty ,
                                SUM( b.real_qty * b.valid_price) AS real_amt
                      FROM      t_pm_sheet_detail b
                                INNER JOIN t_pm_sheet_master c ON b.sheet_no = c.sheet_no
                      {0}
                      GROUP BY  branch_no ,
								d_branch_no,
                                item_no
                      UNION ALL
                      SELECT    d_branch_no AS branch_no ,
								branch_no as d_branch_no,
                                item_no ,
                                SUM(b.real_qty) AS real_qty ,
                                SUM( b.real_qty * b.valid_price) AS real_amt
                      FROM      t_im_sheet_detail b
                                INNER JOIN t_im_sheet_master c ON b.sheet_no = c.sheet_no
                      {1}
                      GROUP BY  d_branch_no ,
								branch_no ,
                                item_no
                    ) AS A 
                    LEFT JOIN t_bd_item_info C ON A.item_no = C.item_no
                    LEFT JOIN t_bd_branch_info D ON A.branch_no = D.branch_no
                    {2}
          GROUP BY  A.branch_no ,
					A.d_branch_no,
                    A.item_no ,
                    C.purchase_spec ,
                    D.branch_name
        ) a
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_bd_item_cls d ON b.item_clsno = d.item_clsno
        LEFT JOIN dbo.t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no {4}
        LEFT JOIN t_bd_supcust_info e ON  e.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND e.supcust_flag='S'
        {3}
GROUP BY b.item_clsno ,
        d.item_clsname ,
        a.item_no ,
        b.purchase_spec,
        b.item_name ,
        b.item_subno ,
        b.unit_no ,
        b.item_size,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,ISNULL(bb.supcust_no,b.main_supcust),e.sup_name) h";

            // Builder for placeholder {0}, the WHERE clause on t_pm_sheet_master.
            StringBuilder builder_pi_where = new StringBuilder();
            // Builder for placeholder {1}, the WHERE clause on t_im_sheet_master.
            StringBuilder builder_im_where = new StringBuilder();
            // Builder for placeholder {2}, the filters on item info C, branch info D and the
            // unioned rows A.
            StringBuilder builder_source_where = new StringBuilder();
            // Builder for placeholder {3}, the filters on the grouped rows a and item info b,
            // including the data-right limits.
            StringBuilder builder_where = new StringBuilder();
            // Builder for placeholder {4}; its text is appended to the ON clause of the branch
            // main-supplier join and is not wrapped in WHERE.
            StringBuilder builder_bm_where = new StringBuilder();
            // Fixed filters on pm sheets: trans_no 'DY', approved, status neither '5' nor '3'.
            builder_pi_where.Append(" AND c.trans_no = 'DY'");
            builder_pi_where.Append(" AND c.order_status <>'5' ");
            builder_pi_where.Append(" AND c.approve_flag = '1'");
            // Style 121 formats dates as yyyy-mm-dd, so comparing the first 10 characters keeps
            // sheets whose valid_date falls on today or later and ignores the time of day.
            builder_pi_where.Append(" AND CONVERT(VARCHAR(10), c.valid_date, 121) >= CONVERT(VARCHAR(10), GETDATE(), 121)");
            builder_pi_where.Append(" AND c.order_status <>'3' ");
            // Fixed filters on im sheets: trans_no 'AP', approved, status not '3'.
            builder_im_where.Append(" AND c.trans_no = 'AP'");
            builder_im_where.Append(" AND c.approve_flag = '1'");
            builder_im_where.Append(" AND c.order_status <> '3'");
            // Drops grouped rows whose summed quantity nets to zero. Because of this, the {3}
            // builder is never empty.
            builder_where.Append(" AND a.real_qty<>0");
            // Set by either branch filter; it decides whether the main-supplier join is limited to
            // '0000' further down.
            bool ifExistBranch = false;//是否存在分店过滤查询条件
            // Each optional condition applies only when its key exists and its trimmed value is
            // non-empty; GetParams adds @beginDate under the same test.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range applies to both sheet sets on work_date.
                builder_pi_where.Append(" AND c.work_date >= @beginDate ");
                builder_im_where.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder_pi_where.Append(" AND  c.work_date <= @endDate ");
                builder_im_where.Append(" AND  c.work_date <= @endDate ");
            }
            // The branch_no filter targets d_branch_no on pm sheets but branch_no on im sheets,
            // matching the column swap in the UNION, so it filters the same output column in both
            // halves.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                builder_pi_where.Append(" AND c.d_branch_no LIKE @branch_no");
                builder_im_where.Append(" AND c.branch_no LIKE @branch_no");
                ifExistBranch = true;
            }
            // d_branch_no is swapped the same way, the mirror of the branch_no filter.
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                builder_pi_where.Append(" AND c.branch_no LIKE @d_branch_no");
                builder_im_where.Append(" AND c.d_branch_no LIKE @d_branch_no");
                ifExistBranch = true;
            }
            // The item and branch attribute filters go into the middle layer, where item info is
            // aliased C and branch info D.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                builder_source_where.Append(" AND C.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                builder_source_where.Append(" AND C.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item_no filter is a LIKE against a parameter that GetParams suffixes with %,
                // giving a prefix match.
                builder_source_where.Append(" AND A.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                builder_source_where.Append(" AND  D.branch_clsno=@branch_clsno ");
            }
            // For login branch '0000' with no branch filter, only the '0000' supplier override is
            // joined. This is a LEFT JOIN condition, so rows are kept, and main_supcust falls back
            // to the item's own supplier when no '0000' row exists.
            if (currentBranchNo == "0000" && !ifExistBranch)
            {
                builder_bm_where.Append(" and bb.branch_no='0000' ");
            }
            #region 权限控制
            // Fetched before the operator test but used only in the area-login case below, where
            // it is inserted verbatim into an IN list.
            string branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator '1001' skips every branch and data-right limit below, so it sees all rows
            // left by the earlier filters.
            if (currentOperId != "1001")//非总部门户权限用户登录
            {
                DataRightType dataRightType = default(DataRightType);
                string idstr = default(String);
                bool isPriceTypeDataGrant = UsePriceDataAuthorization();
                // Fills dataRightType and idstr; idstr is later inserted verbatim into IN(...)
                // lists, so it must already be a SQL value list.
                bool isSuccess = CheckDataGrant(currentOperId, out dataRightType, out idstr);
                if (isAreaLogin)
                {
                    // Area login keeps rows whose first four branch characters appear in the
                    // granted list.
                    builder_where.Append(" AND left(a.branch_no,4) IN(" + branch + ")");
                }
                else
                {
                    //登录门店是总部时加条件
                    if (currentBranchNo == "0000")
                    {
                        // For '0000', keeps rows whose branch prefix is a four-character branch
                        // headed by '0000'.
                        builder_where.Append(" and (left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='0000' and len(branch_no)=4 ))");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))//否则若是总部
                        {
                            // A header branch sees branches it heads, plus itself when its own
                            // trade_type is '1'.
                            builder_where.Append(" and left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoSql + "' or ( trade_type='1' and branch_no='" + branchNoSql + "')) ");

                        }
                        else
                        {
                            //当前门店是配送中心，也可通过查询条件查看其门店的明细
                            if (currentBranchTradeType == "2")
                            {
                                // For trade type '2', a row matches when either its branch or its
                                // other-side branch starts with the login code, so both directions
                                // of a transfer show up.
                                builder_where.Append(@" and (left(a.branch_no,4) = '" + branchNoSql + @"'  or left(a.d_branch_no,4) ='" + branchNoSql + "'\t) ");
                            }
                            else
                            {
                                // Any other branch sees only rows on its own branch side.
                                builder_where.Append(" and left(a.branch_no,4) = '" + branchNoSql + "' ");
                            }
                        }
                    }
                }
                // Data-right limits apply only when price-type authorization is enabled.
                if (isPriceTypeDataGrant)
                {
                    if (isSuccess)
                    {
                        if (dataRightType == DataRightType.Brand)
                        {
                            // Settings value '1' means brands are matched exactly. Otherwise the
                            // first two or the first one characters of item_brand are compared
                            // with the granted list, so a grant of "A1" matches brand "A123".
                            var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//品牌是否是单级品牌
                            if (brand_one_level == "1")
                                builder_where.AppendFormat(" AND (b.item_brand IN({0})) ", idstr);
                            else
                                builder_where.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", idstr);
                        }
                        else if (dataRightType == DataRightType.ItemClsType)
                        {
                            // Class rights match on a one- or two-character prefix of item_clsno.
                            builder_where.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", idstr);
                        }
                    }
                    else
                    {
                        // If the data-grant check fails, the always-false predicate returns an
                        // empty report instead of unfiltered data.
                        builder_where.Append(" AND 1=2");
                    }
                }
            }



            #endregion

            // Each fragment starts with " AND", so "WHERE 1=1" keeps the clause valid. Only the
            // {2} builder can be empty, and then it yields no WHERE at all.
            string pi_where = builder_pi_where.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder_pi_where.ToString()) : "";
            string im_where = builder_im_where.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder_im_where.ToString()) : "";
            string source_where = builder_source_where.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder_source_where.ToString()) : "";
            string where = builder_where.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder_where.ToString()) : "";
            // Argument order must match the placeholder numbers; builder_bm_where goes in raw
            // because {4} sits inside an ON clause.
            string sql = string.Format(normalSql, pi_where, im_where, source_where, where, builder_bm_where.ToString());
            return sql;
        }

        /// <summary>
        /// 拼接sum子句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The aliases must match the outer select columns of the report query. The suggest
            // columns are sums of per-item values already clamped at zero, so item shortfalls of
            // -5 and 10 total 10, not 5.
            return @"SUM(large_qty) AS large_qty,SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(stock_large_qty) AS stock_large_qty,SUM(stock_qty) AS stock_qty,SUM(suggest_large_qty) AS suggest_large_qty,SUM(suggest_qty) AS suggest_qty";
        }

        /// <summary>
        /// 返回SQL语句中默认的Order By子句
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Item code is the default sort key when the caller gives none.
            return @"item_no";
        }

        /// <summary>
        /// 构建参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Must add a parameter for each placeholder GetSqlString emitted, under the same key
            // and non-empty test, or the SQL would reference an undeclared variable.
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the range start falls back to 1900-01-01.
                DateTime? init = conditions["beginDate"].ToObject<DateTime?>();
                DateTime value = new DateTime(1900, 1, 1, 0, 0, 0);
                if (init.HasValue)
                    value = init.Value;
                list.Add(new SqlParameter("@beginDate", value));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? init = conditions["endDate"].ToObject<DateTime?>();
                // If the value converts to null, the range end falls back to 9999-01-01.
                DateTime value = new DateTime(9999, 1, 1, 0, 0, 0);
                if (init.HasValue)
                {
                    // An end date at or after the current moment is replaced by the caller's time
                    // argument when one is given.
                    if (DateTime.Compare(init.Value, DateTime.Now) >= 0 && time.HasValue)
                        value = time.Value;
                    else
                    {
                        //结束日期的时分秒处理
                        if (init.Value.TimeOfDay.Ticks > 0)
                        {
                            value = init.Value;
                        }
                        else
                        {
                            value = init.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                list.Add(new SqlParameter("@endDate", value));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE into a prefix match, e.g. "01" becomes "01%".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // No wildcard here because the SQL compares branch_clsno with "=".
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()));
            }
            return list;
        }
        #endregion
        #region
        /// <summary>
        /// 获取门店
        /// </summary>
        public List<BranchDTO> QueryBranchById
            (string id,
             string loginTradeType,
             string tradeType,
             string filterTradeType,
             string clsNo,
             string branchNo,
             bool isArea,
             string areaNo,
             string currentOperId,
             string chainStoreType = "0")
        {
            // Returns null rather than an empty list for a blank id. A null id would fail on Trim,
            // so callers must pass a string.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            // Excludes branches flagged IsClose = "1" and matches the id anywhere in branch_no,
            // not only as a prefix.
            var query = this.Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));//过滤掉关闭的门店

                // Area login needs branch_clsno to equal the area code exactly; QueryBranches uses
                // a prefix match instead.
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//地区登录
                {
                    //地区过滤
                    query = query.Where(b => b.branch_clsno == areaNo.Trim());

                    // The trade_type '1' branch codes are loaded into memory first, so the later
                    // Contains can be translated into a SQL IN list.
                    List<string> chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    // Only "1" and "0" add a filter; any other chainStoreType leaves the
                    // area-filtered query unchanged.
                    switch (chainStoreType)
                    {
                        // Keeps branches headed by '0000' that are neither trade_type '1' nor
                        // under a trade_type '1' code prefix.
                        case "1":
                            query = query.Where(e => e.branch_header == "0000" &&
                                                 e.trade_type != "1" &&
                                                 !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));

                            break;
                        // Keeps branches headed by '0000' or sitting under a trade_type '1' code
                        // prefix.
                        case "0":
                            query = query.Where(e => e.branch_header == "0000" ||
                                   chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));

                            break;
                    }

                }
                else//如果是门店登录
                {
                    // Branch login other than '0000': the branch code's four-character prefix
                    // limits what it sees.
                    if (branchNo.Trim() != "0000")//门店不是总部
                    {
                        //门店登录情况下
                        if (loginTradeType == "1")//门店登录且交易类型为总部的情况下
                        {
                            // Trade type '1' also sees branches it heads and every branch of
                            // trade_type '0' or '2'.
                            query = query.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim()
                                || e.branch_header == branchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                        }
                        else//登录交易类型为其他状态下（配送中心、直营门店、加盟门店，供应商）
                        {
                            // Other trade types see only codes beginning with their own four
                            // characters.
                            query = query.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim());
                        }
                    }
                    else//门店是总部
                    {
                        // For '0000', operator '1001' gets no restriction; other operators get the
                        // same chain-store split as the area case.
                        if (currentOperId != "1001")//是总部开账户情况下不加限制否则报存在循环引用
                        {
                            var chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                            switch (chainStoreType)
                            {
                                case "1"://选择的是连锁总部
                                    query = query.Where(e => e.branch_header == "0000" &&
                                                        e.trade_type != "1" &&
                                                        !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                                case "0"://没有选择连锁总部
                                    query = query.Where(e => e.branch_header == "0000" ||
                                                        chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                            }
                        }
                    }
                }

                // tradeType is a '|' separated whitelist, e.g. "0|2" keeps only those trade types.
                if (!string.IsNullOrEmpty(tradeType))
                {
                    List<string> tradeTypeArr = tradeType.Split('|').ToList();
                    query = query.Where(s => tradeTypeArr.Contains(s.trade_type));
                }
                // filterTradeType is a '|' separated blacklist applied after the whitelist.
                if (!string.IsNullOrEmpty(filterTradeType))
                {
                    List<string> filterTradeTypeArr = filterTradeType.Split('|').ToList();
                    query = query.Where(s => !filterTradeTypeArr.Contains(s.trade_type));
                }
                //处理连锁总部
                if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))//选择中心
                {
                    // Joins each row to the branch table on its own code and drops trade types '8'
                    // and '6'. Note that tradeType.Contains("5") is a substring test, so a list
                    // like "15" also triggers it.
                    var query2 = query.Join(this.Repository.t_bd_branch_info, (b => b.branch_no), (b1 => b1.branch_no), (b, b1) => new { b, b1 })
                        .Where(e => e.b1.trade_type != "8" && e.b1.trade_type != "6")
                        .Select(e => e.b).OrderBy(e => e.branch_no);//不是连锁总部的

                    query = query2;
                }

                //申请人门店过滤
                var applyBranches = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" &&
                    s.branch_no != null);

                // Left join to the applicant branch: GroupJoin plus SelectMany with DefaultIfEmpty
                // keeps branches without a match and leaves their apply fields empty.
                var query1 = query.GroupJoin(applyBranches, t => t.apply_branch_no, b => b.branch_no, (t, left1) => new
                {
                    t,
                    left1
                });

                var datalist = query1.SelectMany(t => t.left1.DefaultIfEmpty(), (t, l1) => new BranchDTO()
                {
                    id = t.t.branch_no,
                    name = (t.t.branch_name),
                    man = (t.t.branch_man),
                    tel = (t.t.branch_tel),
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });
                // The query runs only here; every filter above only composed it.
                return datalist.ToList();
        }

        /// <summary>
        /// 查询门店信息(只用于权限管理里门店模糊查询)
        /// </summary>
        /// <param name="loginBranchNo">当前登录门店</param>
        /// <param name="loginTradeType">当前登录门店交易类型</param>
        /// <param name="isArea">是否区域过滤</param>
        /// <param name="areaNo">区域编号</param>
        /// <param name="clsNo">门店类型编号</param>
        /// <param name="contrainTradeTypes">要过滤的交易类型(多个交易类型以|分隔)</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="total">总记录数</param>
        /// <param name="filterTradeTypes">要显示的交易类型(多个交易类型以|分隔)</param>
        /// <param name="chainStoreType">硬转连类型(1:总部  0:门店)</param>
        /// <returns>门店信息列表</returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo,
            string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId,
            string chainStoreType = "0")
        {
            // The out parameter must be assigned; this placeholder is overwritten by the real
            // count before returning.
            total=1;
            // Like QueryBranchById, closed branches are always excluded, but an empty search text
            // here returns every branch the login context allows.
            var query0 = this.Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
                // The free-text search matches anywhere in the branch code or the branch name.
                if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                {
                    query0 = query0.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
                }
                // The branch class filter is a prefix match on branch_clsno.
                if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
                {
                    query0 = query0.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
                }

                // Comparing a substring as long as the area code is a prefix match, e.g. area "02"
                // matches class "0215".
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//地区登录
                {
                    //地区过滤
                    query0 = query0.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                    // Same in-memory list of trade_type '1' codes as in QueryBranchById, loaded so
                    // Contains can be translated.
                    List<string> chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "1":
                            query0 = query0.Where(e => e.branch_header == "0000" &&
                                                 e.trade_type != "1" &&
                                                 !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));

                            break;
                        case "0":
                            query0 = query0.Where(e => e.branch_header == "0000" ||
                                   chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));

                            break;
                    }

                }
                else//如果是门店登录
                {
                    // Same login rules as QueryBranchById: a non-'0000' branch is limited by its
                    // own code prefix.
                    if (loginBranchNo.Trim() != "0000")//门店不是总部
                    {
                        //门店登录情况下
                        if (loginTradeType == "1")//门店登录且交易类型为总部的情况下
                        {

                            query0 = query0.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                                || e.branch_header == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                        }
                        else//登录交易类型为其他状态下（配送中心、直营门店、加盟门店，供应商）
                        {
                            query0 = query0.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                    else//门店是总部
                    {
                        // Operator '1001' on '0000' is left unrestricted.
                        if (currentOperId != "1001")//是总部开账户情况下不加限制否则报存在循环引用
                        {
                            var chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                            switch (chainStoreType)
                            {
                                case "1"://选择的是连锁总部
                                    query0 = query0.Where(e => e.branch_header == "0000" &&
                                                        e.trade_type != "1" &&
                                                        !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                                case "0"://没有选择连锁总部
                                    query0 = query0.Where(e => e.branch_header == "0000" ||
                                                        chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                            }
                        }
                    }
                }

                //contrainTradeTypes
                if (!string.IsNullOrEmpty(contrainTradeTypes))
                {
                    List<string> contrainTradeTypesArr = contrainTradeTypes.Split('|').ToList();
                    query0 = query0.Where(s => contrainTradeTypesArr.Contains(s.trade_type));
                }
                //filterTradeTypes
                if (!string.IsNullOrEmpty(filterTradeTypes))
                {
                    // The listed trade types are excluded by joining to a branch set that omits
                    // them.
                    List<string> filterTradeTypesArr = filterTradeTypes.Split('|').ToList();
                    //处理连锁总部
                    var filterBranches = this.Repository.t_bd_branch_info.Where(t =>
                        ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) &&
                        !filterTradeTypesArr.Contains(t.trade_type));
                    // The join compares trimmed codes, so codes that differ only by padding still
                    // match.
                    query0 = query0.Join(filterBranches, q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);

                }

                //申请人门店过滤
                var applyBranches = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" &&
                   s.branch_no != null);

                // Left join to the applicant branch, as in QueryBranchById.
                var query1 = query0.GroupJoin(applyBranches, t => t.apply_branch_no, b => b.branch_no, (t, left1) => new
                {
                    t,
                    left1
                });

                var datalist = query1.SelectMany(t => t.left1.DefaultIfEmpty(), (t, l1) => new BranchDTO()
                {
                    id = t.t.branch_no,
                    name = (t.t.branch_name),
                    man = (t.t.branch_man),
                    tel = (t.t.branch_tel),
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });

                // Counts the full filtered set before paging, so total reports all matches, not
                // just the returned page.
                total = datalist.Count();
                // Paging applies only when both values are given; otherwise every match is
                // returned.
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // pageIndex is 1-based: page 3 of size 20 skips 40 rows. Entity Framework
                    // requires the OrderBy before Skip.
                    datalist = datalist.OrderBy(i => i.id).Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
                return datalist.ToList();
        }
        #endregion

    }

}
