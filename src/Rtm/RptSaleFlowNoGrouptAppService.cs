/*
 * Builds the SQL, totals, default sort and parameters for a sale-line report that lists each sale
 * flow row on its own rather than grouped by sheet. GetSqlString assembles the query text from
 * whichever filter keys in conditions hold a non-blank value. GetParams must then supply a
 * SqlParameter for every @name that text references, so both methods repeat the same key checks to
 * stay in step. GetSumSqlString and GetDefaultSort name columns by the aliases GetSqlString
 * produces. Returns (B) and the D sell way come out as negative quantities and amounts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 会员消费明细不按单据分组 2015/10/15 10:56:41
    /// </summary>
    public class RptSaleFlowNoGrouptAppService : BaseReportAppService<RptSaleFlowDTO>
    {
        /// <summary>
        /// Builds three pieces and joins them with string.Format: the row source, the supplier name
        /// expression and the outer WHERE clause. The row source is either the sale flow table
        /// itself or a filtered subquery over it. A condition is added only when its key exists and
        /// its value is non-blank after trimming, so a missing key and an all-space value are
        /// treated alike.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,  bool isAreaLogin, string currentAreaNo)
        {
            bool hasRight = false;
            BranchService bsrv = new BranchService();
            // Supplier names are shown only to branch 0000 or to a branch for which
            // GetIsSupVisible returns "1". Every other branch gets the literal '****' in sup_name.
            if (currentBranchNo == "0000" || bsrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                hasRight = true;
            }

            // tmp collects the date, branch and item conditions. They are spliced into the
            // subquery when one is built, and sb copies them into the outer filter as well, so
            // they apply on both paths.
            var tmp = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tmp.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tmp.Append(" AND a.oper_date <= @endDate ");
            }

            // Branch is matched by prefix, because GetParams appends %; "01" covers every branch
            // number starting with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                tmp.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One @item_no value matches either the item code or any barcode of the item by
                // prefix. For example, "6901" finds items whose code or any barcode starts with
                // 6901.
                tmp.Append(" AND (a.item_no LIKE @item_no OR a.item_no in(select item_no from t_bd_item_barcode where item_barcode like @item_no )) ");
            }

            var inner = string.Empty;
            // The plain table is used only when none of card_no, card_id, vip_mobile, sheet_no and
            // item_no is given. sheet_no, card_no and card_id are exactly the keys that fill tmp1,
            // so tmp1 is always empty on this path, and this inner text needs no {0} placeholder.
            if ((!conditions.ContainsKey("card_no") || string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim())) &&
                (!conditions.ContainsKey("card_id") || string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim())) &&
                (!conditions.ContainsKey("vip_mobile") || string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim())) &&
                (!conditions.ContainsKey("sheet_no") || string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim())) &&
                (!conditions.ContainsKey("item_no") || string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())))
            {
                inner = " t_rm_saleflow a WITH (NOLOCK ) ";
            }
            else
            {
                // A mobile filter needs the member table joined inside the subquery, where the
                // mobile is matched by prefix.
                if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
                {
                    // The subquery keeps the alias a, so every outer reference to a works
                    // unchanged. Its trailing {0} receives tmp1 in the later string.Format.
                    // Because tmp is spliced in before that call, a brace in any of those
                    // conditions would break the formatting.
                    inner = @"(
			SELECT a.*
			FROM t_rm_saleflow a WITH (NOLOCK )
				 INNER JOIN t_rm_vip_info b  WITH (NOLOCK ) ON a.card_id = b.card_id
			WHERE 1=1  AND b.mobile like @vip_mobile  " + tmp.ToString() + "  {0} ) a";
                }
                else
                {
                    inner = @"(
			SELECT a.*
			FROM t_rm_saleflow a WITH (NOLOCK )
			WHERE 1=1 " + tmp.ToString() + " {0} ) a";
                }
            }


            // The placeholders are {0} for the outer WHERE, {1} for the supplier expression and
            // {2} for the row source. Any literal brace added to this SQL would break
            // string.Format. Returns (B) and sell_way D give negative quantity, amount, cost and
            // list value.
            var sql = @"
SELECT 
        flow_id = a.flow_id,
        flow_no=a.flow_no ,
        branch_no=a.branch_no ,
        branch_name=d.branch_name ,
        item_no=a.item_no ,
        unit_no=b.unit_no ,
        spec_name=(
			case 
			when ISNULL(a.spec_flag, '') = 'pc' then '议价'
			when ISNULL(a.spec_flag, '') = 'pd' then '手工折扣'
			when ISNULL(a.spec_flag, '') = 'pv' then '会员价'
			when ISNULL(a.spec_flag, '') = 'VPS' then 'Plus会员折扣'
			when ISNULL(a.spec_flag, '') = '' and LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销' 
										
			when ISNULL(a.spec_flag, '') <> '' and LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销' 
			else '' end
		),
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
        discount_amt=ISNULL(
                    ISNULL(( a.source_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty WHEN 'D' THEN -sale_qnty ELSE sale_qnty END )),0)
                    -
                   ISNULL(( CASE a.sell_way 
						    WHEN 'A' THEN a.sale_money 
						    WHEN 'B' THEN -( a.sale_money )
						    WHEN 'C' THEN a.sale_money 
						    WHEN 'D' THEN -( a.sale_money ) 
					      END ),0)
             ,0),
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
		item_sn=a.item_sn,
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
        pro_code1 = s1.code_name, 
        pro_code2 = s2.code_name, 
        pro_code3 = s3.code_name, 
        pro_code4 = s4.code_name, 
        pro_code5 = s5.code_name, 
        pro_code6 = s6.code_name,
        pro_code7 = b.pro_code7,
        pro_code8 = b.pro_code8,
        pro_code9 = b.pro_code9,
        voucher_no=c.voucher_no,
        plan_no = a.plan_no, 
        item_englishname = b.item_englishname ,
        rdm_no
FROM    {2}
        LEFT JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no
        LEFT JOIN t_rm_payflow c with(nolock) ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1                                    
        LEFT JOIN t_bd_branch_info d with(nolock) ON a.branch_no = d.branch_no
        LEFT JOIN t_rm_vip_info i with(nolock) ON a.card_id = i.card_id
        LEFT JOIN t_sys_operator o with(nolock) ON a.oper_id = o.oper_id     
        LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no=b.main_supcust AND sup.supcust_flag='S'
        LEFT JOIN t_bd_item_brand brand with(nolock) ON brand.item_brand = b.item_brand
        LEFT JOIN t_bd_item_cls cls with(nolock) ON cls.item_clsno=b.item_clsno 
        LEFT JOIN t_rm_saleman sale with(nolock) ON sale.sale_id=a.sale_man
        LEFT JOIN t_pc_branch_price pc with(nolock) ON pc.branch_no=LEFT(a.branch_no, 4) AND pc.item_no=a.item_no
        LEFT JOIN t_bd_base_code s1 with(nolock) ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
        LEFT JOIN t_bd_base_code s2 with(nolock) ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
        LEFT JOIN t_bd_base_code s3 with(nolock) ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
        LEFT JOIN t_bd_base_code s4 with(nolock) ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
        LEFT JOIN t_bd_base_code s5 with(nolock) ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
        LEFT JOIN t_bd_base_code s6 with(nolock) ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
{0}";
            // sb holds the outer WHERE conditions, which may test joined columns such as b, c, d,
            // i and pc. tmp1 holds the sheet, card number and card id conditions, which go only
            // into the subquery.
            var sb = new StringBuilder();
            var tmp1 = new StringBuilder();
            sb.Append(tmp);
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                tmp1.Append(" AND a.flow_no LIKE @sheet_no");
            }
            // Item name, class, brand and branch class are tested on joined tables, so they can
            // only go in the outer filter.
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand match mode comes from the brand_one_level_6bit system setting: "1"
                // means an exact match, and anything else means a prefix LIKE. GetParams reads the
                // same setting to decide whether to append %.
                var oneLeveland6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (oneLeveland6bit == "1")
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
                // Supplier is filtered through pc, the branch price row joined on the first four
                // characters of the sale's branch number, not through the item's main supplier.
                sb.Append(" AND pc.supcust_no LIKE @supcust_no");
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
                tmp1.Append(" AND a.card_no LIKE @card_no ");
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.sell_way=@sell_way");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 to 8 of flow_no exactly with pos_no. For a flow_no
                // beginning "12345678", the compared text is "5678".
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
            // specType "cx" selects every row with a non-empty plan_no and binds no parameter. Any
            // other value is matched exactly against spec_flag, and GetParams adds @specType only
            // in that case.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    sb.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    sb.Append(" AND a.spec_flag=@specType");
                }
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                // rdm_no is read from the joined payment row c, so when this filter is set, sale
                // lines without a matching payment row drop out.
                sb.Append(" AND c.rdm_no like @rdm_no");
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                // The member name comes from the left-joined member table, so when this filter is
                // set, lines without a member record are excluded.
                sb.Append(" AND i.vip_name like @vip_name");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                tmp1.Append(" AND a.card_id = @card_id ");
            }

            // "isVip" keeps rows that have a card and "notVip" keeps rows without one, with an
            // empty card_id counted the same as NULL. Any other value adds no condition.
            if (conditions.ContainsKey("isVip") && !string.IsNullOrEmpty(conditions["isVip"].ToObject<string>().Trim()))
            {
                if (conditions["isVip"].ToObject<string>().Trim() == "isVip")
                {
                    sb.Append(" and ISNULL(a.card_id,'')!='' ");
                }
                else if (conditions["isVip"].ToObject<string>().Trim() == "notVip")
                {
                    sb.Append(" and ISNULL(a.card_id,'')='' ");
                }
            }

            // Branch, class and brand restrictions for the operator and login come from the base
            // class. Their text is appended verbatim after the other outer conditions.
            var byGrant = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(byGrant);
            var clsByGrant = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(clsByGrant);
            var brandByGrant = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(brandByGrant);

            // With no outer conditions at all, the query gets no WHERE clause. Otherwise the 1=1
            // lets every condition start with AND.
            string filterStr = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // The inner Format fills the subquery's {0} with tmp1; on the plain-table path inner
            // has no placeholder and the argument is ignored. The outer Format with "{0}" returns
            // its argument unchanged.
            string innerStr = string.Format("{0}", string.Format(inner, tmp1.ToString()));
            // In the select list, spec_name checks pc, pd, pv and VPS before plan_no, so a 'pc'
            // row with a plan still shows the bargaining label. discount_amt is source_amt minus
            // sale_amt: price 10, quantity 2 and money 18 give 20 − 18 = 2 for sell way A, and −20
            // − (−18) = −2 for B. discount is 0 when source_price is 0, which avoids a division by
            // zero. The payment join matches only payment rows whose flow_id is 1, rather than
            // every payment line of the sale.
            string resSql = string.Format(sql, filterStr, (hasRight ? "sup.sup_name" : "'****'"), innerStr);
            // rdm_no is selected unqualified, so it must remain a column of only one joined table,
            // or the query becomes ambiguous.
            return resSql;
        }
      

        /// <summary>
        /// Returns only the SUM list. Each name is an alias from GetSqlString's select list, so
        /// renaming a column there means renaming it here. Returns are already negative, so these
        /// totals are net of returns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt, 
					 SUM(discount_amt) AS discount_amt ";
        }

        protected override string GetDefaultSort()
        {
            return "oper_date";
            
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to no date, the earliest default is used, so the lower
                // bound keeps every row.
                var tmp = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) tmp = beginDate.Value;
                param.Add(new SqlParameter("@beginDate", tmp));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // When endDate does not parse, 9999-01-01 is used as an open end. A parsed date
                // with no time part is extended to the end of that day, so its sales are included.
                var tmp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    tmp = endDate.Value;
                    if (tmp.TimeOfDay == TimeSpan.Zero)
                    {
                        // The 3 ms step suits SQL Server datetime's 1/300-second precision. A date
                        // D at midnight becomes D 23:59:59.997, which stays on day D instead of
                        // rounding up to the next midnight.
                        tmp = tmp.AddDays(1).AddMilliseconds(-3);
                    }
                }
                param.Add(new SqlParameter("@endDate", tmp));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The VarChar size of 20 caps what is sent. A 20-character sheet number therefore
                // loses its appended % and is matched exactly.
                var p = new SqlParameter("@sheet_no", SqlDbType.VarChar, 20);
                p.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                param.Add(p);
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same @item_no value serves both the item code test and the barcode subquery
                // in GetSqlString.
                var p = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                p.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                param.Add(p);
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item name is matched anywhere in the name, with % on both sides; "milk" becomes
                // "%milk%".
                param.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting is read again here so the % choice matches the = or LIKE chosen in
                // GetSqlString.
                var oneLevelAnd6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (oneLevelAnd6bit == "1")
                {
                    param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with "[" and contains "]" is reduced to the text between
                // them and bound without a wildcard; "[S01]Fresh Co" becomes "S01". Any other
                // value is a prefix.
                if (supcust.IndexOf('[') == 0 && supcust.Contains('[') && supcust.Contains(']'))
                {
                    supcust = supcust.Substring(1, supcust.IndexOf(']') - 1);
                    param.Add(new SqlParameter("@supcust_no", supcust));
                }
                else
                {
                    param.Add(new SqlParameter("@supcust_no", supcust + "%"));
                }

            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                var card = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                card.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                param.Add(card);
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way and pos_no are bound without %, because their SQL compares with =.
                param.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                var barcode = new SqlParameter("@item_barcode", SqlDbType.VarChar, 40);
                barcode.Value = conditions["item_barcode"].ToObject<string>().Trim() + "%";
                param.Add(barcode);
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                if (conditions["specType"].ToObject<string>().Trim() != "cx")
                    param.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }
            // The mobile is bound as a prefix for the member-joined subquery.
            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                var tmp = new SqlParameter("@vip_mobile", SqlDbType.VarChar, 20);
                tmp.Value = conditions["vip_mobile"].ToObject<string>().Trim() + "%";
                param.Add(tmp);
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                // vip_name gets only a trailing %, so it is a prefix match on the member's name.
                var tmp = new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%");
                param.Add(tmp);
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                var tmp = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                // card_id is bound without %, which matches the = in the subquery condition.
                tmp.Value = conditions["card_id"].ToObject<string>().Trim();
                param.Add(tmp);
            }
            return param;
        }
    }
}
