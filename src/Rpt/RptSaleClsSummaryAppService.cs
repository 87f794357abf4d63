/*
 * Builds the SQL and parameters for a sales summary grouped by item class, as overrides that a
 * base report service runs. GetSqlString joins daily sales sums to item and class rows. It adds
 * optional filters from the conditions dictionary, branch and data-grant restrictions, and
 * grouping per class code. GetParams supplies values for the same optional filters, so each filter
 * clause and its parameter are added under the same test. GetSumSqlString gives the totals
 * expression over the grouped rows, and GetDefaultSort gives their order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleClsSummaryAppService : BaseReportAppService<RptSaleClsSummaryDTO>
    {
        /// <summary>
        /// Returns the finished query text, with the WHERE and GROUP BY block placed into the
        /// template's {0} placeholder. The text holds @-named placeholders that GetParams must
        /// fill. The granted branch values and the authorised class or brand list are written into
        /// the text directly.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sqlSb = new StringBuilder();

            // The three class columns are cut from the full class code. For "010203" they give
            // "01", "0102" and "010203". For the two-character code "01", the four- and
            // six-character cuts come back shorter, so the father and class columns become ''.
            // avg_rate is profit over sale amount, or 0 when that amount is 0; profit 30 on amount
            // 120 gives 0.25.
            sqlSb.Append(@" SELECT 
                                    substring(c.item_clsno, 1, 2) as item_clsno_grandfather,
                                    (case len(substring(c.item_clsno, 1, 4)) when 4 then substring(c.item_clsno, 1, 4) else '' end) as item_clsno_father,
                                    (case len(substring(c.item_clsno, 1, 6)) when 6 then substring(c.item_clsno, 1, 6) else '' end) as item_clsno,
                                    b.item_clsname,   
                                    sum(a.so_qty+pos_qty+pos_send_qty-pos_ret_qty) as sale_qty,   
                                    sum(isnull(a.so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0)) as sale_amt,   
                                    sum(a.avg_cost_amt) as avg_cost_amt,   
                                    sum(a.avg_profit_amt) as avg_profit_amt,
                                    (case sum(isnull(a.so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0)) when 0 then 0 else (sum(a.avg_profit_amt)/sum(isnull(a.so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0))) end) as avg_rate  
                                    FROM    
                                    t_bd_item_cls b right join t_bd_item_info c on b.item_clsno = c.item_clsno  inner join
	                                t_da_jxc_daysum a on a.item_no=c.item_no
                        {0} ");

            var whereSb = new StringBuilder();
            // Keeps only day-summary rows with some sales movement. Every fragment starts with AND
            // because the block is later prefixed with "Where 1=1".
            whereSb.Append(" AND (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)");
            // Each optional filter is added only when its key is present and non-blank after
            // trimming. GetParams uses the same test, so if one test is changed without the other,
            // a placeholder goes unfilled or a parameter goes unused.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND a.oper_date>=@beginDate");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND a.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND b.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND c.main_supcust like @sup_no");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSb.Append(" AND isnull(c.item_brand,'''') like @item_brand");
            }
            //权限
            var grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction. For other operators, a branch other than
            // "0000" keeps rows whose first four branch_no characters equal the grant, and "0000"
            // with area login keeps rows in the granted list. An empty grant adds "1=2", which
            // matches no rows. A "0000" login without area login gets no branch filter.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(grantBranchNos))
                    {
                        // grantBranchNos goes into the SQL text as returned, so it must already be
                        // valid SQL: one value here, and a list in the IN form below.
                        whereSb.AppendFormat(" AND left(A.branch_no,4)={0}", grantBranchNos);
                    }
                    else//当前操作员无任何分店权限
                        whereSb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!String.IsNullOrEmpty(grantBranchNos))
                    {
                        whereSb.AppendFormat(" AND left(A.branch_no,4) IN({0})", grantBranchNos);
                    }
                    else//销售区域下无任何分店
                        whereSb.Append(" AND 1=2");
                }
            }

            DataRightType dataRightType;
            string allAuthedItemClsOrBrand;
            var isPriceDataAuthorization = UsePriceDataAuthorization();

            // CheckDataGrant runs even when price data authorisation is off, but its result and
            // out values are used only inside the block below.
            var zhCode = CheckDataGrant(currentOperId, out dataRightType, out allAuthedItemClsOrBrand);
            // With the setting on, Brand rights filter item_brand and Cls rights filter the class
            // code, each against allAuthedItemClsOrBrand inserted as an IN list. Any other right
            // type adds nothing. Having no granted data adds "1=2", so the report is empty.
            if (isPriceDataAuthorization)
            {
                if (zhCode)//存在授权数据
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        var val = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When brand_one_level_6bit is "1", the full brand code must be in the
                        // list. Otherwise a brand passes if its first two or first one characters
                        // are listed, so a list holding '0' lets brand "0123" through.
                        if (val == "1")
                        {
                            //品牌最高至6位
                            whereSb.AppendFormat(" AND (C.item_brand IN({0})) ", allAuthedItemClsOrBrand);
                        }
                        else
                        {
                            //品牌最高至2或1位
                            whereSb.AppendFormat(" AND (left(C.item_brand,2) IN({0}) OR  left(C.item_brand,1) IN({0})) ", allAuthedItemClsOrBrand);
                        }
                    }
                    else if (dataRightType == DataRightType.Cls)
                    {
                        //分类最高至2或1位
                        whereSb.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", allAuthedItemClsOrBrand);
                    }
                }
                else
                {
                    //屏蔽分类、品牌的授权为零,则查询条件不给到货号信息,则全部不显示
                    whereSb.Append(" AND 1=2");
                }
            }

            // GROUP BY is appended to the same builder, so it lands after all WHERE conditions.
            // Each output row is one full class code and name.
            whereSb.Append("  GROUP BY c.item_clsno,b.item_clsname   ");
            var where = whereSb.Length > 0 ? string.Format("Where 1=1 {0}", whereSb.ToString()) : "";
            var sql = string.Format(sqlSb.ToString(), where);
            return sql;
        }


        /// <summary>
        /// The rate is recomputed from the summed totals rather than summed per row. Rows with
        /// profit 10 on 100 and profit 30 on 100 give 40/200 = 0.2, not 0.1 + 0.3.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,case when SUM(sale_amt) = 0 then 0 else SUM(avg_profit_amt)/SUM(sale_amt) end as avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var res = new List<SqlParameter>();

            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin.HasValue)
                    beginDate = begin.Value;
            }
            res.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                if (end.HasValue)
                {
                    // An end date of today or later, when time is given, becomes time itself, so
                    // the report stops at that moment. Otherwise the end moves to 23:59:59 of that
                    // day so the whole day is counted.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = end.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            res.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus "%" makes the LIKE a prefix match, so branch "01" matches
                // "01", "0101", "0102" and so on.
                res.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return res;
        }
    }
}
