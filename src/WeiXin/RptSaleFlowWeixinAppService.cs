/*
 * Builds the SQL text, query parameters and total, group and sort settings for a report of
 * sale-flow lines that have a matching weixin order, and chooses which price grid columns an
 * operator may see. The WHERE text and the parameter list are built separately from the same kind
 * of conditions dictionary. So every @name that GetSqlString writes must be created by GetParams
 * under the identical key-present, non-blank test, or the query would name an undeclared
 * parameter. GetSumSqlString and GetSumDictionary total the signed quantity and amount columns,
 * and grouping, ordering and the default sort all lead with sell_way. RptSaleFlowWeixinColumnCtrl
 * appends price and amount columns to a caller's list according to the operator's price rights.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary> 微信订单销售流水appService
    /// </summary>
    public class RptSaleFlowWeixinAppService : BaseGroupReportAppService<RptSaleFlowDTO>
    {
    
         #region 与具体业务相关的虚方法

        /// <summary>
        /// 根据过滤条件获取相应的SQL语句，这些SQL语句是那些与具体业务相关的
        /// 子类应该重写此方法以获得具体的SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown only when this flag is set. Branch number "0000" sets it
            // directly; any other branch needs the branch service to return "1". The || skips that
            // lookup for "0000".
            bool isHeadBranch = false;
            BranchService _branchService = new BranchService();

            if (currentBranchNo == "0000" || _branchService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isHeadBranch = true;
            }

            //sql's {0} lately we will  spell datarights and filters which is Foreground incoming
            string sqlString = @"
SELECT distinct
        
        flow_id = a.flow_id,
        flow_no=a.flow_no ,
        branch_no=a.branch_no ,ISNULL(wx.paystatus,0) as paystatus,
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
        LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
        LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
        LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
        LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
        LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
        LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
{0}";

            #region 全局过滤器

            // The template's inner joins keep only sale lines whose flow has a pay record linked
            // to a weixin order through flow_no or voucher_no. DISTINCT collapses identical rows
            // that several matching pay records would produce. Card and voucher come from the pay
            // row with flow_id 1, and the supplier comes from the price row of the branch that
            // matches the first four characters of branch_no, limited to supcust_flag 'S'.
            var whereAppendSql = new StringBuilder();
            // Each filter appends an AND fragment only when its key exists and its trimmed text is
            // non-empty. The date bounds are inclusive, and GetParams adjusts the end value so
            // that a date without a time covers the whole day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // GetParams appends a trailing %, so this is a prefix match on the flow number.
                // branch_no, item_no, item_clsno, oper_id, sale_man, card_no, item_barcode and
                // branch_clsno below work the same way.
                whereAppendSql.Append(" AND a.flow_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // The item name gets % on both sides in GetParams, so any part of the name
                // matches, not just its start.
                whereAppendSql.Append(" AND b.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // GetParams reads the same setting, so the bound value matches the operator chosen
                // here. "1" gives an exact comparison, and any other value, including the default
                // "0", gives a prefix LIKE.
                string codeStr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (codeStr == "1")
                {
                    whereAppendSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    whereAppendSql.Append(" AND b.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // sup exists only through the branch price join, so lines without a price row for
                // that branch never pass this filter. GetParams turns a bracketed value into an
                // exact code.
                whereAppendSql.Append(" AND sup.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // The card filter compares against a.card_id on the sale line, not against the
                // card_no column taken from the pay row.
                whereAppendSql.Append(" AND a.card_id LIKE @card_no ");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND a.sell_way=@sell_way");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters five to eight of the flow number. For a flow number starting
                // ABCD0123, @pos_no must be exactly 0123.
                whereAppendSql.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND a.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereAppendSql.Append(" AND d.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // The value "cx" selects any line with a non-empty plan_no and binds no parameter.
                // Other values, such as pc, pd or pv (the codes labelled in spec_name), must equal
                // spec_flag exactly.
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    whereAppendSql.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    whereAppendSql.Append(" AND a.spec_flag=@specType");
                }
            }

            if (conditions.ContainsKey("delivery_mode") && !string.IsNullOrEmpty(conditions["delivery_mode"].ToObject<string>().Trim()))
            {
                // Compares the raw deal_type code, the same code the delivery_mode column turns
                // into a label.
                whereAppendSql.Append(" AND wx.deal_type=@delivery_mode");
            }
            if (conditions.ContainsKey("paystatus") && !string.IsNullOrEmpty(conditions["paystatus"].ToObject<string>().Trim()))
            {
                // ISNULL matches the SELECT, so orders with a null paystatus are found by
                // filtering on 0.
                whereAppendSql.Append(" AND ISNULL(wx.paystatus,0)=@paystatus");
            }
            #endregion

            #region 数据权限过滤
            //分店数据过滤
            string branchGrant = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                isAreaLogin, currentAreaNo);
            // The branch, class and brand permission texts are appended as returned, after the
            // user filters. Each receives the table alias and column it restricts: a.branch_no,
            // b.item_clsno and b.item_brand.
            whereAppendSql.Append(branchGrant);

            //类型数据权限过滤
            string classGrant = GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                isAreaLogin, currentAreaNo);
            whereAppendSql.Append(classGrant);

            //品牌数据过滤
            string brandGrant = GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                isAreaLogin, currentAreaNo);
            whereAppendSql.Append(brandGrant);
            #endregion

            // WHERE 1=1 lets every fragment start with AND. When no filter or permission text was
            // added, no WHERE clause is emitted and every joined row is returned.
            string whereSql = whereAppendSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereAppendSql.ToString()) : "";
            // {0} receives the WHERE text and {1} the supplier-name expression, which becomes the
            // literal '****' for branches that are not head branches. string.Format parses the
            // whole template, so a literal brace added to the SQL must be doubled or this line
            // throws FormatException.
            string realSql = string.Format(sqlString, whereSql, isHeadBranch ? "sup.sup_name" : "'****'");

            // In the returned query, sell_way B and D negate the quantity and the sale, source and
            // cost amounts. A return of 2 units at price 5 gives sale_qty -2 and sale_amt -10,
            // which cancels a matching sale in totals. discount is sale_price / source_price, for
            // example 8 / 10 = 0.8, and 0 when source_price is 0, which avoids division by zero.
            return realSql;
        }

        /// <summary>
        /// 获得需要进行总计的字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Sums the signed columns, so returns reduce the totals. GetSumDictionary lists the
            // same four columns, and the two must be kept in step.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var dict = new Dictionary<string, SumExpression>();
            // Each key equals an output column name of the SELECT, and its expression sums that
            // column.
            dict.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            dict.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            dict.Add("source_amt", new SumExpression("SUM(source_amt)"));
            dict.Add("in_amt", new SumExpression("SUM(in_amt)"));

            return dict;
        }

        /// <summary>
        /// 获得相应的查询参数，这些参数一般跟具体的业务相关，特定的报表有
        /// 不同的参数查询条件，可以视情况重写此方法以获得想要的特定参数
        /// 注意，此处要把日期类型的参数值都进行补全，以方便日期查询
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time">如果查询截止日期为当天，则使用此参数值，一般情况下为null</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds one parameter for each filter that GetSqlString turned into a placeholder,
            // using the same test. Text values are trimmed and given % wildcards that suit the
            // LIKE or = form chosen there.
            var sqlParamList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the low fallback bound is kept, so the parameter
                // still exists for the placeholder already written.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime time1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                    time1 = date.Value;
                sqlParamList.Add(new SqlParameter("@beginDate", time1));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime time2 = new DateTime(9999, 1, 1, 0, 0, 0);
                // For an end date of today or later, when a time was supplied, the bound becomes
                // that time. Otherwise an end value that carries a time of day is used as given,
                // and a value at midnight becomes 23:59:59 of the same day. A day entered without
                // a time therefore includes the whole day; the same day with 15:30 stops at 15:30.
                if (date.HasValue)
                {
                    //说明用户查询当天的数据，此时应该以系统当前时间为截止时间
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        time2 = time.Value;
                    }
                    //否则如果是前段日期，则是说以该日期为终止日期
                    else
                    {
                        //为了满足按照截止日期旧版本客户需求，这里如果传过来的是有具体时间的，
                        //不进行补充,换句话说，查询结果不包含查询这天的一部分数据
                        if (date.Value.TimeOfDay.Ticks > 0)
                        {
                            time2 = date.Value;
                        }
                        else
                        {
                            //如果不包含具体时间，则给它加上具体时间
                            time2 = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }

                // Added even when the date was null, in which case the high fallback bound
                // applies.
                sqlParamList.Add(new SqlParameter("@endDate", time2));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the = of user input into the prefix match used by the LIKE
                // fragment.
                sqlParamList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Wrapped on both sides to match the contains-style item name filter.
                sqlParamList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must read the same setting as GetSqlString. With "1" the code is bound without a
                // wildcard for the = comparison; otherwise a trailing % is added for LIKE.
                string codeStr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (codeStr == "1")
                {
                    sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string strsupcust = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is reduced to the text between
                // them and matched exactly. For example "[S001]Name" becomes S001, while "[]"
                // gives an empty string. Any other value is a prefix match.
                if (strsupcust.IndexOf('[') == 0 && strsupcust.Contains('[') && strsupcust.Contains(']'))
                {
                    strsupcust = strsupcust.Substring(1, strsupcust.IndexOf(']') - 1);
                    sqlParamList.Add(new SqlParameter("@supcust_no", strsupcust));
                }
                else
                {
                    sqlParamList.Add(new SqlParameter("@supcust_no", strsupcust + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Bound without a wildcard because the fragment uses = against the stored code
                // letter, such as A, B, C or D.
                sqlParamList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // No wildcard: the fragment compares the four extracted characters by equality.
                sqlParamList.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // "cx" is excluded because GetSqlString writes no @specType for it and uses the
            // plan_no test instead.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim())
                && conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                sqlParamList.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("delivery_mode") && !string.IsNullOrEmpty(conditions["delivery_mode"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@delivery_mode", conditions["delivery_mode"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("paystatus") && !string.IsNullOrEmpty(conditions["paystatus"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@paystatus", conditions["paystatus"].ToObject<string>().Trim()));
            }
            return sqlParamList;
        }

        /// <summary>
        /// Groups only by sell_way, so sales, returns and gifts are summarised separately.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            var fieldList = new List<string>
            {
                "sell_way"
            };

            return fieldList;
        }

        /// <summary>
        /// Orders the groups by sell_way descending, the same leading key as the default sort.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            var fieldList = new List<string>
            {
                "sell_way desc"
            };

            return fieldList;
        }

        protected override string GetDefaultSort()
        {
            // flow_no breaks ties within each sell_way, so lines of one flow stay together.
            return @"sell_way desc ,flow_no";
        }
        #endregion

    }

    /// <summary>
    /// Adds price and amount columns to a grid column list according to an operator's price rights.
    /// The list passed in is changed in place, and nothing is removed from it.
    /// </summary>
    public class RptSaleFlowWeixinColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All six column definitions share the same flag, width 90, right alignment, no editor
            // and no operId. orderIndex 8 to 13 places them in a fixed sequence: sale price, sale
            // amount, source price, source amount, cost price, cost amount.
            var priceCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleFlowWeixin",
                field = "sale_price",
                title = "销售价格",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable="0",
                hidden="0",
                checkbox="0",
                isPrint="1",               
                styler="",
                orderIndex=8,
                operId = ""
            };

            var amtCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleFlowWeixin",
                field = "sale_amt",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            var costPriceCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleFlowWeixin",
                field = "source_price",
                title = "原价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            var costAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleFlowWeixin",
                field = "source_amt",
                title = "原价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            var inPriceCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleFlowWeixin",
                field = "in_price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            var inAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleFlowWeixin",
                field = "in_amt",
                title = "进价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // Total adds all six columns. Without Total, Sale adds the sale and source columns and
            // In adds the two cost columns. An operator with both Sale and In gets all six, and
            // one with neither gets none, so those values stay out of the grid.
            var operGrantService = new OperGrantService();

            var priceRights = operGrantService.GetPriceRights(operId);

            if (priceRights.Contains(PriceGrantType.Total))
            {
                cols.Add(priceCol);
                cols.Add(amtCol);
                cols.Add(costPriceCol);
                cols.Add(costAmtCol);
                cols.Add(inPriceCol);
                cols.Add(inAmtCol);
            }
            else
            {
                if (priceRights.Contains(PriceGrantType.Sale))
                {
                    cols.Add(priceCol);
                    cols.Add(amtCol);
                    cols.Add(costPriceCol);
                    cols.Add(costAmtCol);
                }

                if (priceRights.Contains(PriceGrantType.In))
                {
                    cols.Add(inPriceCol);
                    cols.Add(inAmtCol);
                }
            }

        }
    }
}
