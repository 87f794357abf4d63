/*
 * Builds a per-branch loss-rate report. GetSqlString assembles T-SQL that takes approved sheets
 * with trans_no 'JO' inside the date window and sums real_qty per four-character branch prefix and
 * item. For each such item it also sums pi_qty + di_qty from t_da_jxc_daysum over the whole
 * window, then adds both totals up per branch. Optional filters and operator or data-permission
 * limits are spliced into one {0} marker, and GetParams declares the matching @-parameters, so
 * each clause added there needs its parameter added under the same test. HandleExportDatas and
 * HandleExportSumDatas replace the '0.00%' placeholder in jo_rate with jo_qty / di_qty shown as a
 * percentage.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 在报损单包含的商品汇总数据时，如果从柜台的库存汇总数据中查询商品的进销存数据，速度会很慢，因此需要查询单据信息。查询SQL如下：
    /// SELECT Left ( m.branch_no , 4 ) AS branch_no,branch_name ,SUM ( d.real_qty ) AS jo_qty,SUM ( ISNULL ( ds.pi_qty , 0 ) ) + SUM ( ISNULL ( ds.di_qty , 0 ) ) AS di_qty, '0.00%' AS jo_rate
    /// FROM t_im_sheet_detail AS d
    /// INNER JOIN t_im_sheet_master AS m ON m.sheet_no = d.sheet_no
    /// INNER JOIN t_bd_item_info AS b ON d.item_no = b.item_no
    /// LEFT JOIN t_da_jxc_daysum AS ds ON ds.item_no = d.item_no
    /// AND ds.branch_no = Left ( m.branch_no , 4 )
    /// AND ds.oper_date = CONVERT ( VARCHAR ( 10 ) , m.work_date , 120 ) WHERE approve_flag = '1' AND trans_no = 'JO' AND m.work_date >= @beginDate AND m.work_date <= @endDate
    /// GROUP BY Left ( m.branch_no , 4 ) ,branch_name ORDER BY Left ( m.branch_no , 4 )
    /// 
    /// 在商品有报损时，如果查询时间范围内报损日期不包含库存汇总日期，那么查询进销存数据没有问题。
    /// 如果查询时间范围内报损日期包含库存汇总日期，比如在商品有报损的前一天已经有库存归总，那么进销存数据中出库数量的统计会不准确，
    /// 因为没有把所有时间范围内报损的数量统计进去，统计的时间受到所查报表的时间范围的影响。
    /// 所以耗损率中的进销存数据的统计方式有必要改变，即便是所查时间范围包含了库存归总的日期范围，那么库存归总的日期范围内的报损出库数据也是需要统计的。
    /// 耗损率是按柜台统计的，所以采取先按商品统计进销存，再按柜台统计进销存的做法，修改后的SQL如下：
    /// SELECT branch_no,branch_name,SUM(jo_qty) jo_qty,SUM(di_qty) di_qty, jo_rate = '0.00%'  
    /// FROM
    /// (
    /// SELECT Left(m.branch_no,4) branch_no, branch_name,sum(d.real_qty) AS jo_qty, 
    /// di_qty = (select sum(ds.pi_qty + ds.di_qty) FROM t_da_jxc_daysum ds WITH(NOLOCK) WHERE ds.item_no = d.item_no and ds.branch_no = left(m.branch_no,4) 
    /// AND  ds.oper_date between @beginDate and @endDate)
    /// FROM t_im_sheet_detail d 
    /// INNER JOIN t_im_sheet_master m ON m.sheet_no = d.sheet_no 
    /// INNER JOIN t_bd_item_info b ON d.item_no = b.item_no 
    /// INNER JOIN t_bd_branch_info h ON h.branch_no = left(m.branch_no,4) 
    /// WHERE approve_flag = '1'  AND trans_no = 'JO'  AND m.work_date between @beginDate AND @endDate  
    /// GROUP BY Left(m.branch_no,4),branch_name,d.item_no)tt  
    /// GROUP BY branch_no,branch_name  
    /// </summary>
    public class RptLossQueryBranchSumAppService : BaseReportAppService<RptLossQueryBranchSumDTO>
    {
        /// <summary>
        /// Returns query text only. User filter values are referenced as @-parameters that
        /// GetParams must supply, while currentBranchNo, grantBranch and dataContent are pasted
        /// into the text directly.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        { 

            var sbSql = new StringBuilder();
            // The inner query groups by branch prefix, branch_name and item so the correlated
            // di_qty subquery can use d.item_no and cover every day from @beginDate to @endDate,
            // not only days with sheets. The outer query then totals items per branch. Example:
            // item A (jo 2, di 50) and item B (jo 1, di 30) in one branch give jo_qty 3 and di_qty
            // 80. String.Format fills {0}, so the text must hold no other braces.
            sbSql.Append(@"select branch_no,branch_name,SUM(jo_qty) jo_qty,SUM(di_qty) di_qty,
                        jo_rate = '0.00%'    ---损耗率
                        from
                        (
                        select  Left(m.branch_no,4) branch_no,
                                                        branch_name,
                                                        --branch_name = (select isnull(branch_name,'') from t_bd_branch_info where branch_no = left(m.branch_no,4)),
                                                        sum(d.real_qty) as jo_qty,
                                                        --sum(isnull(ds.pi_qty,0)) + sum(isnull(ds.di_qty,0)) as di_qty,
                                                        di_qty = (select sum(ds.pi_qty + ds.di_qty) 
                                                        from t_da_jxc_daysum ds WITH(NOLOCK) 
                                                        where ds.item_no = d.item_no and ds.branch_no = left(m.branch_no,4) 
                                                        and  ds.oper_date between @beginDate and @endDate
                                                        )--,
                                                        --jo_rate = '0.00%'    ---损耗率
                                                        from t_im_sheet_detail d
                                                        inner join t_im_sheet_master m on m.sheet_no = d.sheet_no
                                                        inner join t_bd_item_info b on d.item_no = b.item_no
                                                        inner join t_bd_branch_info h on  h.branch_no = left(m.branch_no,4)
                                                        --left join t_da_jxc_daysum ds on ds.item_no = d.item_no and ds.branch_no = left(m.branch_no,4) 
                                                        where approve_flag = '1' 
                                                        --and  ds.oper_date = convert(varchar(10),m.work_date,120)
                                                        and trans_no = 'JO' 
                                                        and m.work_date between @beginDate and @endDate 
                                                        {0}
                                                        group by Left(m.branch_no,4),branch_name,d.item_no
                        )tt

                        group by branch_no,branch_name
                        ");

            // Holds the extra WHERE conditions placed after the work_date test. Each one starts
            // with AND, so any subset can be joined in any order.
            var sbJoin = new StringBuilder();
            // A filter applies only when its key exists and its trimmed text is non-empty.
            // GetParams repeats this exact test, so @branch_no is declared exactly when it is
            // referenced.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // With the % that GetParams appends, this becomes a prefix match on the full
                // branch_no: "01" matches every branch number starting with 01.
                sbJoin.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbJoin.Append(" AND d.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // b is t_bd_item_info, so the class and brand filters test the item master, not
                // the sheet detail.
                sbJoin.Append(" AND b.item_clsno like @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbJoin.Append(" AND b.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("reason_no") && !String.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                // reason_no is read from the sheet master m, so this filter keeps or drops whole
                // sheets.
                sbJoin.Append(" AND m.reason_no like @reason_no ");
            }

            // grantBranch is pasted unquoted inside IN(...), so it has to arrive as a ready SQL
            // value list.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling single quotes keeps currentBranchNo inside the quoted literals built below.
            // A null branch becomes an empty string.
            var safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                   
            // Operator "1001" gets no branch restriction. Every other operator falls into exactly
            // one of the three cases below.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area login: the branch prefix must be in the granted list, and the branch
                    // row must have branch_header '0000' and a trade_type other than '1'.
                    sbJoin.Append(@" AND left(m.branch_no,4) IN(" + grantBranch + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // For currentBranchNo "0000", every branch whose header is '0000' and
                        // whose trade_type is not '1' is included.
                        sbJoin.Append(@"  and h.branch_header='0000' and h.trade_type!='1'  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo) == true)
                        {
                            // Includes branches whose branch_header is the current branch, plus
                            // the current branch itself when its own trade_type is '1'.
                            sbJoin.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // Any other branch sees only sheets whose four-character prefix equals
                            // its own number.
                            sbJoin.Append(" and left(m.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }

                }

            }


            DataRightType dataLeaveType;
            string dataContent;

            // The data-permission limits below apply only when UsePriceDataAuthorization returns
            // true. CheckDataGrant is called either way and fills dataLeaveType and dataContent.
            var volid = UsePriceDataAuthorization();
            var isSuccess = CheckDataGrant(currentOperId, out dataLeaveType, out dataContent);

            if (volid)
            {
                if (isSuccess)
                {
                    // Brand grant: when brand_one_level_6bit is "1", the full item_brand must
                    // appear in dataContent. Otherwise a match on its first two characters or its
                    // first character is enough. A Cls grant uses the same one-or-two-character
                    // test on item_clsno. dataContent goes into IN(...) as is.
                    if (dataLeaveType == DataRightType.Brand)
                    {
                        var value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (value == "1")
                        {
                            sbJoin.AppendFormat(@" AND (b.item_brand IN({0})) ", dataContent);
                        }
                        else
                        {
                            sbJoin.AppendFormat(@" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataContent);
                        }
                    }
                    else if (dataLeaveType == DataRightType.Cls)
                    {
                        // 这里用left       
                        sbJoin.AppendFormat(@" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataContent);
                    }
                }
                else
                {
                    // A failed grant check adds AND 1=2, which matches no row, so the report comes
                    // back empty instead of unfiltered.
                    sbJoin.Append(" AND 1=2");
                }
            }
            // sbJoin lands inside the inner WHERE, before its GROUP BY, so every filter narrows
            // sheet rows before the quantities are aggregated.
            var sql = String.Format(sbSql.ToString(), sbJoin);
            return sql;
        }

        /// <summary>
        /// Totals-row expression over the outer columns. jo_rate is the plain ratio
        /// sum(jo_qty)/sum(di_qty) turned into text, or 0 when sum(di_qty) is 0.
        /// HandleExportSumDatas sets a percentage string from the DTO sums instead.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(jo_qty) AS jo_qty,SUM(di_qty) AS di_qty,convert(varchar,case when sum(di_qty) <> 0 then sum(jo_qty)/sum(di_qty) else 0 end ) as jo_rate ";
        }

        /// <summary>
        /// branch_no is one of the five columns exposed by the outer select of GetSqlString.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();
            // Wide fallback bounds keep both BETWEEN tests valid when the caller gives no begin or
            // end date.
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that deserializes to null leaves the fallback bound in place.
                var dateTime = conditions["beginDate"].ToObject<DateTime?>();
                if (dateTime.HasValue)
                    beginDate = dateTime.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dateTime = conditions["endDate"].ToObject<DateTime?>();
                if (dateTime.HasValue)
                {
                    var createDate = dateTime.Value;
                    var today = DateTime.Now;
                    // 如果当前时间在查询日期之内，那么将估算时间转换为当前时间，否则比对出库存数量不一致
                    if (DateTime.Compare(createDate, today.Date) >= 0 && time != null)
                    {
                        // Chosen only when the end date is today's date or later and a time was
                        // passed in, so the window stops at that moment instead of at the end of
                        // the day.
                        endDate = time.Value;
                    }
                    else
                    {
                        // Moves a midnight end date D to D 23:59:59, so BETWEEN also keeps sheets
                        // worked later on D, for example at 18:00.
                        endDate = dateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the trimmed value into the LIKE prefix pattern used by the
                // clause that GetSqlString added.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("reason_no") && !String.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@reason_no", conditions["reason_no"].ToObject<string>().Trim() + "%"));
            }

            return parms;
        }

        /// <summary>
        /// Runs the base handling first, then sets each row's rate. A null or zero di_qty gives 0;
        /// otherwise the rate is jo_qty / di_qty, and a null jo_qty makes that null, which also
        /// becomes 0. The "0.00%" format multiplies by 100, so jo_qty 3 and di_qty 120 give 0.025
        /// and "2.50%".
        /// </summary>
        protected override void HandleExportDatas(List<RptLossQueryBranchSumDTO> lst)
        {
            base.HandleExportDatas(lst);
            foreach (var item in lst)
            {
                decimal? rate = (item.di_qty == 0 || item.di_qty == null) ? 0 : (item.jo_qty / item.di_qty);
                decimal real = 0;
                if (rate != null)
                    real = (decimal)rate;
                else
                    real = 0;
                item.jo_rate = real.ToString("0.00%");
            }
        }

        /// <summary>
        /// Applies the same rule to the totals row and replaces the plain text ratio from
        /// GetSumSqlString with a percentage, such as "2.50%" for sums of 3 and 120.
        /// </summary>
        protected override void HandleExportSumDatas(RptLossQueryBranchSumDTO sum)
        {
            decimal? rate = (sum.di_qty == 0 || sum.di_qty == null) ? 0 : (sum.jo_qty / sum.di_qty);
            decimal real = 0;
            if (rate != null)
                real = (decimal)rate;
            else
                real = 0;
            sum.jo_rate = real.ToString("0.00%");
        }
    }

}
