/*
 * Builds the SQL and parameters for a grouped report that merges two sets of approved sheet lines
 * into one derived table aa. The first set comes from t_pm_sheet_master/detail with trans_no 'DY'
 * and the second from t_im_sheet_master/detail with trans_no 'AP'. Each row carries the item, the
 * two branches, the supplier name, the summed quantity and amount, and the stock held at each
 * branch's group. GetSqlString fills three WHERE slots in a fixed template, and GetParams binds
 * the @-parameters those slots name. The other overrides give the base class the sum columns,
 * item_no grouping and item_no as default sort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Fills in the overridable parts of BaseGroupReportAppService for this report, with
    /// RptReplenishTraceStoreBranchItemDTO as its row type.
    /// </summary>
    public class RptReplenishTraceStoreItemWithSubSumAppService : BaseGroupReportAppService<RptReplenishTraceStoreBranchItemDTO>
    {
        /// <summary>
        /// Returns the finished SQL text with its placeholders already replaced. Only the filter
        /// values themselves stay as @-parameters, and GetParams must supply them. The operator,
        /// branch and area arguments decide the outer visibility filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} and {1} receive the WHERE clause of each UNION half and {2} that of the outer
            // query on aa. The second half swaps im.branch_no and im.d_branch_no, so both halves
            // fill branch_no and d_branch_no with the roles their column comments give. stock_qty
            // and y_stock_qty sum t_im_branch_stock over every branch that shares the first four
            // characters of d_branch_no or branch_no, is longer than four characters and has
            // trade_type '5' in t_bd_branch_info. ISNULL turns a missing sum into 0. UNION, not
            // UNION ALL, drops rows that are equal in every column.
            string strSql = @"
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
                   FROM  t_im_sheet_master IM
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
                    ISNULL(bb.supcust_no,c.main_supcust) ,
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


            // whereSql1 goes into {0} (the t_pm half), whereSql2 into {1} (the t_im half), and
            // whereSql3 into {2}, which filters the merged rows of aa.
            StringBuilder whereSql1 = new StringBuilder();
            StringBuilder whereSql2 = new StringBuilder();
            StringBuilder whereSql3 = new StringBuilder();
            // These fixed conditions keep the first half to approved 'DY' sheets. Wrapping
            // order_status in ISNULL lets a null status pass both of the not-equal tests, which a
            // bare null would fail.
            whereSql1.Append(" AND b.trans_no = 'DY'");
            whereSql1.Append(" AND ISNULL(b.order_status, '') <> '5'");
            whereSql1.Append(" AND b.approve_flag = '1'");
            whereSql1.Append(" AND ISNULL(b.order_status, '') <> '3'");

            // These are the same status and approval rules for the second half, limited to 'AP'
            // sheets.
            whereSql2.Append(" AND ISNULL(im.order_status, '') <> '5'");
            whereSql2.Append(" AND im.trans_no = 'AP'");
            whereSql2.Append(" AND im.approve_flag = '1'");
            whereSql2.Append(" AND ISNULL(im.order_status, '') <> '3'");

            // Each optional filter is added only when its key exists and its trimmed value is not
            // empty. GetParams repeats the same test for each key, so a fragment and its parameter
            // are always added together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive and compare work_date of the sheet master in each
                // half.
                whereSql1.Append(" AND b.work_date >= @beginDate ");
                whereSql2.Append(" AND im.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql1.Append(" AND b.work_date <= @endDate ");
                whereSql2.Append(" AND im.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The filter hits the column that becomes aa.branch_no in each half: b.branch_no
                // here and im.d_branch_no below. GetParams appends '%', so "01" matches "0101" and
                // "010105".
                whereSql1.Append(" AND b.branch_no LIKE @branch_no");
                whereSql2.Append(" AND im.d_branch_no LIKE @branch_no");

            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // In the first half d is the branch found from the first four characters of
                // b.branch_no. In the second half it is found from im.branch_no, the column output
                // as d_branch_no. ISNULL lets a null branch_clsno match a pattern of just '%'.
                whereSql1.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
                whereSql2.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number, category, brand and barcode are all prefix matches. Item number and
                // barcode use each half's own detail alias, while category and brand read
                // t_bd_item_info through c in both halves.
                whereSql1.Append(" AND a.item_no LIKE @item_no");
                whereSql2.Append(" AND id.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql1.Append(" AND c.item_clsno LIKE @item_clsno");
                whereSql2.Append(" AND c.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql1.Append(" AND c.item_brand LIKE @item_brand");
                whereSql2.Append(" AND c.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                whereSql1.Append(" AND a.item_barcode LIKE @item_barcode");
                whereSql2.Append(" AND id.item_barcode LIKE @item_barcode");
            }
            // The returned text is pasted inside IN( ) below without quoting, so it must already
            // be a comma-separated list of SQL literals.
            string GrantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Each single quote is doubled so the branch number can sit inside the quoted literals
            // built below. A null branch number stays null.
            string safeBranchNo = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");


            // For operator "1001" whereSql3 stays empty, {2} becomes an empty string, and no
            // branch visibility filter applies.
            if (currentOperId != "1001")
            {
                //如果是区域登录
                if (isAreaLogin)
                {
                    // Visibility uses the first four characters of a branch number. 'DY' rows are
                    // checked on aa.branch_no, and 'AP' rows on aa.d_branch_no, which holds
                    // im.branch_no.
                    whereSql3.Append(" AND ((trans_no='DY' and left(aa.branch_no,4) IN(" + GrantBranchs + ")) or (trans_no='AP' and left(aa.d_branch_no,4) in (" + GrantBranchs + ")))");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // For branch "0000", a row is hidden when its four-character branch prefix
                        // names a branch whose branch_header is something other than '0000'.
                        whereSql3.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ))) ");
                    }
                    else
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A branch header sees rows whose four-character prefix names a branch
                            // it heads. It also sees its own rows when its own record has
                            // trade_type '1'.
                            whereSql3.Append(" and ((trans_no='DY' and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                        }
                        else
                        {
                            // Any other branch sees only rows whose four-character prefix equals
                            // its own number. For example, "0101" sees rows of "010105".
                            whereSql3.Append(" and ((trans_no='DY' and left(aa.branch_no,4) = '" + safeBranchNo + "') or (trans_no='AP' and left(aa.d_branch_no,4) = '" + safeBranchNo + "')) ");
                        }
                    }
                }
            }
            // Brand or category rights narrow both the requisition and the transfer part.
            bool considerAuthorization = UsePriceDataAuthorization();
            DataRightType dataRightType;
            string strCodeList;
            // The grant check runs in every case, but its result and its out values are used only
            // when considerAuthorization is true.
            bool dataGrantResult = CheckDataGrant(currentOperId, out dataRightType, out strCodeList);
            if (considerAuthorization)
            {
                if (dataGrantResult)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // The system value defaults to "0" when it is not set.
                        string brandOneLevel_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel_6bit == "1")//brand_one_level_6bit
                        {
                            // strCodeList is inserted verbatim inside IN( ), so it must already be
                            // a list of quoted codes. With the setting at "1", the whole brand
                            // code must appear in that list.
                            whereSql1.AppendFormat(" AND (c.item_brand IN({0})) ", strCodeList);
                            whereSql2.AppendFormat(" AND (c.item_brand IN({0})) ", strCodeList);
                        }
                        else
                        {
                            // Otherwise a brand passes when its first two or its first one
                            // characters are listed. For example, brand "A123" passes for a list
                            // entry 'A1' or 'A'.
                            whereSql1.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", strCodeList);
                            whereSql2.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", strCodeList);

                        }
                    }
                    else if (dataRightType == DataRightType.CommodityClassification)
                    {
                        // Categories use the same one- or two-character prefix rule, with no
                        // system setting to switch it.
                        whereSql1.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", strCodeList);
                        whereSql2.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", strCodeList);
                    }
                }
                else
                {
                    // A failed grant check makes both parts return no rows.
                    whereSql1.Append(" AND 1=2");
                    // Without brand or category authorization in force, no rows are removed here.
                    whereSql2.Append(" AND 1=2");
                }
            }

            // whereSql1 and whereSql2 always hold the fixed conditions, so only sqlWhere3 can be
            // empty. Each fragment starts with AND, and the leading 1=1 lets the fragments be
            // joined unchanged.
            string sqlWhere = whereSql1.Length > 0 ? $" WHERE 1=1 {whereSql1.ToString()}" : "";
            string sqlWhere2 = whereSql2.Length > 0 ? $" WHERE 1=1 {whereSql2.ToString()}" : "";
            string sqlWhere3 = whereSql3.Length > 0 ? $" WHERE 1=1 {whereSql3.ToString()}" : "";
            // The whole template passes through string.Format, so any literal brace added to
            // strSql would have to be doubled. Braces inside the inserted fragments are not
            // formatted again.
            string sql = string.Format(strSql, sqlWhere, sqlWhere2, sqlWhere3);
            return sql;
        }

        /// <summary>
        /// Returns the sums over aa that the base class uses. sub_amt is selected per row but is
        /// not in this list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSql = "SUM(real_qty) AS real_qty,SUM(stock_qty) AS stock_qty,SUM(y_stock_qty) AS y_stock_qty";
            return sumSql;
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // The keys match the column aliases of aa and name the same three sums as
            // GetSumSqlString.
            IDictionary<string, SumExpression> sumDict = new Dictionary<string, SumExpression>
            {
                {"real_qty",new SumExpression("SUM(real_qty)") },
                {"stock_qty",new SumExpression("SUM(stock_qty)") },
                {"y_stock_qty",new SumExpression("SUM(y_stock_qty)") }
            };
            // The object was created as a Dictionary, so this cast back from the interface always
            // succeeds.
            return (Dictionary<string, SumExpression>)sumDict;
        }

        protected override List<string> GetGroupByFields()
        {
            // Rows are grouped by item_no alone, so branch, date and supplier details are merged
            // per item at this level.
            List<string> groupFields = new List<string> { "item_no" };
            return groupFields;
        }

        protected override List<string> GetOrderByFields()
        {
            // This returns an empty list, and GetDefaultSort supplies item_no as the order.
            List<string> orderFields = new List<string>();
            return orderFields;
        }

        /// <summary>
        /// Builds one SqlParameter for each @-name that GetSqlString may emit, using the same key
        /// tests. time is used only for the end bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion gives no value, the lower bound falls back to 1900-01-01
                // 00:00:00.
                System.DateTime? beginDate = conditions["beginDate"].ToObject<System.DateTime?>();
                System.DateTime minDate = new System.DateTime(1900,1,1,0,0,0);
                if (beginDate.HasValue)
                    minDate =beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", minDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                System.DateTime? endDate = conditions["endDate"].ToObject<System.DateTime?>();
                // The upper bound defaults to the start of the year 9999 if the conversion gives
                // no value.
                System.DateTime maxDate = new System.DateTime(9999,1,1,0,0,0);
                if (endDate.HasValue)
                {
                    //当查询截止日期包括当前日期,上机考虑到当前日期未过去完,所以采用DataTime.now
                    if (System.DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        maxDate = time.Value;
                    }
                    else{                       
                        // An earlier end date at 00:00 becomes 23:59:59 of that same day, so the
                        // whole day is included.
                        maxDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", maxDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets '%' appended for a prefix LIKE. Any % or _ the user types
                // also acts as a wildcard.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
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
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
        /// <summary>
        /// Sorting falls back to item_no, the same field used for grouping.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
