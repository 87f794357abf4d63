/*
 * Builds the SQL for a wholesale profit report summed per warehouse branch and item brand, and
 * formats its gross-margin figures. GetSqlString writes a WHERE clause from the optional filters,
 * the operator's branch rights and the brand or category rights, then adds a GROUP BY. GetParams
 * supplies the @ parameters those filters name, so both methods must test each condition key the
 * same way. GetSumSqlString and GetDefaultSort supply the totals columns and the default order.
 * The export hooks replace the placeholder margin text with a computed percentage, and the grid
 * column class adds the cost and profit columns only for operators with a price right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleProfitBrandSummaryAppService : BaseReportAppService<RptWholesaleProfitBrandSummaryDTO>
    {
        /// <summary>
        /// Returns the full report query, with the WHERE and GROUP BY text inserted at the {0}
        /// placeholder of the template.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The derived table keeps the name t_wm_sheet_detail so the outer columns read through
            // it. When a detail item is a component of a combination item with combine_sta '4', it
            // is reported as that combination item. Its quantities are divided by the split
            // quantity and its price is multiplied by it. For example, 6 units at 10 with an
            // item_qty of 3 become 2 units at 30. SO sheets count as positive and RI sheets as
            // negative. A zero sub_amt falls back to quantity times valid_price. Cost uses the
            // day's cost_price, or 0 when that price is null. profit_per is only a placeholder
            // here.
            string sqlTex =
            @" 
                SELECT t_wm_sheet_master.branch_no,--仓库编码
                       t_bd_item_info.item_brand,--品牌编码
                       t_bd_item_brand.item_brandname,--品牌名称
                       '' as item_no,--款号
                       ''as item_subno, --自编码  
                       '' as item_name, --品名
                       '' as supcust_name, --主供应商 
                       '' as item_clsno, --类别编码
                       '' as item_clsname, ----类别名称
                       sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end)) 
                                                               as real_qty,-- 销售数量   
                       sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                       t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                       t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end ) as sub_amt,---销售金额
                       sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 
                                                               -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end) * isNull(t_da_jxc_daysum.cost_price,0)) as avg_cost_amt,---成本金额
                       (  sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                       t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                       t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end )
                                   -sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 
                                                               -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end) * isNull(t_da_jxc_daysum.cost_price,0))) as profit_amt,--毛利 
                       profit_per='0.00%',---毛利率
                       t_bd_branch_info.branch_name ---仓库名称
                       FROM  --t_wm_sheet_detail, 
                               (

							      select item_no =ISNULL(
													      (
													       SELECT top 1 a.comb_item_no
													       FROM t_bd_item_combsplit a, t_bd_item_info b 
													       WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
													      ),t_wm_sheet_detail.item_no),
							       real_qty/ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
												WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
												),1) as real_qty,
                                   send_qty/ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
												WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
												),1) as send_qty,
                                    sub_amt,valid_price*ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
												WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
												),1) as valid_price,sheet_no
							      from t_wm_sheet_detail
							 
                               ) as 
                               t_wm_sheet_detail,

                            t_wm_sheet_master,t_bd_item_info,t_da_jxc_daysum,t_bd_item_brand,
                                   			                            t_bd_branch_info
            {0}";
            // The joins between the comma-listed tables are written as WHERE conditions, so
            // dropping any of them would turn that join into a cross product.
            StringBuilder whereString = new StringBuilder();
            whereString.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            whereString.Append(" AND ( t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no)");
            // Daily cost rows are keyed by the first four characters of the sheet's branch, so
            // every sub-branch of a four-character branch shares that branch's cost.
            whereString.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            // Style 121 gives yyyy-mm-dd hh:mi:ss, and char(10) keeps only the date part so that
            // it can match the daily summary's oper_date.
            whereString.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date ");
            whereString.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            whereString.Append(" AND t_bd_item_brand.item_brand = t_bd_item_info.item_brand");
            // Only approved sheets count, and only wholesale sales (SO) and returns (RI), matching
            // the sign logic in the SELECT.
            whereString.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            whereString.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");
            whereString.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no ");

            // Each optional filter is added only when its key is present and not blank after
            // trimming. GetParams applies the same test, so a placeholder never appears without
            // its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, so this is a prefix match; for example, "0101" matches
                // "0101", "010101" and so on.
                whereString.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose four-character branch belongs to a branch class that starts
                // with the given area code.
                whereString.Append(" AND LEFT(t_wm_sheet_master.branch_no, 4) IN ( SELECT    branch_no FROM      t_bd_branch_info WHERE     branch_clsno LIKE @branch_area )");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND  t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereString.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }


            //系统管理员登录时不需要判断仓位权限
            //增加按登录帐号的操作仓库权限进行过滤
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            // Operator 1001 skips all branch-rights filtering and sees every branch.
            if (currentOperId != "1001")
            {
                // A login at a specific branch sees either the branches headed by its granted
                // branch (plus that branch itself when its trade_type is '1') or, when not a
                // header, only its granted branch. With no grant, 1=2 returns no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereString.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereString.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereString.Append(" AND 1=2");
                    }
                }
                //只有零售权限的区域经理登录
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereString.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        whereString.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");

                    }
                    else
                    {
                        whereString.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {

                        IOperGrantService operSrv = new OperGrantService();
                        bool existsSuperGrant = operSrv.SuperGrant_flag(currentOperId);

                        if (!existsSuperGrant)
                        {
                            whereString.Append(
                                " AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )"
                            );
                        }
                    }
                    else
                    {
                        whereString.Append(" AND 1=2");
                    }
                }
            }


            #region 品牌/类别权限
          
            // Brand or category rights apply only when price data authorization is switched on.
            // Then a missing grant blocks every row, and rightGrantClsExp is inserted into IN(...)
            // as raw SQL text.
            DataRightType clsRightType;
            string rightGrantClsExp = "";
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            bool grantClsExist = CheckDataGrant(currentOperId, out clsRightType, out rightGrantClsExp);

            if (usePriceDataAuthorization)
            {
                if (grantClsExist)
                {
                    if (clsRightType == DataRightType.Brand)
                    {
                        // A setting of "1" compares full brand codes. Any other value, including
                        // the default "0", matches the first two or the first one character of the
                        // brand. For example, a grant of 'AB' matches brand "AB123".
                        string minLength = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");// 品牌最小位数
                        if (minLength == "1")
                        {
                            whereString.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", rightGrantClsExp);
                        }
                        else//2位和1位品牌分类都需要计算
                        {
                            whereString.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", rightGrantClsExp);
                        }
                    }
                    else if (clsRightType == DataRightType.Cls)
                    {
                        // Category rights match the first two or the first one character of the
                        // item class code.
                        whereString.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", rightGrantClsExp);
                    }
                }
                else
                {
                    whereString.Append(" AND 1=2");
                }
            }

           
            #endregion

            // GROUP BY is appended to the same builder, so it lands after all the conditions at
            // the end of the {0} text. Its columns must cover every non-aggregated column in the
            // SELECT.
            string group = @"   GROUP BY t_wm_sheet_master.branch_no, 
			                            t_bd_item_info.item_brand,
			                            t_bd_item_brand.item_brandname,
			                            t_bd_branch_info.branch_name";
            whereString.Append(group);
            // The join conditions are always appended, so the builder is never empty. "1=1" lets
            // every fragment start with AND.
            string where = whereString.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereString.ToString()) : "";
            string sql = string.Format(sqlTex, where);
            return sql;
        }

        /// <summary>
        /// Totals columns over the report rows. The margin is profit divided by sales, or 0 when
        /// total sales are 0, and is turned into text that HandleExportSumDatas later reformats.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        /// <summary>
        /// Builds the SqlParameters for the filters GetSqlString added, using the same presence and
        /// blank checks, and trims text values.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramArr = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the lower bound becomes the earliest date set
                // below, so no start filtering takes place.
                DateTime? m_beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tempDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (m_beginDate != null) tempDate = (DateTime)m_beginDate;
                paramArr.Add(new SqlParameter("@beginDate", tempDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? m_endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime tempDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (m_endDate != null)
                {
                    DateTime endDT = (DateTime)m_endDate;
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the bound. An earlier end date is extended to 23:59:59 of that day,
                    // so the whole last day is included by the <= comparison.
                    if (DateTime.Compare(endDT, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        tempDate = (DateTime)time;
                    }
                    else
                    {
                        tempDate = ((DateTime)m_endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paramArr.Add(new SqlParameter("@endDate", tempDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each LIKE condition a prefix match on the entered code.
                paramArr.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramArr.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramArr.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramArr.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return paramArr;
        }

        /// <summary>
        /// After the base handling, each exported row's margin is set to profit over sales in
        /// "0.00%" form. For example, profit 25 on sales 100 gives "25.00%". Zero sales give
        /// "0.00%". A null sub_amt makes the division null, which also becomes "0.00%".
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleProfitBrandSummaryDTO> lst)
        {
            base.HandleExportDatas(lst);
            decimal? nVal = null;
            decimal val = 0;
            foreach (RptWholesaleProfitBrandSummaryDTO dto in lst)
            {
                nVal = (dto.sub_amt == 0 ? 0 : dto.profit_amt / dto.sub_amt);
                val = 0;
                if (nVal != null) val = (decimal)nVal; else val = 0;
                dto.profit_per = val.ToString("0.00%");

            }
        }

        /// <summary>
        /// Formats the totals row's margin the same way as the detail rows, replacing the text from
        /// the SQL sum.
        /// </summary>
        protected override void HandleExportSumDatas(RptWholesaleProfitBrandSummaryDTO sum)
        {
            decimal? nVal = null;
            nVal = (sum.sub_amt == 0 ? 0 : sum.profit_amt / sum.sub_amt);
            decimal val = 0;
            if (nVal != null) val = (decimal)nVal; else val = 0;
            sum.profit_per = val.ToString("0.00%");
        }
    }

    /// <summary>
    /// Row type for the report; its property names match the query's column aliases. The blank
    /// item, supplier and class columns have no property here.
    /// </summary>
    public class RptWholesaleProfitBrandSummaryDTO : BaseReportDTO
    {
        private string _branch_no;
        /// <summary>
        /// 仓库编码
        /// </summary>
		
		public string branch_no
		{
			get{ return _branch_no; }
			set{ _branch_no = value; }
		}        
        private string _branch_name;
        /// <summary>
        /// 仓库名称
        /// </summary>
		
		public string branch_name
		{
			get{ return _branch_name; }
			set{ _branch_name = value; }
		}        
        private string _item_brand;
        /// <summary>
        /// 品牌编码
        /// </summary>
		
		public string item_brand
		{
			get{ return _item_brand; }
			set{ _item_brand = value; }
		}        
        private string _item_brandname;
        /// <summary>
        /// 品牌名
        /// </summary>
		
		public string item_brandname
		{
			get{ return _item_brandname; }
			set{ _item_brandname = value; }
		}        
        private decimal? _real_qty;
        /// <summary>
        /// 销售数量
        /// </summary>
		
		public decimal? real_qty
		{
			get{ return _real_qty; }
			set{ _real_qty = value; }
		}        
        private decimal? _sub_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
		
		public decimal? sub_amt
		{
			get{ return _sub_amt; }
			set{ _sub_amt = value; }
		}        
        private decimal? _avg_cost_amt;
        /// <summary>
        /// 成本金额
        /// </summary>
		
		public decimal? avg_cost_amt
		{
			get{ return _avg_cost_amt; }
			set{ _avg_cost_amt = value; }
		}        
        private decimal? _profit_amt;
        /// <summary>
        /// 毛利
        /// </summary>
		
		public decimal? profit_amt
		{
			get{ return _profit_amt; }
			set{ _profit_amt = value; }
		}        
        private string _profit_per;
        /// <summary>
        /// 毛利率
        /// </summary>
		
		public string profit_per
		{
			get{ return _profit_per; }
			set{ _profit_per = value; }
		}        
    }

    /// <summary>
    /// Adjusts the report grid's columns for the operator.
    /// </summary>
    public class RptWholesaleProfitBrandSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            //根据权限过滤成本金额和毛利
            OperGrantService operGrantSrv = new OperGrantService();

            // Cost-amount column definition at order index 6, built here but added only when the
            // operator's rights allow it.
            var avgCostAmt = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptWholesaleProfitBrandSummary",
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

            // Gross-profit column definition at order index 7, paired with the cost column.
            var profitAmt = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptWholesaleProfitBrandSummary",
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

            // Either a Cost or a Profit price right adds both columns. With neither right, the
            // grid shows no cost or profit column.
            var rights = operGrantSrv.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.Cost))
            {
                cols.Add(avgCostAmt);
                cols.Add(profitAmt);
            }
            else if (rights.Contains(PriceGrantType.Profit))
            {
                cols.Add(avgCostAmt);
                cols.Add(profitAmt);
            }
        }
    }
}
