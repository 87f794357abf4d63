/*
 * Builds the SQL text and parameter list for a sales flow detail report over t_rm_saleflow, joined
 * to item, payment, branch, member, operator, brand, class, salesperson, branch price, supplier
 * and base-code tables. GetSqlString turns a dictionary of JSON condition tokens into one
 * statement, and GetParams turns the same dictionary into SqlParameter objects for the
 * placeholders GetSqlString writes itself. Both test each key with the same guard, present and
 * non-empty after trimming, so the two methods must change together. The other overrides give the
 * base report class its sum expressions, its group and order fields and a default sort on
 * sell_way.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{

    /// <summary>
    /// 销售流水查询服务对象类
    /// </summary>
    public class RptSaleFlowAppService : BaseGroupReportAppService<RptSaleFlowDTO>
    {
        /// <summary>
        /// A constant true passed to the base report class; no condition or login value changes it.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        /// <summary>
        /// 根据查询条件取得数据库的源数据
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names appear only for branch code "0000" or when the branch service returns
            // "1" for the current branch. Otherwise sup_name is filled with a fixed mask literal.
            bool showSupsale = false;
            Domain.Bas.Implement.BranchService branch = new Domain.Bas.Implement.BranchService();
            // The || short-circuits, so the branch service is not asked when the current branch is
            // "0000".
            if (currentBranchNo == "0000" || branch.GetIsSupVisible(currentBranchNo) == "1")
            {
                showSupsale = true;
            }

            /** 主查询SQL条件处理 **/
            StringBuilder sbMainWhereSql = new StringBuilder();
            // Each clause begins with AND so it can follow a "WHERE 1=1" prefix, either inside the
            // derived table or in the outer query.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbMainWhereSql.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbMainWhereSql.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to @branch_no, so this is a prefix match: "01" matches
                // "0101" and "0102".
                sbMainWhereSql.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One @item_no parameter serves both tests. A row matches when its item number
                // starts with the input, or when any barcode starting with the input in
                // t_bd_item_barcode belongs to the row's item.
                sbMainWhereSql.Append(" AND (a.item_no LIKE @item_no OR a.item_no in(select item_no from t_bd_item_barcode where item_barcode like @item_no )) ");
            }

            /** 子查询SQL条件处理 **/
            string subTableSql = string.Empty;
            // The derived-table form, which applies the date, branch and item filters inside the
            // subquery, is used when a card, mobile, sheet or item filter is present, and its {0}
            // slot receives the card and sheet conditions. When none of those is present, the
            // source is the bare table, and date and branch still apply through the outer WHERE
            // copied at line 249.
            if ((
                    conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()) ||
                    conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()) ||
                    conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()) ||
                    conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()) ||
                    conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())
            ))
            {
                // A non-empty vip_mobile joins the member table inside the derived table.
                if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
                {
                    // The inner join keeps only sales rows whose card_id belongs to a member whose
                    // mobile starts with the input. The shared clauses and the {0} slot follow, so
                    // the rows are narrowed before any outer join runs.
                    subTableSql = @"(
			SELECT a.*
			FROM t_rm_saleflow a WITH (NOLOCK )
				 INNER JOIN t_rm_vip_info b  WITH (NOLOCK ) ON a.card_id = b.card_id
			WHERE 1=1  AND b.mobile like @vip_mobile  " + sbMainWhereSql.ToString() + "  {0} ) a";
                }
                else
                {
                    // This is the same derived table without the member join. It keeps the alias
                    // a, so the outer select list, the joins and the outer WHERE refer to it
                    // unchanged.
                    subTableSql = @"(
			SELECT a.*
			FROM t_rm_saleflow a WITH (NOLOCK )
			WHERE 1=1 " + sbMainWhereSql.ToString() + " {0} ) a";

                }
            }
            else
            {
                // This text has no {0} slot, so the later string.Format returns it unchanged. This
                // branch runs only when the sheet, card and card-id filters are all absent, so no
                // sub-condition is dropped.
                subTableSql = " t_rm_saleflow a WITH (NOLOCK ) ";
            }


            // Returns (sell_way B or D) make quantity, source, cost and sale amounts negative.
            // not_tax_amt divides the signed sale_money by 1 plus the item's sale_tax, with a
            // missing rate counted as 0. tax_amt is the remainder, and both are rounded to four
            // places: a return of 113 at 0.13 gives -100 and -13. discount_amt is (source_price +
            // maf_add_price) times the signed quantity, less the signed sale_money: price 10,
            // add-on 2 and three units sold for 30 give 6. spec_name tests the four fixed
            // spec_flag codes before plan_no, so a flagged row with a plan keeps its flag label.
            string sql = @"
