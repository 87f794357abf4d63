/*
 * Builds the SQL and parameters for a monthly report of item purchase, sale and stock figures. The
 * figures are read from t_da_jxc_month and summed over stores into one row per item and month.
 * GetSqlString picks one of two nearly identical templates from a system setting. It then collects
 * filter and data-permission fragments and formats them into the template. GetParams tests the
 * same condition keys with the same checks, so every @ placeholder that GetSqlString writes has a
 * matching SqlParameter. GetSumSqlString and GetDefaultSort supply the total columns and the sort
 * column for the grouped result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品月进销存汇总分析表查询server
    /// </summary>
    public class RptMonthJXCItemSumAnalysisAppService : BaseReportAppService<RptMonthJXCItemSumAnalysisDTO>
    {
        /// <summary>
        /// 根据传入的参数动态拼接SQL语句
        /// </summary>
        /// <param name="conditions">查询条件参数</param>
        /// <param name="currentOperId">登陆账号</param>
        /// <param name="currentBranchNo">登陆门店编码</param>
        /// <param name="isAreaLogin">登陆门店是否区域</param>
        /// <param name="currentAreaNo">登陆区域编码</param>
        /// <param name="currentBranchTradeType">登陆门店行业类型</param>
        /// <returns>动态拼接SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region [SQL语句]

            // The template is filled by string.Format: {0} takes the WHERE clause and {1} adds
            // extra conditions to the bb join, so any literal brace added to the SQL must be
            // doubled. The inner query yields one row per store, item and month. The outer query
            // sums these over stores, giving one row per item and month, with a separate row for
            // each month when no month filter is set. kb_sale_amt is summed over stores like the
            // other amounts and is also added into avg_profit_amt.
            string sqlString = @"
                            SELECT item_no,item_subno,item_name,item_clsno,main_supcust,
                            item_sup_flag,item_stock,oper_date,
                            SUM(init_qty)init_qty,SUM(init_amt)init_amt,SUM(init_amt2)init_amt2,
                            SUM(pi_qty)pi_qty,SUM(pi_amt)pi_amt,SUM(so_qty)so_qty,	
                            SUM(so_amt)so_amt,SUM(mi_qty)mi_qty,SUM(mi_amt)mi_amt,	
                            SUM(oo_qty)oo_qty,SUM(oo_amt)oo_amt,SUM(avg_cost_amt)avg_cost_amt,	
                            SUM(avg_cost_amt_notax) avg_cost_amt_notax,
                            --SUM(avg_profit_amt)avg_profit_amt,
                            (SUM(avg_profit_amt)+SUM(kb_sale_amt))avg_profit_amt,
                            SUM(settle_qty)settle_qty,SUM(settle_amt)settle_amt,	
                            SUM(settle_amt2)settle_amt2,SUM(nottax_amt)nottax_amt,SUM(pi_nottax_amt)pi_nottax_amt,	
                            SUM(diff_cost_amt)diff_cost_amt,SUM(mo_qty)mo_qty,SUM(mo_amt)mo_amt,SUM(pos_qty)pos_qty,SUM(pos_amt)pos_amt,
                            SUM(cost_change_amt)cost_change_amt,SUM(oo_cost_amt)oo_cost_amt,SUM(mo_cost_amt)mo_cost_amt,
                            sum(mi_cost_amt)mi_cost_amt,
                            sup_name,item_clsname,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,
                            brand,brandname,item_size,unit_no,SUM(kb_sale_amt)kb_sale_amt,
                             cast(case SUM(isnull(x.pos_amt,0)+isnull(x.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(x.avg_profit_amt,0)+isnull(x.kb_sale_amt,0))/SUM(isnull(x.pos_amt,0)+isnull(x.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                             FROM 
                            (
                                SELECT a.branch_no,   
                                 a.item_no,   
                                 b.item_subno,   
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 b.item_name, 
			                     b.item_clsno,
			                     main_supcust=ISNULL(bb.supcust_no,b.main_supcust),
			                     item_sup_flag = (case  cc.sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
			                     b.item_stock,  
                                 a.oper_date,   
                                 a.cost_price, 
			                     (case when b.item_stock='1' then isnull(init_qty,0) else 0 end ) as init_qty,
			                     (case when b.item_stock='1' then isnull(init_amt,0) else 0 end ) as init_amt,
                                 (case when b.item_stock='1' then isnull(init_amt2,0) else 0 end ) as init_amt2,
	                              (a.pi_qty ) as pi_qty,
                                 (a.pi_amt ) as pi_amt,
	                              (a.so_qty) as so_qty,
                                 (a.so_amt) as so_amt,
                                 a.mi_qty,   
                                 a.mi_amt, 
                                 a.oo_qty,   
                                 a.oo_amt, 
                                 a.avg_cost_amt,   
                                 a.avg_profit_amt, 
                                 (case when b.item_stock='1' then settle_qty else 0 end ) as settle_qty,  
			                     (case when b.item_stock='1' then settle_amt else 0 end ) as settle_amt,  
 			                     (case when b.item_stock='1' then settle_amt2 else 0 end ) as settle_amt2,  
                                 (case when b.item_stock='1' then (settle_amt/(1+ isnull(b.purchase_tax,0))) else 0 end ) as nottax_amt,
                                 a.pi_amt/(1+ isnull(b.purchase_tax,0)) as pi_nottax_amt,
                                 isnull(a.avg_cost_amt,0)/(1+ isnull(b.purchase_tax,0)) as avg_cost_amt_notax,
			                     a.pos_price ,
			                     b.sale_price,
			                     b.item_size,
                                 b.unit_no,
			                     (a.mo_qty) as mo_qty,   
                                 (a.mo_amt) as mo_amt, 
			                     (a.pos_qty  ) as pos_qty,
                                 (a.pos_amt  ) as pos_amt,
                                 cost_change_amt,
                                 isnull(a.oo_cost_amt,0) as oo_cost_amt,
                                 isnull(a.mo_cost_amt,0) as mo_cost_amt,
                                 isnull(a.mi_qty,0) * isnull(a.cost_price,0) as mi_cost_amt,
                                 ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0)
									- a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end ) as diff_cost_amt, 
                                 adj_amt =   cost_change_amt, 
                                 compute_settle_amt=(case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end )- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt),
                                 sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,b.main_supcust), 'S')),
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
     (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=b.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=b.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=b.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=b.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=b.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=b.pro_code6) as pro_code6,
                c.item_brand as brand,
                c.item_brandname as brandname
                , kb_sale_amt=isnull(a.kb_amt2,0)
                FROM t_da_jxc_month a 
                      INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
                      INNER JOIN t_bd_item_brand c ON c.item_brand=b.item_brand
                      INNER JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = a.branch_no
				      LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no {1}
					  INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
                  {0}
                 ) x
                 GROUP BY
                 item_no,item_subno,item_name,item_clsno,main_supcust,
                item_sup_flag,item_stock,oper_date,	
                item_size,
                unit_no,
                sup_name,item_clsname,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,
                brand,brandname";
            // 是否最新版采购结算金额计算逻辑：采购结算金额 = 商品总店档案采购价 * 结算数量。
            bool isNewSettleAmt2Logic = _sysSetSrv.GetSystemValByVarId("jxc_settle_amt2_new", "0", true) == "1";
            // Only the value "1" of the setting jxc_settle_amt2_new switches templates; the
            // default "0" and any other value keep the first template.
            if (isNewSettleAmt2Logic)
            {
                // This template differs from the first in two places only. It left-joins
                // t_pc_branch_price as pc on store and item, and for stock items it computes
                // settle_amt2 as isnull(pc.sale_price, b.sale_price) * settle_qty instead of
                // reading settle_amt2. For example, with settle_qty 10, no pc row and b.sale_price
                // 3.5, settle_amt2 is 35. The two templates share their {0} and {1} slots, so any
                // other change has to be made in both.
                sqlString = @"
                            SELECT item_no,item_subno,item_name,item_clsno,main_supcust,
                            item_sup_flag,item_stock,oper_date,
                            SUM(init_qty)init_qty,SUM(init_amt)init_amt,SUM(init_amt2)init_amt2,
                            SUM(pi_qty)pi_qty,SUM(pi_amt)pi_amt,SUM(so_qty)so_qty,	
                            SUM(so_amt)so_amt,SUM(mi_qty)mi_qty,SUM(mi_amt)mi_amt,	
                            SUM(oo_qty)oo_qty,SUM(oo_amt)oo_amt,SUM(avg_cost_amt)avg_cost_amt,	
                            SUM(avg_cost_amt_notax) avg_cost_amt_notax,
                            --SUM(avg_profit_amt)avg_profit_amt,
                            (SUM(avg_profit_amt)+SUM(kb_sale_amt))avg_profit_amt,
                            SUM(settle_qty)settle_qty,SUM(settle_amt)settle_amt,	
                            SUM(settle_amt2)settle_amt2,SUM(nottax_amt)nottax_amt,SUM(pi_nottax_amt)pi_nottax_amt,	
                            SUM(diff_cost_amt)diff_cost_amt,SUM(mo_qty)mo_qty,SUM(mo_amt)mo_amt,SUM(pos_qty)pos_qty,SUM(pos_amt)pos_amt,
                            SUM(cost_change_amt)cost_change_amt,SUM(oo_cost_amt)oo_cost_amt,SUM(mo_cost_amt)mo_cost_amt,
                            sum(mi_cost_amt)mi_cost_amt,
                            sup_name,item_clsname,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,
                            brand,brandname,item_size,unit_no,SUM(kb_sale_amt)kb_sale_amt,
                             cast(case SUM(isnull(x.pos_amt,0)+isnull(x.so_amt,0)) when 0 then 0
                                 else  SUM(isnull(x.avg_profit_amt,0)+isnull(x.kb_sale_amt,0))/SUM(isnull(x.pos_amt,0)+isnull(x.so_amt,0))
                                 end as decimal(18,6)) as profit_amt
                             FROM 
                            (
                                SELECT a.branch_no,   
                                 a.item_no,   
                                 b.item_subno,   
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 b.item_name, 
			                     b.item_clsno,
			                     main_supcust=ISNULL(bb.supcust_no,b.main_supcust),
			                     item_sup_flag = (case  cc.sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
			                     b.item_stock,  
                                 a.oper_date,   
                                 a.cost_price, 
			                     (case when b.item_stock='1' then isnull(init_qty,0) else 0 end ) as init_qty,
			                     (case when b.item_stock='1' then isnull(init_amt,0) else 0 end ) as init_amt,
                                 (case when b.item_stock='1' then isnull(init_amt2,0) else 0 end ) as init_amt2,
	                              (a.pi_qty ) as pi_qty,
                                 (a.pi_amt ) as pi_amt,
	                              (a.so_qty) as so_qty,
                                 (a.so_amt) as so_amt,
                                 a.mi_qty,   
                                 a.mi_amt, 
                                 a.oo_qty,   
                                 a.oo_amt, 
                                 a.avg_cost_amt,   
                                 a.avg_profit_amt, 
                                 (case when b.item_stock='1' then settle_qty else 0 end ) as settle_qty,  
			                     (case when b.item_stock='1' then settle_amt else 0 end ) as settle_amt,  
 			                     (case when b.item_stock='1' then (isnull(pc.sale_price,b.sale_price)*settle_qty) else 0 end ) as settle_amt2,  
                                 (case when b.item_stock='1' then (settle_amt/(1+ isnull(b.purchase_tax,0))) else 0 end ) as nottax_amt,
                                 a.pi_amt/(1+ isnull(b.purchase_tax,0)) as pi_nottax_amt,
                                 isnull(a.avg_cost_amt,0)/(1+ isnull(b.purchase_tax,0)) as avg_cost_amt_notax,
			                     a.pos_price ,
			                     b.sale_price,
			                     b.item_size,
                                 b.unit_no,
			                     (a.mo_qty) as mo_qty,   
                                 (a.mo_amt) as mo_amt, 
			                     (a.pos_qty  ) as pos_qty,
                                 (a.pos_amt  ) as pos_amt,
                                 cost_change_amt,
                                 isnull(a.oo_cost_amt,0) as oo_cost_amt,
                                 isnull(a.mo_cost_amt,0) as mo_cost_amt,
                                 isnull(a.mi_qty,0) * isnull(a.cost_price,0) as mi_cost_amt,
                                 ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0)
									- a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end ) as diff_cost_amt, 
                                 adj_amt =   cost_change_amt, 
                                 compute_settle_amt=(case when b.item_stock='1' then isnull(a.settle_amt,0) else 0 end )- ((case when b.item_stock='1' then isnull(a.init_amt,0) else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt),
                                 sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,b.main_supcust), 'S')),
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
     (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=b.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=b.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=b.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=b.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=b.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=b.pro_code6) as pro_code6,
                c.item_brand as brand,
                c.item_brandname as brandname
                , kb_sale_amt=isnull(a.kb_amt2,0)
                FROM t_da_jxc_month a 
	left join t_pc_branch_price pc  on a.branch_no=pc.branch_no and a.item_no=pc.item_no
                      INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
                      INNER JOIN t_bd_item_brand c ON c.item_brand=b.item_brand
                      INNER JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = a.branch_no
				      LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no {1}
					  INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
                  {0}
                 ) x
                 GROUP BY
                 item_no,item_subno,item_name,item_clsno,main_supcust,
                item_sup_flag,item_stock,oper_date,	
                item_size,
                unit_no,
                sup_name,item_clsname,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,
                brand,brandname";
            }

            #endregion

            #region 查询条件拼接

            // Collects the conditions for the inner query's WHERE. Each fragment starts with "
            // AND" so it can follow the "1=1" that is added when the WHERE is built.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // Collects text for the {1} slot. That slot sits inside the ON clause of the LEFT JOIN
            // to t_bd_branch_mainsup bb, not in the WHERE.
            System.Text.StringBuilder stringBuilder2 = new System.Text.StringBuilder();
            // Set only when a branch filter is written. It decides whether the head-store
            // restriction on bb is added further down.
            bool isHaveBranch = false;
            // The month matches a.oper_date exactly. Without a month every month is kept, and the
            // outer GROUP BY on oper_date gives each item one row per month.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // @month is added by GetParams under the same key test, with the trimmed value as
                // it was given.
                stringBuilder.Append(" AND a.oper_date = @month");
            }

            // Every text filter below skips a missing key and a value that is empty after
            // trimming.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams adds "%" to the value, so this is a prefix match. For example, "01"
                // matches stores 01, 010 and 0123.
                stringBuilder.Append(" AND a.branch_no like @branch_no ");
                // Tells the head-store block below that a store was chosen, so bb joins on each
                // row's own store.
                isHaveBranch = true;
            }

            // Item filter, matched as a prefix like the store filter.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // GetParams turns the value into "value%" for this LIKE.
                stringBuilder.Append(" AND a.item_no like @item_no ");
            }

            // Supplier filter, matched as a prefix.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // The filter runs on cc.supcust_no, which is the supplier after resolution: the
                // store's main supplier from bb when that row joined, otherwise the item's
                // main_supcust.
                stringBuilder.Append(" AND cc.supcust_no LIKE @sup_no");
            }

            // Item class filter, matched as a prefix.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // A prefix match, so a top-level class code also selects every class whose code
                // starts with it.
                stringBuilder.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            // Store area filter on the store's class code, matched as a prefix.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // isnull turns a missing class code into ''. Because the pattern is a non-empty
                // value followed by %, stores with no class code are left out whenever this filter
                // is set.
                stringBuilder.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }

            // Brand filter, matched as a prefix.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // As with the area filter, items with no brand value in c are left out whenever a
                // brand is given.
                stringBuilder.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }

            // Only the value "1" adds a filter here. "0" or any other value lists every item, and
            // GetParams then adds no @item_stock either.
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                // The comparison is on the trimmed text, so " 1 " also counts as "1".
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    // Keeps only items whose b.item_stock is '1', the same flag the template uses
                    // to decide whether opening and settlement figures count.
                    stringBuilder.Append(" AND b.item_stock = @item_stock ");
                }
            }
            //是否汇总本期消灭账 0-否（销售+汇总）  1-是（销售）
            if (conditions.ContainsKey("eliminate") && !string.IsNullOrEmpty(conditions["eliminate"].ToObject<string>().Trim()))
            {
                // When eliminate is set to anything except "1", items with sale_flag '2' are
                // dropped. When it is "1", or the key is missing or empty, they stay.
                if (!conditions["eliminate"].ToObject<string>().Trim().Equals("1"))
                {
                    // A fixed literal, so no parameter is needed for it.
                    stringBuilder.Append(" AND b.sale_flag<>'2' ");
                }                
            }


            //总店下  指定门店为空查商品主供应商，指定门店查门店主供应商
            if (currentBranchNo == "0000" && !isHaveBranch)
            {
                // Applies only to head store "0000" with no store filter. Because it sits in the
                // LEFT JOIN's ON clause, rows are not removed: bb matches only the head store's
                // row, and every other store falls back to b.main_supcust through ISNULL.
                stringBuilder2.Append(" and bb.branch_no='0000' ");
            }

            //按门店设置的数据权限grant_by_branch拼SQL
            string grantSql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The string from GrantByBranch for alias a and column branch_no is appended directly
            // after the other fragments. No connector is added here.
            stringBuilder.Append(grantSql);

            #region 拼接权限  商品类型和品牌

            // When this is false, the whole brand and class permission block is skipped and no
            // restriction of that kind is added.
            bool isPriceDataAuthorization = UsePriceDataAuthorization();

            // Set by CheckDataGrant through its out argument, and read only inside the permission
            // block.
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType dataRightType = default(EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType);
            // Receives the rights list. It is placed unchanged inside IN(...), so it has to be
            // valid SQL list text by itself.
            string rights = null;
            // Called even when price data authorization is off. Its result and out values are then
            // not used.
            bool isGrant = CheckDataGrant(currentOperId, out dataRightType, out rights);
            // With authorization on, there are three outcomes: no grant empties the result, a
            // ByType or BySortCode grant narrows it, and any other right type adds nothing.
            if (isPriceDataAuthorization)
            {
                // isGrant is the value returned by CheckDataGrant above.
                if (isGrant)
                {
                    //数据权限类型为商品类型
                    if (dataRightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ByType)
                    {
                        // Read with default "0"; only "1" selects exact brand matching below.
                        string brandKeepOneLevelCode6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        //品牌一级编码固定6位
                        if (brandKeepOneLevelCode6Bit == "1")
                        {
                            // Exact match on the full brand code against the rights list.
                            stringBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", rights);
                        }
                        else
                        {
                            // Both {0} take the same rights list. A rights entry '1' matches brand
                            // '1203' through left 1, and '12' matches it through left 2.
                            stringBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rights);
                        }
                    }
                    else if (dataRightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.BySortCode)
                    {
                        //类别可以设置为一级（1位）也可以设置二级（2位），所以left(b.item_clsno,1)与left(b.item_clsno,2)的值都要匹配到rights里
                        stringBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rights);
                    }
                }
                else
                {
                    // Makes the WHERE always false, so an operator without a data grant gets no
                    // rows at all.
                    stringBuilder.Append(" AND 1=2");
                }
            }

            #endregion

            // With no fragments the inner query has no WHERE. Otherwise the "1=1" gives the
            // leading " AND" of the first fragment something to follow.
            string condit = stringBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", stringBuilder.ToString()) : "";

            #endregion

            // {0} receives the WHERE text and {1} the bb join text. These are passed as format
            // arguments, so any braces inside them are not parsed as format items.
            string finalString = string.Format(sqlString, condit,stringBuilder2);
            // The returned text still holds @ placeholders, which are filled by the list from
            // GetParams.
            return finalString;
        }

        /// <summary>
        /// 获取默认合计查询字段
        /// </summary>
        /// <returns>默认合计查询字段</returns>
        protected override string GetSumSqlString()
        {
            // Totals over the grouped rows. avg_profit_amt here already includes kb_sale_amt,
            // because the outer query added it in. profit_amt is not totalled. For each row it is
            // (avg_profit_amt + kb_sale_amt) / (pos_amt + so_amt), for example (20 + 5) / (200 +
            // 50) = 0.1, and it is 0 when that divisor sums to 0. pi_nottax_amt is not totalled
            // either.
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt)  AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns>默认排序字段</returns>
        protected override string GetDefaultSort()
        {
            // Sorts by item code only. When no month is given an item has several month rows, and
            // this string sets no order among them.
            return "item_no";
        }

        /// <summary>
        /// 动态构造带参数的sql语句参数
        /// </summary>
        /// <param name="conditions">查询条件参数</param>
        /// <param name="time">数据权限边界时间</param>
        /// <returns>参数集合</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Starts with an empty list, so an empty conditions dictionary gives no parameters and
            // matches the template with no WHERE.
            List<SqlParameter> paras = new List<SqlParameter>();
            // Uses the same key and emptiness test as the month filter in GetSqlString, so a
            // parameter exists exactly when @month appears in the SQL.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // Passed as a trimmed string and compared with a.oper_date for equality, with no
                // wildcard.
                paras.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }

            // Matches the branch_no test in GetSqlString.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The added % makes the LIKE a prefix match, so "01" becomes "01%".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // Matches the item_no test in GetSqlString.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix pattern for a.item_no LIKE @item_no.
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            // Matches the sup_no test in GetSqlString.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the resolved supplier cc.supcust_no.
                paras.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            // Matches the item_clsno test in GetSqlString.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Prefix pattern, so a parent class code also selects its child classes.
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            // Matches the branch_area test in GetSqlString.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Prefix pattern for the store's class code, which is compared after isnull.
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            // Matches the item_brand test in GetSqlString.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Prefix pattern for c.item_brand.
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // Mirrors the item_stock test in GetSqlString, including the check that the value is
            // "1".
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                // The same trimmed comparison as in GetSqlString. If the two checks differed, the
                // SQL would name @item_stock with no parameter, or the list would carry a
                // parameter the SQL never uses.
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    // The value is always "1" here, compared with b.item_stock.
                    paras.Add(new SqlParameter("@item_stock", conditions["item_stock"].ToObject<string>().Trim()));
                }
            }
            // Needs no parameters for the eliminate, head-store, store-permission or brand and
            // class fragments, because those are written into the SQL as literals or as text
            // returned by other methods.
            return paras;
        }
    }
}
