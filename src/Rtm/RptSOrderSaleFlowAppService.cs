/*
 * Builds the SQL text, totals expression, default sort and parameter list for a line-level report
 * of scan-to-buy sale flow rows, as overrides of BaseReportAppService members. GetSqlString fills
 * a fixed SELECT template with a WHERE clause and a supplier-name expression. The WHERE clause
 * joins the output of GetConditionSqlString with three base-class grant filters, wrapped in a test
 * that keeps rows whose flow or voucher number contains SMGO. GetParams must supply a value for
 * each @name that GetConditionSqlString writes, so the two test each condition key the same way
 * and must change together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Declares no fields of its own; _sysSetSrv, used for the brand mode setting, comes from the
    /// base class.
    /// </summary>
    public class RptSOrderSaleFlowAppService : BaseReportAppService<RptSOrderSaleFlowDTO>
    {
        /// <summary>
        /// Returns the complete query text. The conditions dictionary decides only which filter
        /// fragments appear; the filter values travel separately as parameters from GetParams. The
        /// operator, branch, trade type and area arguments are passed unchanged, with the
        /// conditions, to the three grant filters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,
            string currentAreaNo)
        {

            // Supplier names are shown only to branch "0000" or to a branch that the branch
            // service flags as allowed; every other caller gets a masked sup_name column.
            bool isSupVisible = false;
            BranchService branchService = new BranchService();
            // The "0000" test short-circuits, so the branch service is not called for that branch;
            // any answer other than the string "1" leaves the names masked.
            if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            // Template filled by string.Format: {0} is the WHERE clause and {1} is the sup_name
            // expression. Any literal brace added to this SQL must be doubled, or Format throws.
            // Rows with sell_way 'B' or 'D' get negative sale_qty and sale_amt, so the sums come
            // out net of returns. For example, a return of 2 at 5.00 gives sale_qty -2 and
            // sale_amt -10.00; source_amt and in_amt likewise. The pay and smg joins
            // can repeat a sale line, and DISTINCT removes those repeats.
            string _sqlTemplate = @"
							SELECT distinct
        
									flow_id = a.flow_id,
									flow_no=a.flow_no ,
									branch_no=a.branch_no ,
									(case when isnull(smg.paystatus,1) = 1 then '已支付' else '未支付' end) as paystatus,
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
									(CASE WHEN c.memo LIKE '扫码购退款%' THEN c.voucher_no
									ELSE  c.orderno END  ) AS voucher_no,
									plan_no = a.plan_no,
									delivery_mode = ( CASE smg.check_status WHEN '0' THEN '未验货' WHEN '1' THEN '已验货' END )  
		      
							FROM    t_rm_saleflow a

									inner JOIN t_rm_payflow pay ON a.flow_no = pay.flow_no
									--扫码购明细表
									LEFT JOIN wxasf_order_detail smg_d ON pay.orderno = smg_d.orderno

									--扫码购主表
									left JOIN wxasf_order_master smg ON smg.orderno = smg_d.orderno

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
									LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
									LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
									LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
									LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
									LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
									LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6  
							{0} ";

            //根据查询条件生成最终sql语句
            StringBuilder sqlConditionStringBuilder = new StringBuilder();
            // User filters come first, then three grant filters built by base-class methods, one
            // against the saleflow alias a and two against the item alias b, which is why these
            // aliases must stay unchanged in the template.
            sqlConditionStringBuilder.Append(GetConditionSqlString(conditions));
            string branchRight = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlConditionStringBuilder.Append(branchRight);
            string classRight = this.GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlConditionStringBuilder.Append(classRight);
            string brandRight = this.GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlConditionStringBuilder.Append(brandRight);
            // The 1=1 seed lets every appended fragment begin with AND. The SMGO test accepts a
            // row if either the sale flow number or the voucher number of the first pay row, alias
            // c with flow_id 1, holds the marker.
            string sqlCondition = sqlConditionStringBuilder.Length > 0 ? string.Format(" WHERE 1=1 AND (a.flow_no LIKE '%SMGO%'  OR c.voucher_no LIKE '%SMGO%') {0}", sqlConditionStringBuilder.ToString())
                : "";
            // {1} becomes either the joined supplier's name column or the quoted literal '****',
            // so the masked case still returns a string in sup_name.
            string sqlString = string.Format(_sqlTemplate, sqlCondition, isSupVisible ? "sup.sup_name" : "'****'");
            return sqlString;
        }

        /// <summary>
        /// 根据查询条件生成sql语句where部分
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        private string GetConditionSqlString(Dictionary<string, JToken> conditions)
        {
            // A key is used only when it is present and non-blank after trimming. GetParams
            // applies the same test to add the matching value, so each @name written here has a
            // value there; absent keys add nothing.
            StringBuilder conditionStrBuilder = new StringBuilder();
            //查询日期下限
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive; GetParams turns an end date without a time of
                // day into the last second of that day.
                conditionStrBuilder.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing % to most code values, so these LIKE tests match by
                // prefix rather than exactly.
                conditionStrBuilder.Append(" AND a.flow_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("ysheet_no") && !String.IsNullOrEmpty(conditions["ysheet_no"].ToObject<string>().Trim()))
            {
                // ysheet_no filters on the order number of the first pay row joined as c, not on
                // the sale flow itself; card_no below reads the same row.
                conditionStrBuilder.Append(" AND c.orderno LIKE @ysheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND b.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //新模式商品品牌
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // The brand mode setting is read here and again in GetParams, and the two reads
                // must agree: mode "1" pairs = with an unpadded value, any other value, including
                // the default "0", pairs LIKE with a prefix pattern.
                if (brand_one_level_6bit == "1")
                {
                    conditionStrBuilder.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    conditionStrBuilder.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier is reached through the branch price row for the first four
                // characters of the branch number, so an item with no such price row has a null
                // supplier and fails this filter.
                conditionStrBuilder.Append(" AND sup.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND c.card_no LIKE @card_no ");
            }

            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                conditionStrBuilder.Append(" AND a.item_barcode LIKE @item_barcode");
            }

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // branch_clsno filters on the branch table d, so it narrows by the selling
                // branch's class rather than the item's.
                conditionStrBuilder.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }
            // The value cx selects any line with a non-empty plan_no and is written as literal
            // SQL, which is why GetParams adds no @specType for it; every other value compares
            // spec_flag exactly.
            if (conditions.ContainsKey("specType") && !String.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                //促销
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    conditionStrBuilder.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    conditionStrBuilder.Append(" AND a.spec_flag=@specType");
                }
            }
            //配送方式
            if (conditions.ContainsKey("delivery_mode") && !String.IsNullOrEmpty(conditions["delivery_mode"].ToObject<string>().Trim()))
            {
                // The master row is left joined, so lines without one have a null check_status and
                // drop out under this equality.
                conditionStrBuilder.Append(" AND smg.check_status=@delivery_mode");
            }
            //支付状态
            if (conditions.ContainsKey("paystatus") && !String.IsNullOrEmpty(conditions["paystatus"].ToObject<string>().Trim()))
            {
               
                // ISNULL counts lines with no master row as paystatus 1, the same default the
                // template uses for its label, so filtering on 1 includes them.
                conditionStrBuilder.Append(" AND isnull(smg.paystatus,1)=@paystatus");
            }
            return conditionStrBuilder.ToString();
        }

        /// <summary>
        /// The names summed here are output aliases of the template, so renaming sale_qty,
        /// sale_amt, source_amt or in_amt there breaks these totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
        }

        /// <summary>
        /// Sorts on the oper_date output alias of the template, which is the sale flow's own
        /// operation time.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            //系统当日销售报表下限日期null值处理
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                #region
                // If the value converts to null, this fixed early date stands in, so the lower
                // bound then admits all older rows.
                DateTime begin = new DateTime(1900, 1, 1,0,0,0);
                if (_beginDate.HasValue)
                    begin = _beginDate.Value;
                #endregion
                parameters.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Without a usable date the bound stays at the far-future default below, which
                // leaves the upper end open.
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                var end =new DateTime(9999, 1, 1, 0, 0, 0); //兼容老系统：截止日期为今日或之后时，以当前时间作为上限，避免漏掉当日订单
                if (_endDate.HasValue)
                {
                    // Only the date part of now is compared, so any end date from today onward
                    // takes time as the cap; when time is null such a date falls through to the
                    // branch below.
                    var today= DateTime.Now;
                    if (_endDate.Value.CompareTo(today.Date) >= 0 && time.HasValue) //输入的结束日期为今日，由于当前未换日此时换日HH:MI:SS为旧库的最大时间
                    {
                        end = time.Value;
                    }
                    else
                    {
                        // A non-zero time of day is taken as an explicit cutoff; exactly midnight
                        // is read as a bare date.
                        if (_endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            end = _endDate.Value; //输入了具体的时间
                        }
                        else
                        {
                            // Example: an end value of some day at 00:00:00 becomes that same day
                            // at 23:59:59, so the whole day is included.
                            end = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);//输入日期的时候没有输入具体时间的时候
                        }
                    }
                    
                }
                parameters.Add(new SqlParameter("@endDate", end));
            }
            //模糊查询字句设置
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Code values get a trailing % for prefix matching; for example, sheet_no "AB12"
                // becomes "AB12%".
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("ysheet_no") && !String.IsNullOrEmpty(conditions["ysheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@ysheet_no", conditions["ysheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // item_name gets % on both sides, so it matches anywhere in the item name, unlike
                // the prefix-matched codes.
                parameters.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //新模式商品品牌
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with [ is read as a bracketed code followed by other text. Only
                // the part inside the brackets is kept, with no %, so LIKE matches it as a whole
                // value. Example: "[S01]Name" gives IndexOf(']') = 4 and Substring(1, 3) = "S01".
                // Other values get a trailing % for a prefix match.
                if (supcust_no.IndexOf('[')==0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1,supcust_no.IndexOf(']')-1);
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //促销(cx)的条件已写在sql中，不需要加在参数里面
            if (conditions.ContainsKey("specType") && !String.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim())
               && conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                parameters.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }
            //配送方式
            if (conditions.ContainsKey("delivery_mode") && !String.IsNullOrEmpty(conditions["delivery_mode"].ToObject<string>().Trim()))
            {
                // delivery_mode and paystatus are passed as entered, without %, because their
                // conditions use = rather than LIKE.
                parameters.Add(new SqlParameter("@delivery_mode", conditions["delivery_mode"].ToObject<string>().Trim()));
            }
            //支付状态
            if (conditions.ContainsKey("paystatus") && !String.IsNullOrEmpty(conditions["paystatus"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@paystatus", conditions["paystatus"].ToObject<string>().Trim()));
            }
            return parameters;
        }

    }
}
