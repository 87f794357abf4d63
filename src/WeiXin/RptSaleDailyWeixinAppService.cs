/*
 * Builds a daily payment report for a branch. The SQL is a UNION ALL of several parts: in-store
 * payment flows, online mall orders, counter card recharges, online card recharges and scan-and-go
 * orders. Each part returns a branch, a sales-channel label, a payment name and three amount
 * columns. GetSqlString picks which parts to include from the hasNoContain and containOLSHP flags.
 * It then fills each part's {n} placeholder with its own WHERE clause. GetParams supplies
 * @beginDate, @endDate and @branch_no under the same key checks, so each parameter exists exactly
 * when a clause refers to it.
 */
namespace EVMETOR.ESHOP5.Application.WeiXin
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;

   /// <summary>
   /// Report service whose rows bind to RptSaleDailyWeixinDTO. The base report class calls the
   /// overrides here for the query text, the totals expression, the default sort and the
   /// parameters.
   /// </summary>
   public class RptSaleDailyWeixinAppService : BaseReportAppService<RptSaleDailyWeixinDTO>
    {
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
           Boolean isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder stockWhere = new StringBuilder();
            StringBuilder stockWhere1 = new StringBuilder();
            StringBuilder stockWhere2 = new StringBuilder();
            StringBuilder stockWhere3 = new StringBuilder();
            StringBuilder returnWhere = new StringBuilder();
            //库存查询条件SQL片段

            var hasNoContain = conditions.ContainsKey("hasNoContain") && conditions["hasNoContain"] != null ? conditions["hasNoContain"].ToObject<string>()=="1"
                : true;
            var containOLShp = conditions.ContainsKey("containOLSHP") && conditions["containOLSHP"] != null ? conditions["containOLSHP"].ToObject<string>() == "1"
               : true;
        
            // Both flags default to true when their key is absent or null; only the string "1"
            // keeps a present flag true. A false hasNoContain adds the in-store payment-flow part
            // in front of the others.
            if (hasNoContain==false)
            {
                // Sell way 'D' is subtracted and every other sell way is added. rmb_amt converts
                // by ISNULL(rate,1) unless pay_flag is '1'. sale_amt counts only 'A' and 'D'.
                // Example: a 'D' row of 10 with rate 1.5 and pay_flag '2' gives real_amt -10,
                // rmb_amt -15 and sale_amt -15. The outer query then re-sums the inner groups,
                // which are split by memo, under the translated label.
                sql = @"SELECT
				branch_no ,
				branch_name,
				sell_way ,    
				pay_name ,
				SUM(real_amt) AS real_amt ,
				SUM(rmb_amt) AS rmb_amt ,
				SUM(sale_amt) AS sale_amt
				FROM    ( SELECT   
							LEFT(a.branch_no,4) AS branch_no ,
							c.branch_name,
							(CASE a.sell_way
									WHEN 'D' THEN '找零'
									ELSE '销售'
								END
								) AS sell_way ,
							a.pay_way,
							b.pay_name,
							ISNULL(b.rate, 1) AS rate ,
							SUM(CASE a.sell_way
									WHEN 'D' THEN -a.pay_amount
									ELSE a.pay_amount
								END) AS real_amt ,
							SUM(CASE b.pay_flag
									WHEN '1' THEN ( CASE a.sell_way
														WHEN 'D' THEN -a.pay_amount
														ELSE a.pay_amount
														END )
									ELSE ( CASE a.sell_way
											WHEN 'D' THEN -a.pay_amount * ISNULL(b.rate, 1)
											ELSE a.pay_amount * ISNULL(b.rate, 1)
											END )
								END) AS rmb_amt ,
							SUM(CASE b.pay_flag
									WHEN '1' THEN ( CASE a.sell_way
														WHEN 'A' THEN a.pay_amount
														WHEN 'D' THEN -a.pay_amount
														ELSE 0
														END )
									ELSE ( CASE a.sell_way
											WHEN 'A'
											THEN a.pay_amount * ISNULL(b.rate, 1)
											WHEN 'D'
											THEN -a.pay_amount * ISNULL(b.rate, 1)
											ELSE 0
											END )
								END) AS sale_amt                    
					FROM      t_rm_payflow a
							LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
							LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4) 
					{0}
					GROUP BY  
							LEFT(a.branch_no,4) ,
							c.branch_name,
							a.sell_way,
							a.memo ,
							a.pay_way,
							b.pay_name,
							b.rate
				) S
				GROUP BY branch_no ,
						branch_name,
						sell_way ,
						pay_way ,
						pay_name ,
						rate  
								";
              // With containOLSHP false, online mall amounts are price times real_qty summed over
              // order lines. They are grouped by the order's pay_type code, mapped to a display
              // name.
              if (!containOLShp)
                {
                    sql += @"
				union all                        
				select a.branch_no,b.branch_name,'线上商城付款' as sell_way,
				(case a.pay_type when '0' then '线下支付' when '1' then '储值卡支付' when '2' then '微信支付' end) as pay_name,
				SUM(a.price*a.real_qty) as real_amt,SUM(a.price*a.real_qty) as rmb_amt,SUM(a.price*a.real_qty) as sale_amt from t_order_bill_weixin a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				{1} group by a.branch_no,b.branch_name,a.pay_type
					";
                }
                else
                {
                    // With containOLSHP true, amounts come from t_wxsf_pay_list instead. Only the
                    // row with the lowest flow_id per sheet_no is kept, so an order with several
                    // lines joins its payment records once and not once per line.
                    sql += @"
			union all     
			SELECT a.branch_no,b.branch_name,'线上商城付款' as sell_way,
			c.paymodename as pay_name,
		SUM(c.amount) AS real_amt,SUM(c.amount) AS rmb_amt,SUM(c.amount) AS sale_amt
				from 
				(SELECT  * FROM t_order_bill_weixin WHERE flow_id
				  IN(SELECT MIN(flow_id) FROM t_order_bill_weixin GROUP BY sheet_no)) a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				 LEFT JOIN t_wxsf_pay_list c ON a.sheet_no=c.orderno
				{1}
				 group by a.branch_no,b.branch_name,c.paymodename
				";
                }
                // These three parts are appended after the online-mall part. Here {2} gets the
                // counter-recharge filter, {3} the online-recharge filter and {4} the scan-and-go
                // filter. Both recharge parts read t_rm_vip_savelist; only their WHERE fragments
                // tell them apart.
                sql+=@"
				union all
				select a.branch_no,b.branch_name,'会员卡充值' as sell_way,
				d.pay_name,SUM(a.real_amt)AS real_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) AS rmb_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) as sale_amt from t_rm_vip_savelist a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				left join t_rm_payflow c on a.flow_no=c.flow_no
				left join t_bd_payment_info d on c.pay_way=d.pay_way
				{2}
				group by a.branch_no,b.branch_name,d.pay_name
				union all
				select a.branch_no,b.branch_name,'线上会员卡充值' as sell_way,
				d.pay_name,SUM(a.real_amt)AS real_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) AS rmb_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) as sale_amt from t_rm_vip_savelist a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				left join t_rm_payflow c on a.flow_no=c.flow_no
				left join t_bd_payment_info d on c.pay_way=d.pay_way
				{3}
				group by a.branch_no,b.branch_name,d.pay_name
				union all
				select LEFT(a.branch_no,4) as branch_no,b.branch_name,'扫码购' as sell_way,
				(case a.pay_type when '0' then '线下支付' when '1' then '储值卡支付' when '2' then '微信支付' end) as pay_name,
				SUM(tot_amt) as real_amt,SUM(tot_amt) as rmb_amt,SUM(tot_amt) as sale_amt from wxasf_order_master a
				left join t_bd_branch_info b on LEFT(a.branch_no,4)=b.branch_no
				{4}
				group by LEFT(a.branch_no,4),b.branch_name,a.pay_type";
            }
            else
            {
                // Without the in-store part, the online-mall part comes first. Every placeholder
                // therefore shifts down by one, starting at {0}.
                if (!containOLShp)
                {
                    sql= @"                  
				select a.branch_no,b.branch_name,'线上商城付款' as sell_way,
				(case a.pay_type when '0' then '线下支付' when '1' then '储值卡支付' when '2' then '微信支付' end) as pay_name,
				SUM(a.price*a.real_qty) as real_amt,SUM(a.price*a.real_qty) as rmb_amt,SUM(a.price*a.real_qty) as sale_amt from t_order_bill_weixin a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				{0} group by a.branch_no,b.branch_name,a.pay_type";
                }
                else
                {
                    sql = @"
			SELECT
			a.branch_no,b.branch_name,'线上商城付款' as sell_way,
		c.paymodename as pay_name,
		SUM(c.amount) AS real_amt,SUM(c.amount) AS rmb_amt,SUM(c.amount) AS sale_amt
				from 
				(SELECT  * FROM t_order_bill_weixin WHERE flow_id
				  IN(SELECT MIN(flow_id) FROM t_order_bill_weixin GROUP BY sheet_no)) a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				 LEFT JOIN t_wxsf_pay_list c ON a.sheet_no=c.orderno
				{0}
				 group by a.branch_no,b.branch_name,c.paymodename
				";
                }
                // Same three trailing parts as above. Here they take {1}, {2} and {3}, matching
                // the four-argument Format call at the end.
                sql += @"                
				union all
				select a.branch_no,b.branch_name,'会员卡充值' as sell_way,
				d.pay_name,SUM(a.real_amt)AS real_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) AS rmb_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) as sale_amt from t_rm_vip_savelist a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				left join t_rm_payflow c on a.flow_no=c.flow_no
				left join t_bd_payment_info d on c.pay_way=d.pay_way
				{1}
				group by a.branch_no,b.branch_name,d.pay_name
				union all
				select a.branch_no,b.branch_name,'线上会员卡充值' as sell_way,
				d.pay_name,SUM(a.real_amt)AS real_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) AS rmb_amt,
				SUM(CASE d.pay_flag
				WHEN '1' THEN a.real_amt
				ELSE a.real_amt * ISNULL(d.rate, 1)
				END) as sale_amt from t_rm_vip_savelist a
				left join t_bd_branch_info b on a.branch_no=b.branch_no
				left join t_rm_payflow c on a.flow_no=c.flow_no
				left join t_bd_payment_info d on c.pay_way=d.pay_way
				{2}
				group by a.branch_no,b.branch_name,d.pay_name
				union all
				select LEFT(a.branch_no,4) as branch_no,b.branch_name,'扫码购' as sell_way,
				(case a.pay_type when '0' then '线下支付' when '1' then '储值卡支付' when '2' then '微信支付' end) as pay_name,
				SUM(tot_amt) as real_amt,SUM(tot_amt) as rmb_amt,SUM(tot_amt) as sale_amt from wxasf_order_master a
				left join t_bd_branch_info b on LEFT(a.branch_no,4)=b.branch_no
				{3}
				group by LEFT(a.branch_no,4),b.branch_name,a.pay_type";
            }

            //支付流水查询条件

            //正向的
            stockWhere.Append(" AND a.flow_no not in(select source_id from t_order_bill_weixin where source_id<>'NULL') ");
            // The in-store filter skips flows whose flow_no appears as a source_id of an online
            // mall order. It also keeps only sell ways 'A' and 'D' and only the four listed pay
            // ways.
            stockWhere.Append(" AND a.sell_way IN('A','D') ");
            stockWhere.Append(" AND a.pay_way IN('SWX','SZF','WXF','ZFB') ");

            //先查询线上商城
            stockWhere1.Append(" AND a.IsDownload<>'2'");
            // c.orderno is only joined in the containOLSHP query, so this condition must not be
            // added in the other form.
            if (containOLShp)
                stockWhere1.Append(" AND ISNULL(c.orderno,'')<>'' ");
            // Counter recharges are type-4 card top-ups paid through the listed pay ways. The memo
            // filters exclude rows marked as online recharge or online refund.
            stockWhere2.Append(" AND a.oper_type='4' ");
            stockWhere2.Append(" AND a.oper_des='储值卡充值' ");
            stockWhere2.Append(" AND c.pay_way IN('SWX','SZF','WXF','ZFB') ");
            stockWhere2.Append(" AND a.memo not like '%线上充值%' ");
            stockWhere2.Append(" AND a.memo not like '%线上退储值%'");
            //预定返现查询
            stockWhere3.Append(" AND a.oper_type='4' ");
            // Online recharges are the same type-4 top-ups, selected by the online-recharge memo
            // instead, with no pay-way restriction.
            stockWhere3.Append(" AND a.oper_des='储值卡充值' ");
            stockWhere3.Append(" AND a.memo like '%线上充值%'");
            


            // Each source table names its date column differently: oper_date, ope_date and
            // operdate. That is why every builder gets its own copy of the condition.
            if (conditions.ContainsKey("beginDate")
                   && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //正向
                stockWhere.Append(" AND a.oper_date >= @beginDate ");
                //线上商城
                stockWhere1.Append(" AND a.oper_date >= @beginDate ");
                //储值卡
                stockWhere2.Append(" AND a.ope_date >= @beginDate ");
                //预定返现查询
                stockWhere3.Append(" AND a.ope_date >= @beginDate ");
                //退款查询条件
                returnWhere.Append(" AND a.operdate >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                    && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //正向
                stockWhere.Append(" AND a.oper_date <= @endDate ");
                //线上商城
                stockWhere1.Append(" AND a.oper_date <= @endDate ");
                //储值卡
                stockWhere2.Append(" AND a.ope_date <= @endDate ");
                //预定返现查询
                stockWhere3.Append(" AND a.ope_date <= @endDate ");
                //退款查询条件
                returnWhere.Append(" AND a.operdate <= @endDate ");
            }
            
            // @branch_no carries a trailing % from GetParams, so this is a prefix match. Payment
            // flows and scan-and-go orders compare only the first four characters of their branch
            // number.
            if (conditions.ContainsKey("branch_no")
                    && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //正向
                stockWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
                //线上商城
                stockWhere1.Append(" AND a.branch_no LIKE @branch_no");
                //储值卡
                stockWhere2.Append(" AND a.branch_no LIKE @branch_no");
                //预定返现查询
                stockWhere3.Append(" AND a.branch_no LIKE @branch_no");
                //退款查询条件
                returnWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");

            }

            //检索本级权限
            string branchSqlPart = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            // The same branch-permission fragment from GrantByBranch goes into all five filters.
            // It is built with alias "a", which every part of the query uses for its main table.
            stockWhere.Append(branchSqlPart);
            stockWhere1.Append(branchSqlPart);
            stockWhere2.Append(branchSqlPart);
            stockWhere3.Append(branchSqlPart);
            returnWhere.Append(branchSqlPart);


            // "WHERE 1=1" lets every appended fragment start with AND. The first four builders
            // always hold fixed conditions. returnWhere can be empty, and then the scan-and-go
            // part gets no WHERE at all.
            string querryWhere = stockWhere.Length > 0
                                   ? string.Format(" WHERE 1=1 {0}", stockWhere.ToString())
                                   : "";

            string querryWhere1 = stockWhere1.Length > 0
                                   ? string.Format(" WHERE 1=1 {0}", stockWhere1.ToString())
                                   : "";
            string querryWhere2 = stockWhere2.Length > 0
                                   ? string.Format(" WHERE 1=1 {0}", stockWhere2.ToString())
                                   : "";
            string querryWhere3 = stockWhere3.Length > 0
                                   ? string.Format(" WHERE 1=1 {0}", stockWhere3.ToString())
                                   : "";

            string querryWhere4 = returnWhere.Length > 0
                                   ? string.Format(" WHERE 1=1 {0}", returnWhere.ToString())
                                   : "";
            string sqlStr = "";
            // The argument lists must follow the placeholder order of the chosen SQL shape.
            // String.Format would throw if the SQL text contained any other braces.
            if (hasNoContain == false)
                sqlStr = string.Format(sql, querryWhere, querryWhere1, querryWhere2, querryWhere3, querryWhere4);
            else
                sqlStr = string.Format(sql, querryWhere1, querryWhere2, querryWhere3, querryWhere4);
            return sqlStr;
        }
    

        /// <summary>
        /// Totals expression over the three amount columns. The aliases match those every part of
        /// the query produces.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_amt) AS real_amt,SUM(rmb_amt) AS rmb_amt,
                     SUM(sale_amt) AS sale_amt";
        }


        /// <summary>
        /// branch_no is selected by every part of the union, so sorting on it works for either
        /// query shape.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<System.Data.SqlClient.SqlParameter>();

            // A begin value that converts to null falls back to the early default date built
            // below.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = null;
                begin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin != null) start = begin.Value;
                paramsList.Add(new System.Data.SqlClient.SqlParameter("@beginDate", start));
            }
            // An end value that converts to null keeps the far-future default.
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = null;
                end = conditions["endDate"].ToObject<DateTime?>();
                DateTime finish = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end != null)
                {
                    // An end date at or after the current time is replaced by the supplied query
                    // time when one is given. When time is null, the date is handled by the else
                    // branch instead.
                    if (DateTime.Compare(end.Value, DateTime.Now) >= 0 && time != null)
                    {
                        // 如果结束日期大于等于现在，则用查询时间
                        finish = time.Value;
                        if (DateTime.Compare(end.Value, DateTime.Now) < 0)
                        {
                            finish = end.Value;
                        }
                    }
                    else
                    {
                        // 如果结束时间带时分秒，则使用end，否则（即为00:00:00）设置为 end的23:59:59
                        DateTime tmpfinish = end.Value;
                        // An end value with a time of day is used as it is. A bare date at
                        // midnight is extended to 23:59:59 of that day, so the whole day is
                        // included.
                        if (tmpfinish.TimeOfDay.Ticks > 0)
                        {
                            finish = end.Value;
                        }
                        else
                        {
                            tmpfinish = end.Value;
                            tmpfinish = tmpfinish.AddHours(23);
                            tmpfinish = tmpfinish.AddMinutes(59);
                            finish = tmpfinish.AddSeconds(59);
                        }
                    }
                }
                paramsList.Add(new System.Data.SqlClient.SqlParameter("@endDate", finish));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {

                // The trimmed branch number gets a % appended. For example, "0101" becomes
                // "0101%", which matches every branch number starting with 0101.
                paramsList.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
          
            return paramsList;
        }
    }

    /// <summary>
    /// Row type for the report. Its property names are spelled exactly like the query's column
    /// aliases: branch_no, branch_name, sell_way, pay_name, real_amt, rmb_amt and sale_amt.
    /// </summary>
    public class RptSaleDailyWeixinDTO : BaseReportDTO
    {
        private string branchNo;

        public string branch_no
        {
            get { return branchNo; }
            set { branchNo = value; }
        }

        private string branchName;

        public string branch_name
        {
            get { return branchName; }
            set { branchName = value; }
        }

        private string sellWay;

        public string sell_way
        {
            get { return sellWay; }
            set { sellWay = value; }
        }

        private string payName;

        public string pay_name
        {
            get { return payName; }
            set { payName = value; }
        }

        private Decimal? realAmt;

        public Decimal? real_amt
        {
            get { return realAmt; }
            set { realAmt = value; }
        }

        private Decimal? rmbAmt;

        public Decimal? rmb_amt
        {
            get { return rmbAmt; }
            set { rmbAmt = value; }
        }

        private Decimal? saleAmt;

        public Decimal? sale_amt
        {
            get { return saleAmt; }
            set { saleAmt = value; }
        }

        private Decimal? retAmt;

        public Decimal? ret_amt
        {
            get { return retAmt; }
            set { retAmt = value; }
        }
    }
}
