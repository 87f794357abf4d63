/*
 * Builds the SQL text, parameters and totals columns for a report that traces branch replenishment
 * sheets. The SQL is a UNION of two sheet sources: t_pm sheets with trans_no 'DY', and t_im sheets
 * with trans_no 'AP' whose sending and requesting branch columns are swapped. The union is wrapped
 * as the derived table aa and filtered by the operator's branch grants and price data rights.
 * GetSqlString and GetParams test each condition key the same way, so every @-placeholder written
 * into the SQL has a matching SqlParameter. QueryBranchById and QueryBranches query open branches
 * through the repository with the same area, head-office and chain-store scoping, and project them
 * to BranchDTO with the applying branch left-joined.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 门店要货追踪表
    /// </summary>
    [BaseAdditional("RptReplenishTrace", "RptReplenishTrace")]
    public class RptReplenishTraceAppService : BaseReportAppService<RptReplenishTraceDTO>
    {
        /// <summary>
        /// Returns true unconditionally to the base report class.
        /// </summary>
        public override bool IsItemAdditionalProps => true;

        /// <summary>
        /// Fills the three placeholders of the template: {0} with the WHERE clause of the t_pm
        /// half, {1} with that of the t_im half, and {2} with the outer filter on aa. User
        /// conditions enter only as @-named placeholders whose values come from GetParams. Grant
        /// and data-right lists are spliced in as text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both halves produce the same column list so UNION can merge them, and UNION drops
            // rows identical in every column. The AP half aliases c.branch_no as d_branch_no, so
            // d_branch_no is always the sending side. Received quantity comes from come_num in the
            // first half and num1 in the second. real_rat is 0 when real_qty is 0 or null, else
            // received divided by requested, e.g. 3 of 4 received. The supplier is the
            // branch-specific one from t_bd_branch_mainsup when present, else the item's
            // main_supcust. The inner join drops rows whose resolved supplier is not in
            // t_bd_supcust_info with flag 'S'. Because string.Format fills the template, any
            // literal brace must be doubled.
            string sql = @"
SELECT  d_branch_no ,
        dbranch_name ,
        branch_no ,
        branch_name ,
		supcust_no,
        item_brand ,
        work_date ,
        sheet_no ,
        order_status ,
        in_flag,
        item_no ,
        ISNULL(order_qty,0) as order_qty ,
        ISNULL(real_qty,0) as real_qty ,
        num1 ,
        ce_qty ,
        real_rat ,
        item_subno ,
        item_name ,
        item_clsno ,
        clsName ,
        item_size ,
        price ,
        sale_price ,
        main_supcust ,
        purchase_spec ,
        item_sup_flag ,
        item_stock ,
        stock_qty,
        pro_code1, pro_code2,   pro_code3,   pro_code4,  pro_code5,  pro_code6,
		pro_code7,  pro_code8,  pro_code9,
		trans_no
FROM    ( SELECT    c.d_branch_no ,  ---发货机构
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = c.d_branch_no
                    ) AS dbranch_name ,---发货仓库名称
                    c.branch_no ,  ---要货机构
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = c.branch_no
                    ) AS branch_name ,---收货仓库名称
                    c.work_date , --审核日期
                    c.sheet_no ,   ---单号
                    ( CASE c.order_status
                        WHEN '0' THEN '待处理'
                        WHEN '1' THEN '部分发货'
                        WHEN '2' THEN '全部发货'
                        WHEN '3' THEN '终止'
                        ELSE ''
                      END ) AS order_status ,---发货状态
                    ( CASE ISNULL(c.in_flag,'0')
                        WHEN '0' THEN '未收货'
                        WHEN '3' THEN '部分收货'
                        WHEN '4' THEN '全部收货'
                        ELSE ''
                      END ) AS in_flag ,---收货状态
                    b.item_no ,  --款号
                    b.order_qty AS order_qty ,  ---发货数量
                    b.real_qty AS real_qty , ---要货数量
                    ISNULL(b.come_num, 0) AS num1 ,  ---收货数量
                    ( b.real_qty - ISNULL(b.come_num, 0) ) AS ce_qty ,---差额数量
                    ( CASE ISNULL(b.real_qty, 0)
                        WHEN 0 THEN 0
                        ELSE ( ISNULL(b.come_num, 0) / b.real_qty )
                      END ) AS real_rat ,
                    a.item_subno ,   --自编码
                    a.item_name ,--款号名称
                    a.item_clsno ,   --类别
                    (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=a.item_brand) as item_brand,--品牌名称
                    --a.item_brand ,   --类别
                    ( SELECT    item_clsname
                      FROM      t_bd_item_cls
                      WHERE     t_bd_item_cls.item_clsno = a.item_clsno
                    ) AS clsName ,---类别名称
                    a.item_size , ---
                    a.price , ---进货价
                    a.sale_price ,--零售价
        -- a.main_supcust, ---主供应商
                    ( dbo.fn_get_sup_name(ISNULL(bb.supcust_no,a.main_supcust), 'S')
                    ) AS main_supcust ,---主供应商
                    ISNULL(bb.supcust_no,a.main_supcust) as supcust_no,--供应商编号
                    a.purchase_spec ,
                    ( CASE a.item_sup_flag
                        WHEN 'A' THEN '购销'
                        WHEN 'B' THEN '代销'
                        WHEN 'C' THEN '联营'
                        WHEN 'D' THEN '租赁'
                        WHEN 'E' THEN '自产'
                        WHEN 'F' THEN '扣率代销'
                        ELSE ''
                      END ) AS item_sup_flag ,---经营方式
                    ( CASE a.item_stock
                        WHEN '1' THEN '是'
                        WHEN '0' THEN '否'
                        ELSE '否'
                      END ) AS item_stock ,---维护库存
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  item_no = b.item_no
                                                AND branch_no LIKE RTRIM(c.d_branch_no)
                                                + '%'
                                                AND LEN(branch_no) > 4
                                       ), 0), ---配送库存
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=a.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=a.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=a.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=a.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=a.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=a.pro_code6) as pro_code6,
				pro_code7 = a.pro_code7,
				pro_code8 = a.pro_code8,
				pro_code9 = a.pro_code9,
                c.trans_no
          FROM      t_pm_sheet_detail b
                    INNER join t_pm_sheet_master c ON b.sheet_no = c.sheet_no
                    INNER JOIN t_bd_item_info a ON b.item_no = a.item_no
					LEFT JOIN dbo.t_bd_branch_mainsup bb ON bb.branch_no = c.branch_no AND bb.item_no=b.item_no
		            INNER JOIN dbo.t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,a.main_supcust) AND cc.supcust_flag='S'
          {0}
          UNION
          SELECT    c.branch_no AS d_branch_no ,  ---发货机构
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = c.branch_no
                    ) AS dbranch_name ,---发货仓库名称
                    c.d_branch_no AS branch_no ,  ---要货机构
                    ( SELECT    branch_name
                      FROM      t_bd_branch_info
                      WHERE     t_bd_branch_info.branch_no = c.d_branch_no
                    ) AS branch_name ,---收货仓库名称
                    c.work_date , --审核日期
                    c.sheet_no ,   ---单号
                    ( CASE c.order_status
                        WHEN '0' THEN '待处理'
                        WHEN '1' THEN '部分发货'
                        WHEN '2' THEN '全部发货'
                        WHEN '3' THEN '终止'
                        ELSE ''
                      END ) AS order_status ,---发货状态
                    ( CASE ISNULL(c.in_flag,'0')
                        WHEN '0' THEN '未收货'
                        WHEN '3' THEN '部分收货'
                        WHEN '4' THEN '全部收货'
                        ELSE ''
                      END ) AS in_flag ,---收货状态
                    b.item_no ,  --款号
                    b.order_qty AS order_qty ,  ---发货数量
                    b.real_qty AS real_qty , ---要货数量
                    ISNULL(b.num1, 0) AS num1 ,  ---收货数量
                    ( b.real_qty - ISNULL(b.num1, 0) ) AS ce_qty ,---差额数量
                    ( CASE ISNULL(b.real_qty, 0)
                        WHEN 0 THEN 0
                        ELSE ( ISNULL(b.num1, 0) / b.real_qty )
                      END ) AS real_rat ,
                    a.item_subno ,   --自编码
                    a.item_name ,--款号名称
                    a.item_clsno ,   --类别
                    (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=a.item_brand) as item_brand,--品牌名称
                    --a.item_brand ,   --类别
                    ( SELECT    item_clsname
                      FROM      t_bd_item_cls
                      WHERE     t_bd_item_cls.item_clsno = a.item_clsno
                    ) AS clsName ,---类别名称
                    a.item_size , ---
                    a.price , ---进货价
                    a.sale_price ,--零售价
                -- a.main_supcust, ---主供应商
                    ( dbo.fn_get_sup_name(ISNULL(bb.supcust_no,a.main_supcust), 'S')
                    ) AS main_supcust ,---主供应商
                    ISNULL(bb.supcust_no,a.main_supcust) as supcust_no,--供应商编号
                    a.purchase_spec ,
                    ( CASE a.item_sup_flag
                        WHEN 'A' THEN '购销'
                        WHEN 'B' THEN '代销'
                        WHEN 'C' THEN '联营'
                        WHEN 'D' THEN '租赁'
                        WHEN 'E' THEN '自产'
                        WHEN 'F' THEN '扣率代销'
                        ELSE ''
                      END ) AS item_sup_flag ,---经营方式
                    ( CASE a.item_stock
                        WHEN '1' THEN '是'
                        WHEN '0' THEN '否'
                        ELSE '否'
                      END ) AS item_stock ,---维护库存
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  item_no = b.item_no
                                                AND branch_no LIKE RTRIM(c.branch_no)
                                                + '%'
                                                AND LEN(branch_no) > 4
                                       ), 0),  ---配送库存
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=a.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=a.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=a.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=a.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=a.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=a.pro_code6) as pro_code6,
				pro_code7 = a.pro_code7,
				pro_code8 = a.pro_code8,
				pro_code9 = a.pro_code9,
                c.trans_no
          FROM      t_im_sheet_detail b
                    INNER JOIN t_im_sheet_master c ON b.sheet_no=c.sheet_no
                    INNER JOIN t_bd_item_info a ON b.item_no=a.item_no
					LEFT JOIN dbo.t_bd_branch_mainsup bb ON bb.branch_no = c.d_branch_no AND bb.item_no=b.item_no
		            INNER JOIN dbo.t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,a.main_supcust) AND cc.supcust_flag='S'
          {1}
        ) aa
{2}";
            // The first two builders hold filters for each UNION half and use the inner aliases a,
            // b, c and cc. The third filters the outer derived table aa by its output column names
            // only.
            StringBuilder wareHosSBWhereSql = new StringBuilder();
            StringBuilder branchWhereSql = new StringBuilder();
            StringBuilder whereSql = new StringBuilder();

            // The fixed filters keep approved DY sheets and drop order_status '5'; ISNULL turns a
            // null status into '' so it passes. Because these lines always run, neither inner
            // builder is ever empty.
            wareHosSBWhereSql.Append(" AND c.trans_no = 'DY'");
            wareHosSBWhereSql.Append(" AND ISNULL(c.order_status, '') <> '5'");
            wareHosSBWhereSql.Append(" AND c.approve_flag = '1'");

            branchWhereSql.Append(" AND c.trans_no = 'AP'");
            branchWhereSql.Append(" AND ISNULL(c.order_status, '') <> '5'");
            branchWhereSql.Append(" AND c.approve_flag = '1'");

            // A condition applies only when its key exists and its trimmed value is non-empty.
            // GetParams repeats this exact test before adding @beginDate, so changing one test
            // without the other leaves the SQL naming a parameter that is never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND c.work_date >= @beginDate ");
                branchWhereSql.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND c.work_date <= @endDate ");
                branchWhereSql.Append(" AND c.work_date <= @endDate ");
            }
            // branch_no_from filters the sending side. That is c.d_branch_no in the DY half and
            // c.branch_no in the AP half, which both surface as aa.d_branch_no. GetParams appends
            // '%', making this a prefix match.
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND c.d_branch_no LIKE @branch_no_from");
                branchWhereSql.Append(" AND c.branch_no LIKE @branch_no_from");
            }
            // branch_no_to filters the requesting side, again with the column swapped between
            // halves so it matches aa.branch_no in both.
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND c.branch_no LIKE @branch_no_to");
                branchWhereSql.Append(" AND c.d_branch_no LIKE @branch_no_to");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND b.item_no LIKE @item_no");
                branchWhereSql.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND a.item_clsno LIKE @item_clsno");
                branchWhereSql.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND c.sheet_no LIKE @sheet_no");
                branchWhereSql.Append(" AND c.sheet_no LIKE @sheet_no");
            }
            // Supplier and brand use equality, not LIKE, and GetParams adds no '%' for them. The
            // supplier is matched on cc, which holds the resolved branch-specific or main
            // supplier.
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND cc.supcust_no = @main_supcust");
                branchWhereSql.Append(" AND cc.supcust_no = @main_supcust");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                wareHosSBWhereSql.Append(" AND a.item_brand = @item_brand");
                branchWhereSql.Append(" AND a.item_brand = @item_brand");
            }

            // The grant list is inserted verbatim into IN(...) below, so it must already be a SQL
            // list fragment. It is fetched even when the operator check skips its use.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 receives no branch scoping here. Price data rights below still apply
            // to it.
            if (currentOperId != "1001")
            {
                // For area logins, DY rows are kept when the first four characters of their
                // requesting branch are granted. AP rows are kept when the first four characters
                // of their sending branch are granted.
                if (isAreaLogin)
                {
                    //门店需要显示以登录人所属片区查询所属片区下的门店数据
                    //仓库则是以仓库的所属首营机构进行过滤
                    whereSql.Append($" AND ((trans_no='DY' and left(aa.branch_no,4) IN({grantBranch})) or (trans_no='AP' and left(aa.d_branch_no,4) in ({grantBranch})))");
                }
                else
                {
                    // Head-office login 0000 drops rows whose four-character branch prefix belongs
                    // to a branch headed by some other branch.
                    if (currentBranchNo == "0000")
                    {
                        whereSql.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                    }
                    else
                    {
                        // Doubling single quotes lets the branch number be placed inside the
                        // quoted SQL literals below; a null branch number becomes an empty string.
                        var safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");

                        // A header branch sees rows whose prefix is any branch it heads, plus
                        // itself when its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSql.Append($" and ((trans_no='DY' and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='{safeBranchNo}' or ( trade_type='1' and branch_no='{safeBranchNo}'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='{safeBranchNo}' or ( trade_type='1' and branch_no='{safeBranchNo}'))) )");
                        }
                        else
                        {
                            // Other branches match only their own prefix. For example, login 0102
                            // keeps a DY row for requesting branch 010201, because its first four
                            // characters are 0102.
                            whereSql.Append($" and ((trans_no='DY' and left(aa.branch_no,4) = '{safeBranchNo}') or (trans_no='AP' and left(aa.d_branch_no,4) = '{safeBranchNo}')) ");
                        }
                    }
                }
            }
            // CheckDataGrant runs on every call, but its result matters only when price data
            // authorization is enabled.
            var isPriceDataAuth = UsePriceDataAuthorization();
            DataRightType rightType = default(DataRightType);
            string _dataRights = null;
            var checkDataResult = CheckDataGrant(currentOperId, out rightType, out _dataRights);
            if (isPriceDataAuth)
            {
                if (checkDataResult)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // When the system value brand_one_level_6bit is "1", rights are compared
                        // with the whole brand value. Otherwise a row matches when its first one
                        // or two characters appear in the rights list.
                        var length = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (length == "1")
                        {
                            whereSql.Append($" AND (aa.item_brand IN({_dataRights})) ");
                        }
                        else
                        {
                            whereSql.Append($" AND (left(aa.item_brand,2) IN({_dataRights}) OR  left(aa.item_brand,1) IN({_dataRights})) ");
                        }
                    }
                    else if (rightType == DataRightType.Cls)
                    {
                        // Class rights match on a one- or two-character prefix, so a right of 01
                        // admits class 0105.
                        whereSql.Append($" AND (left(aa.item_clsno,2) IN({_dataRights}) OR left(aa.item_clsno,1) IN({_dataRights})) ");
                    }
                }
                else
                {
                    // With authorization enabled but no grant found, 1=2 makes the report return
                    // no rows.
                    whereSql.Append($" AND 1=2");
                }
            }

            // WHERE 1=1 lets every fragment start with AND. The two inner clauses always exist.
            // The outer clause is empty only for operator 1001 with price authorization off, in
            // which case {2} becomes an empty string.
            var wwareHosSBWhereSql = wareHosSBWhereSql.Length > 0 ? $" WHERE 1=1 {wareHosSBWhereSql.ToString()}" : "";
            var wbranchWhereSql = branchWhereSql.Length > 0 ? $" WHERE 1=1 {branchWhereSql.ToString()}" : "";
            var wwhereSql = whereSql.Length > 0 ? $" WHERE 1=1 {whereSql.ToString()}" : "";
            // The argument order binds each builder to its placeholder: {0} is the DY half, {1}
            // the AP half, and {2} the outer query.
            var returnSql = string.Format(sql, wwareHosSBWhereSql, wbranchWhereSql, wwhereSql);
            return returnSql;
        }

        /// <summary>
        /// These aggregates produce the totals row from the outer column aliases. real_rat is not
        /// summed because adding ratios gives no meaningful total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(order_qty) AS order_qty,SUM(num1) AS num1,SUM(ce_qty) AS ce_qty,SUM(stock_qty) AS stock_qty";
        }

        /// <summary>
        /// The default ordering uses aa.branch_no, the requesting branch in both halves.
        /// </summary>
        protected override string GetDefaultSort() => "branch_no";

        /// <summary>
        /// Builds the parameters for GetSqlString under identical key tests. The time argument
        /// replaces the end bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the bound falls back to an early fixed date, so
                // the filter still excludes nothing.
                DateTime? tpm = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tpm != null)
                    beginDate = (DateTime)tpm;
                list.Add(new SqlParameter("@beginDate", beginDate));
            }
            // An end date of today or later, with time supplied, uses time as the upper bound. Any
            // other end date is stretched to 23:59:59 of that day, so rows from day D at 18:00
            // pass an end date of D. A null conversion leaves a far-future bound.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tpm = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tpm != null)
                {
                    DateTime _endDate = (DateTime)tpm;
                    DateTime _nowDate = DateTime.Now;
                    // The end date is compared with today's date at midnight, so an end date of
                    // today at midnight counts as today and takes the time branch.
                    if (DateTime.Compare(_endDate, _nowDate.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        _nowDate = (DateTime)tpm;
                        _nowDate = _nowDate.AddHours(23);
                        _nowDate = _nowDate.AddMinutes(59);
                        endDate = _nowDate.AddSeconds(59);
                    }
                }

                list.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The appended '%' turns these into prefix matches. Any '%' or '_' typed by the
                // user also acts as a LIKE wildcard.
                list.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                // No wildcard is added here, matching the equality test in the SQL.
                list.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            return list;
        }

        /// <summary>
        /// 根据编号查询机构信息
        /// </summary>
        /// <param name="id">机构编号</param>
        /// <param name="loginTradeType">当前登录机构经营类型</param>
        /// <param name="tradeType">机构经营范围</param>
        /// <param name="filterTradeType">机构业态排除经营范围，格式：'1|2|3'。</param>
        /// <param name="clsNo">机构类型编号</param>
        /// <param name="branchNo">当前登录机构编号</param>
        /// <param name="isArea">是否片区角色</param>
        /// <param name="areaNo">片区编号</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="chainStoreType">连锁门店显示类型</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // An empty or all-space id returns null rather than an empty list, so callers must
            // handle null.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            // Only open branches are considered, and id may occur anywhere in the branch number,
            // not only at its start.
            var branchs = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            // The area path requires branch_clsno to equal the area number exactly; QueryBranches
            // compares only a prefix instead. The chain-store branch numbers are loaded into a
            // list first so Contains can be used inside the later filter.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                branchs = branchs.Where(e => e.branch_clsno == areaNo.Trim());
                //如果是连锁门店管理
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // Case "1" keeps head-office branches that are neither trade_type '1' nor under a
                // chain-store prefix. Case "0" keeps head-office branches or those under a chain
                // store. Any other value leaves the set unscoped.
                switch (chainStoreType)
                {
                    case "1":
                        branchs = branchs.Where(e => e.branch_header == "0000" && e.trade_type != "1" && (chainStoreBranches.Contains(e.branch_no.Substring(0, 4)) == false));
                        break;
                    case "0":
                        branchs = branchs.Where(e => e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                        break;
                }
            }
            else
            {
                // A non-head-office login of trade type '1' sees its own prefix, branches it
                // heads, and all trade types '0' and '2'. Any other login sees only its own
                // four-character prefix.
                if (branchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim()
                            || e.branch_header == branchNo.Trim()
                            || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                else
                {
                    // At head office, every operator except 1001 gets the same chain-store scoping
                    // as the area path; 1001 sees all open matches.
                    if (currentOperId != "1001")
                    {
                        //如果是连锁门店管理
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                branchs = branchs.Where(e => e.branch_header == "0000" && e.trade_type != "1" && (chainStoreBranches.Contains(e.branch_no.Substring(0, 4)) == false));
                                break;
                            case "0":
                                branchs = branchs.Where(e => e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                                break;
                        }
                    }
                }
            }
            // tradeType keeps only the listed types, and filterTradeType then removes its listed
            // types. Both lists are pipe-separated values such as 1|2.
            if (!string.IsNullOrEmpty(tradeType))
            {
                var arr = tradeType.Split('|').ToList();
                branchs = branchs.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                branchs = branchs.Where(s => !arr.Contains(s.trade_type));
            }
            // This test looks for the character 5 anywhere in the string, so a list such as 15
            // also triggers it. The self-join removes trade types 8 and 6 and orders by branch
            // number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                var _items = from b in branchs
                             join b1 in Repository.t_bd_branch_info on b.branch_no equals b1.branch_no
                             where b1.trade_type != "8" && b1.trade_type != "6"
                             orderby b.branch_no
                             select b;
                branchs = _items;
            }

            // Each branch is left-joined to the branch named by its apply_branch_no. Through
            // DefaultIfEmpty, branches without a match are still returned.
            var query = branchs
                .GroupJoin(this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), p => p.apply_branch_no, b => b.branch_no, (p, left1) => new { p, left1 })
                .SelectMany(joined => joined.left1.DefaultIfEmpty(), (joined, l1) => new BranchDTO()
                {
                    id = joined.p.branch_no,
                    name = joined.p.branch_name,
                    man = joined.p.branch_man,
                    tel = joined.p.branch_tel,
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });
            // The query runs here. Nothing before this line touches the database except the
            // chain-store lists, which ToList loads immediately.
            return query.ToList();
        }

        /// <summary>
        /// 查询符合条件的机构
        /// </summary>
        /// <param name="loginBranchNo">当前登录机构编号</param>
        /// <param name="loginTradeType">当前登录机构经营类型</param>
        /// <param name="isArea">登录机构是否为片区机构，片区机构为单位或者大区</param>
        /// <param name="areaNo">当前登录机构所属片区编号</param>
        /// <param name="clsNo">类别编号</param>
        /// <param name="contrainTradeTypes">机构业态经营范围，格式：'1|2|3'。如：tradeType='1|2'也即只查询1(门店)和2(配送中心)的机构。</param>
        /// <param name="filterTradeTypes">机构业态排除经营范围，格式：'1|2|3'。如：filterTradeType='1|2'也即不查询1(门店)和2(配送中心)的机构。</param>
        /// <param name="query">查询条件，格式：XXXX|XXXX</param>
        /// <param name="total">返回机构总数</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="chainStoreType">连锁门店显示类型，默认：0</param>
        /// <param name="pageIndex">页序号</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            // The initial value only satisfies the out parameter; it is replaced by the real count
            // before returning.
            total = 1;
            var branchs = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            // The search text matches as a substring of either the branch number or the branch
            // name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branchs = branchs.Where(e => e.branch_no.Contains(query.Trim())
                || e.branch_name.Contains(query.Trim()));
            }
            // Unlike the area filter, the class filter is a prefix match on branch_clsno.
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branchs = branchs.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            // Area scoping compares the first areaNo-length characters of branch_clsno. For
            // example, area 01 admits class 0103.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                branchs = branchs.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                //如果是连锁门店管理
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        branchs = branchs.Where(e => e.branch_header == "0000" && e.trade_type != "1" && (chainStoreBranches.Contains(e.branch_no.Substring(0, 4)) == false));
                        break;
                    case "0":
                        branchs = branchs.Where(e => e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                        break;
                }
            }
            else
            {
                // This uses the same login scoping rules as QueryBranchById: a trade type '1'
                // login sees its own prefix, branches it heads, and types '0' and '2'.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                            || e.branch_header == loginBranchNo.Trim()
                            || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // Operator 1001 at head office skips chain-store scoping; everyone else gets
                    // the case "1" or "0" rules.
                    if (currentOperId != "1001")
                    {
                        //如果是连锁门店管理
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                branchs = branchs.Where(e => e.branch_header == "0000" && e.trade_type != "1" && (chainStoreBranches.Contains(e.branch_no.Substring(0, 4)) == false));
                                break;
                            case "0":
                                branchs = branchs.Where(e => e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                                break;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                branchs = branchs.Where(s => arr.Contains(s.trade_type));
            }
            // Exclusion here is done by joining each branch to rows whose trade type is not
            // excluded, matched on trimmed branch numbers.
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                var _items = from q1 in branchs
                             join r in Repository.t_bd_branch_info.Where(t => !arr.Contains(t.trade_type)) on q1.branch_no.Trim() equals r.branch_no.Trim()
                             select q1;
                branchs = _items;
            }
            // The left join to the applying branch keeps branches that have no apply_branch_no
            // match.
            var _items2 = from t in branchs
                          join b in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on t.apply_branch_no equals b.branch_no into left1
                          from l1 in left1.DefaultIfEmpty()
                          select new BranchDTO()
                          {
                              id = t.branch_no,
                              name = t.branch_name,
                              man = t.branch_man,
                              tel = t.branch_tel,
                              apply_branch_no = l1.branch_no,
                              apply_branch_name = l1.branch_name
                          };
            // The count is taken before paging, so total reflects every match rather than the
            // current page.
            total = _items2.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Paging applies only when both values are given, and pageIndex is 1-based: page 3
                // of size 20 skips 40 rows and takes 20. Ordering by id keeps pages consistent;
                // unpaged results get no explicit ordering.
                _items2 = _items2.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return _items2.ToList();
        }
    }
}
