/*
 * Builds the SQL and parameters for a sales-flow detail report that a base group-report service
 * runs, totals and groups. GetSqlString fills a fixed SELECT template with two things: a WHERE
 * clause built from optional filter conditions plus branch, class and brand permission fragments,
 * and either the real supplier name or a masked literal. GetParams walks the same conditions and
 * creates one SqlParameter for each @name that GetSqlString placed in the WHERE clause, so both
 * must test each condition the same way. The remaining overrides name the output columns that are
 * summed, grouped and sorted.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Column aliases produced by GetSqlString are the names that the sum, group-by and sort
    /// overrides below refer to, so renaming an alias means updating them too.
    /// </summary>
    public class RptRecordSaleFlowAppService : BaseGroupReportAppService<RptSaleFlowDTO>
    {
        #region GetSqlString
        /// <summary>
        /// Returns the finished SQL text; only the WHERE body and the supplier column change from
        /// call to call. The login context arguments are passed unchanged to the permission
        /// helpers.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            // isadmin decides what fills the {1} placeholder. When the current branch is "0000" or
            // GetIsSupVisible returns "1" for it, the query selects sup.sup_name; otherwise every
            // row shows the literal '****'.
            bool isadmin = false;
            BranchService branSrv = new BranchService();
            if (currentBranchNo == "0000" || branSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                isadmin = true;
            }

            // string.Format fills this template: {0} takes the WHERE clause and {1} the supplier
            // expression, so any literal brace added here must be doubled. Amounts keep their sign
            // for sell_way 'A' and 'C' and are negated for 'B' and 'D'. A 'B' row of 2 units at
            // source_price 10 with sale_money 18 gives source_amt -20, sale_amt -18 and
            // discount_amt -2. not_tax_amt divides by 1 + sale_tax, so 113 at 0.13 gives 100 and
            // tax_amt 13. The payment join takes only flow_id 1 of each flow, and rows equal in
            // every GROUP BY column merge, with only the tax columns summed.
            string strSql = @"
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
        record_no = rs.reception_no 
FROM    t_rm_saleflow a  with(nolock)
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
        LEFT JOIN t_rm_record_sheet rs with(nolock) ON rs.record_no = a.record_no 
{0}
group by a.flow_id,a.flow_no,a.branch_no,d.branch_name ,a.item_no ,b.unit_no ,c.pay_way,a.giftcert_no,a.spec_flag,a.plan_no,
 sup.sup_name,brand.item_brand,brand.item_brandname,a.source_price ,a.sell_way,a.sale_qnty, a.sale_price ,a.sale_money,
b.sale_tax,a.in_price,a.oper_id ,o.oper_name,
a.sale_man ,sale.sale_name,
a.oper_date ,b.item_subno ,cls.item_clsname ,b.item_name ,b.item_size ,
c.card_id,c.card_no,ISNULL(i.vip_name, ''),pc.supcust_no,b.item_clsno ,a.memo ,
a.item_sn,a.memo,a.item_barcode ,a.produce_date,a.valid_date,s1.code_name, s2.code_name, 
s3.code_name,s4.code_name, s5.code_name, 
s6.code_name,b.pro_code7,
b.pro_code8,
b.pro_code9,
c.voucher_no,
a.plan_no,
b.item_englishname ,
rs.reception_no";

            // Each fragment appended below starts with " AND" and relies on the "WHERE 1=1" prefix
            // added later. A filter is added only when its key exists and its trimmed value is
            // non-empty, which is the same test GetParams repeats.
            StringBuilder strWhere = new StringBuilder();
            // This condition is added only when beginDate is present and non-blank, matching the
            // check in GetParams that supplies @beginDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            // GetParams may push @endDate to the last moment of its day, so this <= comparison
            // takes in the whole day when only a date is given.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date <= @endDate ");
            }
            // sheet_no is matched as a prefix because GetParams appends "%" to it; most LIKE
            // filters below work the same way.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.flow_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same @item_no prefix is tested against the item code and against any barcode
                // in t_bd_item_barcode, so a sale is found through either.
                strWhere.Append(" AND (a.item_no LIKE @item_no OR a.item_no in(select item_no from t_bd_item_barcode where item_barcode like @item_no )) ");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting switches between exact and prefix matching.
                // GetParams reads the same setting to decide whether to append "%", so the two
                // reads must agree.
                string isOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (isOneLevel == "1")
                {
                    strWhere.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    strWhere.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // pc.supcust_no comes from the branch price row joined on the first four
                // characters of branch_no, so supplier filtering follows that price row and not a
                // column of the sale itself.
                strWhere.Append(" AND pc.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_no LIKE @card_no ");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.sell_way=@sell_way");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // pos_no is compared with characters five through eight of flow_no. For a flow_no
                // beginning "00011234", RIGHT(LEFT(flow_no,8),4) yields "1234".
                strWhere.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }
            // specType "cx" selects rows with any non-blank plan_no and uses no parameter. Any
            // other value must equal spec_flag exactly, which is why GetParams skips "cx".
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    strWhere.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    strWhere.Append(" AND a.spec_flag=@specType");
                }
            }

            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND rs.reception_no like @rdm_no");
            }
            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.mobile like @vip_mobile");
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.vip_name like @vip_name");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_id = @card_id ");
            }
            // isVip adds a literal condition with no parameter, and a value other than "isVip" or
            // "notVip" adds nothing.
            if (conditions.ContainsKey("isVip") && !string.IsNullOrEmpty(conditions["isVip"].ToObject<string>().Trim()))
            {
                if (conditions["isVip"].ToObject<string>().Trim() == "isVip")
                    strWhere.Append(" and ISNULL(a.card_id,'')!='' ");
                else if (conditions["isVip"].ToObject<string>().Trim() == "notVip")
                    strWhere.Append(" and ISNULL(a.card_id,'')='' ");
            }


            // Permission fragments are appended after the user's filters in branch, class, brand
            // order, and each helper is given the table alias and column to restrict. Their
            // results are appended as they are, so each must be empty or begin with a connector
            // such as AND.
            string whereSql3 = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);//组织机构数据授权条件拼装
            strWhere.Append(whereSql3);

            string whereSql2 = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);//商品类型数据授权条件拼装
            strWhere.Append(whereSql2);
            string whereSql1 = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);//商品品牌数据授权条件拼装
            strWhere.Append(whereSql1);
            // strWhere may be empty here, and then no WHERE is emitted. "1=1" lets every fragment
            // start with AND.
            string whereSql = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            // The supplier choice fills {1}. The mask is a SQL string literal, so sup_name remains
            // a single column in both cases.
            string postSql = string.Format(strSql, whereSql, isadmin ? "sup.sup_name" : "'****'");
            return postSql;
        }
        #endregion


        /// <summary>
        /// Returns the aggregate select list over the report's output aliases. Its five summed
        /// columns are the same as the keys of GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt,
					 SUM(discount_amt) AS discount_amt ";
        }

        /// <summary>
        /// Maps each summed output column to its SUM expression. Every key must match an alias
        /// produced by GetSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> sumDict = new Dictionary<string, SumExpression>()
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "source_amt", new SumExpression("SUM(source_amt)") },
                { "in_amt", new SumExpression("SUM(in_amt)") },
                { "discount_amt", new SumExpression("SUM(discount_amt)") }
            };
            return sumDict;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fixed lower bound is used only when beginDate converts to null.
                DateTime _beginDate = new DateTime(1900, 01, 01, 0, 0, 0);

                if (beginDate.HasValue)
                    _beginDate = beginDate.Value;
                paraList.Add(new SqlParameter("@beginDate", _beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // This fallback upper bound is used only when endDate converts to null. A date
                // with no time part is extended to the end of that day.
                DateTime _endDate = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate.HasValue)
                {
                    _endDate = endDate.Value;
                    // A value at midnight is treated as a whole day. Adding one day and then
                    // subtracting 3 ms gives 23:59:59.997, the last value SQL Server datetime
                    // holds within that day, so the bound does not round up to the next midnight.
                    if (_endDate.TimeOfDay == TimeSpan.Zero)
                    {
                        _endDate = _endDate.AddDays(1).AddMilliseconds(-3);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", _endDate));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // item_name is wrapped in "%" on both sides so it matches anywhere in the name,
                // unlike the prefix-only filters around it.
                paraList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string isOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (isOneLevel == "1")
                {
                    paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supCustNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with "[" and contains "]" is treated as a bracketed code.
                // "[S001]Supplier" gives Substring(1, 5 - 1) = "S001", which is then matched with
                // no wildcard. Any other value becomes a prefix.
                if (supCustNo.IndexOf('[') == 0 && supCustNo.Contains("[") && supCustNo.Contains("]"))
                {
                    supCustNo = supCustNo.Substring(1, supCustNo.IndexOf(']') - 1);
                    paraList.Add(new SqlParameter("@supcust_no", supCustNo));
                }
                else
                {
                    paraList.Add(new SqlParameter("@supcust_no", supCustNo + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            // sell_way and pos_no are compared with "=" in GetSqlString, so their values get no
            // "%".
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The "cx" exclusion mirrors GetSqlString, which emits no @specType for that value.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim())
                && conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                paraList.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@vip_mobile", conditions["vip_mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id is passed without a wildcard because GetSqlString compares it with "=".
                paraList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()));
            }


            return paraList;
        }

        /// <summary>
        /// 获取合并统计类型字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Tells the base class to group by the sell_way output column, which holds the
            // translated label and not the raw code.
            List<string> group = new List<string>() { "sell_way" };
            return group;
        }
        /// <summary>
        /// 获取合并排序字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // Orders the grouped output by that same sell_way label, descending.
            List<string> order = new List<string>() { "sell_way desc" };
            return order;
        }

        protected override string GetDefaultSort()
        {
            // Default order for detail rows is the sell_way label descending, then flow_no
            // ascending, so the lines of one flow stay together.
            return "sell_way desc ,flow_no";
        }
    }
}
