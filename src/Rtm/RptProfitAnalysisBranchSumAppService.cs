/*
 * Builds the per-branch profit report. GetSqlString assembles one query that, for each branch and
 * date range, totals sales, quantity, cost and profit from the daily summary table, adds
 * gift-voucher (SHP) and points (VIP) payment totals, and derives profit rates and figures net of
 * those payments. GetParams supplies the date and branch-prefix parameters that the query text
 * names, GetSumSqlString supplies the totals-row columns and GetDefaultSort the ordering, all as
 * overrides of BaseReportAppService members. RptProfitAnalysisBranchSumDTO holds one result row.
 * RptProfitAnalysisBranchSumGridColumnCtrl appends the amount columns an operator's price rights
 * allow.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{ 
    
    /// <summary>
    /// Supplies the SQL text, totals columns, parameters and sort for the branch profit summary by
    /// overriding BaseReportAppService members.
    /// </summary>
    public class RptProfitAnalysisBranchSumAppService : BaseReportAppService<RptProfitAnalysisBranchSumDTO>
    {
        private static ISysSettingService _sysSettingService = new SysSettingService();
        /// <summary>
        /// The inner SELECT groups daily summary rows by branch and the outer SELECT derives rates
        /// and net figures from its columns. Both rates return 0 when their divisor is 0 instead of
        /// dividing. For example, sale_amt 1000, prof_amt 200, lq_amt 50 and jf_amt 30 give
        /// prof_rate 0.2, nolq_sale_amt 920, nolq_profit_amt 120 and nolq_profit_rate about 0.13.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string _sql = "";

            // sale_amt is order plus POS amount less POS returns, and sale_qty also subtracts POS
            // send quantity. lq_amt and jf_amt are correlated per branch: they sum payment rows
            // with pay_way SHP or VIP, negating rows whose sell_way is B, for flow numbers found
            // in t_im_flow under a branch whose first four characters equal the grouped branch_no
            // and whose oper_date, compared as yyyy-mm-dd text, lies in the range. Rows whose four
            // quantity columns add up to 0 are dropped before grouping. {0} receives the extra
            // WHERE conditions.
            _sql = @" 
						 SELECT branch_no,branch_name,sale_amt,sale_qty,cost_amt,prof_amt,
						   (CASE sale_amt WHEN 0 THEN 0 ELSE   prof_amt /sale_amt end )AS prof_rate,
						 lq_amt,jf_amt,
						 sale_amt-lq_amt-jf_amt AS nolq_sale_amt,
						 prof_amt-lq_amt-jf_amt AS nolq_profit_amt,
						  (CASE (sale_amt-lq_amt-jf_amt) WHEN 0 THEN 0 ELSE   (prof_amt-lq_amt-jf_amt) /(sale_amt-lq_amt-jf_amt)end )AS nolq_profit_rate
						  FROM 
						 (
						  SELECT a.branch_no, 
									branch_name = branch.branch_name,
									sum(isnull(a.so_amt,0) + isnull(a.pos_amt,0) - isnull(a.pos_ret_amt,0)) as sale_amt,
									sum(isnull(a.so_qty,0) + isnull(a.pos_qty,0) - isnull(a.pos_ret_qty,0) - isnull(a.pos_send_qty,0)) as sale_qty,
									sum(avg_cost_amt) as cost_amt,
									sum(isnull(a.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)) - sum(avg_cost_amt) as prof_amt,
									(select isnull(sum(case when sell_way = 'B' then -pay_amount else pay_amount end),0) from t_rm_payflow
										where (  pay_way in ('SHP')  ) 
									and t_rm_payflow.flow_no in (select distinct voucher_no from t_im_flow
									where left(t_im_flow.branch_no,4) = a.branch_no and
									(convert(varchar(10),t_im_flow.oper_date,120) >= @beginDate and
									convert(varchar(10),t_im_flow.oper_date,120)  <= @endDate )
									)) as lq_amt,
									(select isnull(sum(case when sell_way = 'B' then -pay_amount else pay_amount end),0) from t_rm_payflow
									where pay_way = 'VIP' and t_rm_payflow.flow_no in (select distinct voucher_no from t_im_flow
									where left(t_im_flow.branch_no,4)= a.branch_no and
									(convert(varchar(10),t_im_flow.oper_date,120) >= @beginDate and
									convert(varchar(10),t_im_flow.oper_date,120)  <= @endDate ))) as jf_amt
							FROM t_da_jxc_daysum a inner join t_bd_item_info c on a.item_no =c.item_no,			
									 dbo.t_bd_branch_info AS branch
							WHERE ( a.oper_date >= @beginDate and a.oper_date <= @endDate ) and			
   								( a.branch_no = branch.branch_no ) and
									( isnull(so_qty,0) + isnull(pos_qty,0) + isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)<>0 )					
									{0}
						GROUP BY a.branch_no,
								 branch.branch_name
					   ) x      
                        ";
            // Collects the text that replaces {0}. The branch fragment starts with AND because it
            // follows the fixed WHERE conditions.
            StringBuilder stringBd = new StringBuilder();
            // The branch clause is emitted only for a non-blank branch_no. It matches as a prefix,
            // because GetParams appends % to the value, so 01 selects 01, 0101 and so on.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                stringBd.Append(" AND a.branch_no like @branch_no   ");
            }
            //增加门店权限
            string tableAlias = "a";//报表中表的别名
            // Appends the operator's branch-rights condition on column branch_no of alias a, built
            // by GrantByBranch from the logged-in operator, branch, trade type and area.
            string WhereSqlString = GrantByBranch(tableAlias, "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            stringBd.Append(WhereSqlString);

            // string.Format fills the single {0} placeholder. Any other literal brace added to the
            // SQL would have to be doubled, or Format throws a FormatException.
            string sql = string.Format(_sql, stringBd);
            return sql;
        }

        /// <summary>
        /// Columns for the totals row. prof_rate and nolq_profit_rate are not included, so the
        /// totals row carries no rate.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt,
                     SUM(prof_amt) AS prof_amt,SUM(lq_amt) AS lq_amt,SUM(jf_amt) AS jf_amt,SUM(nolq_sale_amt) AS nolq_sale_amt,
                     SUM(nolq_profit_amt) AS nolq_profit_amt   ";
        }

        /// <summary>
        /// Builds the parameters that the query names. Dates are passed as trimmed strings and
        /// compared directly with oper_date, and with the yyyy-mm-dd text form of t_im_flow dates.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Each date parameter is added only when its condition key is present and its value is
            // not blank after trimming.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            //门店编码
            if (conditions.ContainsKey("branch_no"))
            {
                // Unlike GetSqlString, this adds @branch_no whenever the key exists, so a blank
                // value becomes just % while the query text contains no clause using it.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        /// <summary>
        /// branch_no is also the grouping key, so each branch appears once, in code order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }

    
    /// <summary>
    /// One report row per branch. Property names equal the column aliases produced by GetSqlString,
    /// and every figure is a nullable decimal.
    /// </summary>
    public class RptProfitAnalysisBranchSumDTO : BaseReportDTO
    {

        /// <summary>
        /// 门店编码
        /// </summary>
        /// <value>
        /// The branch_no.
        /// </value>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        /// <value>
        /// The sale_qty.
        /// </value>
        public decimal? sale_qty
        {
            get;
            set;
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        /// <value>
        /// The sale_amt.
        /// </value>
        public decimal? sale_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 成本金额
        /// </summary>
        /// <value>
        /// The cost_amt.
        /// </value>
        public decimal? cost_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 毛利金额
        /// </summary>
        /// <value>
        /// The prof_amt.
        /// </value>
        public decimal? prof_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 毛利率
        /// </summary>
        /// <value>
        /// The prof_rate.
        /// </value>
        public decimal? prof_rate
        {
            get;
            set;
        }

        /// <summary>
        /// 礼券付款金额
        /// </summary>
        /// <value>
        /// The lq_amt.
        /// </value>
        public decimal? lq_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 积分付款金额
        /// </summary>
        /// <value>
        /// The jf_amt.
        /// </value>
        public decimal? jf_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 扣除礼券积分后销售额
        /// </summary>
        /// <value>
        /// The nolq_sale_amt.
        /// </value>
        public decimal? nolq_sale_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 扣除礼券积分后毛利
        /// </summary>
        /// <value>
        /// The nolq_profit_amt.
        /// </value>
        public decimal? nolq_profit_amt
        {
            get;
            set;
        }


        /// <summary>
        /// 扣除礼券积分后毛利率
        /// </summary>
        /// <value>
        /// The nolq_profit_rate.
        /// </value>
        public decimal? nolq_profit_rate
        {
            get;
            set;
        }

    }


    
    /// <summary>
    /// Adds this report's amount, cost, profit and payment columns to the grid column list,
    /// depending on the operator's price rights.
    /// </summary>
    public class RptProfitAnalysisBranchSumGridColumnCtrl : BaseGridColumnCtrl
    {
        private ISysSettingService _sysSetSrv;

        public RptProfitAnalysisBranchSumGridColumnCtrl()
        {
            // Creates its own setting service instance for each grid control.
            _sysSetSrv = new Domain.Admin.Implement.SysSettingService();
        }
        /// <summary>
        /// Lets the base class handle the incoming list first, then builds nine column definitions
        /// with orderIndex 5 to 13 and appends only those that the operator's rights allow. Columns
        /// already in cols are left as the base call leaves them.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base call runs before any rights-dependent column is appended, so it only sees
            // the columns passed in.
            base.DealColumnsWithOperRights(operId, cols);

            // Every definition below shares flag RptProfitAnalysisBranchSum, right alignment, a
            // centred header, sortable and printable settings. The two rate columns use the
            // Percent formatter and the rest use Amount. Widths are 90 for the basic amounts, 110
            // for the payment amounts and 130 for the net figures.
            OperGrantService operGrantSrv = new OperGrantService();
            //销售金额
            Entity.t_sys_grid_column_setting colPrice = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "sale_amt",
                title = "销售金额",
                width=90,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Amount.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };
            //成本金额
            Entity.t_sys_grid_column_setting colCostPrice = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "cost_amt",
                title = "成本金额",
                width=90,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Amount.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };
           
            //毛利金额
            Entity.t_sys_grid_column_setting colUintMarginAmt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "prof_amt",
                title = "毛利金额",
                width = 90,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Amount.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };
            //毛利率
            Entity.t_sys_grid_column_setting colUintMargeRate = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "prof_rate",
                title = "毛利率",
                width=90,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Percent.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = "",
            };


            //礼券付款金额
            Entity.t_sys_grid_column_setting colLQ = new Entity.t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "lq_amt",
                title = "礼券付款金额",
                width = 110,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Amount.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = "",
            };

            //积分付款金额
            Entity.t_sys_grid_column_setting colJF = new Entity.t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "jf_amt",
                title = "积分付款金额",
                width = 110,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Amount.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = "",
            };

            //扣除礼券积分后销售额
            Entity.t_sys_grid_column_setting colNoLQSaleAmt = new Entity.t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "nolq_sale_amt",
                title = "扣除礼券积分后销售额",
                width = 130,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Amount.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };

            //扣除礼券积分后毛利
            Entity.t_sys_grid_column_setting colNoLQProfitAmt = new Entity.t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "nolq_profit_amt",
                title = "扣除礼券积分后毛利",
                width = 130,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Amount.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };

            //扣除礼券积分后毛利率
            Entity.t_sys_grid_column_setting colNoLQProfitRate = new Entity.t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchSum",
                field = "nolq_profit_rate",
                title = "扣除礼券积分后毛利率",
                width = 130,
                align = AlignType.Right.ToAlignString(),
                halign = "center",
                formatter = GridColFormatterType.Percent.ToFormatterString(),
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                editable = "",
                operId = "",
            };


            // The rights come back as a list, so several can hold at once and each is tested
            // separately below.
            List<PriceGrantType> priceRights = operGrantSrv.GetPriceRights(operId);
            // ALL grants every column, appended in orderIndex order, and skips the NOCOST and
            // NOPRICE checks.
            if (priceRights.Contains(PriceGrantType.ALL))
            {
                cols.Add(colPrice);
                cols.Add(colCostPrice);
                cols.Add(colUintMarginAmt);
                cols.Add(colUintMargeRate);
                cols.Add(colLQ);
                cols.Add(colJF);
                cols.Add(colNoLQSaleAmt);
                cols.Add(colNoLQProfitAmt);
                cols.Add(colNoLQProfitRate);
            }
            else
            {
                // NOCOST and NOPRICE are checked independently. With both, all nine columns are
                // appended (4 plus 5). With neither, none are. With only NOPRICE, cost, profit and
                // both rate columns appear without the sale amount.
                if (priceRights.Contains(PriceGrantType.NOCOST))//如果是无成本权限,那么就不显示成本金额和毛利金额
                {
                    cols.Add(colPrice);
                    cols.Add(colLQ);
                    cols.Add(colJF);
                    cols.Add(colNoLQSaleAmt);
                }
                if (priceRights.Contains(PriceGrantType.NOPRICE))//如果是无价格权限，那么就不显示销售金额
                {
                    cols.Add(colCostPrice);
                    cols.Add(colUintMarginAmt);
                    cols.Add(colUintMargeRate);
                    cols.Add(colNoLQProfitAmt);
                    cols.Add(colNoLQProfitRate);
                }
            }
        }

    }

}