SELECT
        
        flow_id = a.flow_id,
        flow_no=a.flow_no ,
        branch_no=a.branch_no ,
        branch_name=d.branch_name ,
        item_no=a.item_no ,
        unit_no=b.unit_no ,
        c.pay_way,
        giftcert_no=a.giftcert_no,--(CASE ISNULL(c.pay_way,'')
		   --WHEN 'SHP' THEN ISNULL(c.pay_card,'')
		   --ELSE ISNULL(a.giftcert_no,'')
		   --END 
		--),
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
        item_brand = brand.item_brand,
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
		round(sum(isnull((CASE a.sell_way 
						WHEN 'A' THEN a.sale_money 
						WHEN 'B' THEN -( a.sale_money )
						WHEN 'C' THEN a.sale_money 
						WHEN 'D' THEN -( a.sale_money ) 
					  END)/(1 + isnull(b.sale_tax,0)),0)),4) as not_tax_amt,  --不含税金额
		round(sum((CASE a.sell_way 
						WHEN 'A' THEN a.sale_money 
						WHEN 'B' THEN -( a.sale_money )
						WHEN 'C' THEN a.sale_money 
						WHEN 'D' THEN -( a.sale_money ) 
					  END) - (isnull((CASE a.sell_way 
						WHEN 'A' THEN a.sale_money 
						WHEN 'B' THEN -( a.sale_money )
						WHEN 'C' THEN a.sale_money 
						WHEN 'D' THEN -( a.sale_money ) 
					  END)/(1 + isnull(b.sale_tax,0)),0))),4) as tax_amt,    --税额
        b.sale_tax,  --税率
        discount_amt=ISNULL(
                    ISNULL(( (a.source_price + ISNULL(a.maf_add_price,0)) * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty WHEN 'D' THEN -sale_qnty ELSE sale_qnty END )),0)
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
        item_supcust = b.item_supcust,
        item_name=b.item_name ,
        item_size=b.item_size ,
        vip_no=c.card_id,
        card_no=c.card_no,
        vip_name=ISNULL(i.vip_name, ''),
        supcust_no=pc.supcust_no,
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
        discount =( CASE a.source_price WHEN 0 THEN 0 ELSE ( a.sale_price / (a.source_price + ISNULL(a.maf_add_price,0)) )END ),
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
        rdm_no,
        maf_add_price=a.maf_add_price,maf_price_memo=a.maf_price_memo
FROM    {2}
        LEFT JOIN t_bd_item_info b  with(nolock) ON a.item_no = b.item_no
        LEFT JOIN t_rm_payflow c  with(nolock) ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1                                    
        LEFT JOIN t_bd_branch_info d  with(nolock) ON a.branch_no = d.branch_no
        LEFT JOIN t_rm_vip_info i  with(nolock) ON a.card_id = i.card_id
        LEFT JOIN t_sys_operator o  with(nolock) ON a.oper_id = o.oper_id     
        LEFT JOIN t_bd_item_brand brand  with(nolock) ON brand.item_brand = b.item_brand
        LEFT JOIN t_bd_item_cls cls  with(nolock) ON cls.item_clsno=b.item_clsno 
        LEFT JOIN t_rm_saleman sale  with(nolock) ON sale.sale_id=a.sale_man
        LEFT JOIN t_pc_branch_price pc  with(nolock) ON pc.branch_no=LEFT(a.branch_no, 4) AND pc.item_no=a.item_no
        LEFT JOIN t_bd_supcust_info sup  with(nolock) ON sup.supcust_no=pc.supcust_no AND sup.supcust_flag='S'
        LEFT JOIN t_bd_base_code s1  with(nolock) ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
        LEFT JOIN t_bd_base_code s2  with(nolock) ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
        LEFT JOIN t_bd_base_code s3  with(nolock) ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
        LEFT JOIN t_bd_base_code s4  with(nolock) ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
        LEFT JOIN t_bd_base_code s5 with(nolock)  ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
        LEFT JOIN t_bd_base_code s6  with(nolock) ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
{0}
group by a.flow_id,a.flow_no,a.branch_no,d.branch_name ,a.item_no ,b.unit_no ,c.pay_way,a.giftcert_no,a.spec_flag,a.plan_no,
 sup.sup_name,brand.item_brand,brand.item_brandname,a.source_price ,a.sell_way,a.sale_qnty, a.sale_price ,a.sale_money,
