/*
 * Builds a per-brand loss-rate report. GetSqlString sums real_qty from approved sheets with
 * trans_no 'JO' per brand and item inside the date window. For each item it adds pi_qty + di_qty
 * from t_da_jxc_daysum over the whole window, then totals both per brand. Sheet filters and
 * permission limits go into {0}. {1} narrows only the daily-summary subquery and is filled only by
 * a branch_no filter. GetParams declares the @-parameters used by both, and the export handlers
 * turn the '0.00%' placeholder into jo_qty / di_qty as a percentage.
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
    /// 查询报损单含有商品的查询SQL如下：
    /// SELECT b.item_brand, item_brandname = (SELECT ISNULL ( item_brandname , '' ) FROM t_bd_item_brand WHERE item_brand = b.item_brand), a.* 
    /// FROM 
    /// (SELECT d.item_no,SUM ( d.real_qty ) AS jo_qty,SUM ( ISNULL ( ds.pi_qty , 0 ) ) + SUM ( ISNULL ( ds.di_qty , 0 ) ) AS di_qty, '0.00%' AS jo_rate
    /// FROM t_im_sheet_detail AS d 
    /// INNER JOIN t_im_sheet_master AS m ON m.sheet_no = d.sheet_no 
    /// INNER JOIN t_bd_branch_info AS h ON h.branch_no = Left ( m.branch_no , 4 ) 
    /// LEFT JOIN t_da_jxc_daysum AS ds ON ds.item_no = d.item_no 
    /// and ds.branch_no = Left ( m.branch_no , 4 ) and ds.oper_date = CONVERT ( varchar(10) , m.work_date , 120 ) 
    /// WHERE approve_flag = '1' AND trans_no = 'JO' AND m.work_date>= @beginDate AND m.work_date <= @endDate GROUP BY d.item_no
    /// ) a 
    /// INNER JOIN t_bd_item_info AS b ON a.item_no = b.item_no
    ///
    /// 在商品有报损时，如果查询时间范围内报损日期不包含库存汇总日期，那么查询进销存数据没有问题。
    /// 如果查询时间范围内报损日期包含库存汇总日期，比如在商品有报损的前一天已经有库存归总，那么进销存数据中出库数量的统计会不准确，
    /// 因为没有把所有时间范围内报损的数量统计进去，统计的时间受到所查报表的时间范围的影响。
    /// 所以耗损率中的进销存数据的统计方式有必要改变，即便是所查时间范围包含了库存归总的日期范围，那么库存归总的日期范围内的报损出库数据也是需要统计的。
    /// 耗损率是按商品统计的，并且是直接关联的报损单的详细信息，所以需要能过商品统计进销存，所以采取再子查询内部子查询的方式进行统计子查询内部子查询获得
    /// 进销存的数据。修改后的SQL如下：
    /// select item_brand,item_brandname,sum(jo_qty) as jo_qty,SUM(di_qty) as di_qty,jo_rate = '0.00%'   ---损耗率
    /// from
    /// (
    /// select b.item_brand,item_brandname = (select isnull(item_brandname,'') from t_bd_item_brand where item_brand = b.item_brand),
    /// 								sum(d.real_qty) as jo_qty,
    /// 								di_qty = (select sum(ds.pi_qty + ds.di_qty) 
    /// 								from t_da_jxc_daysum ds WITH(NOLOCK) 
    /// 								where ds.item_no = d.item_no
    /// 								and  ds.oper_date between @beginDate and @endDate
    /// 								)
    /// 								from t_im_sheet_detail d
    /// 								inner join t_im_sheet_master m on m.sheet_no = d.sheet_no
    /// 								inner join t_bd_item_info b on d.item_no = b.item_no
    /// 								inner join t_bd_branch_info h on  h.branch_no = left(m.branch_no,4)
    /// 								where approve_flag = '1' 
    /// 								and trans_no = 'JO' 
    /// 								and m.work_date between @beginDate and @endDate 
    /// 								group by b.item_brand,d.item_no
    /// 								)tt
    /// 								group by item_brand,item_brandname
    /// </summary>
    public class RptLossQueryItemBrandAppService : BaseReportAppService<RptLossQueryItemBrandDTO>
    {
        /// <summary>
        /// Produces query text only. Every user filter is referenced as an @-parameter supplied by
        /// GetParams, while currentBranchNo, grantBranch and dataContent are written into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sbSql = new StringBuilder();
            // The inner query groups by brand and item so the correlated di_qty subquery can use
            // d.item_no. That subquery sums the item's daily rows across every branch in the
            // window unless {1} adds a branch condition. item_brandname comes from a scalar
            // subquery, so a brand missing from t_bd_item_brand yields a NULL name. Example: items
            // X (jo 4, di 100) and Y (jo 1, di 25) of one brand give jo_qty 5 and di_qty 125. The
            // text must keep no braces besides {0} and {1}.
            sbSql.Append(@"select item_brand,item_brandname,sum(jo_qty) as jo_qty,SUM(di_qty) as di_qty,
                        jo_rate = '0.00%'   ---损耗率
                        from
                        (
                            select b.item_brand,
                            item_brandname = (select isnull(item_brandname,'') from t_bd_item_brand where item_brand = b.item_brand),
                            sum(d.real_qty) as jo_qty,
							di_qty = (select sum(ds.pi_qty + ds.di_qty) 
								from t_da_jxc_daysum ds WITH(NOLOCK) 
								where ds.item_no = d.item_no
								and  ds.oper_date between @beginDate and @endDate
                                {1}
								)
                            from t_im_sheet_detail d
                            inner join t_im_sheet_master m on m.sheet_no = d.sheet_no
                            inner join t_bd_item_info b on d.item_no = b.item_no
                            inner join t_bd_branch_info h on  h.branch_no = left(m.branch_no,4)
                            where approve_flag = '1' 
                            and trans_no = 'JO' 
                            and m.work_date between @beginDate and @endDate 
                            {0}
                            group by b.item_brand,d.item_no
                            )tt
                            group by item_brand,item_brandname
                        "
            );

            // Conditions for the inner WHERE of sheet rows. Each starts with AND, so any subset
            // can be concatenated.
            var sbJoin = new StringBuilder();
            // 子查询内部子查询
            var sbSubJoin = new StringBuilder();
            // Same key-and-non-empty test as in GetParams, which guarantees every @-name used
            // below is declared.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters sheets by a prefix of the full branch_no.
                sbJoin.Append(" AND m.branch_no like @branch_no");
                // The same prefix also restricts the daily-summary rows, so incoming quantities
                // come from the branches whose losses are counted.
                sbSubJoin.Append(" AND ds.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbJoin.Append(" AND d.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // b is t_bd_item_info, so class and brand filters test the item master.
                sbJoin.Append(" AND b.item_clsno like @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbJoin.Append(" AND b.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("reason_no") && !String.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                // reason_no sits on the sheet master, so this keeps or drops whole sheets.
                sbJoin.Append(" AND m.reason_no like @reason_no ");
            }
            // grantBranch is inserted unquoted inside IN(...), so it must already be a SQL value
            // list.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling single quotes keeps the branch number inside the literals built below. A
            // null branch becomes empty text.
            var safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");

            // Operator "1001" skips branch restriction. These restrictions go only into {0}, so
            // the di_qty subquery is narrowed only by the branch_no filter.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area login limits sheets to granted branch prefixes whose branch row has
                    // header '0000' and trade_type not '1'.
                    sbJoin.Append(@" AND left(m.branch_no,4) IN(" + grantBranch + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // Branch "0000" sees every branch headed by '0000' whose trade_type is not
                        // '1'.
                        sbJoin.Append(@"  and h.branch_header='0000' and h.trade_type!='1'  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo) == true)
                        {
                            // Includes branches headed by the current branch, and the current
                            // branch itself when its trade_type is '1'.
                            sbJoin.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // Any other branch sees only its own four-character prefix.
                            sbJoin.Append(" and left(m.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }

                }

            }
            DataRightType dataLeaveType;
            string dataContent;

            // Data-permission limits apply only when UsePriceDataAuthorization is true.
            // CheckDataGrant runs regardless and fills the out values.
            var volid = UsePriceDataAuthorization();
            var isSuccess = CheckDataGrant(currentOperId, out dataLeaveType, out dataContent);

            if (volid)
            {
                if (isSuccess)
                {
                    // Brand grant: with brand_one_level_6bit "1" the whole item_brand must be
                    // listed. Otherwise a first-two or first-one character match is enough. A Cls
                    // grant applies that prefix test to item_clsno, and dataContent is pasted into
                    // IN(...) unchanged.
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
                    // AND 1=2 matches nothing, so a failed grant check yields an empty report.
                    sbJoin.Append(" AND 1=2");
                }
            }


            // {0} takes sbJoin before the inner GROUP BY and {1} takes sbSubJoin inside the di_qty
            // subquery. An empty builder formats as empty text.
            var sql = String.Format(sbSql.ToString(), sbJoin, sbSubJoin);
            return sql;
        }

        /// <summary>
        /// Totals-row expression: jo_rate is the plain ratio sum(jo_qty)/sum(di_qty) as text, 0
        /// when sum(di_qty) is 0. HandleExportSumDatas sets a percentage from the DTO sums.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(jo_qty) AS jo_qty,SUM(di_qty) AS di_qty,convert(varchar,case when sum(di_qty) <> 0 then sum(jo_qty)/sum(di_qty) else 0 end ) as jo_rate ";
        }

        /// <summary>
        /// item_brand is one of the outer select's columns in GetSqlString.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();
            // Wide fallback bounds used when no begin or end date is supplied.
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that deserializes to null keeps the fallback.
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
                        // Used only for an end date of today or later with a non-null time, so the
                        // window ends at that moment.
                        endDate = time.Value;
                    }
                    else
                    {
                        // A midnight end date D becomes D 23:59:59, so sheets and daily rows from
                        // all of D fall within BETWEEN.
                        endDate = dateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % makes the LIKE clauses prefix matches, e.g. "01" becomes "01%".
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
        /// After the base handling, each row's rate is 0 when di_qty is null or zero, otherwise
        /// jo_qty / di_qty. A null jo_qty gives a null rate, which also becomes 0. "0.00%" scales
        /// by 100, so 5 over 125 gives 0.04 and "4.00%".
        /// </summary>
        protected override void HandleExportDatas(List<RptLossQueryItemBrandDTO> lst)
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
        /// The totals row gets the same rule, replacing the text ratio from GetSumSqlString with a
        /// formatted percentage.
        /// </summary>
        protected override void HandleExportSumDatas(RptLossQueryItemBrandDTO sum)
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
