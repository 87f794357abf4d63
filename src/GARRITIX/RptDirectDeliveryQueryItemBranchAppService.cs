/*
 * Builds the SQL for a report that totals approved DO and DI sheet lines, grouped by sending
 * branch, receiving branch, item and supplier, along with its totals expression, default sort and
 * query parameters. GetSqlString reads system settings that decide three things: whether branch
 * codes are cut to four characters or kept whole, whether supplier names are shown or masked, and
 * whether stock cost columns are joined in. It then adds a clause for each non-blank condition and
 * for the operator's data rights, and fills the {0} {1} {2} placeholders. GetParams adds one
 * SqlParameter for each @name that GetSqlString can emit, using the same keys and the same blank
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Row values come from the column aliases in GetSqlString, and GetSumSqlString refers to those
    /// same aliases. Renaming a column in either SQL variant therefore means renaming it in the
    /// totals expression as well.
    /// </summary>
    public class RptDirectDeliveryQueryItemBranchAppService : BaseReportAppService<RptDirectDeliveryQueryItemBranchDTO>
    {
        /// <summary>
        /// This field reads the send_open_branch and do_di_cost_price settings, plus
        /// garritix_in_out. The brand_one_level_6bit setting further down is read through
        /// _sysSetSrv, which is a different member.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //是否集团本部登录
            bool is_sup = false;
            // A BranchService is created on each call. It is used only to decide whether supplier
            // names are visible.
            var branchServ = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();
            // The || short-circuits, so GetIsSupVisible is never called when the branch is "0000".
            // is_sup affects only the sup_name column.
            if (currentBranchNo == "0000" || (branchServ.GetIsSupVisible(currentBranchNo) == "1"))
            {
                is_sup = true;
            }

            string garritix_in_out = sysSetSrv.GetSystemValByVarId("garritix_in_out", "0", true); //直配单单据分门店和加盟商

            // When send_open_branch is "1", full branch codes are used in place of LEFT(...,4) in
            // the SELECT, the GROUP BY, the C/C2 join conditions and the stock join. For example,
            // with the setting off, lines from 000101 and 000102 merge into one row under 0001;
            // with it on, they stay as two rows.
            bool openBranch = sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true) == "1"; ;
            // When is_sup is false, the sup_name column still exists but holds the literal '****'.
            // This keeps the result shape the same for every login.
            string strUpperFldSql = " '****' AS sup_name , ";
            if (is_sup)
            {
                // The supplier key passed to fn_get_sup_name is the same isnull(b.supcust_no,
                // i.main_supcust) used for sup_no and the GROUP BY, so the name always matches the
                // row's supplier.
                strUpperFldSql = "dbo.fn_get_sup_name(isnull(b.supcust_no,i.main_supcust), 'S') AS sup_name ,";
            }

            //如果开启了这个参数的话，那么就根据期初记录来去成本价
            bool isDOHiveStock = sysSetSrv.GetSystemValByVarId("do_di_cost_price", "0", true).Equals("1");
            // Both strings stay empty unless do_di_cost_price is "1". In that case the cost
            // columns are absent and the alias s is never referenced in the SQL.
            string costPriceStr = string.Empty;
            string joinStr = string.Empty;
            if (isDOHiveStock)
            {
                // A row can mix DO and DI lines, and each line joins stock on a different side.
                // CASE zeroes out the rows that do not apply, and MAX keeps the matched cost. For
                // example, DO lines with a stock cost of 5.2 and DI lines with a stock cost of 4.8
                // give mo_cost_price 5.2 and mi_cost_price 4.8.
                costPriceStr = @" MAX(CASE m.trans_no WHEN 'DO' THEN s.avg_cost ELSE 0 END) AS mo_cost_price,
                                    MAX(CASE m.trans_no WHEN 'DI' THEN s.avg_cost ELSE 0 END) AS mi_cost_price, ";
                // The subquery reduces stock to one row per four-character branch prefix and item,
                // taking MAX(avg_cost), so each detail line meets at most one stock row. DO lines
                // match on the sending branch prefix and DI lines on the receiving prefix.
                joinStr = @" left join (select LEFT(branch_no, 4) AS branch_no, item_no, MAX(avg_cost) AS avg_cost from t_im_branch_stock group by LEFT(branch_no, 4), item_no) s  on (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = LEFT(s.branch_no, 4) and s.item_no=i.item_no )
				                OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = LEFT(s.branch_no, 4) and s.item_no=i.item_no ) ) ";
                if (openBranch)
                {
                    // With full branch codes there is no pre-aggregation. Each detail line pairs
                    // with the t_im_branch_stock rows of its exact branch and item: the sending
                    // branch for DO and the receiving branch for DI.
                    joinStr = @" left join t_im_branch_stock s  on (( m.trans_no = 'DO' AND m.branch_no =s.branch_no and s.item_no=i.item_no )
				                OR ( m.trans_no = 'DI' AND m.d_branch_no = s.branch_no and s.item_no=i.item_no ) ) ";
                }
            }
            #region MyRegion
            // One row per sending branch, receiving branch, item and supplier. DO lines fill the
            // outbound columns and DI lines the inbound ones. Prices include tax, so the tax part
            // is qty * price * tax / (1 + tax): 10 units at 11.3 with tax 0.13 give 13 tax and 100
            // net. tax_amt counts DI as positive and DO as negative, so it is a net figure.
            // mo_sale_price and mi_sale_price are the average unit price of the lines. Only approved sheets (approve_flag '1') are counted, and order_status '5'
            // is excluded. The supplier comes from t_bd_branch_mainsup for the branch on the
            // sheet's own side, falling back to the item's main supplier. The inner join on
            // supcust_flag 'S' drops rows whose supplier is not found.
            string sql = @"
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT    branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        i.item_no AS item_no ,  --款号
        i.item_subno AS item_subno ,  --自编码
        i.item_size ,
        i.unit_no ,
        " + strUpperFldSql + @"
        isnull(b.supcust_no,i.main_supcust) as sup_no,--供应商编码
        i.item_name AS item_name , --品名
        i.item_brand AS item_brand ,--品牌
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
        SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
        SUM((CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS mosale_total ,
        SUM((CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS misale_total ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量
        SUM(CASE m.trans_no WHEN 'DO' THEN d.large_qty ELSE 0 END) AS mo_large_qty ,  ---调出箱数
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量
        SUM(CASE m.trans_no WHEN 'DI' THEN d.large_qty ELSE 0 END) AS mi_large_qty ,  --调入箱数

        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额
        ISNULL(AVG(CASE m.trans_no WHEN 'DO' THEN d.valid_price END), 0) AS mo_sale_price ,  ---调出价
        ISNULL(AVG(CASE m.trans_no WHEN 'DI' THEN d.valid_price END), 0) AS mi_sale_price , --调入价
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额
        " + costPriceStr + @"
        SUM(CASE m.trans_no
              WHEN 'DI'
              THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO'
              THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,--税额
        SUM(CASE m.trans_no
              WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt , ---调入不含税金额
        i.item_clsno AS item_clsno ,i.sale_price,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=i.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=i.pro_code2) as pro_code2,
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=i.pro_code3) as pro_code3,
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=i.pro_code4) as pro_code4,
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=i.pro_code5) as pro_code5,
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=i.pro_code6) as pro_code6
FROM    t_bd_item_info i
        INNER JOIN t_im_sheet_detail d ON i.item_no = d.item_no
        inner join t_im_sheet_master m on m.sheet_no=d.sheet_no and m.approve_flag='1' and (m.trans_no = 'DO' OR m.trans_no = 'DI')  and  m.order_status<>'5'
        inner join t_bd_branch_info C {1}
        inner join t_bd_branch_info C2 {2}
        left join t_bd_branch_mainsup b ON (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = b.branch_no  ) OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = b.branch_no )) and b.item_no = d.item_no
        inner join t_bd_supcust_info cc ON cc.supcust_no = isnull(b.supcust_no,i.main_supcust) and cc.supcust_flag='S'
        " + joinStr + @"
{0}
GROUP BY LEFT(m.branch_no,4),left(m.d_branch_no,4),i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.item_brand,i.pro_code1, i.pro_code2, i.pro_code3, i.pro_code4, i.pro_code5, i.pro_code6,i.sale_price,i.purchase_spec,isnull(b.supcust_no,i.main_supcust)";

            // The full-code variant differs in two ways. Branch columns and grouping use
            // m.branch_no and m.d_branch_no unchanged, and the case counts divide total quantity
            // by i.purchase_spec instead of summing d.large_qty. For example, 24 units with
            // purchase_spec 6 give 4. SQL Server raises a divide-by-zero error for any group whose
            // purchase_spec is 0.
            if (openBranch)
            {
                // The placeholders are {0} for the WHERE clause, {1} for C's ON clause and {2} for
                // C2's. They are filled by string.Format near the end, so any literal brace added
                // to this text must be doubled.
                sql = sql = @"
                        SELECT  m.branch_no AS branch_no ,---调出分店编码
                                branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = m.branch_no) ,--调出分店名称
                                m.d_branch_no AS d_branch_no ,--调入分店编码
                                d_branch_name = ( SELECT    branch_name FROM t_bd_branch_info WHERE branch_no = m.d_branch_no) ,--调入分店名称
                                i.item_no AS item_no ,  --款号
                                i.item_subno AS item_subno ,  --自编码
                                i.item_size ,
                                i.unit_no ,
                                " + strUpperFldSql + @"
                                isnull(b.supcust_no,i.main_supcust) as sup_no,--供应商编码
                                i.item_name AS item_name , --品名
                                i.item_brand AS item_brand ,--品牌
                                item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
                                SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
                                SUM((CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS mosale_total ,
                                SUM((CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS misale_total ,
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END)/i.purchase_spec AS mo_large_qty ,  ---调出箱数
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END)/i.purchase_spec AS mi_large_qty ,  --调入箱数

                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额
                                ISNULL(AVG(CASE m.trans_no WHEN 'DO' THEN d.valid_price END), 0) AS mo_sale_price ,  ---调出价
                                ISNULL(AVG(CASE m.trans_no WHEN 'DI' THEN d.valid_price END), 0) AS mi_sale_price , --调入价
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额

                                " + costPriceStr + @"
                                SUM(CASE m.trans_no
                                      WHEN 'DI'
                                      THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      WHEN 'DO'
                                      THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS tax_amt ,--税额
                                SUM(CASE m.trans_no
                                      WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mo_amt ,--调出不含税金额
                                SUM(CASE m.trans_no
                                      WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mi_amt , ---调入不含税金额
                                i.item_clsno AS item_clsno ,i.sale_price,
                                ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=i.pro_code1) as pro_code1,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=i.pro_code2) as pro_code2,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=i.pro_code3) as pro_code3,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=i.pro_code4) as pro_code4,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=i.pro_code5) as pro_code5,
                                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=i.pro_code6) as pro_code6
                        FROM    t_bd_item_info i
                                INNER JOIN t_im_sheet_detail d ON i.item_no = d.item_no
                                inner join t_im_sheet_master m on m.sheet_no=d.sheet_no and m.approve_flag='1' and (m.trans_no = 'DO' OR m.trans_no = 'DI')  and  m.order_status<>'5'
                                inner join t_bd_branch_info C {1}
                                 inner join t_bd_branch_info C2 {2}
                                left join t_bd_branch_mainsup b ON (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = b.branch_no  ) OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = b.branch_no )) and b.item_no = d.item_no
                                inner join t_bd_supcust_info cc ON cc.supcust_no = isnull(b.supcust_no,i.main_supcust) and cc.supcust_flag='S'
                                " + joinStr + @"
                        {0}
                        GROUP BY m.branch_no,m.d_branch_no,i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.item_brand,i.pro_code1, i.pro_code2, i.pro_code3, i.pro_code4, i.pro_code5, i.pro_code6,i.sale_price,i.purchase_spec,isnull(b.supcust_no,i.main_supcust)";

            }
            #endregion
            // strTmp collects AND clauses for the WHERE clause. strDoFrom and strDiFrom hold the
            // ON clauses that tie C to the sending branch and C2 to the receiving branch.
            StringBuilder strTmp = new StringBuilder();
            StringBuilder strDoFrom = new StringBuilder();
            StringBuilder strDiFrom = new StringBuilder();
            if (!openBranch)
            {
                // C and C2 are inner joins on the four-character prefixes. Lines whose sending or
                // receiving prefix has no row in t_bd_branch_info are dropped.
                strDoFrom.Append(@" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND LEFT(m.branch_no, 4) = C.branch_no  ");
                strDiFrom.Append(@" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND LEFT(m.d_branch_no, 4) = C2.branch_no  ");
            }
            else
            {
                // The full-code variant compares whole branch codes, to match the SELECT and GROUP
                // BY of that variant.
                strDoFrom.Append(@" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND m.branch_no = C.branch_no  ");
                strDiFrom.Append(@" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND m.d_branch_no = C2.branch_no  ");
            }
            // Each filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams applies the identical test, and the two must change together, or the SQL
            // will name a parameter that is never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive. GetParams widens a past end date to 23:59:59 of
                // that day.
                strTmp.Append(" AND m.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND m.work_date <= @endDate ");
            }
            // GetParams adds a trailing %, so sheet_no is a prefix match.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strTmp.Append("  AND m.sheet_no LIKE @sheet_no");
            }
            // The branch_no filter tests the full m.branch_no as a prefix, even when rows are
            // grouped by four-character prefix. For example, "0001" matches 0001, 000101 and
            // 000102.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND m.branch_no LIKE @branch_no");
            }
            // This is a prefix match on the receiving branch, with the % added in GetParams.
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            // The branch class filters cover three cases: both given restrict C (sending) and C2
            // (receiving) together; only branch_clsno restricts C; only m_branch_clsno restricts
            // C2. When neither is given, no class clause is added.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()) && conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND (c.branch_clsno LIKE @branch_clsno and  c2.branch_clsno LIKE @m_branch_clsno) ");
            }
            else if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()) && (!conditions.ContainsKey("m_branch_clsno") || string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim())))
            {
                strTmp.Append(" AND c.branch_clsno LIKE @branch_clsno ");
            }
            else if ((!conditions.ContainsKey("branch_clsno") || string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) && conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND c2.branch_clsno LIKE @m_branch_clsno ");
            }
            // Item number, class and brand all use prefix LIKE matches, with the % added in
            // GetParams.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND i.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND i.item_brand LIKE @item_brand");
            }
            // This is an exact match on the resolved supplier cc.supcust_no. That supplier comes
            // from t_bd_branch_mainsup when a row exists there, and otherwise from the item's main
            // supplier.
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                strTmp.Append(" AND cc.supcust_no = @main_supcust");
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                // trade_type is tested only against C, the sending-side branch row.
                strTmp.Append(" AND c.trade_type = @trade_type");
            }
            #region 数据权限控制
            // No branch restriction is added for operator "1001" or for any operator whose
            // super-grant flag is set.
            bool superFlag = _grantSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001" && superFlag == false)
            {
                if (isAreaLogin)
                {
                    // GetGrantBranch returns a list that is placed inside IN(...). DI lines must
                    // have a receiving prefix in the list, and DO lines a sending prefix in the
                    // list.
                    string branchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    strTmp.Append($" AND ((m.trans_no='DI' and left(m.d_branch_no,4) IN({branchs})) or (m.trans_no='DO' and left(m.branch_no,4) IN({branchs}))) ");
                    // On top of the branch list, this clause drops DI lines whose sending branch,
                    // and DO lines whose receiving branch, is a four-character branch with a
                    // branch_header other than '0000'.
                    strTmp.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // For branch "0000", the sending branch row C must have branch_header
                        // '0000'. The same counterpart exclusion as the area login is also
                        // applied.
                        strTmp.Append("  and C.branch_header='0000'");

                        strTmp.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                    }
                    else
                    {
                        // Each single quote is doubled so the branch code stays inside the quoted
                        // literal it is written into. A null branch code becomes an empty string.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        // For a header branch, the first four characters of m.branch_flag must be
                        // either a branch headed by the current branch or the current branch
                        // itself when its trade_type is '1'. For any other branch, only DO lines
                        // sent from its prefix and DI lines received into its prefix are kept.
                        if (IsBranchHeader(currentBranchNo))
                            strTmp.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo +
                                        "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        else
                            strTmp.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + safeBranchNo +
                                              "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + safeBranchNo + "')) ");
                    }
                }
            }
            // When price data authorization is on, the result depends on CheckDataGrant. If the
            // operator has no data right at all, AND 1=2 returns an empty report. A right of a
            // type other than ItemBrand or ClassBrand adds no clause.
            var query = UsePriceDataAuthorization();
            DataRightType rightType = default(DataRightType);
            string rightConditions = null;
            var hasDataRight = CheckDataGrant(currentOperId, out rightType, out rightConditions);
            if (query)
            {
                if (hasDataRight)
                {
                    if (rightType == DataRightType.ItemBrand)
                    {
                        // When brand_one_level_6bit is "1", brands must match the granted list
                        // exactly. Otherwise the first two or the first one character is compared.
                        // For example, item_brand "0312" passes if "03" or "0" is granted.
                        var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            strTmp.AppendFormat(" AND (i.item_brand IN({0})) ", rightConditions);
                        }
                        else
                        {
                            strTmp.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", rightConditions);
                        }
                    }
                    else if (rightType == DataRightType.ClassBrand)
                    {
                        // Class rights compare the first two or the first one character of
                        // item_clsno with the granted list.
                        strTmp.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", rightConditions);
                    }
                }
                else
                    strTmp.Append(" AND 1=2");
            }
            #endregion
            // The leading 1=1 lets every collected clause begin with AND. With no clauses, {0}
            // becomes empty and GROUP BY follows the joins directly.
            string whereConditions = strTmp.Length > 0 ? string.Format(" WHERE 1=1 {0}", strTmp.ToString()) : "";
            // Argument order follows the placeholders: WHERE text, then C's ON clause, then C2's
            // ON clause.
            string sqlBuild = string.Format(sql, whereConditions, strDoFrom.ToString(), strDiFrom.ToString());
            return sqlBuild;
        }

        /// <summary>
        /// Supplies the totals row over the report columns by alias. Only additive columns are
        /// listed; per-unit columns such as mo_sale_price, mi_sale_price and the cost prices are
        /// not.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_total) AS sale_total,SUM(mosale_total) AS mosale_total,SUM(misale_total) AS misale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt,SUM(mo_large_qty) AS mo_large_qty,SUM(mi_large_qty) AS mi_large_qty";
        }

        /// <summary>
        /// Sorts by the branch_no alias. In the default variant this is the four-character sending
        /// prefix; in the full-code variant it is the whole sending branch code.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds the parameter values for the markers GetSqlString emits. time, when given,
        /// replaces the end bound for ranges that reach today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null conversion result falls back to the fixed early bound below, so the
                // parameter is still added to match the SQL clause.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    begin = beginDate.Value;
                paras.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var inputEndDate = conditions["endDate"].ToObject<DateTime?>();
                // This fixed bound is used only when the end date converts to null, keeping
                // @endDate present for the clause GetSqlString added.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (inputEndDate.HasValue)
                {
                    // If the end day is today or later and time is supplied, the bound becomes
                    // time. Otherwise it becomes the end day at 23:59:59. For example, a past end
                    // day D yields D 23:59:59, so all of that day's sheets are included.
                    if (DateTime.Compare(inputEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = inputEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and given a trailing %, so " 01 " becomes "01%" and matches
                // any branch code starting with 01.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@m_branch_clsno", conditions["m_branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                // No % is added here, to match the = comparison on cc.supcust_no.
                paras.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                // trade_type is also passed without %, because the SQL compares it with =.
                paras.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return paras;
        }
    }
}