b.sale_tax,a.in_price,a.oper_id ,o.oper_name,
a.sale_man ,sale.sale_name,
a.oper_date ,b.item_subno ,cls.item_clsname ,b.item_supcust,b.item_name ,b.item_size ,
c.card_id,c.card_no,ISNULL(i.vip_name, ''),pc.supcust_no,b.item_clsno ,a.memo ,
a.item_sn,a.memo,a.item_barcode ,a.produce_date,a.valid_date,s1.code_name, s2.code_name, 
s3.code_name,s4.code_name, s5.code_name, 
s6.code_name,b.pro_code7,
b.pro_code8,
b.pro_code9,
c.voucher_no,
a.plan_no,
b.item_englishname ,
rdm_no,a.maf_add_price,a.maf_price_memo";

            // The second builder starts as a copy of the shared clauses and collects the
            // outer-only filters. sbSubWhereSql collects the sheet, card and card-id filters,
            // which go only into the derived table's {0} slot.
            StringBuilder sbMainWhereSql2 = new StringBuilder();
            StringBuilder sbSubWhereSql = new StringBuilder();
            sbMainWhereSql2.Append(sbMainWhereSql);
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, so the sheet number is a prefix match against flow_no.
                sbSubWhereSql.Append(" AND a.flow_no LIKE @sheet_no");
            }

            // A WHERE test on a left-joined item column drops sales rows that have no item record,
            // because NULL never satisfies LIKE. The same holds for the other b, c, d, i and pc
            // filters below.
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sbMainWhereSql2.Append(" AND b.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbMainWhereSql2.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            string brand_one_level_6bit = null;
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the setting brand_one_level_6bit is "1", the brand must match exactly;
                // otherwise it is a prefix match. GetParams reads the same setting to decide
                // whether to append %, so the clause and its parameter stay paired.
                brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    sbMainWhereSql2.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    sbMainWhereSql2.Append(" AND b.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier comes from the branch price row, which is joined on the first four
                // characters of branch_no. GetParams turns an input such as "[S001]name" into the
                // exact code "S001" and any other input into a prefix.
                sbMainWhereSql2.Append(" AND pc.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbMainWhereSql2.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This is a prefix match on the salesperson id stored on the sales row, not on the
                // joined salesperson name.
                sbMainWhereSql2.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // The card number is a prefix match, and it is applied only inside the derived
                // table.
                sbSubWhereSql.Append(" AND a.card_no LIKE @card_no ");
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // This is an exact single-code match on the raw sell_way column, such as "B", not
                // on the text label produced in the select list.
                sbMainWhereSql2.Append(" AND a.sell_way=@sell_way");
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Characters five to eight of flow_no are compared exactly: for a flow_no
                // beginning "12345678", RIGHT(LEFT(flow_no,8),4) gives "5678".
                sbMainWhereSql2.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sbMainWhereSql2.Append(" AND a.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbMainWhereSql2.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }


            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // "cx" selects every row with a non-empty plan_no and uses no parameter. Any other
                // value must equal spec_flag exactly, so GetParams adds @specType for every value
                // except "cx".
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    sbMainWhereSql2.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    sbMainWhereSql2.Append(" AND a.spec_flag=@specType");
                }
            }

            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                // rdm_no is tested on the payment row, which the join limits to flow_id 1 of each
                // flow.
                sbMainWhereSql2.Append(" AND c.rdm_no like @rdm_no");
            }

            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                sbMainWhereSql2.Append(" AND i.vip_name like @vip_name");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbSubWhereSql.Append(" AND a.card_id = @card_id ");
            }
            if (conditions.ContainsKey("isVip") && !string.IsNullOrEmpty(conditions["isVip"].ToObject<string>().Trim()))
            {
                // Only "isVip" (card_id present) and "notVip" (card_id null or empty) add a
                // clause. Any other non-empty value filters nothing.
                if (conditions["isVip"].ToObject<string>().Trim() == "isVip")
                {
                    sbMainWhereSql2.Append(" and ISNULL(a.card_id,'')!='' ");
                }
                else if (conditions["isVip"].ToObject<string>().Trim() == "notVip")
                {
                    sbMainWhereSql2.Append(" and ISNULL(a.card_id,'')='' ");
                }
            }
            if (conditions.ContainsKey("sub_no") && !string.IsNullOrEmpty(conditions["sub_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match on the item's item_subno, using the sub_no key.
                sbMainWhereSql2.Append(" AND b.item_subno like @sub_no");
            }

            // The base class's branch, class and brand permission clauses are appended last, and
            // only to the outer WHERE. They use the outer aliases a and b.
            string strWhere2 = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbMainWhereSql2.Append(strWhere2);

            string clsPermisionWhere = this.GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbMainWhereSql2.Append(clsPermisionWhere);

            string brandPermisionWhere = this.GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbMainWhereSql2.Append(brandPermisionWhere);

            // With no filter and no permission text, the statement has no WHERE clause at all.
            // Otherwise "WHERE 1=1" lets each collected clause keep its leading AND.
            string mainWhereSql = sbMainWhereSql2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbMainWhereSql2.ToString()) : "";
            // Formatting the row source puts the sub-conditions into the derived table's {0}; for
            // the bare table there is no slot, so nothing is inserted. The outer "{0}" format only
            // copies the text.
            string two = string.Format("{0}", string.Format(subTableSql, sbSubWhereSql.ToString()));
            // In the statement, slot {0} takes the outer WHERE, {1} takes either sup.sup_name or
            // the literal '****', and {2} takes the row source. The statement groups by each
            // non-aggregated output besides the two SUM columns, so a new select column must also
            // be added to its GROUP BY.
            return string.Format(sql, mainWhereSql, showSupsale ? "sup.sup_name" : "'****'", two);
        }

        protected override string GetSumSqlString()
        {
            // Each name summed here is an output alias of the GetSqlString select list (sale_qty,
            // sale_amt, source_amt, in_amt, discount_amt), so renaming a column there means
            // renaming it here too.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt,
					 SUM(discount_amt) AS discount_amt ";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // These keys and expressions mirror GetSumSqlString one for one, and the keys are the
            // same output aliases.
            return new Dictionary<string, SumExpression>
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"source_amt", new SumExpression("SUM(source_amt)")},
                {"in_amt", new SumExpression("SUM(in_amt)")},
                {"discount_amt", new SumExpression("SUM(discount_amt)")}
            };
        }

        /// <summary>
        /// 取得查询源数据的参数列表
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Each parameter below is added under the same guard as its clause in GetSqlString. A
            // clause never lacks its parameter, and a skipped clause gets no parameter.
            List<System.Data.SqlClient.SqlParameter> lstParam = new List<System.Data.SqlClient.SqlParameter>();
            
            DateTime? objValue;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to a null DateTime, the fixed early fallback is used,
                // which leaves the lower bound open.
                objValue = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (objValue.HasValue) beginDate = (DateTime)objValue;
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                objValue = conditions["endDate"].ToObject<DateTime?>();
                // If the token converts to a null DateTime, the fixed far-future fallback is used,
                // which leaves the upper bound open.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (objValue.HasValue)
                {
                    endDate = (DateTime)objValue;
                    // Only a midnight value is moved. Subtracting 3 ms gives 23:59:59.997 of the
                    // same day, the last value SQL Server datetime can hold before midnight,
                    // because a 1 ms offset would round up to the next day. A value with a time
                    // part is used exactly as given.
                    if (endDate.TimeOfDay == TimeSpan.Zero)
                    {
                        endDate = endDate.AddDays(1).AddMilliseconds(-3);
                    }
                }
                // endDate is compared with <=, so a date with no time part is extended to the end
                // of that day.
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));
            }
            System.Data.SqlClient.SqlParameter prm;
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // This is a prefix pattern for the flow_no test inside the derived table.
                prm = new System.Data.SqlClient.SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20);
                prm.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                lstParam.Add(prm);
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same parameter fills both @item_no tests, the item number and the barcode
                // subquery.
                prm = new System.Data.SqlClient.SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 40);
                prm.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                lstParam.Add(prm);
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item name is the only filter wrapped in % on both sides, so it matches the input
                // anywhere in the name.
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    lstParam.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    lstParam.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string strSupcustno = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and holds a ']' yields the text between them as an
                // exact value: "[S001]name" gives IndexOf(']') = 5 and Substring(1, 4) = "S001".
                // Any other value becomes a prefix pattern.
                if (strSupcustno.IndexOf('[') == 0 && strSupcustno.Contains('[') && strSupcustno.Contains(']'))
                {
                    strSupcustno = strSupcustno.Substring(1, strSupcustno.IndexOf(']') - 1);
                    lstParam.Add(new System.Data.SqlClient.SqlParameter("@supcust_no", strSupcustno));
                }
                else
                {
                    lstParam.Add(new System.Data.SqlClient.SqlParameter("@supcust_no", strSupcustno + "%"));
                }
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                prm = new System.Data.SqlClient.SqlParameter("@card_no", System.Data.SqlDbType.VarChar, 20);
                prm.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                lstParam.Add(prm);
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // No wildcard is added, because the clause uses = rather than LIKE.
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The value stays exact, to match the four characters cut from flow_no.
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                prm = new System.Data.SqlClient.SqlParameter("@item_barcode", System.Data.SqlDbType.VarChar, 40);
                prm.Value = conditions["item_barcode"].ToObject<string>().Trim() + "%";
                lstParam.Add(prm);
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            // "cx" is excluded here because its clause tests plan_no directly and has no
            // placeholder.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()) && conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                // The mobile prefix is used only by the member join inside the derived table.
                prm = new System.Data.SqlClient.SqlParameter("@vip_mobile", System.Data.SqlDbType.VarChar, 20);
                prm.Value = conditions["vip_mobile"].ToObject<string>().Trim() + "%";
                lstParam.Add(prm);
            }

            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                // Member name gets only a trailing %, so unlike item name it is a prefix match.
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                prm = new System.Data.SqlClient.SqlParameter("@card_id", System.Data.SqlDbType.VarChar, 20);
                // No % is added, because card_id is compared with = inside the derived table.
                prm.Value = conditions["card_id"].ToObject<string>().Trim();
                lstParam.Add(prm);
            }
            if (conditions.ContainsKey("sub_no") && !string.IsNullOrEmpty(conditions["sub_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new System.Data.SqlClient.SqlParameter("@sub_no", conditions["sub_no"].ToObject<string>().Trim() + "%"));
            }


            return lstParam;
        }

        protected override List<string> GetGroupByFields()
        {
            // The report groups on the sell_way output column, the text label computed in
            // GetSqlString.
            var fields = new List<string>()
            {
                "sell_way",
            };
            return fields;
        }

        protected override List<string> GetOrderByFields()
        {
            // Groups are ordered by that label in descending order.
            var fields = new List<string>()
            {
                 "sell_way desc"
            };
            return fields;
        }

        protected override string GetDefaultSort()
        {
            // Rows sort by the sell_way label in descending order, then by flow_no within each
            // label.
            return "sell_way desc ,flow_no";
        }
    }
}
