/*
 * Builds a historical retail sale-flow report and a single-receipt preview from SQL Server tables.
 * GetSqlString and GetParams read the same conditions dictionary with identical
 * presence-and-nonblank tests, so every placeholder the first writes into the WHERE clause gets a
 * matching parameter from the second. The sum, group-by, order-by and default-sort overrides
 * supply the rest of what BaseGroupReportAppService asks for. QueryPos runs three SELECTs in one
 * batch for a single flow number, and CreatePosPreviewDTO turns the resulting tables into a
 * header, sale lines, payment lines and member points.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report service over t_rm_saleflow_his whose overrides all refer to column aliases produced
    /// by the query in GetSqlString, so renaming an alias there means updating the sum, group and
    /// sort members too.
    /// </summary>
    public class RptSaleFlowHisAppService : BaseGroupReportAppService<RptSaleFlowHisDTO>
    {
        /// <summary>
        /// Returns the report query text with a {0} slot filled by an optional WHERE clause built
        /// from the non-blank conditions; values are never put into the text, only @ placeholders
        /// whose values come from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sell ways 'B' and 'D' flip the sign of price, quantity and money, and source_amt and
            // in_amt negate the quantity for those two sell ways, so returns subtract from sums;
            // for example a 'B' row with sale_qnty 2 and source_price 5 gives source_amt -10.
            // discount is sale_price / source_price, forced to 0 when source_price is 0, so 8 over
            // 10 gives 0.8. The supplier comes from the branch price row when one exists, else the
            // item's main supplier, and that price row is matched on the first four characters of
            // branch_no. The payment join takes only flow_id 1 rows, which keeps each sale line
            // from repeating once per payment row.
            string sql = @"                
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
                    sup_name=sup.sup_name,
                    item_brand = brand.item_brand,
                    item_brandname=brand.item_brandname,
                    source_price=a.source_price ,
                    source_amt=ISNULL(( a.source_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty WHEN 'D' THEN -sale_qnty ELSE sale_qnty END )),0),
                    sale_price = ( CASE a.sell_way
                                     WHEN 'A' THEN a.sale_price
                                     WHEN 'B' THEN -( a.sale_price )
                                     WHEN 'C' THEN a.sale_price
                                     WHEN 'D' THEN -( a.sale_price )
                                   END ) ,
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
                    in_price= pc.price,
                    in_amt=pc.price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty WHEN 'D' THEN -sale_qnty ELSE sale_qnty END ),
                    oper_id=a.oper_id ,
                    oper_name=o.oper_name,
                    sale_man=a.sale_man ,
                    sale_name=ISNULL(sale.sale_name, '默认营业员'),
                    oper_date=a.oper_date ,
                    item_subno=b.item_subno ,
                    item_clsname = cls.item_clsname ,
                    item_name=b.item_name ,
                    item_size=b.item_size ,
                    vip_no=a.card_id,
                    card_no=a.card_no,
                    vip_name=ISNULL(i.vip_name, ''),
                    supcust_no=sup.supcust_no,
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
                    pro_code1 = s1.code_name, 
                    pro_code2 = s2.code_name, 
                    pro_code3 = s3.code_name, 
                    pro_code4 = s4.code_name, 
                    pro_code5 = s5.code_name, 
                    pro_code6 = s6.code_name,
                    voucher_no=c.voucher_no  
                FROM    t_rm_saleflow_his a
                    LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                    LEFT JOIN t_rm_payflow_his c ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1                                    
                    LEFT JOIN t_bd_branch_info_his d ON a.branch_no = d.branch_no
                    LEFT JOIN t_rm_vip_info i ON a.card_id = i.card_id
                    LEFT JOIN t_sys_operator o ON a.oper_id = o.oper_id     
                    --LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no=b.main_supcust AND sup.supcust_flag='S'
                    LEFT JOIN t_bd_item_brand brand ON brand.item_brand = b.item_brand
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno 
                    LEFT JOIN t_rm_saleman sale ON sale.sale_id=a.sale_man
                    LEFT JOIN t_pc_branch_price pc ON pc.branch_no=LEFT(a.branch_no, 4) AND pc.item_no=a.item_no
                    LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no=isnull(pc.supcust_no,b.main_supcust) AND sup.supcust_flag='S'
                    LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                    LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                    LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                    LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                    LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                    LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
                {0}";

            // Every fragment starts with " AND", which lets them be concatenated in any order
            // behind the "WHERE 1=1" prefix added below.
            StringBuilder where = new StringBuilder();
            // A value that is only whitespace counts as absent after Trim, the same test GetParams
            // uses, so no placeholder is emitted without a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date <= @endDate ");
            }

            // Prefix match on the flow number; the trailing % wildcard is added to the value in
            // GetParams, not here.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.flow_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            // Brand matching depends on a system setting read here and again in GetParams; both
            // reads must agree or the exact-match text would receive a wildcard value or vice
            // versa.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting defaults to "0", so only an explicit "1" switches brand filtering
                // from prefix LIKE to exact equality.
                var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLevel6Bit == "1")
                {
                    where.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    where.Append(" AND b.item_brand LIKE @item_brand");
                }

            }

            // Filters on the supplier alias sup, whose row is chosen from the branch price
            // supplier first and the item main supplier second.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND sup.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            // One @card_no value is tested against both card_no and card_id, so a prefix of either
            // column selects the row.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND (a.card_no LIKE @card_no or a.card_id like @card_no ) ");
            }

            // Exact comparison on the raw sell-way code, not on the display label the SELECT
            // produces under the same name.
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.sell_way=@sell_way");
            }

            // Compares characters 5 to 8 of flow_no exactly: for flow_no "1234567890", LEFT gives
            // "12345678" and RIGHT of that gives "5678".
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }

            // Barcode prefix match against the barcode stored on the sale line, not the item
            // master.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_barcode LIKE @item_barcode");
            }

            // With no active condition the query runs unfiltered and gets no WHERE keyword at all;
            // otherwise it becomes " WHERE 1=1 AND ...".
            var whereCls = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // string.Format treats any brace in the SQL as a format item, so adding literal braces
            // to the query text would make this call throw unless they are doubled.
            string result = string.Format(sql, whereCls);

            return result;
        }

        /// <summary>
        /// Aggregate select list over the report's aliases; its four sums must match the dictionary
        /// returned by GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
        }

        /// <summary>
        /// Same four sums keyed by output column name, each wrapped as a SumExpression; keep keys
        /// and expressions in step with GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},
                {"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"source_amt", new SumExpression("SUM(source_amt)")},
                {"in_amt", new SumExpression("SUM(in_amt)")}
            };
        }

        /// <summary>
        /// Builds one SqlParameter for each condition that passes the same test GetSqlString
        /// applies; prefix filters get "%" appended, so "1001" becomes "1001%", while sell_way,
        /// pos_no and a six-bit brand stay exact.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            DateTime? inputTime;
            // inputTime is reused for both date bounds; each block overwrites it before reading.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                inputTime = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound used when the token converts to a null DateTime, so the
                // filter still has a value and lets all earlier rows through.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);

                if (inputTime.HasValue)
                    beginTime = inputTime.Value;

                sqlParams.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                inputTime = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound when conversion yields null, so the filter then excludes
                // nothing on the high side.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (inputTime.HasValue)
                {
                    // An end date of today or later, compared with the server's local date, is
                    // replaced by the supplied time when one is given, capping the range at that
                    // moment instead of the end of the day.
                    if (inputTime.Value >= DateTime.Now.Date && time != null)
                    {
                        endTime = time.Value;
                    }
                    else if (inputTime.Value.TimeOfDay.Ticks > 0)
                        endTime = inputTime.Value;
                    else
                    {
                        // A date-only end value at midnight is pushed to 23:59:59 of that day so
                        // the whole day is included; fractions of the last second are not covered.
                        endTime = inputTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlParams.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Reads the same setting GetSqlString reads, so the value shape here always
                // matches the operator written there.
                var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLevel6Bit == "1")
                {
                    // Exact brand code with no wildcard, matching the "=" comparison.
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Exact code with no wildcard, matching the "=" comparison in the query text.
                sqlParams.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Four-character POS segment compared exactly against the slice of flow_no, so it
                // gets no wildcard.
                sqlParams.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }

        /// <summary>
        /// Groups on the sell_way output column, which carries the display label rather than the
        /// raw code.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> fields = new List<string>
            {
                "sell_way"
            };

            return fields;
        }

        /// <summary>
        /// Orders grouped rows by that same label, descending.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> fields = new List<string>
            {
                "sell_way desc"
            };

            return fields;
        }

        /// <summary>
        /// Detail rows sort by sell-way label descending, then by flow number within each label.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sell_way desc ,flow_no";
        }

        /// <summary>
        /// Loads one receipt by flow number and returns its preview; on any exception it stores the
        /// message in error and returns null instead of throwing, so callers must check for null.
        /// </summary>
        public virtual PosPreviewDTO QueryPos(string flow_no, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string error)
        {
            try
            {
                // Three statements share one @flow_no parameter. The first returns the sale lines
                // with 'B' and 'D' amounts negated. The second returns payments, including rows
                // under the flow number plus "A" whose pay_way is 'LEV', negating sale_amount only
                // for 'B' and suffixing the payment name for 'D'. The third returns member point
                // rows, where now_acc_num is acc_num minus dec_num with nulls taken as 0.
                string sql = @"
                    SELECT  a.flow_no,
                            a.branch_no ,
                            br.branch_name AS branch_name ,
                            a.oper_date ,
                            a.card_id ,
                            a.card_no ,
                            a.flow_id ,
                            b.item_name ,
                            a.item_no ,
                            a.source_price ,
                            a.sell_way ,
                            a.oper_id ,
                            o.oper_name AS oper_man ,
                            ISNULL(sm.sale_name, '') AS sale_man ,
                            sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
                            sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
                            sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END )
                    FROM    t_rm_saleflow_his a
                            LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                            LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
                            LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
                            LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
                    WHERE   flow_no = @flow_no 

                    SELECT  flow_id ,
                            pay_card ,
                            ( CASE t_rm_payflow.sell_way
                                WHEN 'D' THEN ( SELECT pay_name FROM t_bd_payment_info WHERE pay_way = t_rm_payflow.pay_way AND pay_flag = '0') + '[找零]' 
                                ELSE ( SELECT   pay_name FROM t_bd_payment_info WHERE ( pay_way = t_rm_payflow.pay_way AND pay_flag = '0') OR ( pay_way = t_rm_payflow.pay_way AND pay_flag = '1' AND pay_way = 'LEV')
                                     )
                              END ) AS pay_name ,
                            ( CASE t_rm_payflow.sell_way WHEN 'B' THEN -t_rm_payflow.sale_amount
                                ELSE t_rm_payflow.sale_amount
                              END ) AS sale_amount ,
                            sell_way ,
                            pay_way ,
                            pay_amount
                    FROM    t_rm_payflow_his as  t_rm_payflow
                    WHERE   flow_no = @flow_no OR ( flow_no = @flow_no + 'A' AND pay_way = 'LEV') 
        
                    SELECT  a.card_id ,
                            a.acc_num ,
                            ISNULL(b.acc_num,0) - ISNULL(b.dec_num,0) as  now_acc_num ,
                            b.vip_name ,
                            ISNULL(a.remain_acc, a.acc_num) AS remain_acc
                    FROM    t_rm_vip_acclist_his a
                            LEFT JOIN t_rm_vip_info b ON a.card_id = b.card_id
                    WHERE   flow_no = @flow_no ";

                // SqlDataAdapter.Fill opens a closed connection itself and closes it afterwards,
                // so no explicit Open call is made.
                SqlCommand cmd = new SqlCommand(sql, new SqlConnection(Repository.Database.Connection.ConnectionString));
                cmd.Parameters.Add(new SqlParameter("@flow_no", flow_no));

                DataSet ds = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                // Fill adds one DataTable per result set, in statement order, which is the order
                // CreatePosPreviewDTO indexes them by.
                adapter.Fill(ds);

                PosPreviewDTO dt = CreatePosPreviewDTO(ds);
                return dt;

            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Maps the three result tables to the preview: sale lines go into sale_items with running
        /// totals, payment rows into pay_items, and the first member row into the card fields.
        /// </summary>
        private PosPreviewDTO CreatePosPreviewDTO(DataSet ds)
        {
            PosPreviewDTO result = new PosPreviewDTO();
            // Positions 0, 1 and 2 correspond to the sale, payment and member SELECTs in QueryPos;
            // reordering those statements changes what each index holds.
            DataTable dt1 = ds.Tables[0];
            DataTable dt2 = ds.Tables[1];
            DataTable dt3 = ds.Tables[2];

            List<string> sale_besides = new List<string>();

            if (dt1 != null && dt1.Rows.Count > 0)
            {
                // Receipt header fields are taken from the first sale line only, because every
                // line shares the same flow number.
                DataRow headRow = dt1.Rows[0];
                result.flow_no = headRow["flow_no"].TryStr();
                result.branch_no = headRow["branch_no"].TryStr();
                result.branch_name = headRow["branch_name"].TryStr();
                result.oper_man = headRow["oper_man"].TryStr();
                result.sale_date = headRow["oper_date"].TryStr();

                foreach (DataRow row in dt1.Rows)
                {
                    PosSaleItemDTO dto = new PosSaleItemDTO();
                    dto.flow_id = row["flow_id"].TryInt();
                    dto.item_no = row["item_no"].TryStr();
                    dto.item_name = row["item_name"].TryStr();
                    dto.sale_price = row["sale_price"].TryDec();
                    dto.sale_qty = row["sale_qty"].TryDec();
                    dto.source_price = row["source_price"].TryDec();
                    dto.sale_money = row["sale_money"].TryDec();
                    dto.sell_way = row["sell_way"].TryStr();
                    // A blank salesperson name becomes the same fixed default label the report
                    // query uses for missing names.
                    dto.sale_man = row["sale_man"].TryStr().Trim() != "" ? row["sale_man"].TryStr().Trim() : "默认营业员";

                    // Collects distinct salesperson names in order of first appearance, so lines
                    // by X, Y, X later join as "X,Y".
                    if (!sale_besides.Contains(dto.sale_man))
                        sale_besides.Add(dto.sale_man);

                    result.sale_items.Add(dto);

                    // Quantity and money are already signed by sell way, so return lines reduce
                    // these totals rather than add to them.
                    result.pos_qty += dto.sale_qty;
                    result.pos_amt += dto.sale_money;
                    // Discount is (source price − sale price) × quantity, with the sale price taken
                    // unsigned for 'B' and 'D' rows, whose sale price the query negates but whose
                    // source price it does not. For example, a source price of 10, a sale price of
                    // 8 and a quantity of 3 add 6.
                    result.discount_amt += (dto.source_price - ((dto.sell_way == "B" || dto.sell_way == "D") ? -dto.sale_price : dto.sale_price)) * dto.sale_qty;

                }

                result.sale_man = string.Join(",", sale_besides);
            }

            // Every payment row is copied, with no row-count check needed, because an empty table
            // simply adds nothing.
            if (dt2 != null)
            {
                foreach (DataRow row in dt2.Rows)
                {
                    PosPayItemDTO dto = new PosPayItemDTO();
                    dto.flow_id = row["flow_id"].TryInt();
                    dto.sell_way = row["sell_way"].TryStr();
                    dto.pay_card = row["pay_card"].TryStr();
                    dto.pay_money = row["pay_amount"].TryDec();
                    // pay_way receives the display name from the query, while pay_way1 keeps the
                    // raw payment code.
                    dto.pay_way = row["pay_name"].TryStr();
                    dto.pay_way1 = row["pay_way"].TryStr();
                    result.pay_items.Add(dto);
                }
            }

            // Only the first member row is used even when the receipt has several.
            if (dt3 != null && dt3.Rows.Count > 0)
            {
                DataRow headRow = dt3.Rows[0];
                result.card_id = headRow["card_id"].TryStr();
                result.vip_name = headRow["vip_name"].TryStr();
                // now_acc_num is filled from remain_acc, which the query falls back to acc_num
                // when null, not from the query's now_acc_num column.
                result.now_acc_num = headRow["remain_acc"].TryDec();
                result.vip_acc_num = headRow["acc_num"].TryDec();
            }

            return result;
        }
    }
}
