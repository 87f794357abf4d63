/*
 * Builds and runs the item query report: item master rows (a) joined to branch price rows (b),
 * where each branch price overrides the master price through ISNULL, code columns are turned into
 * display labels, and supplier columns can be masked. Query calls the seven-argument GetSqlString,
 * which returns a SELECT with a "{0}" slot filled by a WHERE clause, and GetParams supplies the
 * @-parameters. Both methods test the same conditions, so a placeholder appears only when its
 * parameter is supplied. Query wraps the SQL in a CTE that numbers rows for sorting, filtering and
 * paging, then runs it inside a read-uncommitted transaction.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Report service whose rows map to RptItemQueryDTO. It supplies the SQL, parameters and
    /// default sort that its own Query method puts together.
    /// </summary>
    public class RptItemQueryAppService : BaseReportAppService<RptItemQueryDTO>
    {
        /// <summary>
        /// Override variant. It inner-joins the price table on an exact branch number, so an item
        /// appears only if it has a price row for that one branch. Under area login it first swaps
        /// in the first granted branch. Supplier columns come from b.supcust_no, and there is an
        /// extra stock filter and an item_status filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var branchNo = currentBranchNo;

            var areaLength = 0;

            //分区登录
            if (isAreaLogin)
            {
                areaLength = currentAreaNo.Trim().Length;

                IOperGrantService _srv = new OperGrantService();
                // Gets the branches granted to this area and uses the first one for the price
                // join. If the list is empty, branchNo keeps the current branch.
                List<string> branchNoList = _srv.GetGrantBranch(string.Empty, "0000", isAreaLogin, currentAreaNo).GrantBranchNoList();

                if (branchNoList.Count > 0)
                    branchNo = branchNoList.FirstOrDefault();
            }

            var sb = new StringBuilder();

            #region 查询条件
            // A non-empty branch_no condition adds a LIKE filter (GetParams appends "%") and also
            // replaces branchNo. Because this runs after the area step, the typed branch wins for
            // both the join and the sale-price function.
            if (conditions.Keys.Contains("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.AppendFormat(" and b.branch_no like @branch_no ");
                branchNo = conditions["branch_no"].ToObject<string>().Trim();
            }
            #endregion

            bool show_sup = false;
            BranchService _service = new BranchService();
            // Real supplier columns are shown only for branch "0000" or when GetIsSupVisible
            // returns "1". Otherwise the literal '****' is put in their place, so the column set
            // the DTO maps to stays the same.
            if (currentBranchNo == "0000" || _service.GetIsSupVisible(currentBranchNo) == "1")
            {
                show_sup = true;
            }
            var sqlString = new StringBuilder();
            sqlString.Append(@"SELECT a.item_no, a.item_subno, a.item_name, a.item_subname,a.item_englishname,a.vip_acc_num,a.item_supcust,");
            sqlString.Append(@" a.item_rem, a.item_clsno,c.item_clsname, a.item_brand, d.item_brandname,");
            sqlString.Append(@"a.unit_no, a.item_size, a.purchase_spec,a.product_area,");
            // The branch value wins and the master value fills in when the branch column is NULL.
            // For example, b.sale_price NULL and a.sale_price 12.5 give 12.5.
            sqlString.Append(@"ISNULL(b.scheme_price, a.scheme_price) as scheme_price,");
            sqlString.Append(@"ISNULL(b.base_price, a.base_price) as base_price,");
            sqlString.Append(@"ISNULL(b.sale_price, a.sale_price) as sale_price,");
            sqlString.Append(@"ISNULL(b.vip_price, a.vip_price) as vip_price,");
            sqlString.Append(@"ISNULL(b.vip_price2, a.vip_price2) as vip_price2,");
            sqlString.Append(@"ISNULL(b.vip_price3, a.vip_price3) as vip_price3,");
            sqlString.Append(@"ISNULL(b.vip_price4, a.vip_price4) as vip_price4,");
            sqlString.Append(@"ISNULL(b.vip_price5, a.vip_price5) as vip_price5,");
            sqlString.Append(@"ISNULL(b.base_price1, a.base_price1) as base_price1,");
            sqlString.Append(@"ISNULL(b.base_price2, a.base_price2) as base_price2,");
            sqlString.Append(@"ISNULL(b.base_price3, a.base_price3) as base_price3,");
            sqlString.Append(@"ISNULL(b.base_price4, a.base_price4) as base_price4,");
            sqlString.Append(@"ISNULL(b.base_price5, a.base_price5) as base_price5,");
            sqlString.Append(@"ISNULL(b.base_price6, a.base_price6) as base_price6,");
            sqlString.Append(@"ISNULL(b.base_price7, a.base_price7) as base_price7,");
            sqlString.Append(@"ISNULL(b.base_price8, a.base_price8) as base_price8,");
            // The price column comes from a database function given the item and the joined branch
            // number, not from the price table columns directly.
            sqlString.Append(@"dbo.fn_get_branch_price(a.item_no,'price',b.branch_no) as price,");
            // return_rate is split by dpfm_type. Type 0 puts it in return_rate, type 1 puts it in
            // return_rate_p, and the other column gets 0. For example, type 1 with rate 0.05 gives
            // return_rate 0 and return_rate_p 0.05.
            sqlString.Append(@"(case dpfm_type when 0 then a.return_rate else 0 end) as return_rate,");
            sqlString.Append(@"(case dpfm_type when 1 then a.return_rate else 0 end) as return_rate_p,");
            if (show_sup)
            {
                sqlString.Append(@"a.sale_min_price ,b.supcust_no as supcust_no,e.sup_name as supcust_name,a.item_sup_flag as d ,");
            }
            else
            {
                sqlString.Append(@"a.sale_min_price ,'****' as supcust_no,'****' as supcust_name,a.item_sup_flag as d ,");
            }
            // Takes the valid price from the latest approved 'PI' sheet (by work_date, newest
            // first) whose branch number starts with the joined branch. It reads with nolock hints
            // and yields NULL when no such sheet exists.
            sqlString.Append(@"last_valid_price=(select top 1 isnull(psd.valid_price,0) from t_pm_sheet_master psm  with(nolock) left join t_pm_sheet_detail psd with(nolock)  on  psm.sheet_no=psd.sheet_no where psd.item_no=a.item_no and psm.approve_flag='1' and trans_no='PI' and psm.branch_no like (b.branch_no+'%') order by psm.work_date desc),");
            sqlString.Append(@"(select code_name from t_bd_base_code where type_no = 'SW' and t_bd_base_code.code_id =  a.item_sup_flag) as item_sup_flag,  ");
            sqlString.Append(@"a.build_date,  a.modify_date,dbo.fn_get_oper_name(a.modify_oper_id) as last_modi_man,");
            sqlString.Append(@"dbo.fn_get_oper_name(a.new_oper_id) as build_man,change_price,en_dis,en_gift, ");
            // Alias e carries the raw effective flag code, and the sale_flag column that follows
            // gets its label. f and g pair with combine_sta and measure_flag the same way.
            sqlString.Append(@"ISNULL(b.sale_flag, a.sale_flag) as e,");
            // Codes '0' to '3' map to labels. The CASE has no ELSE, so any other code, or a NULL,
            // gives NULL.
            sqlString.Append(@"(case ISNULL(b.sale_flag, a.sale_flag) when '0' then '正常' when '1' then '停售' when '2' then '淘汰'  when '3' then '停购' end) as sale_flag,  ");
            sqlString.Append(@"vip_acc_flag,purchase_tax,sale_tax,item_stock,a.combine_sta as f,");
            // combine_sta codes '0' to '4', 'A' and 'P' get labels. Any other code gives NULL.
            sqlString.Append(@"(case combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta, ");
            sqlString.Append(@"base_sn_flag,  a.measure_flag as g,");
            // Unlike the two CASEs above, this one has an ELSE, so an unknown measure_flag shows
            // the same label as '0'.
            sqlString.Append(@"(case measure_flag when '0' then '普通' when '1' then '计重' when '2' then '计数' else '普通' end) as measure_flag, ");
            sqlString.Append(@"branch_price,s1.code_name as pro_code1,s2.code_name as pro_code2,s3.code_name as pro_code3,s4.code_name as pro_code4,");
            sqlString.Append(@"s5.code_name as pro_code5,s6.code_name as pro_code6, ");
            sqlString.Append(@" a.pro_code7,a.pro_code8,a.pro_code9, ");
            // avg_rate is (sale price − price) / sale price, using branch values first. A zero
            // sale price returns 0 instead of dividing. For example, sale 10 and price 7 give 0.3.
            sqlString.Append(@"(case when ISNULL(b.sale_price, a.sale_price) =0 then 0 ");
            sqlString.Append(@"else (ISNULL(b.sale_price, a.sale_price) -ISNULL(b.price, a.price))/ISNULL(b.sale_price, a.sale_price) end) as avg_rate,  ");
            sqlString.Append("CASE a.stock_type WHEN 'B' THEN '标准' WHEN 'P' THEN '批次' ELSE '其他' END AS stock_type,");
            // Same margin as avg_rate, but the cost comes from fn_get_branch_price. For example,
            // sale 20 and function price 15 give 0.25.
            sqlString.Append(" CASE ISNULL(b.sale_price, a.sale_price) WHEN 0 THEN 0 else     (ISNULL(b.sale_price, a.sale_price)-dbo.fn_get_branch_price(a.item_no,'price',b.branch_no))/ISNULL(b.sale_price, a.sale_price) end AS gross_profit_rate,b.cost_price ");
            // Apostrophes in branchNo are doubled before it is put into the literal, e.g. O'B
            // becomes O''B. The inner join drops items that have no price row for that exact
            // branch.
            sqlString.AppendFormat(@" FROM t_bd_item_info a Inner JOIN t_pc_branch_price b ON b.branch_no = '{0}' and a.item_no = b.item_no", EscapeSqlValue(branchNo));
            sqlString.Append(@" LEFT JOIN t_bd_item_cls c ON c.item_clsno = a.item_clsno");
            sqlString.Append(@" LEFT JOIN t_bd_item_brand d ON d.item_brand = a.item_brand");
            sqlString.Append(@" LEFT JOIN t_bd_supcust_info e ON e.supcust_no = b.supcust_no");
            // Six left joins to the base-code table, one per type S1 to S6, so a missing code
            // gives a NULL name instead of removing the item.
            sqlString.Append(@" LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = a.pro_code1");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = a.pro_code2");
            sqlString.Append(@"	LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = a.pro_code3");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = a.pro_code4");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = a.pro_code5");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = a.pro_code6");
            // Format slot for the WHERE clause, filled later by string.Format. Any other brace
            // added to this SQL would be read as a format item.
            sqlString.Append(@" {0}");


            #region 查询条件
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_subno like @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ISysSettingService _sysSetSrv = new SysSettingService();
                // GetParams checks the same setting. When it is on, the brand is matched exactly
                // with no wildcard; when it is off, a "%" is appended for a prefix match.
                var is_one_brand_6bit = _sysSetSrv.ShowSysVarId("brand_one_level_6bit");
                if (is_one_brand_6bit)
                {
                    sb.Append(" AND a.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND a.item_brand like @item_brand");
                }
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (isnull(a.item_rem,'') like @item_rem)");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (b.supcust_no like @supcust_no)");
            }

            if (conditions.Keys.Contains("sale_price") &&
                !string.IsNullOrEmpty(conditions["sale_price"].ToObject<string>().Trim()))
            {
                // The branch number is put in as an escaped literal and the trade type without
                // quotes. The operator comes from the GetSaleOperator whitelist. A sale_price
                // condition needs a sale_operator key too; otherwise the dictionary indexer throws
                // KeyNotFoundException.
                sb.AppendFormat(" and dbo.fn_get_item_price(a.item_no ,'sale_price','{0}',{1}) " +
                                GetSaleOperator(conditions["sale_operator"].ToObject<string>()) +
                                "@sale_price ", EscapeSqlValue(branchNo), currentBranchTradeType);
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (isnull(a.item_name,'')  like  @item_name)");
            }
            // A boolean condition with no parameter. Only a true value restricts rows to stocked
            // items.
            if (conditions.ContainsKey("is_item_stock") &&
                conditions["is_item_stock"].ToObject<bool>())
            {
                sb.Append(" AND (a.item_stock='1')  ");
            }
            if (conditions.ContainsKey("item_status") && !string.IsNullOrEmpty(conditions["item_status"].ToObject<string>().Trim()))
            {
                // Compares the effective flag (branch first, then master) with the exact status
                // value from GetParams.
                sb.Append(" AND ISNULL(b.sale_flag, a.sale_flag) = @item_status  ");
            }
            #endregion

            #region 分支限权
            var type = default(DataRightType);
            string dataRightParams = null;
            // Rows are restricted only when price data authorization is on and CheckDataGrant
            // returns true. In this variant, an operator with no grant gets no extra restriction.
            // dataRightParams is inserted verbatim inside IN(...), so it must already be a
            // ready-to-use SQL value list.
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            var isGrant = CheckDataGrant(currentOperId, out type, out dataRightParams);
            if (usePriceDataAuthorization)
            {
                if (isGrant)
                {
                    if (type == DataRightType.Brand)
                    {
                        var brand_1bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_1bit == "1")
                        {
                            // With the setting "1", brands must appear in the list exactly.
                            // Otherwise the first two or the first one characters are checked, so
                            // brand "0312" matches a list holding '03' or '0'.
                            sb.AppendFormat(" AND (a.item_brand IN({0})) ", dataRightParams);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataRightParams);
                        }
                    }
                    else if (type == DataRightType.Class)
                    {
                        // Class rights use the same prefix test: the first two or the first one
                        // characters of item_clsno must be in the list.
                        sb.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataRightParams);
                    }
                }
            }
            #endregion

            // With no fragments there is no WHERE at all. Otherwise the "1=1" lets every fragment
            // start with AND.
            var whereString = sb.Length > 0 ? string.Format("where 1=1 {0}", sb.ToString()) : "";

            string sql = string.Format(sqlString.ToString(), whereString);

            return sql;
        }
        /// <summary>
        /// Variant that Query calls. It left-joins price rows whose branch starts with branchNo, so
        /// one item can appear once per matching branch (e.g. "01" matches "01" and "0101"). It
        /// takes the supplier from a.main_supcust, shows yes/no labels, computes the margin from
        /// master prices, denies access with no grant, and limits suppliers by branch grant.
        /// </summary>
        protected string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, bool? isExport = false)
        {
            var branchNo = currentBranchNo;
            var sb = new StringBuilder();

            #region 查询条件
            if (conditions.Keys.Contains("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.AppendFormat(" and b.branch_no like @branch_no ");
                branchNo = conditions["branch_no"].ToObject<string>().Trim();
            }
            #endregion

            var sqlString = new StringBuilder();
            bool show_sup = false;
            BranchService _service = new BranchService();
            if (currentBranchNo == "0000" || _service.GetIsSupVisible(currentBranchNo) == "1")
            {
                show_sup = true;
            }
            sqlString.Append(@"SELECT a.item_no, a.item_subno, a.item_name, a.item_subname,a.item_englishname,a.item_supcust,");
            sqlString.Append(@" a.item_rem, a.item_clsno,c.item_clsname, a.item_brand, d.item_brandname,");
            sqlString.Append(@"a.unit_no, a.item_size, a.purchase_spec,a.product_area,");
            sqlString.Append(@"ISNULL(b.scheme_price, a.scheme_price) as scheme_price,");
            sqlString.Append(@"ISNULL(b.base_price, a.base_price) as base_price,");
            sqlString.Append(@"ISNULL(b.sale_price, a.sale_price) as sale_price,");
            sqlString.Append(@"ISNULL(b.vip_price, a.vip_price) as vip_price,");
            sqlString.Append(@"ISNULL(b.vip_price2, a.vip_price2) as vip_price2,");
            sqlString.Append(@"ISNULL(b.vip_price3, a.vip_price3) as vip_price3,");
            sqlString.Append(@"ISNULL(b.vip_price4, a.vip_price4) as vip_price4,");
            sqlString.Append(@"ISNULL(b.vip_price5, a.vip_price5) as vip_price5,");
            sqlString.Append(@"ISNULL(b.base_price1, a.base_price1) as base_price1,");
            sqlString.Append(@"ISNULL(b.base_price2, a.base_price2) as base_price2,");
            sqlString.Append(@"ISNULL(b.base_price3, a.base_price3) as base_price3,");
            sqlString.Append(@"ISNULL(b.base_price4, a.base_price4) as base_price4,");
            sqlString.Append(@"ISNULL(b.base_price5, a.base_price5) as base_price5,");
            sqlString.Append(@"ISNULL(b.base_price6, a.base_price6) as base_price6,");
            sqlString.Append(@"ISNULL(b.base_price7, a.base_price7) as base_price7,");
            sqlString.Append(@"ISNULL(b.base_price8, a.base_price8) as base_price8,");
            sqlString.Append(@"dbo.fn_get_branch_price(a.item_no,'price',b.branch_no) as price,");
            sqlString.Append(@"(case dpfm_type when 0 then a.return_rate else 0 end) as return_rate,");
            sqlString.Append(@"(case dpfm_type when 1 then a.return_rate else 0 end) as return_rate_p,");
            if (show_sup)
            {
                sqlString.Append(@"a.sale_min_price ,a.main_supcust as supcust_no,e.sup_name as supcust_name,a.item_sup_flag as d ,");
            }
            else
            {
                sqlString.Append(@"a.sale_min_price ,'****' as supcust_no,'****' as supcust_name,a.item_sup_flag as d ,");
            }
            sqlString.Append(@"last_valid_price=(select top 1 isnull(psd.valid_price,0) from t_pm_sheet_master psm  with(nolock) left join t_pm_sheet_detail psd with(nolock)  on  psm.sheet_no=psd.sheet_no where psd.item_no=a.item_no and psm.approve_flag='1' and trans_no='PI' and psm.branch_no like (b.branch_no+'%') order by psm.work_date desc),");
            sqlString.Append(@"(select code_name from t_bd_base_code where type_no = 'SW' and t_bd_base_code.code_id =  a.item_sup_flag) as item_sup_flag,  ");
            sqlString.Append(@"a.build_date,  a.modify_date,dbo.fn_get_oper_name(a.modify_oper_id) as last_modi_man,");
            // Each flag shows the yes label only when it equals '1'. Any other value, NULL
            // included, shows the no label.
            sqlString.Append(@"dbo.fn_get_oper_name(a.new_oper_id) as build_man,case when change_price = '1' then '是' else '否' end change_price,case when en_dis = '1' then '是' else '否' end en_dis,case when en_gift = '1' then '是' else '否' end en_gift, ");
            sqlString.Append(@"ISNULL(b.sale_flag, a.sale_flag) as e,");
            sqlString.Append(@"(case ISNULL(b.sale_flag, a.sale_flag) when '0' then '正常' when '1' then '停售' when '2' then '淘汰'  when '3' then '停购' end) as sale_flag,  ");
            sqlString.Append(@"case when vip_acc_flag = '1' then '是' else '否' end vip_acc_flag,purchase_tax,sale_tax,case when item_stock='1' then '是' else '否' end item_stock,a.combine_sta as f,");
            sqlString.Append(@"(case combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' when '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) as combine_sta, ");
            sqlString.Append(@"base_sn_flag,  a.measure_flag as g,");
            sqlString.Append(@"(case measure_flag when '0' then '普通' when '1' then '计重' when '2' then '计数' else '普通' end) as measure_flag, ");
            sqlString.Append(@"case when branch_price = '1' then '是' else '否' end branch_price ,s1.code_name as pro_code1,s2.code_name as pro_code2,s3.code_name as pro_code3,s4.code_name as pro_code4,");
            sqlString.Append(@"s5.code_name as pro_code5,s6.code_name as pro_code6, ");
            sqlString.Append(@" a.pro_code7,a.pro_code8,a.pro_code9, ");
            sqlString.Append(@"(case when ISNULL(b.sale_price, a.sale_price) =0 then 0 ");
            sqlString.Append(@"else (ISNULL(b.sale_price, a.sale_price) -ISNULL(b.price, a.price))/ISNULL(b.sale_price, a.sale_price) end) as avg_rate,  ");
            sqlString.Append("CASE a.stock_type WHEN 'B' THEN '标准' WHEN 'P' THEN '批次' ELSE '其他' END AS stock_type,");
            // Uses master prices only. A NULL sale price counts as 0 and gives 0, and a NULL price
            // counts as 0, so sale 20 with price NULL gives (20 − 0) / 20 = 1.
            sqlString.Append("CASE ISNULL(a.sale_price,0) WHEN 0 THEN 0 ELSE (a.sale_price-ISNULL(a.price,0))/a.sale_price END AS gross_profit_rate,b.cost_price ");

            // Prefix LIKE on the escaped branchNo. An empty branchNo makes the pattern '%', which
            // matches every branch.
            sqlString.AppendFormat(@" FROM t_bd_item_info a LEFT JOIN t_pc_branch_price b ON b.branch_no like '{0}%' and a.item_no = b.item_no", EscapeSqlValue(branchNo));
            sqlString.Append(@" LEFT JOIN t_bd_item_cls c ON c.item_clsno = a.item_clsno");
            sqlString.Append(@" LEFT JOIN t_bd_item_brand d ON d.item_brand = a.item_brand");
            // The supplier comes from the item's main_supcust. The branch_grant tests added below
            // read this joined row, so an item with no supplier row fails those tests.
            sqlString.Append(@" LEFT JOIN t_bd_supcust_info e ON e.supcust_no = a.main_supcust");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id = a.pro_code1");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id = a.pro_code2");
            sqlString.Append(@"	LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id = a.pro_code3");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id = a.pro_code4");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id = a.pro_code5");
            sqlString.Append(@" LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id = a.pro_code6");
            sqlString.Append(@" {0}");

            // Added in every call, so this variant always has a WHERE clause. Because it compares
            // a and b in WHERE, items with no matching price row are dropped despite the LEFT
            // JOIN.
            sb.Append(" and a.item_no = b.item_no ");
            #region 查询条件
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_subno like @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (isnull(a.item_rem,'') like @item_rem)");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Supplier filter on the item's main supplier, with the value shaped by GetParams
                // (exact inside brackets, prefix otherwise).
                sb.Append(" AND  (a.main_supcust like @supcust_no)");
            }

            if (conditions.Keys.Contains("sale_price") &&
                !string.IsNullOrEmpty(conditions["sale_price"].ToObject<string>().Trim()))
            {
                sb.AppendFormat(" and dbo.fn_get_item_price(a.item_no ,'sale_price','{0}',{1}) " +
                                GetSaleOperator(conditions["sale_operator"].ToObject<string>()) +
                                "@sale_price ", EscapeSqlValue(branchNo), currentBranchTradeType);
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (isnull(a.item_name,'')  like  @item_name)");
            }
            #endregion

            #region 分支限权
            var type = default(DataRightType);
            string dataRightParams = null;
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            var isGrant = CheckDataGrant(currentOperId, out type, out dataRightParams);
            if (usePriceDataAuthorization)
            {
                if (isGrant)
                {
                    if (type == DataRightType.Brand)
                    {
                        var brand_1bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_1bit == "1")
                        {
                            sb.AppendFormat(" AND (a.item_brand IN({0})) ", dataRightParams);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataRightParams);
                        }
                    }
                    else if (type == DataRightType.Class)
                    {
                        sb.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataRightParams);
                    }
                }
                else
                {
                    // In this variant, when authorization is on but CheckDataGrant fails, 1=2
                    // makes the query return no rows.
                    sb.Append(" AND 1=2");
                }
            }
            #endregion

            #region 菜单数据权限设置
            // Operator "1001" skips the branch-grant block. Every other operator is limited by the
            // grant of the login branch, and an unknown branch gets no rows.
            if (currentOperId != "1001")
            {
                BranchService _service2 = new BranchService();
                t_bd_branch_info branchInfo = _service2.GetBranchInfo(currentBranchNo);
                if (branchInfo != null)
                {
                    // The restricted path runs for branches with trade_type "1" or a header other
                    // than "0000". All other branches see only suppliers granted to "0000".
                    if (branchInfo.trade_type == "1" || branchInfo.branch_header != "0000")
                    {
                        // The organisation checked is the branch itself when trade_type is "1",
                        // and its header branch otherwise.
                        string branch_org = branchInfo.trade_type == "1" ? branchInfo.branch_no : branchInfo.branch_header;
                        if (branchInfo.trade_type == "1")
                        {
                            // Suppliers granted to the branch itself, plus those granted to "0000"
                            // when the branch's isSupVisible is "1". The OR terms are grouped in
                            // parentheses so they combine with the earlier ANDs.
                            sb.AppendFormat(" and ( e.branch_grant = '{0}' ", branch_org);
                            if (branchInfo.isSupVisible == "1")
                            {
                                sb.AppendFormat(" or e.branch_grant = '{0}' ", "0000");
                            }
                            sb.Append(" )");
                        }
                        else
                        {
                            // Starts from 1=2, so nothing matches unless isSupVisible adds the
                            // header's suppliers, and then "0000" ones when the header is also
                            // visible. For example, with header "01", the branch visible and the
                            // header not visible, only branch_grant '01' matches.
                            sb.AppendFormat(" and ( 1=2 ");
                            if (branchInfo.isSupVisible == "1")
                            {
                                sb.AppendFormat(" or e.branch_grant = '{0}' ", branch_org);
                                t_bd_branch_info branchHeadInfo = _service2.GetBranchInfo(branch_org);
                                if (branchHeadInfo.isSupVisible == "1")
                                {
                                    sb.AppendFormat(" or e.branch_grant = '{0}' ", "0000");
                                }
                            }
                            sb.Append(" )");
                        }
                    }
                    else
                    {
                        sb.AppendFormat(" and e.branch_grant = '{0}' ", "0000");
                    }
                }
                else
                {
                    sb.Append(" and 1=2 ");
                }
            }
            #endregion
            // sb always holds the join condition added earlier, so here the WHERE clause is always
            // produced.
            var whereString = sb.Length > 0 ? string.Format("where 1=1 {0}", sb.ToString()) : "";

            string sql = string.Format(sqlString.ToString(), whereString);

            return sql;
        }
        /// <summary>
        /// This report has no summary query, so an empty string is returned.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        /// <summary>
        /// The sort column Query falls back on when no sort is given or the given one fails its
        /// pattern check.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Builds a parameter for each filled condition. Each value is trimmed first and gets "%"
        /// added for prefix or contains matching, so the LIKE fragments in GetSqlString match as
        /// intended.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ret = new List<SqlParameter>();

            if (conditions.Keys.Contains("supcust_no") &&
                !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supplyNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and holds ']' is cut to the text between them and
                // used with no wildcard. For example, "[S001]Acme" gives "S001" through
                // Substring(1, 5 − 1). Any other value becomes a prefix, e.g. "S00" gives "S00%".
                if (supplyNo.IndexOf('[') == 0 && supplyNo.Contains('[') && supplyNo.Contains(']'))
                {
                    supplyNo = supplyNo.Substring(1, supplyNo.IndexOf(']') - 1);
                    ret.Add(new SqlParameter("@supcust_no", supplyNo));
                }
                else
                {
                    ret.Add(new SqlParameter("@supcust_no", supplyNo + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ISysSettingService _sysSetSrv = new SysSettingService();
                var is_one_brand_6bit = _sysSetSrv.ShowSysVarId("brand_one_level_6bit");
                if (is_one_brand_6bit)
                {
                    ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Declared as VarChar of size 40 and wrapped in "%" on both sides, so "123"
                // matches any item number containing 123.
                var item_no = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                item_no.Value = "%" + conditions["item_no"].ToObject<string>().Trim() + "%";
                ret.Add(item_no);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Class and sub-number are prefix matches: "01" becomes "01%".
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                // Remark and name are contains matches, wrapped like item_no.
                ret.Add(new SqlParameter("@item_rem", "%" + conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.Keys.Contains("sale_price") &&
                !string.IsNullOrEmpty(conditions["sale_price"].ToObject<string>().Trim()))
            {
                // The sale price is parsed with the current culture, and text that is not a number
                // throws FormatException. The operator parameter is also added, but the SQL puts
                // the operator in as text, not through this parameter.
                ret.Add(new SqlParameter("@sale_price", Convert.ToDecimal(conditions["sale_price"].ToObject<string>().Trim())));
                ret.Add(new SqlParameter("@sale_operator", conditions["sale_operator"].ToObject<string>().Trim()));
            }

            if (conditions.Keys.Contains("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match that goes with the branch_no LIKE fragment.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_status") && !string.IsNullOrEmpty(conditions["item_status"].ToObject<string>().Trim()))
            {
                // Exact status code for the equality test on the effective sale flag.
                ret.Add(new SqlParameter("@item_status", conditions["item_status"].ToObject<string>().Trim()));
            }
            return ret;
        }

        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a single-quoted SQL literal, e.g.
        /// O'Neil becomes O''Neil. Null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the trimmed operator only if it is one of the seven listed comparisons. Anything
        /// else, null included, becomes "=", e.g. " &gt;= " gives "&gt;=" and "LIKE" gives "=".
        /// </summary>
        private static string GetSaleOperator(string saleOperator)
        {
            var op = (saleOperator ?? string.Empty).Trim();
            switch (op)
            {
                case "=":
                case ">":
                case "<":
                case ">=":
                case "<=":
                case "<>":
                case "!=":
                    return op;
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Returns true when at least one supplier row has both the given number and flag. A null
        /// argument is sent as an empty string.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository _repository = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var retSupply = _repository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (retSupply.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the SQL from the seven-argument overload and the parameters from GetParams, then
        /// takes an optional grid filter through GridFilter.Checked. An empty SQL string throws
        /// ArgumentNullException before anything runs.
        /// </summary>
        public List<RptItemQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,
            DateTime? time, bool? isExport = false)
        {
            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, isExport);
            var parameters = GetParams(conditions, time);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;

            if (conditions.ContainsKey("filter"))
                filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int begin = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            int length = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;
            var sortString = defaultSort;
            // A caller's sort is used only if it is letters, digits, underscores and dots. The
            // ASC/DESC keyword depends only on whether sort was non-empty, so a rejected sort
            // still adds a direction to item_no.
            if (!string.IsNullOrEmpty(sort) && System.Text.RegularExpressions.Regex.IsMatch(sort, @"^[A-Za-z0-9_\.]+$"))
                sortString = sort;
            // det is the report query, ret numbers its rows as rn in sort order and applies the
            // filter, and the outer select keeps the rn range with both ends included. For
            // example, begin 21 and end 40 return 20 rows. Each bound is added independently.
            var querySql = string.Format("WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}", sql, sortString, 
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "" , 
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "" ,
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // Runs at read-uncommitted isolation. ToList must run before Commit because SqlQuery
            // runs only when enumerated. On failure the transaction is rolled back and the
            // exception is thrown again.
            using (var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var rawSqlQuery = Repository.Database.SqlQuery<RptItemQueryDTO>(querySql, parameters.ToArray());

                    var ret = rawSqlQuery.ToList();
                    transaction.Commit();

                    return ret;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the open_sysfile_log setting is on. Otherwise it inserts one
        /// parameterised row into t_sys_operator_log. A failure is written into err as text and
        /// rolled back, not thrown; err is left unchanged on success.
        /// </summary>
        private void InsertLog(string OperId, string LoginBranchNo,ref string err)
        {
            ISysSettingService _srv = new SysSettingService();
            bool isOpen = _srv.ShowSysVarId("open_sysfile_log");
            if (!isOpen) return;
            var modu = "商品查询";
            var desc = string.Format("用户{0}，登录机构{1}在商品查询进行导出操作", OperId, LoginBranchNo);
            var modify_type = "U";
            var modify_value = "";
            var _table_name = "t_bd_item_info";
            var sql = new StringBuilder();
            sql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            sql.AppendFormat(") values (");
            sql.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            sql.AppendFormat(") ");
            // modify_values is cut to a display width of 30 by GetSubString, which leaves the
            // empty modify_value unchanged. The machine name is stored in upper case.
            var logParams = new object[]
            {
                new SqlParameter("@oper_date", DateTime.Now),
                new SqlParameter("@oper_id", OperId ?? string.Empty),
                new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                new SqlParameter("@trans_no", "商品查询-导出"),
                new SqlParameter("@branch_no", LoginBranchNo ?? string.Empty),
                new SqlParameter("@description", desc),
                new SqlParameter("@memo", "后台数据库日志"),
                new SqlParameter("@modify_type", "U"),
                new SqlParameter("@modify_values", GetSubString(modify_value, 30)),
                new SqlParameter("@table_name", _table_name)
            };
            using (var transaction = Repository.Database.BeginTransaction())
            {
                try
                {
                   
                    Repository.Database.ExecuteSqlCommand(sql.ToString(), logParams);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Counts each character in the U+4E00–U+9FA5 range as width 2 and any other as 1. As soon
        /// as the running width passes length, it returns the characters that fit plus "..". For
        /// example, length 5 and "ab中文c" give widths 1, 2, 4, 6 and return "ab中..". str must not be
        /// null.
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string str1 = str;////原始字符串     
            int length1 = 0;////记录截取的字符*2的长度，一个汉字两个长度，字母（1个长度）     
            int length2 = 0;////记录字符串的长度， 避免下面for循环中使用str.length()     
            for (int i = 0; i < str1.Length; i++)
            {
                // Checks one character at a time against the CJK range to decide whether it counts
                // as 2 or 1.
                if (System.Text.RegularExpressions.Regex.IsMatch(str1.Substring(i, 1), "[\\u4e00-\\u9fa5]+"))
                {
                    length1 = length1 + 2;////当遇到汉字的时候,记录长度加2         
                }
                else
                {
                    length1 = length1 + 1;
                   
                }

                if (length1 <= length)
                {
                    length2 = length2 + 1;
                }

                if (length1 > length)////当记录的长度大于指定截取长度的时候，返回截取后的字符串并追加‘..’     
                {
                    return str1.Substring(0, length2) + "..";
                }
            }
            return str1;
        }
    }
}
