/*
 * Builds the detail query for a retail sales-flow report, one row per sold line from
 * t_rm_saleflow, joined with item, payment, branch, VIP, operator, supplier, brand, class,
 * salesman, branch-price, base-code and record-sheet data. GetSqlString turns each non-blank
 * filter condition into an SQL fragment with a named placeholder, and GetParams builds the
 * matching SqlParameter under the same test, so the two must be changed together. Both read the
 * same brand setting to choose between exact and prefix brand matching. GetSumSqlString names the
 * columns to total and GetDefaultSort the column to order by, both by the aliases the main query
 * defines.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report service whose row type is RptSaleFlowDTO; every override here supplies text or
    /// parameters for that one query.
    /// </summary>
    public class RptRecordSaleFlowNoGrouptAppService : BaseReportAppService<RptSaleFlowDTO>
    {

        /// <summary>
        /// Returns the complete SELECT text: column list and joins are fixed, while the WHERE
        /// clause and the supplier-name column are filled in through string.Format placeholders {0}
        /// and {1}.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                               string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,
                                               string currentAreaNo)
        {
            // Supplier names are shown only to branch "0000" or to a branch whose
            // supplier-visibility setting is "1"; everyone else gets the literal '****' in the
            // sup_name column.
            var isShowSup = false;
            var branchServ = new BranchService();
            // The "0000" check comes first, so that branch never triggers the service lookup.
            if (currentBranchNo == "0000" || branchServ.GetIsSupVisible(currentBranchNo) == "1")
            {
                isShowSup = true;
            }
            // Signs follow sell_way: 'B' and 'D' rows are negated in sale_qty, sale_amt,
            // source_amt and in_amt, so returns subtract from the summed totals. A sell_way
            // outside A-D yields NULL sale_qty and sale_amt.
            var rSqlFormatStr = @"
SELECT 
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
        record_no = rs.reception_no 
FROM    t_rm_saleflow a with(nolock)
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
        LEFT JOIN t_rm_record_sheet rs with(nolock) ON rs.record_no = a.record_no 
{0}";

            // Every fragment begins with " AND " so that all of them can be appended after "WHERE
            // 1=1" in any combination.
            var strWheres = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed value is non-blank;
            // GetParams uses the same test, so a placeholder never appears without its parameter.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive; GetParams stretches a date-only end value to the
                // last instant of that day.
                strWheres.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Most LIKE filters receive a prefix pattern from GetParams, for example "S01"
                // becomes "S01%", so they match codes starting with the entered text.
                strWheres.Append(" AND a.flow_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The one @item_no value is used twice: a row matches when its item code starts
                // with the text or when any of the item's barcodes does.
                strWheres.Append(" AND (a.item_no LIKE @item_no OR a.item_no in(select item_no from t_bd_item_barcode where item_barcode like @item_no )) ");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // GetParams wraps the name in % on both sides, so this is a contains search rather
                // than a prefix search.
                strWheres.Append(" AND b.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //品牌是否取前六位
                var brandSixFlg = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // Setting "1" switches to exact equality, and GetParams then passes the brand
                // without a wildcard; any other value, including the default "0", does a prefix
                // LIKE.
                if (brandSixFlg == "1")
                {
                    strWheres.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    strWheres.Append(" AND b.item_brand LIKE @item_brand");
                }
                
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // GetParams sends either an exact code taken from a bracketed value such as
                // "[S001]..." or a prefix pattern, so the same LIKE serves both.
                strWheres.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND a.card_no LIKE @card_no ");
            }


            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Sell way is matched exactly, with no wildcard added in GetParams.
                strWheres.Append(" AND a.sell_way=@sell_way");
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 to 8 of the flow number: for a flow_no starting
                // "12345678", LEFT gives "12345678" and RIGHT then "5678", which must equal the
                // entered value exactly.
                strWheres.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND a.item_barcode LIKE @item_barcode");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Filters on the joined branch row, so once this is set, sale lines whose branch
                // has no t_bd_branch_info row drop out.
                strWheres.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // The value "cx" selects lines that carry a promotion plan number and uses no
                // parameter; any other value must equal spec_flag exactly.
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    strWheres.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    strWheres.Append(" AND a.spec_flag=@specType");
                }
                
            }

            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                // Matches on the reception number of the joined record sheet, so lines without a
                // record sheet are excluded when this filter is set.
                strWheres.Append(" AND rs.reception_no like @rdm_no");
            }

            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND i.mobile like @vip_mobile");
            }

            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                strWheres.Append(" AND i.vip_name like @vip_name");
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The card id must match exactly, unlike card_no above, which is a prefix match.
                strWheres.Append(" AND a.card_id = @card_id");
            }

            // "isVip" keeps lines with a non-empty card id, "notVip" keeps lines whose card id is
            // null or empty; any other value adds no condition and no parameter.
            if (conditions.ContainsKey("isVip") && !string.IsNullOrEmpty(conditions["isVip"].ToObject<string>().Trim()))
            {
                if (conditions["isVip"].ToObject<string>().Trim() == "isVip")
                {
                    strWheres.Append(" and ISNULL(a.card_id,'')!='' ");
                }
                else if (conditions["isVip"].ToObject<string>().Trim() == "notVip")
                {
                    strWheres.Append(" and ISNULL(a.card_id,'')='' ");
                }
                
            }


            //t_rm_saleflow表的机构字段
             var strCMWheres = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                                         isAreaLogin, currentAreaNo);
            // The permission fragments from GrantByBranch, GrantByClass and GrantByBrand are
            // appended unchanged after the user filters, so each must be empty or begin with a
            // conjunction to keep the WHERE clause valid.
            strWheres.Append(strCMWheres);

             //t_bd_item_info品类字段
             var strClsWheres = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                                         isAreaLogin, currentAreaNo);
            // Class permissions apply to the item table alias b, so they act on b.item_clsno.
            strWheres.Append(strClsWheres);

            //t_bd_item_info品牌字段
             var strBrandWheres = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo); 
            // Brand permissions also apply to alias b and are combined with any brand filter
            // chosen above.
            strWheres.Append(strBrandWheres);


            // When no fragment was appended, {0} becomes empty and the query runs with no WHERE
            // clause at all.
            var wheres = strWheres.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWheres.ToString()) : "";
            // {0} receives the WHERE text and {1} the supplier expression; the SQL template
            // contains no other braces, and any literal brace added to it would have to be doubled
            // for string.Format.
            var sql = string.Format(rSqlFormatStr, wheres, isShowSup ? "sup.sup_name" : "'****'");
            return sql;
        }

        /// <summary>
        /// 汇总项
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Sums columns of the detail query by alias; sell_way signs are already applied there,
            // so returns reduce the totals and sale_qty and sale_amt ignore lines whose sell_way
            // falls outside A to D.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt, 
					 SUM(discount_amt) AS discount_amt ";
        }


        protected override string GetDefaultSort()
        {
            // Default ordering uses the oper_date alias of the select list.
            return "oper_date";
        }

        /// <summary>
        /// Builds one SqlParameter for each placeholder GetSqlString emitted, using the same
        /// presence and non-blank checks, and appends the wildcards that the LIKE filters rely on.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            var colParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty((conditions["beginDate"]).ToObject<string>().Trim()))
            {
                // A non-blank value that converts to a null date falls back to the lowest bound,
                // so the begin filter then lets every date through.
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                var vsdt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null) vsdt = (DateTime) dt;
                colParams.Add(new SqlParameter("@beginDate", vsdt));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty((conditions["endDate"].ToObject<string>().Trim())))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                // A null end date falls back to a far-future bound, so the end filter then lets
                // every date through.
                var vedt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    vedt = (DateTime) dt;
                    // An end value at exactly midnight is read as a whole day: it becomes
                    // 23:59:59.997 of that day, the last value SQL Server datetime can hold before
                    // the next midnight; subtracting only 1 ms would round up to the next day.
                    if (vedt.TimeOfDay == TimeSpan.Zero)
                    {
                        vedt = vedt.AddDays(1).AddMilliseconds(-3);
                    }
                }
                colParams.Add(new SqlParameter("@endDate", vedt));
            }

            if (conditions.ContainsKey("sheet_no") &&
                !string.IsNullOrEmpty((conditions["sheet_no"].ToObject<string>().Trim())))
            {
                // Prefix pattern: the trimmed text with a trailing "%".
                colParams.Add(new SqlParameter("@sheet_no", (conditions["sheet_no"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty((conditions["branch_no"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty((conditions["item_no"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@item_no", (conditions["item_no"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("item_name") &&
                !string.IsNullOrEmpty((conditions["item_name"].ToObject<string>().Trim())))
            {
                // Wrapped in "%" on both sides to match GetSqlString's contains search on
                // item_name.
                colParams.Add(new SqlParameter("@item_name", "%" + (conditions["item_name"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty((conditions["item_clsno"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@item_clsno", (conditions["item_clsno"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("item_brand") &&
                !string.IsNullOrEmpty((conditions["item_brand"].ToObject<string>().Trim())))
            {
                //品牌是否取前六位
                var brandSixFlg = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // Reads the same setting as GetSqlString; if the two read it differently, an
                // exact-match clause could receive a wildcard value or the reverse.
                if (brandSixFlg == "1")
                {
                    colParams.Add(new SqlParameter("@item_brand", (conditions["item_brand"].ToObject<string>().Trim())));
                }
                else
                {
                    colParams.Add(new SqlParameter("@item_brand", (conditions["item_brand"].ToObject<string>().Trim()) + "%"));
                }
                
            }

            if (conditions.ContainsKey("supcust_no") &&
                !string.IsNullOrEmpty((conditions["supcust_no"].ToObject<string>().Trim())))
            {
   
                    string supStr = conditions["supcust_no"].ToObject<string>().Trim();
                    // A value starting with '[' and containing ']' is treated as "[code]name" and
                    // reduced to the code: for "[S001]Acme", IndexOf(']') is 5 and Substring(1, 4)
                    // gives "S001", passed without a wildcard so the LIKE matches that code
                    // exactly.
                    if (supStr.IndexOf('[') == 0 && supStr.Contains('[') && supStr.Contains(']'))
                    {
                        supStr = supStr.Substring(1, supStr.IndexOf(']')-1);
                        colParams.Add(new SqlParameter("@supcust_no", supStr));
                    }
                    else
                    {
                        // Otherwise the whole trimmed text becomes a prefix pattern.
                        colParams.Add(new SqlParameter("@supcust_no", (conditions["supcust_no"].ToObject<string>().Trim()) + "%"));
                    }
           
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty((conditions["oper_id"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@oper_id", (conditions["oper_id"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("sale_man") &&
                !string.IsNullOrEmpty((conditions["sale_man"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@sale_man", (conditions["sale_man"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty((conditions["card_no"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@card_no", (conditions["card_no"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty((conditions["sell_way"].ToObject<string>().Trim())))
            {
                // No wildcard, matching the equality test in GetSqlString.
                colParams.Add(new SqlParameter("@sell_way", (conditions["sell_way"].ToObject<string>().Trim())));
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty((conditions["pos_no"].ToObject<string>().Trim())))
            {
                // Passed as typed because the SQL compares the extracted four characters with "=",
                // not LIKE.
                colParams.Add(new SqlParameter("@pos_no", (conditions["pos_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_barcode") &&
                !string.IsNullOrEmpty((conditions["item_barcode"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@item_barcode", (conditions["item_barcode"].ToObject<string>().Trim()) + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") &&
                !string.IsNullOrEmpty((conditions["branch_clsno"].ToObject<string>().Trim())))
            {
                colParams.Add(new SqlParameter("@branch_clsno", (conditions["branch_clsno"].ToObject<string>().Trim()) + "%"));
            }

            // "cx" is left out here because GetSqlString turns that value into a plan_no test
            // without any @specType placeholder.
            if (conditions.ContainsKey("specType") &&
                !string.IsNullOrEmpty((conditions["specType"].ToObject<string>().Trim())) &&
                 conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                colParams.Add(new SqlParameter("@specType", (conditions["specType"].ToObject<string>().Trim())));
            }

            if (conditions.ContainsKey("rdm_no") &&
                !string.IsNullOrEmpty((conditions["rdm_no"].ToObject<string>().Trim())))
            {
                // Prefix pattern for the record sheet's reception number.
                colParams.Add(new SqlParameter("@rdm_no", (conditions["rdm_no"].ToObject<string>().Trim() + "%")));
            }

            if (conditions.ContainsKey("vip_mobile") &&
                !string.IsNullOrEmpty((conditions["vip_mobile"].ToObject<string>().Trim())))
            {
                // Prefix match on the stored mobile number.
                colParams.Add(new SqlParameter("@vip_mobile", (conditions["vip_mobile"].ToObject<string>().Trim() + "%")));
            }

            if (conditions.ContainsKey("vip_name") &&
                !string.IsNullOrEmpty((conditions["vip_name"].ToObject<string>().Trim())))
            {
                // Prefix match, unlike item_name, which matches anywhere in the text.
                colParams.Add(new SqlParameter("@vip_name", (conditions["vip_name"].ToObject<string>().Trim() + "%")));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty((conditions["card_id"].ToObject<string>().Trim())))
            {
                // Exact value to match the "=" test on a.card_id.
                colParams.Add(new SqlParameter("@card_id", (conditions["card_id"].ToObject<string>().Trim())));
            }


            // The list is empty when no condition is set, matching the query that GetSqlString
            // then builds without a WHERE clause.
            return colParams;
        }
    }
}
