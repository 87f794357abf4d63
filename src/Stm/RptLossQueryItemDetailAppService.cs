/*
 * Builds the loss-rate detail report with one row per four-character store code and item, on the
 * same report base type as the class report. GetSqlString puts all optional filters, branch scope
 * and data rights into the single format item {0}. Each row's di_qty subquery ties daysum rows to
 * that row's store and item. GetParams supplies the @-parameters the filters name, and the export
 * handlers turn jo_qty and di_qty into the jo_rate percentage.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptLossQueryItemDetailAppService: BaseReportAppService<RptLossQueryItemDetailDTO>
    {
        /// <summary>
        /// Returns the query text with {0} filled. Missing or blank conditions add nothing, and the
        /// operator context decides the branch scope and any data-right narrowing.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // For store '0012' and item 'A', jo_qty sums real_qty from the approved JO sheet lines
            // of 'A' at that store within the dates, and di_qty sums pi_qty plus di_qty from the
            // daysum rows of 'A' at '0012' over the same dates.
            StringBuilder strSqlSummary = new StringBuilder();
            // Received quantity is matched on both item and store code, so it needs no separate
            // branch filter. Grouping is by store and item only, so each store and item yields
            // one row for the period.
            strSqlSummary.Append(@"select Left(m.branch_no,4) branch_no,
                                --branch_name = (select isnull(branch_name,'') from t_bd_branch_info where branch_no = left(m.branch_no,4)),
                                branch_name,
                                d.item_no,
                                b.item_name,
                                b.item_subno,
                                b.unit_no,
                                b.item_size,
                                sum(d.real_qty) as jo_qty,
                                di_qty = (select sum(ds.pi_qty + ds.di_qty) 
								from t_da_jxc_daysum ds WITH(NOLOCK) 
								where ds.item_no = d.item_no and left(m.branch_no,4) = ds.branch_no 
								and  ds.oper_date between @beginDate and @endDate
								),
                                jo_rate = '0.00%'    ---损耗率
                                from t_im_sheet_detail d
                                inner join t_im_sheet_master m on m.sheet_no = d.sheet_no
                                inner join t_bd_item_info b on d.item_no = b.item_no
                                inner join t_bd_branch_info h on  h.branch_no = left(m.branch_no,4)
                                where approve_flag = '1' 
                                and trans_no = 'JO' 
                                and m.work_date between @beginDate and @endDate 
                                {0}
                                group by Left(m.branch_no,4),branch_name,d.item_no,b.item_name,b.item_subno,b.unit_no,b.item_size
                                

                        ");

            // One filter builder is enough here, because the daysum subquery already follows each
            // row's store; the branch_no LIKE filter narrows di_qty only by removing rows.
            StringBuilder strWhere = new StringBuilder();
            // Each condition here is mirrored in GetParams; keep both in step, or the query refers
            // to a parameter that was not added.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.item_clsno like @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND m.reason_no like @reason_no ");
            }
            // Granted branch list, used only when the operator logged in by area.
            string sBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator id '1001' bypasses the whole branch scope below.
            if (currentOperId != "1001")
            {
                // For an area login, the store prefix must be in the granted list, and its branch
                // row, joined as h, must have header '0000' and a trade_type other than '1'.
                if (isAreaLogin)
                {
                    strWhere.Append(" AND left(m.branch_no,4) IN(" + sBranch + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    // Branch '0000' keeps the header and trade_type rule, but without a list.
                    if (currentBranchNo == "0000")
                    {
                        strWhere.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                    }
                    else
                    {
                        // Quotes are doubled because the number is pasted inside quoted literals;
                        // a null branch number becomes empty.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        // A header branch covers the branches it heads, plus itself if its own
                        // trade_type is '1'. Any other branch covers only its own four-character
                        // prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            strWhere.Append(" and left(m.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }

                }
            }

            DataRightType type;
            string sysValIds;
            bool isUsePriceDataAuthorization = UsePriceDataAuthorization();
            // type and sysValIds give the operator's granted brand or class codes; they are used
            // only when data rights are switched on.
            bool isAuthorizationUser = this.CheckDataGrant(currentOperId, out type, out sysValIds);
            // With data rights on, no grant means ' AND 1=2' and an empty report; grant types
            // other than brand and class leave the query unchanged.
            if (isUsePriceDataAuthorization)
            {
                if (isAuthorizationUser)
                {
                    if (type == DataRightType.T_BD_BRAND)
                    {
                        // Setting 'brand_one_level_6bit' (default '0') set to '1' means exact
                        // brand codes. Otherwise a grant matches on a brand's first two or first
                        // one characters, and class grants below follow the same two-or-one rule
                        // on item_clsno.
                        var reg = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (reg == "1")
                        {
                            strWhere.AppendFormat(" AND (b.item_brand IN({0})) ", sysValIds); //一级品牌6位
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", sysValIds);//二级品牌2位
                        }
                    }
                    else if (type == DataRightType.T_BD_ITEM_CLS)
                    {
                        //2015-07-23 以前商品分类权限是4位  现在改成2位 兼容以前分配的权限
                        strWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", sysValIds);
                    }
                }
                else
                {
                    //无权限条件

                    strWhere.Append(" AND 1=2");
                }
            }

            // This template has only {0}. The filter text is inserted verbatim, so any braces in
            // it are not read as format items.
            string strSql = string.Format(strSqlSummary.ToString(), strWhere);
            return strSql;
        }

        /// <summary>
        /// Same totals fragment as the class report. Its jo_rate is an unformatted ratio, and
        /// HandleExportSumDatas recomputes the shown value from the sums.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(jo_qty) AS jo_qty,SUM(di_qty) AS di_qty,convert(varchar,case when sum(di_qty) <> 0 then sum(jo_qty)/sum(di_qty) else 0 end ) as jo_rate ";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParms = new List<SqlParameter>();
            // Used when a date is missing, blank or null, leaving that end of the range
            // practically open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? dateTemp;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dateTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (dateTemp != null)
                {
                    beginDate = (DateTime)dateTemp;
                }
            }
            lstParms.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateTemp = conditions["endDate"].ToObject<DateTime?>();
                if (dateTemp != null)
                {
                    DateTime selectDate = (DateTime)dateTemp;
                    DateTime today = DateTime.Now;
                    // The caller's time caps an end date of today or later when it is given.
                    // Otherwise the chosen day runs to 23:59:59, so the whole day is included.
                    if (DateTime.Compare(selectDate, today.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dateTemp).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            lstParms.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes each filter a prefix match; item '10' matches every item
                // code starting with '10'.
                lstParms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@reason_no", conditions["reason_no"].ToObject<string>().Trim() + "%"));
            }
            return lstParms;
        }

        /// <summary>
        /// Base export handling runs first, and then every row's fixed '0.00%' jo_rate is replaced
        /// by the computed percentage.
        /// </summary>
        protected override void HandleExportDatas(List<RptLossQueryItemDetailDTO> lst)
        {
            base.HandleExportDatas(lst);
            foreach (var c in lst)
            {
                // Zero or null di_qty yields 0; a null jo_qty yields null, which becomes 0 below.
                // Example: jo_qty 3 and di_qty 60 give 0.05.
                var rate = ((c.di_qty == 0) || (c.di_qty == null)) ? 0 : ((c.jo_qty == null || c.di_qty == null) ? null : (c.jo_qty / c.di_qty));
                var temp = 0.00M;
                if (rate != null)
                {
                    temp = (decimal)rate;
                }
                else
                {
                    temp = 0.00M;
                }

                // Percent formatting scales by 100 and keeps two decimals, so 0.05 is shown as
                // '5.00%'.
                c.jo_rate = temp.ToString("0.00%");
            }
        }

        /// <summary>
        /// Totals use the summed quantities, so the total rate is overall loss over the overall
        /// daysum quantity; 10 over 400 gives '2.50%'.
        /// </summary>
        protected override void HandleExportSumDatas(RptLossQueryItemDetailDTO sum)
        {

            var rate = ((sum.di_qty == 0) || (sum.di_qty == null)) ? 0 : ((sum.jo_qty == null || sum.di_qty == null) ? null : (sum.jo_qty / sum.di_qty));
            var temp = 0.00M;
            if (rate != null)
            {
                temp = (decimal)rate;
            }
            else
            {
                temp = 0.00M;
            }

            sum.jo_rate = temp.ToString("0.00%");
        }
    }
}
