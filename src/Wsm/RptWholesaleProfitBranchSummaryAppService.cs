/*
 * Builds the query, parameters and export formatting for a wholesale gross-profit report totalled
 * per branch, by overriding the hooks of BaseReportAppService. GetSqlString joins sheet detail,
 * sheet master, daily cost, item and branch tables and then adds, in order, the join rules, fixed
 * filters, optional user filters, branch and price data rights, and a GROUP BY. GetParams supplies
 * the @-parameters that the optional filters refer to, so both methods must test the same
 * condition keys the same way. The export hooks turn profit over sales into a percentage string
 * per row and for the total. The grid column controller shows the cost and profit columns only to
 * operators holding certain price rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发毛利按机构统计器
    /// </summary>
    public class RptWholesaleProfitBranchSummaryAppService : BaseReportAppService<RptWholesaleProfitBranchSummaryDTO>
    {
        /// <summary>
        /// Returns the full report query by putting the WHERE/GROUP BY text built below into the
        /// {0} placeholder of SQLSTR; the FROM list uses commas with no ON clauses, so every join
        /// lives in that WHERE text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region SQL语句
            // Rows with trans_no 'SO' count positive and all others negative. Quantity is real_qty
            // plus send_qty (null taken as 0); sales uses sub_amt unless it is 0, then real_qty
            // times valid_price; cost is the signed quantity times the day's cost_price (0 if
            // null); profit is sales minus cost. Example: an SO row with real 10, send 2, sub_amt
            // 0, price 5, cost 3 gives sales 50, cost 36, profit 14. In the derived table, an item
            // found in t_bd_item_combsplit (combine_sta '4') is replaced by its combined item,
            // with quantities divided and price multiplied by item_qty: with item_qty 6, 12 units
            // at 1.5 become 2 at 9.
            string SQLSTR = @" 
               SELECT branch_no = substring(t_wm_sheet_master.branch_no,1,4),
                      '' as item_no,--款号
                      ''as item_subno, --自编码  
                      '' as item_name, --品名
                      '' as supcust_name, --主供应商 
                      '' as item_clsno,--类别编码
                      ''	 as item_clsname,--类别名称
                      '' as item_brand,--品牌编码
                      '' as item_brandname,--品牌名称
                      t_bd_branch_info.branch_name,
                      sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end)) 
                      as real_qty, profit_per='0.00%',---毛利率  
                      sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                      t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                      t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end ) as sub_amt,
                      (sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                      t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                      t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end )-
                      sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))
                      end) * isnull(t_da_jxc_daysum.cost_price,0))) as  profit_amt,--毛利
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
                                    t_bd_item_info,
                                                   --t_bd_supcust_info,
                                   dbo.t_bd_branch_info
            {0}";
            #endregion

            // Every fragment starts with " AND" because the text is later prefixed with "WHERE
            // 1=1"; the GROUP BY is appended here too, so it lands after the filters.
            StringBuilder where = new StringBuilder();

            #region 关联条件
            where.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            where.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            where.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            where.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            where.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            where.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            
            
            #endregion
            #region 固定条件
            where.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            where.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");
            #endregion
            #region 录入条件

            #region 开始日期
            // The filter is added only when the key exists and is not blank; GetParams applies the
            // same test, which keeps @beginDate declared whenever it is used.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                where.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            #endregion
            #region 结束日期
            // @endDate is stretched in GetParams to 23:59:59 of the chosen day, or set to the
            // passed time for today or later.
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                where.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            #endregion

            #region 业务机构
            // LIKE with a "%" appended in GetParams makes this a prefix match: "0101" also matches
            // "010101".
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                where.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            #endregion
            #region 业务机构类别
            // Keeps sheets whose first four branch characters belong to a branch whose
            // branch_clsno starts with the given value.
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                where.Append(" AND LEFT(t_wm_sheet_master.branch_no, 4) IN ( SELECT    branch_no FROM      t_bd_branch_info WHERE     branch_clsno LIKE @branch_area )");
            }
            #endregion
            #endregion
            #region 数据权限
            // grantBranch is written into the SQL text as is, not passed as a parameter, so its
            // string must already be a valid SQL value or list for the clauses below.
            String grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // When currentOperId is "1001", no branch restriction is added at all.
            if (currentOperId != "1001")
            {
                // Three cases follow on currentBranchNo; in each, an empty grantBranch appends
                // "1=2", which returns no rows.
                if (currentBranchNo != "0000")
                {
                    //有授权机构则为授权机构资料，没有则为1=2
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        // For a branch header, sheets of branches whose branch_header equals
                        // grantBranch, or a trade_type '1' branch equal to it, are kept; otherwise
                        // only sheets whose first four characters equal grantBranch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            where.Append(@" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }

                    }
                    else
                        where.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    //有授权机构则显示，没有则为1=2
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        where.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        where.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        where.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {

                    // Here grantBranch only decides between no rows and some rows; it is not used
                    // as a list. Operators without the super-grant flag lose branches whose header
                    // is not '0000' and trade_type '1' branches, while super-grant operators see
                    // everything.
                    if (!String.IsNullOrEmpty(grantBranch))
                    {
                        IOperGrantService operGrantServie = new OperGrantService();
                        bool isSuperGrant = operGrantServie.SuperGrant_flag(currentOperId);
                        if (!isSuperGrant)
                        {
                            where.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        where.Append(" AND 1=2");
                }
            }


            //价格权限
            DataRightType type;
            string dataRights;
            // The price-right filter applies only when the system uses price data authorization;
            // then an operator without a grant gets "1=2".
            bool needPriceDataAuthorization = UsePriceDataAuthorization();
            // Called even when authorization is off; type and dataRights are read only inside the
            // branch below.
            var isPriceGrant = CheckDataGrant(currentOperId, out type, out dataRights);
            if (needPriceDataAuthorization)
            {
                if (isPriceGrant)
                {
                    // dataRights goes into IN(...) by AppendFormat, so it must be a ready-made SQL
                    // list; a granted type other than brand or category adds no filter.
                    if (type == DataRightType.品牌)
                    {
                        //品牌根据系统参数，可以有一级二级两种，这里可三种字符都截取来处理，因为infosql那边并没有截取
                        string brand_six = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the 6-bit brand setting "1", brands must match exactly; otherwise a
                        // 2- or 1-character brand prefix in the list is enough.
                        if (brand_six == "1")
                        {
                            where.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRights);
                        }
                        else//否则左1或左2都可以 
                        {
                            where.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRights);
                        }
                    }
                    else if (type == DataRightType.商品类别)
                    {
                        where.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRights);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }
            #endregion
            #region 汇总分组条件
            where.Append(@"   GROUP BY t_wm_sheet_master.branch_no,
			                t_wm_sheet_master.branch_no,t_bd_branch_info.branch_name");
            #endregion

            // The join conditions are always appended, so where is never empty here and the result
            // always starts "WHERE 1=1".
            string strWhere = where.Length > 0 ? String.Format(" WHERE 1=1 {0}", where.ToString()) : "";

            // String.Format fills the single {0}; SQLSTR must hold no other brace characters or
            // formatting fails.
            string sql = String.Format(SQLSTR, strWhere);
            return sql;
        }

        /// <summary>
        /// Sums the row columns by their aliases for the total line. Here profit_per is profit over
        /// sales as a plain number in varchar (0 when total sales is 0), not a percentage;
        /// HandleExportSumDatas reformats it on export.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        /// <summary>
        /// branch_no here is the four-character alias from the SELECT, not the full sheet branch
        /// number.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        /// <summary>
        /// time, when given, caps the end date for today or later; keys and blank tests mirror
        /// GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraSqls = new List<SqlParameter>();

            #region  开始日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? startTime = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not convert to a date (null), 1900-01-01 is used so the
                // parameter still has a date value.
                DateTime dt1 = new DateTime(1900, 1, 1, 0, 0, 0);//默认给个时间，否则会有日期类型inferior和smaller了
                if (startTime != null)
                    dt1 = (DateTime)startTime;
                paraSqls.Add(
                    new SqlParameter("@beginDate", dt1)
                );
            }

            #endregion
            #region 结束日期
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {

                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // Same fallback for the end bound, using the year 9999.
                DateTime dt2 = new DateTime(9999, 1, 1, 0, 0, 0);//默认给个时间，否则会有日期类型inferior和smaller了
                if (endTime != null)
                {
                    // An end date of today or later with time supplied uses time itself; any
                    // earlier day D, or no time, becomes D 23:59:59 so the whole day is included.
                    if (DateTime.Compare(Convert.ToDateTime(endTime), System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dt2 = (DateTime)time;
                    }
                    else
                    {
                        //当天及以前的日子，都取到当天的23.59
                        dt2 = ((DateTime)endTime).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                paraSqls.Add(
                    new SqlParameter("@endDate", dt2)
                );
            }
            #endregion

            #region 业务机构
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing "%" turns the LIKE in GetSqlString into a prefix match.
                paraSqls.Add(
                    new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%")
                    );
            }
            #endregion
            #region 业务机构类别
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                // Same prefix pattern, matched against branch_clsno in the subquery.
                paraSqls.Add(
                    new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%")
                    );
            }
            #endregion
            return paraSqls;
        }

        /// <summary>
        /// Runs the base handling first, then overwrites each row's placeholder profit_per.
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleProfitBranchSummaryDTO> lst)
        {
            base.HandleExportDatas(lst);
            decimal? temp;
            decimal value;
            foreach (RptWholesaleProfitBranchSummaryDTO dto in lst)
            {
                // A zero sub_amt yields 0; a null sub_amt passes the first test but makes the
                // division null, which becomes 0 below. Example: profit 14 over sales 50 gives
                // 0.28.
                temp = (dto.sub_amt != 0 ? dto.sub_amt : 0) == 0 ? 0 : dto.profit_amt / dto.sub_amt;
                value = 0;
                if (temp != null)
                    value = (decimal)temp;
                else
                    value = 0;
                // The "%" format multiplies by 100, so 0.28 is written as "28.00%".
                dto.profit_per = value.ToString("0.00%");
            }
           
        }

        /// <summary>
        /// Same calculation for the total row, replacing the varchar ratio from GetSumSqlString
        /// with a percentage string; no base call is made here.
        /// </summary>
        protected override void HandleExportSumDatas(RptWholesaleProfitBranchSummaryDTO sum)
        {
            decimal? temp = (sum.sub_amt != 0 ? sum.sub_amt : 0) == 0 ? 0 : sum.profit_amt / sum.sub_amt;
            decimal value = 0;
                if (temp != null)
                    value = (decimal)temp;
                else
                    value = 0;
                sum.profit_per = value.ToString("0.00%");
        }
    }

    /// <summary>
    /// Property names match the SELECT aliases branch_no, branch_name, real_qty, sub_amt,
    /// avg_cost_amt, profit_amt and profit_per; the empty item, supplier, class and brand columns
    /// have no property here.
    /// </summary>
    public class RptWholesaleProfitBranchSummaryDTO : BaseReportDTO
    {
        private string _branch_no;
        private string _branch_name;
        private decimal? _real_qty;
        private decimal? _sub_amt;
        private decimal? _avg_cost_amt;
        private decimal? _profit_amt;
        private string _profit_per;

        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        public decimal? real_qty
        {
            get { return _real_qty; }
            set { _real_qty = value; }
        }

        public decimal? sub_amt
        {
            get { return _sub_amt; }
            set { _sub_amt = value; }
        }

        public decimal? avg_cost_amt
        {
            get { return _avg_cost_amt; }
            set { _avg_cost_amt = value; }
        }

        public decimal? profit_amt
        {
            get { return _profit_amt; }
            set { _profit_amt = value; }
        }

        public string profit_per
        {
            get { return _profit_per; }
            set { _profit_per = value; }
        }
    }

    /// <summary>
    /// 表格列控制器
    /// </summary>
    public class RptWholesaleProfitBranchSummaryGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// After the base handling, adds the cost amount and profit columns at order indexes 6 and
        /// 7 for operators with the 成本与进价 or 管理级 price right; anyone else never sees those two
        /// columns.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService operServ = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();

            // Both column settings are built anew on each call and carry this report's flag and an
            // empty operId.
            t_sys_grid_column_setting costCol = new t_sys_grid_column_setting()
            {
                flag = "RptWholesaleProfitBranchSummary",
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
                orderIndex = 6,
                operId = "",
            };

            t_sys_grid_column_setting profitCol = new t_sys_grid_column_setting()
            {
                flag = "RptWholesaleProfitBranchSummary",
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
                orderIndex = 7,
                operId = "",
            };

            // Either right adds the same two columns; the else-if only keeps them from being added
            // twice.
            List<PriceGrantType> priceGrants = operServ.GetPriceRights(operId);
            if (priceGrants.Contains(PriceGrantType.成本与进价))
            {
                cols.Add(costCol);
                cols.Add(profitCol);
            }
            else if (priceGrants.Contains(PriceGrantType.管理级))
            {
                cols.Add(costCol);
                cols.Add(profitCol);
            }

        }
    }


}
