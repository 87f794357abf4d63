/*
 * Builds the SQL and parameters for a store replenishment summary: one row per item, requesting
 * branch, shipping branch, sheet type and other detail columns, with quantities, retail amount and
 * stock on both sides. GetSqlString fills three placeholders in a fixed query. The first holds
 * filters for DY sheets from the t_pm tables, the second filters for AP sheets from the t_im
 * tables, and the third a branch-access filter on the merged result. GetParams supplies the @
 * values those filters name. The grouping, sort and sum overrides refer only to output column
 * names of the merged set aa.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 门店要货汇总
    /// </summary>
    public class RptReplenishTraceStoreBranchItemAppService : BaseGroupReportAppService<RptReplenishTraceStoreBranchItemDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The DY half reads t_pm_sheet_master/detail. The AP half reads t_im_sheet tables and
            // swaps the branch columns, reporting im.d_branch_no as branch_no and im.branch_no as
            // d_branch_no, so both halves share one column layout. stock_qty and y_stock_qty sum
            // stock over every trade_type '5' branch with a code longer than four characters that
            // shares the first four characters of the shipping or requesting branch. For example,
            // shipping branch 0102 sums 010201 and 010202 but not 0102 itself, and no match yields
            // 0. UNION drops rows identical in every column.
            string sqlString = @"
SELECT  item_no ,
        branch_no ,
        branch_name ,
        d_branch_no ,
        d_branch_name ,
        item_subno ,
        item_name ,
        item_clsno ,
        item_clsname ,
        item_size ,
        item_brand ,
        brand_name ,
        price ,
        sale_price ,
        main_supcust ,
        supcust_no,
        sub_amt ,
        real_qty ,
        stock_qty ,
        y_stock_qty,
        item_barcode ,
        case when produce_date is not null then produce_date else '' end AS produce_date,
        pro_code1, pro_code2, pro_code3,  pro_code4, pro_code5 , pro_code6,unit_no,trans_no
FROM    ( (SELECT   a.item_no , --款号
                    b.branch_no , --要货分店
                    branch_name = ( SELECT  branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   t_bd_branch_info.branch_no = b.branch_no
                                  ) , ---要货分店名称
                    b.d_branch_no ,  -- 发货分店编码
                    d_branch_name = ( SELECT    branch_name
                                      FROM      t_bd_branch_info
                                      WHERE     t_bd_branch_info.branch_no = b.d_branch_no
                                    ) ,--发货分店名称
                    c.item_subno , ---自编码
                    c.item_name ,   ---款号名称
                    c.item_clsno ,---类别
                    item_clsname = ( SELECT item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  t_bd_item_cls.item_clsno = c.item_clsno
                                   ) ,---类别名称
                    c.item_size , ---规格
                    c.item_brand , ---品牌
                    brand_name = ( SELECT   item_brandname
                                   FROM     t_bd_item_brand
                                   WHERE    item_brand = c.item_brand
                                 ) ,---品牌名称
                    c.price ,   ---进价
                    c.sale_price , ---零售价
                    c.unit_no,
                    ( dbo.fn_get_sup_name(ISNULL(bb.supcust_no,c.main_supcust), 'S')
                    ) AS main_supcust ,---主供应商
                    ISNULL(bb.supcust_no,c.main_supcust) as supcust_no,---主供应商编码
                    SUM(a.real_qty * a.valid_price) AS sub_amt ,---零售金额
                    SUM(a.real_qty) AS real_qty ,--要货数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = a.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(b.d_branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---发货分店库存
                   y_stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = a.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(b.branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---要货分店库存
                    a.item_barcode ,
                    CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date,
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=c.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=c.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=c.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=c.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=c.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=c.pro_code6) as pro_code6,
                 trans_no
           FROM     t_pm_sheet_detail a
                    INNER JOIN t_pm_sheet_master b ON a.sheet_no=b.sheet_no
                    INNER JOIN t_bd_item_info c ON a.item_no = c.item_no
                    INNER JOIN t_bd_branch_info d ON d.branch_no = LEFT(b.branch_no,4)
					LEFT JOIN dbo.t_bd_branch_mainsup bb ON bb.branch_no = b.branch_no AND bb.item_no=a.item_no
		            INNER JOIN dbo.t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,c.main_supcust) AND cc.supcust_flag='S'
           {0}
           GROUP BY a.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_size ,
                    c.item_brand ,
                    c.price ,
                    c.sale_price ,
                    ISNULL(bb.supcust_no,c.main_supcust) ,
                    b.branch_no ,
                    b.d_branch_no ,
                    a.item_barcode ,
                    a.produce_date,
                    c.pro_code1,   --属性1
                    c.pro_code2,   --属性2
                    c.pro_code3,   --属性3
                    c.pro_code4,   --属性4
                    c.pro_code5,   --属性5
                    c.pro_code6,
                    c.unit_no,
                    b.trans_no
          )
          UNION
          (

               SELECT  id.item_no , --款号
                    im.d_branch_no AS branch_no , --要货分店
                    branch_name = ( SELECT  branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   t_bd_branch_info.branch_no = im.d_branch_no
                                  ) , ---要货分店名称
                    im.branch_no AS d_branch_no ,  -- 发货分店编码
                    d_branch_name = ( SELECT    branch_name
                                      FROM      t_bd_branch_info
                                      WHERE     t_bd_branch_info.branch_no = im.branch_no
                                    ) ,--发货分店名称
                    c.item_subno , ---自编码
                    c.item_name ,   ---款号名称
                    c.item_clsno ,---类别
                    item_clsname = ( SELECT item_clsname
                                     FROM   t_bd_item_cls
                                     WHERE  t_bd_item_cls.item_clsno = c.item_clsno
                                   ) ,---类别名称
                    c.item_size , ---规格
                    c.item_brand , ---品牌
                    brand_name = ( SELECT   item_brandname
                                   FROM     t_bd_item_brand
                                   WHERE    item_brand = c.item_brand
                                 ) ,---品牌名称
                    c.price ,   ---进价
                    c.sale_price , ---零售价
                    c.unit_no,
                     ( dbo.fn_get_sup_name(ISNULL(bb.supcust_no,c.main_supcust), 'S')
                    ) AS main_supcust ,---主供应商
                    ISNULL(bb.supcust_no,c.main_supcust) as supcust_no,---主供应商编码
                    SUM(id.real_qty * id.valid_price) AS sub_amt ,---零售金额
                    SUM(id.real_qty) AS real_qty ,--要货数量
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = id.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(im.branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---发货分店库存
                    y_stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_branch_stock
                                         WHERE  t_im_branch_stock.item_no = id.item_no
                                                AND LEFT(t_im_branch_stock.branch_no,
                                                         4) = LEFT(im.d_branch_no,
                                                              4)
                                                AND t_im_branch_stock.branch_no IN (
                                                SELECT  branch_no
                                                FROM    t_bd_branch_info
                                                WHERE   trade_type = '5'
                                                        AND LEN(branch_no) > 4 )
                                       ), 0) , ---要货分店库存

                   id.item_barcode ,
                   CONVERT(VARCHAR(10), id.produce_date, 121) AS produce_date,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=c.pro_code1) as pro_code1,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=c.pro_code2) as pro_code2,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=c.pro_code3) as pro_code3,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=c.pro_code4) as pro_code4,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=c.pro_code5) as pro_code5,
                   (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=c.pro_code6) as pro_code6,
                    trans_no
                   FROM t_im_sheet_master IM
                        INNER JOIN t_im_sheet_detail id ON id.sheet_no=im.sheet_no
				        INNER JOIN t_bd_item_info C ON id.item_no=c.item_no
				        INNER JOIN t_bd_branch_info d ON d.branch_no=left(IM.branch_no,4)
				        LEFT JOIN dbo.t_bd_branch_mainsup bb ON bb.branch_no = im.d_branch_no AND bb.item_no=id.item_no
		                INNER JOIN dbo.t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,c.main_supcust) AND cc.supcust_flag='S'

            {1}
            GROUP BY id.item_no ,
                    c.item_subno ,
                    c.item_name ,
                    c.item_clsno ,
                    c.item_size ,
                    c.item_brand ,
                    c.price ,
                    c.sale_price ,
                    ISNULL(bb.supcust_no,c.main_supcust),
                    im.branch_no ,
                    im.d_branch_no ,
                    id.item_barcode ,
                    id.produce_date,
                    c.pro_code1,   --属性1
                    c.pro_code2,   --属性2
                    c.pro_code3,   --属性3
                    c.pro_code4,   --属性4
                    c.pro_code5,   --属性5
                    c.pro_code6,
                    c.unit_no,
                    im.trans_no
          )
        ) aa
{2}";
            #region 查询条件
            // Filters for the DY half, written against that half's aliases a, b, c and d.
            StringBuilder sbDY = new StringBuilder();
            // Filters for the AP half, written against im, id, c and d.
            StringBuilder sbAP = new StringBuilder();
            // Access filter applied outside the UNION, where only aa's output columns such as
            // trans_no, branch_no and d_branch_no can be named.
            StringBuilder sbPravite = new StringBuilder();
            //加查询条件
            sbDY.Append(" AND b.trans_no = 'DY'");
            // Sheets with order_status 5 or 3 are excluded; ISNULL keeps sheets whose status is
            // null, which a plain <> would drop.
            sbDY.Append(" AND ISNULL(b.order_status, '') <> '5'");
            sbDY.Append(" AND b.approve_flag = '1'");
            sbDY.Append(" AND ISNULL(b.order_status, '') <> '3'");
            // The same status, type and approval rules, applied to the AP sheets.
            sbAP.Append(" AND ISNULL(im.order_status, '') <> '5'");
            sbAP.Append(" AND im.trans_no = 'AP'");
            sbAP.Append(" AND im.approve_flag = '1'");
            sbAP.Append(" AND ISNULL(im.order_status, '') <> '3'");
            // Each optional condition applies only when its key exists and its value is non-blank
            // after trimming. GetParams uses exactly the same test, so a condition added here
            // needs its matching parameter there, or the query names an undeclared variable.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The range is inclusive on both ends, and @endDate from GetParams may carry a
                // time of day rather than midnight.
                sbDY.Append(" AND b.work_date >= @beginDate ");
                sbAP.Append(" AND im.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbDY.Append(" AND b.work_date <= @endDate ");
                sbAP.Append(" AND im.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // b.branch_no and im.d_branch_no are both what the output shows as branch_no, so
                // one value filters the requesting side of both halves. The match is a prefix
                // match because GetParams appends %.
                sbDY.Append(" AND b.branch_no LIKE @branch_no");
                sbAP.Append(" AND im.d_branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // d is joined on the first four characters of the sheet's branch in each half, so
                // this tests the class of that four-character parent branch, with a null class
                // treated as empty.
                sbDY.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
                sbAP.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item code prefix, taken from the detail line of each half.
                sbDY.Append(" AND a.item_no LIKE @item_no");
                sbAP.Append(" AND id.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbDY.Append(" AND c.item_clsno LIKE @item_clsno");
                sbAP.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbDY.Append(" AND c.item_brand LIKE @item_brand");
                sbAP.Append(" AND c.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // The barcode is filtered on the detail line rather than on t_bd_item_info,
                // matching the item_barcode column each half outputs.
                sbDY.Append(" AND a.item_barcode LIKE @item_barcode");
                sbAP.Append(" AND id.item_barcode LIKE @item_barcode");
            }

            // Comma list of branch codes that goes straight into IN(...) for area logins; its
            // exact text is produced by GetGrantBranch.
            string grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //只能查看所登陆的部门以及下属的部门的信息，总公司能看全部
            if (currentOperId != "1001")
            {
                // Operator 1001 gets no access filter and sees every row. Every other login gets
                // one of the filters below. Each filter tests DY rows by the first four characters
                // of branch_no and AP rows by the first four characters of d_branch_no.
                if (isAreaLogin)
                {
                    // An area login keeps rows whose four-character prefix is in the granted list.
                    sbPravite.Append(" AND ((trans_no='DY' and left(aa.branch_no,4) IN(" + grantBranchNos + ")) or (trans_no='AP' and left(aa.d_branch_no,4) in (" + grantBranchNos + ")))");
                }
                else
                {
                    //自提登陆显示的是全部
                    if (currentBranchNo == "0000")
                    {
                        // Branch 0000 keeps rows whose prefix is not a branch headed by anything
                        // other than 0000. Prefixes that are absent from t_bd_branch_info also
                        // pass.
                        sbPravite.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                    }
                    else
                    {
                        // Doubles every single quote so the branch code stays inside the quoted
                        // literals below; a null code becomes an empty string.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        //登陆部门是否是总管理部门
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //查询条件为总管理部门以及其下属的所有部门
                            sbPravite.Append(" and ((trans_no='DY' and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                        }
                        else
                        {
                            //查询条件对应的部门编码等于登陆的当前分店
                            sbPravite.Append(" and ((trans_no='DY' and left(aa.branch_no,4) = '" + safeBranchNo + "') or (trans_no='AP' and left(aa.d_branch_no,4) = '" + safeBranchNo + "')) ");
                        }
                    }
                }

            }

            // Brand or category limits narrow both the DY and the AP rows.
            var js_authority = UsePriceDataAuthorization();
            DataRightType dataRightType;
            string typeValue;
            // Reports whether the operator has a data grant, and through the out values gives its
            // kind and a list text that is placed unquoted into IN(...).
            var grant = CheckDataGrant(currentOperId, out dataRightType, out typeValue);
            // Brand or category limits apply only when price data authorization is on. With it
            // off, the grant result is ignored.
            if (js_authority)
            {
                if (grant)
                {
                    //只查询款号的分类查看权限
                    if (dataRightType == DataRightType.Type)
                    {
                        // The system setting brand_one_level_6bit, read with "0" as its default,
                        // decides whether brands match exactly or by prefix.
                        string brand_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_level == "1")
                        {
                            // Exact brand match: the list must contain full brand codes.
                            sbDY.AppendFormat(" AND (c.item_brand IN({0})) ", typeValue);
                            sbAP.AppendFormat(" AND (c.item_brand IN({0})) ", typeValue);
                        }
                        else
                        {
                            // A brand passes if its first two or first one characters are in the
                            // list. For example, a list holding '12' admits brand 1205, and one
                            // holding '1' admits every brand starting with 1.
                            sbDY.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", typeValue);
                            sbAP.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", typeValue);
                        }
                    }

                    else if (dataRightType == DataRightType.Category)
                    {
                        // Category codes use the same one- or two-character prefix rule against
                        // the grant list.
                        sbDY.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", typeValue);
                        sbAP.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", typeValue);
                    }
                }
                else
                {
                    // With price authorization on and no grant, 1=2 empties both halves.
                    sbDY.Append(" AND 1=2");
                    sbAP.Append(" AND 1=2");
                }
            }
            #endregion

            // sbDY and sbAP always contain the fixed status and type conditions, so both halves
            // always get a WHERE. The 1=1 lets every appended fragment begin with AND.
            string sbDY3 = sbDY.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbDY.ToString()) : "";
            string sbAP3 = sbAP.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbAP.ToString()) : "";
            // sbPravite stays empty for operator 1001, and then {2} becomes an empty string with
            // no WHERE on aa.
            string sbPravite3 = sbPravite.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbPravite.ToString()) : "";

            // Placeholders are filled in order: DY filters, AP filters, access filter.
            string sql = string.Format(sqlString, sbDY3, sbAP3, sbPravite3);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Totals over aa's output columns; each name must match an alias in the query.
            return "SUM(real_qty) AS real_qty,SUM(stock_qty) AS stock_qty,SUM(y_stock_qty) AS y_stock_qty";
        }

        protected override string GetDefaultSort()
        {
            // Rows are sorted by the requesting branch code when no other sort is given.
            return "branch_no";
        }

        /// <summary>
        /// Builds the parameter values for the conditions GetSqlString wrote, using the same key
        /// tests; time, when given, caps the end of a range that reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The trimmed text has already been checked as non-blank; if it still converts to
                // null, the fixed floor below is used.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var dtimebegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    dtimebegin = beginDate.Value;
                result.Add(new SqlParameter("@beginDate", dtimebegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback ceiling, used only if the end text converts to null.
                var dtimeend = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time supplied, ends the range at that
                    // time. Any other end date is pushed to 23:59:59 of that day, so the whole day
                    // is included. For example, an end date given as a past day at 00:00:00
                    // becomes that same day at 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtimeend = time.Value;
                    }
                    else
                    {
                        dtimeend = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", dtimeend));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing % for a prefix match: "01" becomes "01%" and
                // matches 0101 and 010201. A % or _ the user types keeps its LIKE meaning.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Branch class prefix, matched against the class of the four-character parent
                // branch joined as d.
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Category prefix, so entering a parent category code also returns its
                // sub-categories.
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            // The list holds only the parameters whose conditions were present, in the same set
            // the SQL references.
            return result;
        }

        protected override List<string> GetGroupByFields()
        {
            // Grouping for the summary is by the requesting branch as reported in aa, which for AP
            // rows is im.d_branch_no.
            return new List<string>() {
              "branch_no"
              };
        }

        protected override List<string> GetOrderByFields()
        {
            // Grouped output is ordered by the same requesting-branch column.
            return new List<string>
            {
                "branch_no"
            };
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Maps output columns to their sum expressions. These are the same three totals as
            // GetSumSqlString: requested quantity, shipping-side stock and requesting-side stock.
            return new Dictionary<string, SumExpression>
            {
                { "real_qty",  new SumExpression("SUM(real_qty)") },
                {"stock_qty", new SumExpression("SUM(stock_qty)")},
                {"y_stock_qty", new SumExpression("SUM(y_stock_qty)")}

            };

        }
    }
}
