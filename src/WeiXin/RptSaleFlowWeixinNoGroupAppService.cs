/*
 * Builds the SQL text and matching parameters for a WeChat sales-flow report that lists individual
 * sale lines without grouping. Sale lines are kept only when their payment flow matches a WeChat
 * order bill. GetSqlString fills the query's {0} slot with a WHERE clause made from the optional
 * conditions and the branch, class and brand grant fragments. It fills the {1} slot with either
 * the supplier name or a masked literal. GetParams checks the same condition keys with the same
 * non-blank test and adds one SqlParameter for each placeholder that GetSqlString emits, so the
 * two methods must be edited together. GetSumSqlString and GetDefaultSort give the base report
 * class the total columns and the default ordering.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 微信销售流水表（不分组）
    /// </summary>
    public class RptSaleFlowWeixinNoGroupAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptSaleFlowDTO>
    {
       

       

        /// <summary>
        /// 具体报表所需的Sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>报表数据</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // isSup decides whether real supplier names appear in the sup_name column. It becomes
            // true for branch "0000" or when the branch service reports "1" for the current
            // branch.
            bool isSup = false;
            BranchService branchSvr = new BranchService();
            if (currentBranchNo == "0000" || branchSvr.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSup = true;
            }
            // The inner joins to t_rm_payflow and t_order_bill_weixin keep only sales whose flow
            // number or voucher number matches a WeChat bill's source_id. Because a flow can have
            // several pay rows, DISTINCT collapses the duplicates this causes. Sell ways B and D
            // negate the quantity and the amount fields, so a B line with quantity 2 and source
            // price 5 gives sale_qty -2 and source_amt -10. The sell_way text has no branch for D,
            // so it is NULL for D lines. discount is sale_price/source_price, for example 8/10 =
            // 0.8, and it is 0 when source_price is 0 to avoid dividing by zero. The text must
            // contain no braces other than {0} and {1}, because it passes through string.Format.
            string sql = @"
SELECT distinct
        flow_id = a.flow_id,
        flow_no=a.flow_no ,
        branch_no=a.branch_no ,
        branch_name=d.branch_name ,
        item_no=a.item_no ,
        unit_no=b.unit_no ,
        spec_name=( CASE ISNULL(a.spec_flag, '')
            WHEN 'pc' THEN '议价'
            WHEN 'pd' THEN '手工折扣'
            WHEN 'pv' THEN '会员价'
            WHEN ''
            THEN ( CASE WHEN LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销'
                        ELSE ''
                   END )
            ELSE ''
          END ) ,
        sup_name={1},
        item_brand=brand.item_brand,
        item_brandname=brand.item_brandname,
        source_price=a.source_price ,
        source_amt=ISNULL(( a.source_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty WHEN 'D' THEN -sale_qnty ELSE sale_qnty END )),0),
        sale_price = a.sale_price ,
        sale_qty = ( CASE a.sell_way
                        WHEN 'A' THEN a.sale_qnty
                        WHEN 'B' THEN -( a.sale_qnty )
                        WHEN 'C' THEN a.sale_qnty
                        WHEN 'D' THEN -( a.sale_qnty )
                      END ) ,
        sale_amt = ( CASE a.sell_way 
						WHEN 'A' THEN a.sale_money 
						WHEN 'B' THEN -( a.sale_money )
						WHEN 'C' THEN a.sale_money 
						WHEN 'D' THEN -( a.sale_money ) 
					  END ) ,
        sell_way = ( CASE a.sell_way WHEN 'A' THEN '销售' WHEN 'B' THEN '退货' WHEN 'C' THEN '赠送' END ) ,        
        in_price= a.in_price,
        in_amt=a.in_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty WHEN 'D' THEN -sale_qnty ELSE sale_qnty END ),
        oper_id=a.oper_id ,
        oper_name=o.oper_name,
        sale_man=a.sale_man ,
        sale_name=ISNULL(sale.sale_name, '默认营业员'),
        oper_date=a.oper_date ,
        item_subno=b.item_subno ,
        item_clsname = cls.item_clsname ,
        item_name=b.item_name ,
        item_size=b.item_size ,
        vip_no=c.card_id,
        card_no=c.card_no,
        vip_name=ISNULL(i.vip_name, ''),
        supcust_no=b.main_supcust,
        item_clsno=b.item_clsno ,       
        memo=a.memo ,
        ret_memo=( CASE a.sell_way
            WHEN 'B' THEN ( SELECT TOP ( 1 )
                                    code_name
                            FROM    t_bd_base_code
                            WHERE   type_no = 'RT'
                                    AND code_id = ISNULL(a.memo, '')
                          )
            ELSE ''
          END ) ,
        discount =( CASE a.source_price WHEN 0 THEN 0 ELSE ( a.sale_price / a.source_price )END ),
        item_barcode=a.item_barcode ,
        produce_date=a.produce_date,
        valid_date=a.valid_date,
        voucher_no=c.voucher_no,
        plan_no = a.plan_no,
        delivery_mode = ( CASE wx.deal_type WHEN '0' THEN '门店自提' WHEN '1' THEN '送货上门' END )         
FROM    t_rm_saleflow a
        inner JOIN t_rm_payflow pay ON a.flow_no = pay.flow_no
        inner JOIN t_order_bill_weixin wx ON pay.flow_no = wx.source_id or pay.voucher_no=wx.source_id
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_rm_payflow c ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1                                    
        LEFT JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
        LEFT JOIN t_rm_vip_info i ON a.card_id = i.card_id
        LEFT JOIN t_sys_operator o ON a.oper_id = o.oper_id     
        LEFT JOIN t_bd_item_brand brand ON brand.item_brand = b.item_brand
        LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno 
        LEFT JOIN t_rm_saleman sale ON sale.sale_id=a.sale_man
        LEFT JOIN t_pc_branch_price pc ON pc.branch_no=LEFT(a.branch_no, 4) AND pc.item_no=a.item_no
        LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no=pc.supcust_no AND sup.supcust_flag='S'
{0}";

            // Collects the filter fragments, each starting with " AND", which are later placed
            // after WHERE 1=1.
            StringBuilder sb = new StringBuilder();

            // A key counts only when it is present and its value is non-blank after trimming.
            // GetParams uses the identical test, so the @beginDate placeholder and its parameter
            // appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Most LIKE filters here are prefix matches, because GetParams appends "%" to the
                // value, so "ABC" matches flow numbers that start with ABC.
                sb.Append(" AND a.flow_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item name is the one contains-style match: GetParams wraps the value in "%" on
                // both sides.
                sb.Append(" AND b.item_name LIKE @item_name");
            }


            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the system setting brand_one_level_6bit is "1", the brand filter is an
                // exact equality. Otherwise it is a prefix LIKE. GetParams reads the same setting
                // to decide whether to append "%".
                var brandIs6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if(brandIs6Bit == "1")
                {
                    sb.Append(" AND b.item_brand = @item_brand");
                }
                else
                { 
                    sb.Append(" AND b.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Filters on the supplier joined through the branch price row for the first four
                // characters of branch_no, not on the item's main_supcust. Lines without such a
                // supplier row drop out once this filter is set.
                sb.Append(" AND sup.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.card_id LIKE @card_no ");
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Compares the raw sell_way code letter, not the translated text shown in the
                // sell_way column.
                sb.Append(" AND a.sell_way=@sell_way");
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Takes characters 5 to 8 of flow_no and compares them exactly with the POS
                // number. For example, flow_no "12340005..." yields "0005".
                sb.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_barcode LIKE @item_barcode");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                string spec = conditions["specType"].ToObject<string>().Trim();
                // "cx" selects every line that has a plan number and binds no parameter. Any other
                // value is compared exactly with spec_flag, such as pc, pd or pv.
                if (spec == "cx")
                {
                    sb.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else {
                    sb.Append(" AND a.spec_flag=@specType");
                }
            }

            if(conditions.ContainsKey("delivery_mode") && !string.IsNullOrEmpty(conditions["delivery_mode"].ToObject<string>().Trim()))
            {
                // deal_type is compared raw; the query maps '0' and '1' to the pickup and
                // home-delivery labels.
                sb.Append(" AND wx.deal_type=@delivery_mode");
            }

            ////增加分店、商品类别、品牌的权限
            string branchResult = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch, class and brand grant fragments are appended as returned, after the user
            // filters. They refer to aliases a and b, so those aliases must stay in the query.
            sb.Append(branchResult);
            string classResult = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(classResult);
            string brandResult = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(brandResult);
            //其他条件
            string whereString = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // With isSup false, the constant '****' replaces sup.sup_name in {1}. If no fragment
            // was collected, {0} is empty and the query has no WHERE clause.
            return string.Format(sql, whereString, isSup?"sup.sup_name":"'****'");
        }

        // 汇总字段
        protected override string GetSumSqlString()
        {
            // The totals use the computed aliases, so returned and type-D lines reduce the sums
            // through their negative values. The names must match the select list.
            return "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,\r\n                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by the oper_date alias of the select list.
            return "oper_date";
        }


        /// <summary>
        /// 具体报表所需的查询参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>参数列表</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every branch below mirrors a condition in GetSqlString: a parameter is added exactly
            // when its placeholder was emitted.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the lower bound falls back to 1900-01-01
                // 00:00:00.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();

                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                    beginDate = date.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();

                // Falls back to 9999-01-01 when the value converts to null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // For an end date of today or later, the caller-supplied time is used as the
                    // upper bound when one is given. Otherwise a date with no time part is
                    // stretched to 23:59:59 of that day, and a date with a time part is used
                    // unchanged.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果从日期大于等于今天的，则结束时间为传过来的当前时间 作为结束时间
                        endDate = time.Value;
                    }
                    else
                    {
                        //如果结束时间有时间部分就用现有的时间，如果没有则增加时分秒
                        if (date.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate = date.Value;
                        }
                        else
                        {
                            endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes a prefix match. This pattern repeats for the other LIKE
                // parameters.
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Wrapped in "%" on both sides, so any item name containing the text matches.
                result.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
           
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brandIs6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandIs6Bit == "1")
                {
                    // No "%" here, matching the equality comparison chosen under the same setting.
                    result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();

                // A value that starts with "[" and contains "]" is treated as a bracketed code,
                // and only the text between the first "[" and the first "]" is kept. For example,
                // "[S001]Name" becomes "S001", bound without "%". Other values become prefix
                // patterns.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);

                    result.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    result.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Bound without wildcards because the SQL compares sell_way with "=". pos_no,
                // specType and delivery_mode are handled the same way.
                result.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@pos_no",  conditions["pos_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // No parameter for "cx", because the SQL for that case refers to no @specType.
                if (conditions["specType"].ToObject<string>().Trim() != "cx")
                {
                    result.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
                }
            }

            if(conditions.ContainsKey("delivery_mode") && !string.IsNullOrEmpty(conditions["delivery_mode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@delivery_mode", conditions["delivery_mode"].ToObject<string>().Trim()));
            }

            return result;
        }
    }
}
