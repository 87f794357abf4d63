/*
 * Builds the SQL text and parameters for a salesperson commission report that lists, per branch,
 * salesperson and item, the quantities sold, sent and returned, the sales money and the commission
 * amount. A sales setting picks one of two query shapes. One adds gross profit from cost prices.
 * The other splits each commission between the original salesperson and a second salesperson using
 * the "sale_rate" system value. GetSqlString and GetParams run the same emptiness checks on the
 * same condition keys, so each parameter the SQL names has a value. GetSumSqlString reads the same
 * setting to choose totals that match the chosen shape, and the DTO's properties mirror the
 * selected column aliases.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report service whose overrides supply the SQL text, default sort, parameters and sum
    /// expressions to BaseReportAppService, typed to RptSaleManRateDetailDTO rows.
    /// </summary>
    public class RptSaleManRateDetailAppService : BaseReportAppService<RptSaleManRateDetailDTO>
    {
        /// <summary>
        /// Provides RptSalemanProfit(), which picks the query shape here and the totals in
        /// GetSumSqlString.
        /// </summary>
        private ISaleSettingService _saleSet;
        /// <summary>
        /// Used only to read the "sale_rate" split ratio.
        /// </summary>
        private ISysSettingService _iSysSettingService;

        /// <summary>
        /// Both services are created directly as concrete classes, so every instance reads settings
        /// through them without injection.
        /// </summary>
        public RptSaleManRateDetailAppService()
        {
            _saleSet = new SaleSettingService();
            _iSysSettingService = new SysSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Receives one of the two templates below and is then used as the format string.
            string DpfmRateString;
            // Ratio of a split commission kept by the original salesperson. A missing setting
            // defaults to "0", and text TryDec cannot convert also falls back to 0.
            var rate = SIConverter.TryDec(_iSysSettingService.GetSystemValByVarId("sale_rate", "0", false), 0);
            // Setting value 1 selects the profit query; any other value selects the
            // split-commission query that uses {3}.
            if (_saleSet.RptSalemanProfit()==1)
            {
                // Inner query y gives one row per daily sales record, and a sums it per branch,
                // salesperson and item. profit_amt subtracts cost_qty * cp, where cost_qty adds
                // sent quantity to net sold quantity. cp comes from t_da_jxc_daysum, matched on
                // item, date and the first four characters of the branch number, else the daily
                // record's own cost price, else 0. The LEFT JOIN keeps sales with no commission,
                // showing 0 commission. rate is commission over sales money, for example 10 / 200
                // = 0.05, and 0 when sales money is 0. This template has no {3}; string.Format
                // ignores the extra argument.
                DpfmRateString = @"
                        SELECT  a.branch_no ,a.item_clsname,a.item_brandname,a.item_clsno,a.item_brand,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_no,   
                                a.item_name,        
                                a.sale_qty ,
                                a.send_qty ,
                                a.return_qty,
                                deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                                a.sale_money ,
                                a.profit_amt,
                                a.profit_rate,
                                dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    (
                                     SELECT  branch_no ,item_clsname,item_brandname,item_clsno,item_brand,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_no,   
			                                item_name,  
			                                sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money),
                                            profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                           
                                  from 
                                  (
                                      SELECT    f.branch_no ,  t_bd_item_cls.item_clsname,
                                            t_bd_item_brand.item_brandname,
                                            f.branch_name ,
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_name,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty = s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt,
                                            cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
					  FROM      t_da_saleman_daysum s
										INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
										INNER JOIN dbo.t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
										INNER JOIN dbo.t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
                                                LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
										LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
										left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
															        and left(s.branch_no,4) =  m.branch_no
															        and s.oper_date = m.oper_date    
                                  )y
                                                                 
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_no,   
				                            item_name,item_clsname,item_brandname,
                                            item_brand,item_clsno

                                ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_da_saleman_deduct_flow.item_no,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(t_da_saleman_deduct_flow.deduct_amt)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_da_saleman_deduct_flow.item_no
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no  AND a.item_no=b.item_no
                        {2}";
            }
            else
            {
                // Here b groups commission rows also by flow_no and the second salesperson
                // (sale_id). A RIGHT JOIN keeps commission rows with no matching sales row,
                // leaving the a columns null. For rows with a second salesperson, with rate 0.6
                // and deduct_amt 100, dpfm_amt1 is 60 and dpfm_amt2 is 40. For rows without one,
                // dpfm_amt1 is the full 100 and dpfm_amt2 is 0. The ratio itself is echoed as
                // dpfm_rate1.
                DpfmRateString = @"
                        SELECT  a.branch_no ,a.item_clsname,a.item_brandname,a.item_clsno,a.item_brand,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                b.flow_no,
                                b.sale_man2,
                                b.sale_name2,
                                a.item_no,   
                                a.item_name,        
                                a.sale_qty ,
                                a.send_qty ,
                                a.return_qty,
                                deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                                a.sale_money ,
                                --a.profit_amt,
                                --a.profit_rate,
                                dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                                dpfm_rate1 = {3},
                                dpfm_amt1 = ISNULL(b.deduct_amt1, 0) ,
                                dpfm_amt2 = ISNULL(b.deduct_amt2, 0) ,
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    (
                                     SELECT  branch_no ,item_clsname,item_brandname,item_clsno,item_brand,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_no,   
			                                item_name,  
			                                sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money)
                                            --profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            --case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                           
                                  from 
                                  (
                                      SELECT    f.branch_no , t_bd_item_cls.item_clsname,
                                            t_bd_item_brand.item_brandname,
                                            f.branch_name ,
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_name,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty = s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt
                                            --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
					  FROM      t_da_saleman_daysum s
										INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
                                        INNER JOIN dbo.t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
										INNER JOIN dbo.t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
										LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
										LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
										--left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
													--		        and left(s.branch_no,4) =  m.branch_no
													--		        and s.oper_date = m.oper_date    
                                  )y
                                                                 
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_no,   
				                            item_name,item_clsname,item_brandname,
                                            item_brand,item_clsno

                                ) a
                                right JOIN ( SELECT  t_da_saleman_deduct_flow.flow_no,
                                                    t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_da_saleman_deduct_flow.item_no,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(t_da_saleman_deduct_flow.deduct_amt),
                                                    deduct_amt1 = SUM(case when t_da_saleman_deduct_flow.sale_id is null then t_da_saleman_deduct_flow.deduct_amt else t_da_saleman_deduct_flow.deduct_amt * {3} end),
                                                    deduct_amt2 = SUM(case when t_da_saleman_deduct_flow.sale_id is null then 0 else t_da_saleman_deduct_flow.deduct_amt * (1 - {3}) end),
                                                    t_da_saleman_deduct_flow.sale_id as sale_man2,
							                         saleman.sale_name as sale_name2
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                                    LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = t_da_saleman_deduct_flow.sale_id
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.flow_no,
                                                    t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_da_saleman_deduct_flow.item_no,
                                                    t_da_saleman_deduct_flow.sale_id,
                                                    saleman.sale_name
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no  AND a.item_no=b.item_no
                        {2}";
            }
            

            // aAndWhere filters the sales subquery through alias y ({0}). bAndWhere filters the
            // commission flow subquery by its table name ({1}), since y is not visible there.
            // cAndWhere filters the outer result through alias a ({2}).
            StringBuilder aAndWhere = new StringBuilder();
            StringBuilder bAndWhere = new StringBuilder();
            StringBuilder cAndWhere = new StringBuilder();

            // The key must exist and hold non-blank text; GetParams checks the same rule before
            // adding @beginDate, so the two stay in step.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The same date bound applies to sales days and commission flow days, so both
                // sides of the join cover one period.
                aAndWhere.Append(" AND y.oper_date >= @beginDate ");
                bAndWhere.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                aAndWhere.Append(" AND y.oper_date <= @endDate ");
                bAndWhere.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE matches on a prefix, because GetParams appends "%": "01" matches every
                // branch number starting with "01".
                aAndWhere.Append(" AND y.branch_no LIKE @branch_no");
                bAndWhere.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sales side filters on its sale_id and the commission side on sale_man, the
                // column the join matches against a.sale_id.
                aAndWhere.Append(" AND y.sale_id LIKE @sale_man");
                bAndWhere.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }

            // Filters only the commission side, on its sale_id column, which the split query
            // reports as sale_man2; the sales subquery has no such column.
            if (conditions.ContainsKey("sale_man2") && !string.IsNullOrEmpty(conditions["sale_man2"].ToObject<string>().Trim()))
            {
                bAndWhere.Append(" AND t_da_saleman_deduct_flow.sale_id LIKE @sale_man2");
            }

            //商品分类权限过滤
            string andClass = GrantByClass("y", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The returned grant text is appended as-is after the other clauses in the y filter.
            aAndWhere.Append(andClass);
            // Brand grants go on the same y filter, using the item_brand column carried up from
            // t_bd_item_info.
            string andBrand = GrantByBrand("y", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            aAndWhere.Append(andBrand);

            // Class and brand grants are built again against t_bd_item_info, the table joined
            // inside the commission subquery, so both sides are limited by the same grants.
            andClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            bAndWhere.Append(andClass);
            andBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            bAndWhere.Append(andBrand);


            // The branch grant applies once, on the outer result through alias a.
            string dandBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                                           currentBranchTradeType, isAreaLogin, currentAreaNo);
            cAndWhere.Append(dandBranch);

            // "WHERE 1=1" lets every appended clause begin with AND; an empty builder yields no
            // WHERE at all.
            var whereSt = aAndWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", aAndWhere.ToString()) : "";
            var whereSt1 = bAndWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", bAndWhere.ToString()) : "";
            var whereSt2 = cAndWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", cAndWhere.ToString()) : "";

            //拼凑sql语句
            var queryStr = string.Format(DpfmRateString, whereSt, whereSt1, whereSt2,  rate);
             
            // For each template, slots {0}, {1} and {2} end up either empty or a complete WHERE
            // clause.
            return queryStr;
        }

        /// <summary>
        /// branch_no is a column of the outer select in both templates, so the sort works in either
        /// mode.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Adds one SqlParameter for each condition that GetSqlString turned into a clause, so the
        /// checks here must match it key for key. time supplies the upper bound when the end date
        /// reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime?  time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            DateTime? dt;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A token that converts to null leaves the early default below as the lower bound.
                dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bValue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue) bValue = dt.Value;
                paras.Add(new SqlParameter("@beginDate", bValue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                // A token that converts to null keeps this far-future bound, which leaves the end
                // side effectively open.
                DateTime bValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    // An end date of today or later, with time given, uses time as the upper
                    // bound. Otherwise the end date is stretched to 23:59:59 that day, so records
                    // later on the chosen day still pass the <= check.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        bValue = time.Value;
                    }
                    else
                    {
                        bValue = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", bValue));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trailing "%" gives the prefix match used by the LIKE clauses.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Also a prefix match, applied to both y.sale_id and the flow's sale_man.
                paras.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man2") && !string.IsNullOrEmpty(conditions["sale_man2"].ToObject<string>().Trim()))
            {
                // Bound only in the commission subquery, where the flow's sale_id is filtered.
                paras.Add(new SqlParameter("@sale_man2", conditions["sale_man2"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }

        /// <summary>
        /// Reads the same setting as GetSqlString, so the summed columns exist in the query just
        /// built. Profit mode totals profit_amt; split mode totals dpfm_amt1 and dpfm_amt2 instead.
        /// </summary>
        protected override string GetSumSqlString()
        {
            if (_saleSet.RptSalemanProfit() == 1)
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            else
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(dpfm_amt1) AS dpfm_amt1,SUM(dpfm_amt2) AS dpfm_amt2,SUM(send_qty) AS send_qty,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
        }
    }

    /// <summary>
    /// One report row; property names equal the SQL column aliases, including sale_man for the
    /// aliased a.sale_id.
    /// </summary>
    public class RptSaleManRateDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 配送中心
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 配送点
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 原业务员号
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 原业务员
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 新业务员编号
        /// </summary>
        public string sale_man2 { get; set; }
        /// <summary>
        /// 新业务员
        /// </summary>
        public string sale_name2 { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? dpfm_amt { get; set; }
        /// <summary>
        /// 原业务员提成金额
        /// </summary>
        public decimal? dpfm_amt1 { get; set; }
        /// <summary>
        /// 新业务员提成金额
        /// </summary>
        public decimal? dpfm_amt2 { get; set; }
        /// <summary>
        /// 提成比例
        /// </summary>
        public decimal? rate { get; set; }

        /// <summary>
        /// 分摊比例
        /// </summary>
        public decimal dpfm_rate1 { get; set; }
        /// <summary>
        /// 分摊比例格式化
        /// </summary>
        public string dpfm_rate
        {
            // Read-only text form of dpfm_rate1, shown as a whole percent.
            get
            {
                // For example 0.6 gives "60%". The "0" format rounds to a whole number, so 0.333
                // gives "33%".
                return (dpfm_rate1 * 100).ToString("0") + "%";
            }
        }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// Profit over sales money, 0 when sales money is 0; only the profit-mode query selects it.
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// 要货量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 退货量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 提成数量
        /// </summary>
        public decimal? deduct_qty { get; set; }

        /// <summary>
        /// Class and brand codes and names are selected by both templates; the codes are the
        /// columns the class and brand grants filter on.
        /// </summary>
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
    }

    /// <summary>
    /// Hook for adjusting report grid columns per operator; gridFlag names the grid it serves.
    /// </summary>
    public class RptSaleManRateGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Created in the constructor; DealColumnsWithOperRights does not read it.
        /// </summary>
        private ISaleSettingService _saleSet;
        private string gridFlag;

        /// <summary>
        /// gridFlag may be null or empty; DealColumnsWithOperRights replaces that with a default.
        /// </summary>
        public RptSaleManRateGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
            _saleSet = new SaleSettingService();
        }

        /// <summary>
        /// 根据人员的操作权限处理不同人员显示信息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // An empty or null flag is treated as the summary grid. Both named grids and any other
            // flag fall through the switch without touching cols.
            if (string.IsNullOrEmpty(gridFlag)) gridFlag = "RptSaleManRateSum";
            switch (gridFlag)
            {
                case "RptSaleManRateSum":
                case "RptSaleManRateDetail":
                    break;
                default:
                    break;
            }
        }
    }
}
