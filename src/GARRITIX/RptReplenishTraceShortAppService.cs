/*
 * Builds the SQL for a report of distribution lines whose requested quantity exceeds the received
 * quantity, grouped by shipping branch, receiving branch and item, plus two branch lookup queries.
 * GetSqlString fills a template with two placeholders: the inner WHERE joins the sheet detail,
 * sheet master and item tables and applies the user's filters, and the outer WHERE on the derived
 * table aa applies branch visibility and price data authorization. GetParams supplies the
 * @-parameters that GetSqlString references, under the same key checks, so the two must stay in
 * step. GetSumSqlString and GetDefaultSort name columns of the outer select. QueryBranchById and
 * QueryBranches compose LINQ queries over t_bd_branch_info, narrow them by login context and trade
 * types, and left-join each branch to its apply branch.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配送短缺统计
    /// </summary>
    public class RptReplenishTraceShortAppService : BaseReportAppService<RptReplenishTraceShortDTO>
    {
        /// <summary>
        /// Returns the full report SQL with @-placeholders for user input. Branch visibility and
        /// authorization values are spliced in as literal text, and every name used in the outer
        /// WHERE must be a column of aa.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholder {0} receives the inner WHERE, which carries the join keys because the
            // three tables are listed with commas and no ON clause. {1} receives the optional
            // outer WHERE on aa. stock_qty sums the stock of every branch whose number starts with
            // the trimmed shipping branch number and is longer than four characters: for
            // d_branch_no '0001' it includes '000101' but not '0001' itself.
            string sqlFormat = @"
SELECT  d_branch_no ,
        dbranch_name ,
        branch_no ,
        branch_name ,
        item_no ,
        item_subno ,
        item_name ,
        unit_no ,
        item_clsno ,
        item_brand ,
        clsName ,
        item_size ,
        price ,
        sale_price ,
        main_supcust ,
        purchase_spec ,
        item_sup_flag ,
        item_stock ,
        order_qty ,
        real_qty ,
        num1 ,
        refused_qty ,
        ce_qty ,
        stock_qty ,
        pro_code1,  pro_code2,   pro_code3,   pro_code4,    pro_code5,  pro_code6,
        brandName
FROM    ( ( SELECT  a.d_branch_no ,  --配送分店编号
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = a.d_branch_no
                    ) AS dbranch_name ,---发货仓库名称
                    a.branch_no ,  ---要货分店名称
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = a.branch_no
                    ) AS branch_name ,---收货仓库名称
                    b.item_no ,   --款号
                    c.item_subno ,--自编码
                    c.item_name , --款号名称
                    c.item_clsno ,  --类别
                    dbo.fn_get_brand_name(c.item_brand) AS brandName ,
                    c.item_brand ,
                    c.unit_no ,
                    ( SELECT    item_clsname
                      FROM      t_bd_item_cls
                      WHERE     t_bd_item_cls.item_clsno = c.item_clsno
                    ) AS clsName ,---类别名称
                    c.item_size ,   ---规格
                    c.price ,  ---进价
                    c.sale_price ,  --零售价
                    ( SELECT    sup_name
                      FROM      t_bd_supcust_info
                      WHERE     t_bd_supcust_info.supcust_no = c.main_supcust
                                AND supcust_flag = 'S'
                    ) AS main_supcust ,---主供应商
                    c.purchase_spec ,----箱数转换
                    ( CASE c.item_sup_flag
                        WHEN 'A' THEN '购销'
                        WHEN 'B' THEN '代销'
                        WHEN 'C' THEN '联营'
                        WHEN 'D' THEN '租赁'
                        WHEN 'E' THEN '自产'
                        WHEN 'F' THEN '扣率代销'
                        ELSE ''
                      END ) AS item_sup_flag ,---经营方式
                    ( CASE c.item_stock
                        WHEN '1' THEN '是'
                        WHEN '0' THEN '否'
                        ELSE '否'
                      END ) AS item_stock ,---维护库存
                    SUM(b.order_qty) AS order_qty ,  ---发货数量
                    SUM(b.real_qty) AS real_qty , ---要货数量
                    SUM(ISNULL(b.come_num, 0)) AS num1 ,  ---收货数量
                    SUM(b.order_qty) - SUM(ISNULL(b.come_num, 0)) AS refused_qty ,--未收货数量
                    ( SUM(b.real_qty) - SUM(ISNULL(b.come_num, 0)) ) AS ce_qty ,---差额数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = b.item_no
                                                AND t_im_branch_stock.branch_no LIKE RTRIM(a.d_branch_no)
                                                + '%'
                                                AND LEN(t_im_branch_stock.branch_no) > 4
                                       ), 0),   ---配送库存
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=c.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=c.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=c.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=c.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=c.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=c.pro_code6) as pro_code6
            FROM    t_pm_sheet_detail b ,
                    t_pm_sheet_master a ,
                    t_bd_item_info c
            {0}
            GROUP BY a.d_branch_no ,
                    a.branch_no ,
                    b.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_brandname ,
                    c.item_brand ,
                    c.item_size ,
                    c.unit_no ,
                    c.price ,
                    c.sale_price ,
                    c.main_supcust ,
                    c.purchase_spec ,
                    c.item_sup_flag ,
                    c.item_stock,
                    c.pro_code1,   --属性1
                    c.pro_code2,   --属性2
                    c.pro_code3,   --属性3
                    c.pro_code4,   --属性4
                    c.pro_code5,   --属性5
                    c.pro_code6
          ) ) aa
{1}";
            // condition2 becomes the inner WHERE and always receives the fixed clauses below, so
            // it is never empty. condition3 becomes the outer WHERE on aa and may stay empty.
            StringBuilder condition2 = new StringBuilder();
            StringBuilder condition3 = new StringBuilder();
            // These two clauses are the join keys for the comma-separated FROM list. Dropping
            // either one turns the inner query into a cross product that inflates every SUM.
            condition2.Append(" AND b.sheet_no = a.sheet_no");
            condition2.Append(" AND b.item_no = c.item_no");
            // Only master rows with trans_no 'DY', approve_flag '1' and an order_status other than
            // '5' or '3' are counted. ISNULL keeps rows whose status is null, which a plain <>
            // would drop.
            condition2.Append(" AND a.trans_no = 'DY'");
            condition2.Append(" AND ISNULL(a.order_status, '') <> '5'");
            condition2.Append(" AND a.approve_flag = '1'");
            // Keeps only shortage lines. Under SQL null rules, a line whose come_num is null fails
            // this comparison and is left out.
            condition2.Append(" AND b.real_qty>b.come_num");
            condition2.Append(" AND ISNULL(a.order_status, '') <> '3'");
            // Each optional filter is added only when its key is present and its trimmed text is
            // non-empty. GetParams applies the identical test, so a placeholder and its parameter
            // always appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND a.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The LIKE filters depend on GetParams appending '%', which makes each of them a
                // prefix match on the code.
                condition2.Append(" AND a.d_branch_no LIKE @branch_no_from");
            }
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND a.branch_no LIKE @branch_no_to");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condition2.Append(" AND c.item_brand LIKE @item_brand");
            }

            // The returned text is inserted as-is inside IN(...), so it must already be a
            // comma-separated list of SQL literals.
            string grantedBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//当前操作员授权门店范围
            // For operator '1001' nothing is added here. If authorization below also adds nothing,
            // the outer WHERE is omitted entirely.
            if (currentOperId != "1001")//管理员不限制权限
            {
                if (isAreaLogin)//属于区域
                {
                    // Visibility compares the first four characters of aa.branch_no, the receiving
                    // branch, so a sub-branch such as '000101' is matched by '0001'.
                    condition3.Append(" AND left(aa.branch_no,4) IN(" + grantedBranchs + ")");
                }
                else
                {
                    if (currentBranchNo == "0000")//总部不传门店编码
                    {
                        // Drops rows whose receiving-branch prefix is a branch whose branch_header
                        // is something other than '0000'. A branch with a null header never enters
                        // the subquery, because != yields unknown for null.
                        condition3.Append("  and (left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000'))  ");
                    }
                    else
                    {
                        // The login branch number is written into the SQL as a quoted literal, so
                        // single quotes are doubled first. A null branch number becomes the empty
                        // string.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        if (IsBranchHeader(currentBranchNo))//汇总门店
                        {
                            // When IsBranchHeader is true, visibility covers every branch whose
                            // branch_header is the login branch, plus the login branch itself if
                            // its trade_type is '1'.
                            condition3.Append(" and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else//单店
                        {
                            // Otherwise, only rows received by the login branch or its
                            // sub-branches (those with the same four-character prefix) are shown.
                            condition3.Append(" and left(aa.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }

            DataRightType rightType;
            string rightValueStr;
            // Price data authorization adds a second outer filter. If it is off, nothing is added.
            // If it is on and CheckDataGrant fails, the report comes back empty. If it is on and
            // granted, rightType selects a brand or class filter; any other right type adds none.
            var isControlPrice = UsePriceDataAuthorization();
            bool isChecked = CheckDataGrant(currentOperId, out rightType, out rightValueStr);

            string brand_One_Level_6Bit = string.Empty;

            if (isControlPrice)
            {
                //价格数据授权
                if (isChecked)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // This value is read only for brand rights. A value of '1' selects exact
                        // brand matching; any other value, including the default "0", selects
                        // prefix matching.
                        brand_One_Level_6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_One_Level_6Bit == "1")
                        {
                            // rightValueStr is inserted verbatim into IN(...), and the format uses
                            // it twice, so it must already be a list of quoted SQL literals.
                            condition3.AppendFormat(" AND (aa.item_brand IN({0})) ", rightValueStr);
                        }
                        else
                        {
                            // A brand matches when its first two characters or its first character
                            // is in the granted list. For example, a granted 'A1' covers brand
                            // 'A105', and a granted 'A' covers every brand starting with 'A'.
                            condition3.AppendFormat(" AND (left(aa.item_brand,2) IN({0}) OR  left(aa.item_brand,1) IN({0})) ", rightValueStr);
                        }
                    }
                    else if (rightType == DataRightType.Cls)
                    {
                        // The same one-or-two-character prefix rule applies to the item class: a
                        // granted '12' covers class '1203'.
                        condition3.AppendFormat(" AND (left(aa.item_clsno,2) IN({0}) OR left(aa.item_clsno,1) IN({0})) ", rightValueStr);
                    }
                }
                else
                {
                    // Authorization is on but no grant was found. The always-false predicate keeps
                    // the SQL valid while returning no rows.
                    condition3.Append(" AND 1=2");
                }
            }

            // Both parts start with 'WHERE 1=1' so that every appended clause can begin with AND.
            // An empty condition3 produces no outer WHERE at all.
            string condition2Str = condition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition2.ToString()) : "";
            string condition3Str = condition3.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition3.ToString()) : "";

            // string.Format treats braces as placeholders, so any literal brace added to the
            // template or to these strings would need doubling.
            string sql = string.Format(sqlFormat, condition2Str, condition3Str);
            return sql;
        }
        /// <summary>
        /// The aggregate list works over the outer query's aliases. Each name here must match an
        /// alias in GetSqlString's outer select.
        /// </summary>
        protected override string GetSumSqlString()
        {
            var result = @"SUM(real_qty) AS real_qty,SUM(order_qty) AS order_qty,SUM(num1) AS num1,SUM(ce_qty) AS ce_qty,SUM(refused_qty) AS refused_qty,SUM(stock_qty) AS stock_qty";
            return result;
        }
        protected override string GetDefaultSort()
        {
            // Names branch_no, the receiving-branch column of the outer select, as the default
            // ordering.
            var result = @"branch_no";
            return result;
        }
        /// <summary>
        /// Builds the parameters for the placeholders GetSqlString added, using the identical
        /// presence-and-non-empty test. A filter added in one method and not the other would leave
        /// a placeholder without a value or a parameter without a placeholder.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            DateTime? beginDate, endDate;

            #region 开始时间与结束时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A null converted begin date falls back to this fixed early default, so the >=
                // comparison keeps every row.
                var t = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    t = beginDate.Value;
                result.Add(new SqlParameter("@beginDate", t));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                endDate = conditions["endDate"].ToObject<DateTime?>();
                // A null converted end date keeps this far-future default, which leaves the range
                // effectively unbounded above.
                var t = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, when a time is passed in, is replaced by that
                    // time, so the range stops at that moment. An earlier end date is widened to
                    // 23:59:59 of that day so the whole day is included: an end date of yesterday
                    // at midnight becomes yesterday 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        t = time.Value;
                    }
                    else
                    {
                        t = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", t));
            }
            #endregion

            #region 门店范围
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes the LIKE a prefix match: branch_no_from '01' matches
                // shipping branches '0101' and '0199'.
                result.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same prefix rule applies to item, class and brand codes: item_no '123'
                // becomes '123%' and matches '12345'. A '%' or '_' typed by the user also acts as
                // a wildcard.
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return result;
        }
        /// <summary>
        /// Finds open branches whose number contains id, narrows them by login context and trade
        /// types, and pairs each with its apply branch. Returns null, not an empty list, when id is
        /// empty after trimming.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            if (string.IsNullOrEmpty(id.Trim())) return null;

            // Contains gives a substring match, so id '01' finds both '0101' and '1001'. Rows with
            // IsClose '1' are dropped.
            var branches = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));

            // For area logins, these rules replace the branch-number rules below. The area must
            // equal branch_clsno exactly here, whereas QueryBranches matches it as a prefix.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                #region 区域

                branches = branches.Where(b => b.branch_clsno == areaNo.Trim());
                // The numbers of every branch with trade_type '1' are loaded into a list first.
                // The filters below compare each branch's first four characters against that list.
                var chainStoreBranches = (from e in this.Repository.t_bd_branch_info
                                          where e.trade_type == "1"
                                          select e.branch_no).ToList();

                // chainStoreType '1' keeps branches with branch_header '0000' that are not
                // trade_type '1' and whose prefix is not a trade_type '1' branch. '0' keeps
                // branches with header '0000' plus those whose prefix is a trade_type '1' branch.
                // Any other value adds no filter.
                if (chainStoreType == "1")
                {
                    //总部
                    branches = (from e in branches
                                where (e.branch_header == "0000" && e.trade_type != "1")
                                      && (!chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))
                                select e);
                }
                else if (chainStoreType == "0")
                {
                    //门店
                    branches = (from e in branches
                                where (e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))))
                                select e);
                }

                #endregion 区域
            }
            else
            {
                // A login other than '0000' sees its own branch and sub-branches by four-character
                // prefix. With loginTradeType '1', it also sees the branches it heads and every
                // branch of trade_type '0' or '2'.
                if (branchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim() || e.branch_header == branchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                else
                {
                    //总部时加入权限默认值判断
                    if (currentOperId != "1001")//超级管理员不限制帐套
                    {
                        #region 门店授权

                        var chainStoreBranches = (from e in this.Repository.t_bd_branch_info
                                                  where e.trade_type == "1"
                                                  select e.branch_no).ToList();
                        if (chainStoreType == "1")
                        {
                            //查询总部
                            branches = (from e in branches
                                        where (e.branch_header == "0000" && e.trade_type != "1")
                                              && (!chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))
                                        select e);
                        }
                        else if (chainStoreType == "0")
                        {
                            //查询门店
                            branches = (from e in branches
                                        where (e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))))
                                        select e);
                        }

                        #endregion 门店授权
                    }
                }
            }
            // tradeType is a '|'-separated include list: '1|2' keeps branches of trade type 1 or
            // 2. filterTradeType below is the matching exclude list, and both can apply together.
            if (!string.IsNullOrEmpty(tradeType))
            {
                var arr = tradeType.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                branches = branches.Where(s => !arr.Contains(s.trade_type));
            }
            // Any tradeType containing the character '5' triggers a self-join on branch_no. The
            // join drops trade types '8' and '6' and orders the result by branch number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                branches = branches.Join(
                    this.Repository.t_bd_branch_info, 
                    b => b.branch_no, 
                    b1 => b1.branch_no, 
                    (b, b1) => new { b, b1 }
                ).Where(e => e.b1.trade_type != "8" && e.b1.trade_type != "6")
                .OrderBy(d => d.b.branch_no).Select(c => c.b);
            }

            // This is a left join on apply_branch_no, so branches without a matching apply branch
            // are still returned. The joined side skips rows with a blank or null branch number.
            var result = from q in branches
                         join e in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on q.apply_branch_no equals e.branch_no into left
                         from l1 in left.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             id = q.branch_no,
                             name = q.branch_name,
                             man = q.branch_man,
                             tel = q.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };

            // The branch query runs here; the earlier steps only composed it, apart from the
            // chain-store list.
            return result.ToList();
        }
        /// <summary>
        /// Lists open branches with a text search on number or name, an optional class prefix, the
        /// same login-context rules as QueryBranchById, include and exclude trade-type lists, and
        /// optional paging. total receives the count before paging.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            total = 1;
            var branches = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");

            // The query text matches anywhere in the branch number or the branch name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branches = branches.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branches = branches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                #region 区域
                // Here the area matches a prefix of branch_clsno: area '01' keeps classes '0101'
                // and '0102'.
                branches = branches.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                var chainStoreBranches = (from e in this.Repository.t_bd_branch_info
                                          where e.trade_type == "1"
                                          select e.branch_no).ToList();

                if (chainStoreType == "1")
                {
                    //查询总部
                    branches = (from e in branches
                                where (e.branch_header == "0000" && e.trade_type != "1")
                                      && (!chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))
                                select e);
                }
                else if (chainStoreType == "0")
                {
                    //查询门店
                    branches = (from e in branches
                                where (e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))))
                                select e);
                }

                #endregion 区域
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim() || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    //总部时要判断权限默认值
                    if (currentOperId != "1001")//超级管理员不限制帐套
                    {
                        #region 门店授权
                        var chainStoreBranches = (from e in this.Repository.t_bd_branch_info
                                                  where e.trade_type == "1"
                                                  select e.branch_no).ToList();

                        if (chainStoreType == "1")
                        {
                            //查询总部
                            branches = (from e in branches
                                        where (e.branch_header == "0000" && e.trade_type != "1")
                                              && (!chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))
                                        select e);
                        }
                        else if (chainStoreType == "0")
                        {
                            //查询门店
                            branches = (from e in branches
                                        where (e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))))
                                        select e);
                        }

                        #endregion 门店授权
                    }
                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }
            // The exclusion works through a join. result0 holds branches whose trade_type is not
            // in the list, and only branches whose trimmed number appears in result0 are kept.
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                var result0 = Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type));
                branches = from q1 in branches
                           join r in result0 on q1.branch_no.Trim() equals r.branch_no.Trim()
                           select q1;
            }

            var result = from q in branches
                         join e in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on q.apply_branch_no equals e.branch_no into left
                         from l1 in left.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             id = q.branch_no,
                             name = q.branch_name,
                             man = q.branch_man,
                             tel = q.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };

            // total counts every match before paging, so the caller gets the full size even when
            // only one page is returned.
            total = result.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Paging is 1-based and ordered by id: pageIndex 3 with pageSize 20 skips 40 rows
                // and returns rows 41 to 60. Unless both values are given, the whole list is
                // returned with no ordering applied.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return result.ToList();
        }
    }
}
