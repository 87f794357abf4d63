/*
 * Builds the wholesale sales gross-profit summary report and its grid columns. GetSqlString
 * assembles one T-SQL query per sheet: sales and returns are signed, combination items are folded
 * into their parent item, and cost is taken from daily stock-summary rows. It then narrows the
 * rows by the caller's conditions, branch grants and brand/category data rights. GetParams must
 * supply a parameter for every @name that GetSqlString emits, and it uses the same conditions to
 * decide. The DTO receives each row, and the grid control adds cost and profit columns only for
 * operators who hold price rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发销售毛利汇总表
    /// </summary>
    public class RptWholesaleProfitSheetSummaryAppService : BaseReportAppService<RptWholesaleProfitSheetSummaryDTO>
    {
        /// <summary>
        /// Returns a full SELECT. The aggregate columns in stock fill slot {0} of sql, and the
        /// WHERE/GROUP BY text built in sbWhere fills slot {1}, so both pieces must keep their
        /// trailing-comma and leading-AND shapes.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region stock内部语句
            // Every amount is signed by trans_no. 'SO' rows count positive and any other type
            // (only 'RI' passes the filter) counts negative. When a detail's sub_amt is 0, qty ×
            // valid_price is used instead. For example, an RI line with real_qty 2, valid_price 5
            // and sub_amt 0 adds -10. The block must end with a comma because avg_cost_amt follows
            // it in sql.
            string stock = @"
					   --销售金额
						sum(case 
							when t_wm_sheet_detail.sub_amt = 0 
							then 
								  (case 
									when t_wm_sheet_master.trans_no = 'SO' 
									then t_wm_sheet_detail.real_qty 
									else -t_wm_sheet_detail.real_qty 
								  end)* t_wm_sheet_detail.valid_price 




							else (case 
									when t_wm_sheet_master.trans_no = 'SO' 
									then t_wm_sheet_detail.sub_amt
									else -t_wm_sheet_detail.sub_amt
								  end)
						end) as  sub_amt,


						--不含优惠销售金额
						sum(case 
							when t_wm_sheet_detail.sub_amt = 0 
							then 
								  (case 
									when t_wm_sheet_master.trans_no = 'SO' 
									then t_wm_sheet_detail.real_qty 
									else -t_wm_sheet_detail.real_qty 
								  end)* t_wm_sheet_detail.valid_price 




							else (case 
									when t_wm_sheet_master.trans_no = 'SO' 
									then t_wm_sheet_detail.sub_amt
									else -t_wm_sheet_detail.sub_amt
								  end)
						end) - max(case when t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_master.dis_amt else -t_wm_sheet_master.dis_amt end) as notcontain_dis_amt,

						--含优惠金额毛利
						(sum(case 
								when t_wm_sheet_detail.sub_amt = 0 
								then 
									(case 
										when t_wm_sheet_master.trans_no = 'SO' 
										then t_wm_sheet_detail.real_qty 
										else -t_wm_sheet_detail.real_qty 
									end) * t_wm_sheet_detail.valid_price 

								else 
									(case 
										when t_wm_sheet_master.trans_no = 'SO' 
										then t_wm_sheet_detail.sub_amt 
										else -t_wm_sheet_detail.sub_amt 
									end) 
							end )-

							sum((case 
								when t_wm_sheet_master.trans_no = 'SO' 
								then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) 
								else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))
							 end) * isnull(t_da_jxc_daysum.cost_price,0))
						 )as  profit_amt,

						--不含优惠金额毛利
						(
							sum(case 
							when t_wm_sheet_detail.sub_amt = 0 
							then 
								  (case 
									when t_wm_sheet_master.trans_no = 'SO' 
									then t_wm_sheet_detail.real_qty 
									else -t_wm_sheet_detail.real_qty 
								  end)* t_wm_sheet_detail.valid_price 




							else (case 
									when t_wm_sheet_master.trans_no = 'SO' 
									then t_wm_sheet_detail.sub_amt
									else -t_wm_sheet_detail.sub_amt
								  end)
							end) - max(case when t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_master.dis_amt else -t_wm_sheet_master.dis_amt end) -

							sum((case 
								when t_wm_sheet_master.trans_no = 'SO' 
								then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) 
								else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))
							 end) * isnull(t_da_jxc_daysum.cost_price,0))
						 )as  notdis_profit_amt, 
				";
            #endregion

            // The derived table replaces t_wm_sheet_detail. If a combsplit row links the item to a
            // combination item whose combine_sta is '4', the row takes that parent item_no,
            // divides real_qty and send_qty by item_qty, and multiplies valid_price by item_qty.
            // For example, item_qty 6, real_qty 12 and valid_price 3 become 2 and 18. With no
            // link, the item is kept and the divisor is 1. Cost uses real_qty plus send_qty (null
            // send_qty counts as 0) times the daily cost_price (null counts as 0).
            string sql = @" 
               SELECT branch_no = substring(t_wm_sheet_master.branch_no,1,4),t_wm_sheet_master.sheet_no,
                      t_bd_branch_info.branch_name,t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name,
                      sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end)) 
                      as real_qty, --profit_per='0.00%',---毛利率  

                      {0}

                      sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) 
                      end) * isnull(t_da_jxc_daysum.cost_price,0)) as avg_cost_amt
                      FROM --t_wm_sheet_detail,   
                           (

							  select item_no =ISNULL(
												  (
												   SELECT top 1 a.comb_item_no
												   FROM t_bd_item_combsplit a, t_bd_item_info b 
												   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
												  ),t_wm_sheet_detail.item_no),
						      real_qty/ISNULL((SELECT top 1 a.item_qty
												   FROM t_bd_item_combsplit a, t_bd_item_info b 
												   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
												  ),1) as real_qty,
                               send_qty/ISNULL((SELECT top 1 a.item_qty
												   FROM t_bd_item_combsplit a, t_bd_item_info b 
												   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
												  ),1) as send_qty,
                                sub_amt,valid_price*ISNULL((SELECT top 1 a.item_qty
												   FROM t_bd_item_combsplit a, t_bd_item_info b 
												   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
												  ),1) as valid_price,sheet_no
							  from t_wm_sheet_detail
							 
                           ) as 
                           t_wm_sheet_detail,
 
                           t_wm_sheet_master,t_da_jxc_daysum,
                                    t_bd_item_info,t_bd_supcust_info,
                                   dbo.t_bd_branch_info
            {1}";

            // The tables sit in a comma list in FROM, so every join condition below is written as
            // a WHERE predicate. Dropping one would turn that table into a cross join.
            StringBuilder sbWhere = new StringBuilder();
            // 手工连接
            sbWhere.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            // The cost row is matched by the folded item_no, so a combination item's cost comes
            // from its parent item's daily summary.
            sbWhere.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            // Daily summaries are keyed by the first four characters of the sheet's branch.
            sbWhere.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            // Style 121 cut to char(10) leaves only the yyyy-mm-dd part, so this matches the
            // summary row of the sheet's work day as a string.
            sbWhere.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            sbWhere.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            sbWhere.Append(" AND t_wm_sheet_master.supcust_no  = t_bd_supcust_info.supcust_no");
            sbWhere.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            // Only approved sheets of the two wholesale types are summed.
            sbWhere.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            sbWhere.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");
            // Each optional filter is appended only when its key exists and is non-blank.
            // GetParams uses the identical tests, so a referenced @parameter is never left
            // undeclared.
            if(conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // @branch_no arrives with a trailing % from GetParams, so this is a prefix match.
                sbWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose four-character branch belongs to a branch class that starts
                // with the @branch_area prefix.
                sbWhere.Append(" AND LEFT(t_wm_sheet_master.branch_no, 4) IN ( SELECT    branch_no FROM      t_bd_branch_info WHERE     branch_clsno LIKE @branch_area )");
            }
            // In the checks below, an empty grant string always appends 1=2, which returns no rows
            // instead of failing.
            string strInBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // For operator "1001" none of these branch limits are added.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strInBranches))
                    {
                        // For a branch header, the allowed branches are those headed by the
                        // granted branch, plus the branch itself when its trade_type is '1'. Other
                        // branches see only their own four-character branch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // 管理分销
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strInBranches + " or (trade_type = '1' and branch_no =" + strInBranches + ") )");
                        }
                        else
                        {
                            // 分公司
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + strInBranches);
                        }
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }
                    // 区域登录
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(strInBranches))
                    {
                        // Area logins are limited to the granted list, and trade_type '1' branches
                        // are excluded even when they are granted.
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + strInBranches + ")");
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // 总部登录
                    if (!string.IsNullOrEmpty(strInBranches))
                    {
                        // 判断操作员是否为超权管理员
                        IOperGrantService operGrantService = new Domain.Admin.Implement.OperGrantService();
                        // A super-grant operator at branch "0000" gets no branch filter. Others
                        // lose branches whose header is not "0000" and branches with trade_type
                        // '1'.
                        bool isSuper = operGrantService.SuperGrant_flag(currentOperId);
                        if (!isSuper)
                        {
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        sbWhere.Append(" AND 1=2");
                }
            }

            #region 处理品牌权限
            DataRightType drt;
            string granIds;
            // Data rights apply only when price data authorization is on. When it is on and the
            // operator has no data grant, 1=2 hides everything. Grant types other than brand and
            // category add no filter.
            bool isOpenDataAuth = UsePriceDataAuthorization();
            bool isOpenDataRight = CheckDataGrant(currentOperId, out drt, out granIds);

            if (isOpenDataAuth)
            {
                if (isOpenDataRight)
                {
                    if (drt == DataRightType.Brand)
                    {
                        // When the system value is "1", brands are matched exactly. Otherwise an
                        // item matches if its first one or two brand characters are in granIds.
                        string brandLv0 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandLv0 == "1")
                        {
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", granIds);

                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", granIds);
                        }
                    }
                    else if (drt == DataRightType.Category)
                    {
                        // Categories match on the first one or two characters of item_clsno, so a
                        // one-character grant covers every class under it.
                        sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", granIds);

                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            #endregion

            // GROUP BY goes last because later appends would land after it. Grouping is by the
            // full branch_no and sheet. Because of that, max over the repeated master dis_amt in
            // stock subtracts a sheet's discount once instead of once per detail row.
            sbWhere.Append("   GROUP BY t_wm_sheet_master.branch_no,t_wm_sheet_master.sheet_no,t_bd_branch_info.branch_name,t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name ");
            // The joins and GROUP BY are always appended, so sbWhere is never empty here. The
            // result always starts with WHERE 1=1, and each fragment's leading AND attaches to it.
            string where = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string strSql = string.Format(sql, stock, where);
            return strSql;
        }


        /// <summary>
        /// Builds the totals row. profit_per is total profit over total sales, not an average of
        /// row ratios. For example, rows of 10/100 and 30/100 give 40/200 = 0.2, and a zero sales
        /// total gives 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt, SUM(notcontain_dis_amt) AS notcontain_dis_amt,  SUM(notdis_profit_amt) AS notdis_profit_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,(case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }
        /// <summary>
        /// Rows are ordered by the four-character branch_no alias produced in the SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            var parameters = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<System.DateTime?>();
                // If the begin date converts to null, this fixed early default is sent so that
                // @beginDate is still declared.
                System.DateTime paramBeginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    paramBeginDate = beginDate.Value;
                parameters.Add(new System.Data.SqlClient.SqlParameter("@beginDate", paramBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<System.DateTime?>();
                System.DateTime paramEndDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    var endTime = endDate.Value;
                    var nowTime = System.DateTime.Now;

                    // An end date of today or later is replaced by the supplied time when one is
                    // given. Any other end date is stretched to 23:59:59 of that day, so that
                    // whole day is included.
                    if (System.DateTime.Compare(endTime, nowTime.Date) >= 0 && time.HasValue)
                    {
                        paramEndDate = time.Value;
                    }
                    else
                    {
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new System.Data.SqlClient.SqlParameter("@endDate", paramEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the branch filter into a prefix LIKE match.
                parameters.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // The area code also becomes a prefix pattern for branch_clsno LIKE.
                parameters.Add(new System.Data.SqlClient.SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            
            return parameters;
        }
    }

    /// <summary>
    /// 批发销售毛利汇总表报表DTO
    /// </summary>
    public class RptWholesaleProfitSheetSummaryDTO : BaseReportDTO
    {

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 平均进价
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 不含优惠金额毛利
        /// </summary>
        public decimal? notdis_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_per
        {
            // The ratio is computed on read, and the setter discards values. A sub_amt of exactly
            // 0 yields 0, and a null sub_amt yields null through lifted division. Profit 25 on
            // sales 100 gives 0.25, a fraction rather than a percentage.
            get
            {
                decimal? profit_per = null;
                if (sub_amt.GetValueOrDefault() == 0 && sub_amt.HasValue)
                {
                    profit_per = 0.00M;

                }
                else
                {
                    profit_per = profit_amt / sub_amt;
                }
                return profit_per;
            }
            set { }
        }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 不含优惠金额
        /// </summary>
        public decimal? notcontain_dis_amt { get; set; }
    }


    /// <summary>
    /// 批发销售毛利汇总表Grid列控制
    /// </summary>
    public class RptWholesaleProfitSheetSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限操作列
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base rules run first. The three money columns below are then added only when the
            // operator has price rights, so without them these fields are never shown.
            base.DealColumnsWithOperRights(operId, cols);
            var service = new Domain.Admin.Implement.OperGrantService();
            var cost = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptWholesaleProfitSheetSummary",
                field = "avg_cost_amt",
                title = "成本金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            var profit = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptWholesaleProfitSheetSummary",
                field = "profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // The discount-free profit column is added hidden and is not printed, unlike cost and
            // profit.
            var notdisProfit = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptWholesaleProfitSheetSummary",
                field = "notdis_profit_amt",
                title = "不含优惠金额毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // Normal and CostOnly rights add the same three columns with orderIndex 7, 8 and 9.
            // Any other set of rights adds none.
            List<PriceGrantType> rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.Normal))
            {
                cols.Add(cost);
                cols.Add(profit);
                cols.Add(notdisProfit);
            }
            else
            {
                if (rights.Contains(PriceGrantType.CostOnly))
                {
                    cols.Add(cost);
                    cols.Add(profit);
                    cols.Add(notdisProfit);
                }
            }
        }

    }
}
