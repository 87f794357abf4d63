/*
 * Builds the SQL Server query text, totals expression, default sort and parameter list for a
 * customer sales detail report, with one row per customer, item, price, barcode and batch dates.
 * GetSqlString fills a grouped SELECT template over approved SO and RI sheets of customer-flagged
 * partners. It appends optional filters as named placeholders, and GetParams supplies those
 * parameters under the same key-and-non-blank tests, so the two stay in step. Branch grants, data
 * rights and the supplier-name visibility flag are resolved through service calls and written into
 * the text as literals. GetSumSqlString aggregates the result by the column aliases the template
 * defines.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 客户明细表查询--pos
    /// </summary>
    public class RptCustSaleQueryDetailAppService : BaseReportAppService<RptCustSaleQueryDetailDTO>
    {
        /// <summary>
        /// Returns the finished query text. The template has three slots: {0} receives the WHERE
        /// filters followed by the GROUP BY tail, {1} the supplier name column expression, and {2}
        /// the branch number used to look up each item's main supplier.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, JToken> conditions,
                                    string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                    bool isAreaLogin, string currentAreaNo)
        {
            // The visibility flag drives two steps that must agree. It picks d.sup_name or the
            // literal '****' for slot {1}, and it adds d.sup_name to GROUP BY only when that
            // column is selected.
            bool isShowSupName = false;
            BranchService branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                isShowSupName = true;
            }

            // SO lines count as sales and RI lines as returns. sml_qty = SO(real+send) -
            // RI(real+send): SO real 10, send 2 and RI real 3 give 12 - 3 = 9, real_qty 10 and
            // return_qty -3. sub_amt_tax strips tax: 2 × 11.3 / (1 + 0.13) = 20. tax_amt is
            // sml_amt minus sub_amt_tax. Cost uses cost_price, or fn_get_avg_cost when that is
            // null, times qty divided by tr1.item_qty (default 1). profit_per is avg_amt /
            // sub_amt, or 0 when sub_amt is 0. The main supplier comes from t_bd_branch_mainsup
            // for the first four characters of {2}, else from the item's main_supcust, and is
            // limited to 'S' partners.
            string sql = @" 
              SELECT t_wm_sheet_master.supcust_no,t_bd_item_info.sale_tax,  
                         t_bd_supcust_info.sup_name, 
                            (select isnull(supcust_clsno,'') from t_bd_supcust_info where supcust_flag ='C' and supcust_no = t_wm_sheet_master.supcust_no) as supcust_clsno,
                            ( select f.supcust_clsname from dbo.t_bd_supcust_cls f , t_bd_supcust_info g 
                            where g.supcust_no = t_wm_sheet_master.supcust_no and g.supcust_flag ='C' and f.supcust_flag ='C' and
                             g.supcust_clsno =  f.supcust_clsno   ) as supclsno_name,
                         t_bd_item_info.item_no,  
						 t_wm_sheet_detail_origin.valid_price,
                         t_wm_sheet_detail_origin.valid_price * isnull(t_bd_item_info.purchase_spec,1) as com_price,
                         t_wm_sheet_detail_origin.tax,
                         t_bd_item_info.item_name,   
                         t_bd_item_info.item_subno,                        
                         sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty else 0 end) as real_qty,  --销售数量
                         (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0)) else 0 end)-
                         sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0)) else 0 end)) as sml_qty, --小计数量
                         sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty else 0 end)*-1 as return_qty, ---退货数量  
                         sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                        end ) as sub_amt,  --销售金额
                    (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                end ) -sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                end )) as  sml_amt,--小计金额
                         sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                end )*-1 as return_amt  ,--退货金额


               sum((case t_wm_sheet_master.trans_no when 'SO' then 1 else -1 end)* isnull(t_wm_sheet_detail_origin.send_qty,0)) as send_qty,  
		       sum((case t_wm_sheet_master.trans_no when 'SO' then 1 else -1 end)* isnull(t_wm_sheet_detail_origin.send_qty,0) * t_wm_sheet_detail_origin.valid_price) as send_amt,  
               sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + 
                t_wm_sheet_detail_origin.tax)
		                  when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + 
                t_wm_sheet_detail_origin.tax) * -1
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO' then 
                t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + t_wm_sheet_detail_origin.tax)
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='RI' then 
                t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + t_wm_sheet_detail_origin.tax) * -1
		                  else 0 end) as sub_amt_tax,  --不含销售价金额
                sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) 
                        when 'RI' then -(isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                 sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail_origin.sub_amt - 
                        isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                ((sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                end ) -sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                end ))-
                sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + 
                t_wm_sheet_detail_origin.tax)
		                  when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + 
                t_wm_sheet_detail_origin.tax) * -1
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='SO' then 
                t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + t_wm_sheet_detail_origin.tax)
		                  when t_wm_sheet_master.trans_no ='CO' and left(t_wm_sheet_master.voucher_no,2)='RI' then 
                t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + t_wm_sheet_detail_origin.tax) * -1
		                  else 0 end)) as tax_amt,--税额 
                profit_per= (CASE (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                        end ))
                            WHEN 0 THEN 0
                            ELSE
                        (sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail_origin.sub_amt - 
                        isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) ))/(sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  else 0 
                        end ))
                            END),--'0.00%',---毛利率
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=t_bd_item_info.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=t_bd_item_info.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=t_bd_item_info.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=t_bd_item_info.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=t_bd_item_info.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=t_bd_item_info.pro_code6) as pro_code6,
                t_wm_sheet_detail_origin.item_barcode,
                convert(varchar(10),t_wm_sheet_detail_origin.produce_date,121) as produce_date,
                convert(varchar(10),t_wm_sheet_detail_origin.valid_date,121) as valid_date,
                    c.item_clsno,c.item_clsname,d.supcust_no as main_supcust,
                    {1} AS supcust_name
                    FROM t_bd_item_info  
                    inner join t_bd_supcust_info on 1=1                       
                    inner join t_wm_sheet_master on t_wm_sheet_master.supcust_no = t_bd_supcust_info.supcust_no 
                    inner join t_wm_sheet_detail_origin on t_wm_sheet_master.sheet_no = t_wm_sheet_detail_origin.sheet_no and  t_bd_item_info.item_no = t_wm_sheet_detail_origin.item_no
                    left join (  select tc.item_no,max(tc.item_qty) as item_qty 
                                from t_bd_item_info ti 
                                join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                where ti.combine_sta='4'
                                group by tc.item_no
                                ) as tr1 on t_wm_sheet_detail_origin.item_no=tr1.item_no 
                                LEFT JOIN dbo.t_bd_item_cls  c ON t_bd_item_info.item_clsno=c.item_clsno
                                LEFT JOIN t_bd_branch_mainsup m ON m.item_no = t_bd_item_info.item_no AND m.branch_no = LEFT('{2}',4)
                                LEFT JOIN dbo.t_bd_supcust_info d  ON ISNULL(m.supcust_no,t_bd_item_info.main_supcust)=d.supcust_no AND d.supcust_flag='S'
            {0}";
            // Holds every filter and then the GROUP BY tail. It is spliced after "WHERE 1=1", so
            // each filter fragment must start with AND.
            System.Text.StringBuilder wherStr = new System.Text.StringBuilder();
           // 单据为销售
            wherStr.Append(" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI' )");
            // Only sheets with approve_flag '1' are reported.
            wherStr.Append(" AND t_wm_sheet_master.approve_flag='1' ");
            // The ON 1=1 join pairs every item with every partner. The sheet join on supcust_no
            // and this 'C' flag narrow that pairing to the sheet's customer row.
            wherStr.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            // Each optional filter is appended only when its key exists and its trimmed value is
            // non-blank. GetParams repeats the exact test, so a placeholder is never referenced
            // without its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds compare against work_date. GetParams stretches the end bound to
                // the end of the day or caps it at the supplied time.
                wherStr.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The end bound is inclusive (<=), so the 23:59:59 value from GetParams keeps that
                // whole day's sheets.
                wherStr.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                wherStr.Append(" AND t_wm_sheet_master.pay_way = @pay_way ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%', so this is a prefix match: "01" matches "0101" and
                // "0102".
                wherStr.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Also a prefix match on the customer number through the trailing '%'.
                wherStr.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // Customer class filtering goes through a subquery, because the class lives on the
                // 'C' partner record rather than on the sheet.
                wherStr.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item number is compared as a prefix against the sheet detail line, not the
                // item master.
                wherStr.Append(" AND t_wm_sheet_detail_origin.item_no like @item_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Matches the first four characters of the sheet branch against branches whose
                // class starts with the given area code.
                wherStr.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Prefix match on the item master's class number.
                wherStr.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Rows with a null barcode are kept alongside prefix matches, so detail lines
                // without a barcode still appear when this filter is set.
                wherStr.Append(" AND (t_wm_sheet_detail_origin.item_barcode like @item_barcode or t_wm_sheet_detail_origin.item_barcode is null)");
            }


            // The grant result is written into the SQL below as raw text, so it must already be a
            // valid literal or IN list. An empty result adds "1=2", which yields no rows.
            string branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo,true);
            // Operator "1001" skips the whole branch restriction block and sees every branch.
            if (currentOperId != "1001")
            {
                // Current branches other than "0000" take the branch path that the existing
                // comment marks as a store.
                if (currentBranchNo != "0000")
                { //门店
                    if (!string.IsNullOrEmpty(branch))
                    {
                        // A header branch sees the branches whose branch_header equals the grant
                        // value, plus the grant branch itself when its trade_type is '1'. A
                        // non-header branch sees only its own four-character branch number.
                        if (IsBranchHeader(currentBranchNo))
                            wherStr.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branch + " or (trade_type = '1' and branch_no =" + branch + ") )");
                        else
                            wherStr.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branch);
                    }
                    else
                        wherStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {  //总部-片区
                    // With an area login under "0000", the grant value is used as an IN list.
                    if (!string.IsNullOrEmpty(branch))
                    {
                        // The first four characters of the sheet branch are compared, so
                        // sub-branches such as "010101" fall under "0101".
                        wherStr.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branch + ")");
                        // Branches with trade_type '1' are excluded even if they appear in the
                        // grant list.
                        wherStr.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");//不能查找直营
                    }
                    else
                        wherStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                { //总部
                    // For "0000" without an area login, a non-empty grant adds no IN list; only
                    // the optional exclusion below can narrow the branches.
                    if (!string.IsNullOrEmpty(branch))
                    {
                        //超级管理员不用加如下代码
                        IOperGrantService bll = new OperGrantService();
                        // Operators with the super grant flag skip the system setting check and
                        // keep every branch.
                        bool supes = bll.SuperGrant_flag(currentOperId);
                        if (!supes)
                        {
                            // When yyqx_number is "0", branches whose header is not "0000" or
                            // whose trade_type is '1' are hidden. Any other value adds nothing.
                            var yyqx = _sysSetSrv.GetSystemValByVarId("yyqx_number", "2", true);
                            //总部看不到直营店
                            if (yyqx == "0")
                            {
                                wherStr.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                            }
                        }
                    }
                    else
                        wherStr.Append(" AND 1=2");
                }
            }
            //门店品牌权限
            DataRightType type = DataRightType.BRAND_NO;
            // The type initialised above is a placeholder, because CheckDataGrant's out parameters
            // overwrite both values.
            string right_all_code = null;
            // Data-right filtering applies only when price data authorisation is enabled.
            // Otherwise brand and class rights are ignored.
            bool isUsePriceDataAuthorization = this.UsePriceDataAuthorization();
            // right_all_code is spliced into IN(...) as raw text, so it must already be a
            // comma-separated list of quoted codes.
            bool hasDataGrant = this.CheckDataGrant(currentOperId, out type, out right_all_code);
            if (isUsePriceDataAuthorization)
            {
                // Enabled authorisation without any grant adds "1=2" and empties the report.
                if (hasDataGrant)
                {
                    if (type == DataRightType.BRAND_NO)
                    {
                        //兼容品牌6位或2位编码时的处理，若为6位用，否则沿用旧数据兼容的2位或一位截取匹配品牌编码
                        var six_str = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When brand_one_level_6bit is "1", the full brand code must be in the
                        // list. Otherwise a brand "0312" matches a granted "03" by its
                        // two-character prefix, or "0" by its first character.
                        if (six_str == "1")
                        {
                            wherStr.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", right_all_code);
                        }
                        else
                        {
                            wherStr.AppendFormat(@" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", right_all_code);
                        }
                    }
                    else if (type == DataRightType.CLASS_NO)
                    {
                        // Class rights use the same two-or-one-character prefix test on
                        // item_clsno. Any right type other than brand or class adds no filter.
                        wherStr.AppendFormat(@" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", right_all_code);
                    }
                }
                else
                {
                    wherStr.Append(" AND 1=2");
                }
            }


            // GROUP BY must come after every filter, so new filters go above this line. Each
            // non-aggregate column added to the template must also be listed here. purchase_spec
            // and item_intax_no are grouped too, so rows that differ in them stay separate.
            wherStr.Append(@"
            group by t_wm_sheet_master.supcust_no,
	        t_bd_supcust_info.sup_name,
            t_bd_item_info.item_no,t_bd_item_info.sale_tax,  
            t_wm_sheet_detail_origin.valid_price,
            t_wm_sheet_detail_origin.valid_price * isnull(t_bd_item_info.purchase_spec,1),
            t_wm_sheet_detail_origin.tax,
	        t_bd_item_info.item_name,
	        t_bd_item_info.item_subno, 
            t_bd_item_info.pro_code1,   --属性1
            t_bd_item_info.pro_code2,   --属性2
            t_bd_item_info.pro_code3,   --属性3
            t_bd_item_info.pro_code4,   --属性4
            t_bd_item_info.pro_code5,   --属性5
            t_bd_item_info.pro_code6,
            t_wm_sheet_detail_origin.item_barcode,
            t_wm_sheet_detail_origin.produce_date,
            t_wm_sheet_detail_origin.valid_date,
            t_bd_item_info.purchase_spec,
          c.item_clsno,c.item_clsname,d.supcust_no,t_bd_item_info.item_intax_no
            ");
            // This comma continues the GROUP BY list above, so it must stay the last fragment
            // appended.
            if (isShowSupName)
            {
                wherStr.Append(" ,d.sup_name ");
            }
            // Uses the branch_no condition when it is present and non-blank, otherwise the current
            // branch. Only its first four characters are used, through LEFT('{2}',4).
            string branchNoVal = conditions.ContainsKey("branch_no") ?
                string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()) ? currentBranchNo : conditions["branch_no"].ToObject<string>().Trim() : currentBranchNo;
            // The value sits inside a quoted literal in the template, so single quotes are
            // doubled: "A'B" becomes "A''B". A null becomes an empty string.
            branchNoVal = (branchNoVal ?? string.Empty).Replace("'", "''");

            // The approve and partner filters are always appended, so the builder is never empty
            // here and the WHERE clause is always present.
            string whereCondition = wherStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherStr.ToString()) : "";
            // string.Format treats braces as slots, so any literal brace added to the template
            // must be written doubled, or this call throws FormatException.
            string _sql = string.Format(sql, whereCondition, isShowSupName ? "d.sup_name" : "'****'", branchNoVal);

            return _sql;
        }

        /// <summary>
        /// Totals expression built on the report's column aliases, so the names must match
        /// GetSqlString. profit_per is recomputed from the summed columns rather than summed row by
        /// row: avg 30 over sub 120 gives 0.25. It returns 1 when SUM(sub_amt) is 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, (case SUM(sub_amt) when 0 then 1 else  (SUM(avg_amt)/SUM(sub_amt)) end)  AS profit_per";
        }

        /// <summary>
        /// Sorts by customer number, a column the query selects.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// Builds the parameters for the placeholders GetSqlString emits, under identical
        /// key-and-non-blank tests. Most LIKE values get a trailing '%' for prefix matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to the 1900-01-01 floor,
                // which keeps every earlier sheet.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDate2 = beginDate.Value;
                listParams.Add(new SqlParameter("@beginDate", beginDate2));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A null end value falls back to the year-9999 ceiling.
                DateTime endDate2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time supplied, is capped at that
                    // moment. A past day D becomes D 23:59:59 so the whole day is included.
                    // Without a time, today also extends to 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate2 = time.Value;
                    }
                    else
                        endDate2 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                listParams.Add(new SqlParameter("@endDate", endDate2));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // Payment method is an exact match, so no '%' is added.
                listParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The '%' makes the LIKE in GetSqlString a prefix match on the branch number.
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item number is sent as VarChar of size 40 rather than the type inferred from
                // a string.
                var param = new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                listParams.Add(param);
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // The barcode parameter is typed the same way as the item number: VarChar, size
                // 40, with a trailing '%'.
                var param = new SqlParameter("@item_barcode", System.Data.SqlDbType.VarChar, 40);
                param.Value = conditions["item_barcode"].ToObject<string>().Trim() + "%";
                listParams.Add(param);
            }
            // The list may be empty when no optional condition is set. The query then uses only
            // its fixed and literal filters.
            return listParams;
        }
    }
}
