/*
 * Builds the SQL and parameters for a per-item sales report, with one row per item giving sales,
 * gross profit, profit ratio and a sumamt total. GetSqlString fills the query's `{0}` slot with
 * branch-permission and brand or item-class data-right clauses. GetParams binds @beginDate,
 * @endDate, @branch_no and @branch_clsno, using DBNull when a condition is missing. Both the item
 * rows and sumamt leave out the items listed in t_bd_parampro_detail under the
 * t_bd_paramset_master entry with setting_no '0001'.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class ChartItemStartSellAppService : BasePhoneReportAppService<ChartItemStartSellDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sb = new StringBuilder();

            OperGrantService _operGrantSrv = new OperGrantService();

            // Item sales are so_amt + pos_amt - pos_ret_amt with nulls as 0, and profit is
            // avg_profit_amt + kb_amt2. profit_rate is 0 for a zero sales sum; otherwise, e.g.,
            // profit 15 on sales 60 gives 0.25. GROUP BY also lists B.unit_no and B.item_size,
            // which are not selected. sumamt is not narrowed by the `{0}` clauses.
            sql = @"
SELECT A.item_no,B.item_name,
isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as sale_amt,
isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as profit_amt,
CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS profit_rate,
--总营业额
(SELECT sum(isnull(so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) FROM t_da_jxc_daysum sd with(nolock) INNER JOIN t_bd_branch_info br with(nolock)
on sd.branch_no=br.branch_no WHERE  sd.oper_date 
between @beginDate and @endDate AND (@branch_no is null or sd.branch_no like @branch_no)
and not (sd.pos_qty = 0 and sd.pos_amt = 0 and sd.pos_ret_qty = 0 and sd.pos_send_qty = 0 and sd.so_qty = 0 and sd.so_amt = 0 )
AND  (@branch_clsno is null or left(br.branch_clsno,len(@branch_clsno))=@branch_clsno) 
AND sd.item_no  not in (SELECT dt.item_no FROM t_bd_paramset_master Mast inner join t_bd_parampro_detail dt
on Mast.pro_id=dt.pro_id and Mast.setting_no='0001') )AS sumamt
FROM t_da_jxc_daysum A with(nolock)   
inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no  
inner join t_bd_branch_info C with(nolock) on A.branch_no = C.branch_no  
WHERE 1=1 AND (@branch_no is null or C.branch_no like @branch_no) AND A.oper_date between @beginDate and @endDate
and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 
or isnull(A.pos_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
AND  (@branch_clsno is null or left(C.branch_clsno,len(@branch_clsno))=@branch_clsno)
AND A.item_no not in (SELECT dt.item_no FROM t_bd_paramset_master Mast inner join t_bd_parampro_detail dt
on Mast.pro_id=dt.pro_id and Mast.setting_no='0001')  {0} 
GROUP BY A.item_no,B.item_name,B.unit_no,B.item_size
                ";
            // For store login this value is spliced in as one branch number, and for area login as
            // the contents of an IN list.
            string branch_ids = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);   //获取授权区域
            // Operator "1001" skips every branch clause below, leaving only the data-right
            // filtering.
            if (currentOperId != "1001")
            {
                //当前登录操作员是否直营门店
                if (currentBranchNo != "0000")  //门店登录
                {
                    // No granted branches means 1=2 is appended and the report is empty.
                    if (!string.IsNullOrEmpty(branch_ids))
                    {
                        // Branch headers see every branch they head, plus the trade_type '1'
                        // branch numbered branch_ids. Other store logins see only rows whose first
                        // four branch characters equal branch_ids.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + branch_ids + " or (trade_type = '1' and branch_no =" + branch_ids + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(a.branch_no,4)=" + branch_ids);
                        };
                    }
                    else
                        sb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin) //大区登录
                {
                    if (!string.IsNullOrEmpty(branch_ids))
                    {
                        // Area login keeps only granted four-character prefixes. The trade_type
                        // '1' exclusion is added only for operators without SuperGrant_flag.
                        sb.Append(" AND left(a.branch_no,4) IN(" + branch_ids + ")");
                        //如果授权门店有批发机构，也需要去掉
                        if (!_operGrantSrv.SuperGrant_flag(currentOperId))
                        {
                            sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                    }
                    else
                        sb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")  //总部登录
                {
                    if (!string.IsNullOrEmpty(branch_ids))
                    {
                        // For "0000" without area login, there is no inclusion list. Non-super
                        // operators lose branches headed elsewhere than "0000" and branches with
                        // trade_type '1'.
                        if (!_operGrantSrv.SuperGrant_flag(currentOperId))
                        {
                            sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        sb.Append(" AND 1=2");
                }
            }

            DataRightType currentDataRightType;
            string currentDataRightIds;
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // When price data authorization is on, a missing grant yields 1=2. A 品牌 grant filters
            // item_brand, a 商品类别 grant filters item_clsno, and any other grant type adds nothing.
            bool hasSetBrandAuthorization = CheckDataGrant(currentOperId, out currentDataRightType, out currentDataRightIds);
            string brand_one_level_6bit;

            if (usePriceDataAuthorization) //开启了进价按品牌授权
            {
                if (hasSetBrandAuthorization)
                {
                    if (currentDataRightType == DataRightType.品牌)
                    {
                        // A setting of "1" matches brands exactly. Any other value matches on the
                        // first two or first one characters, so a granted 12 also covers brand
                        // 1203.
                        brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")
                        {
                            sb.AppendFormat(" AND (B.item_brand IN({0})) ", currentDataRightIds);
                        }
                        else //品牌二级目录
                        {
                            sb.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", currentDataRightIds);
                        }
                    }
                    else if (currentDataRightType == DataRightType.商品类别)
                    {
                        // Class grants keep items whose item_clsno begins with a granted one- or
                        // two-character code.
                        sb.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", currentDataRightIds);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            // The clauses are placed just before GROUP BY. An empty builder leaves the fixed WHERE
            // unchanged.
            string newSql = string.Format(sql, sb);
            return newSql;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Captured once, this is the cap used for end dates that are not in the past.
            DateTime? comTime = DateTime.Now;
            List<SqlParameter> parameter = new List<SqlParameter>();

            DateTime? nullDateTime;
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The blank test trims before checking. A value that then parses to null keeps the
                // early floor, while an absent or blank one binds DBNull, so BETWEEN matches no
                // rows.
                nullDateTime = conditions["beginDate"].ToObject<DateTime?>();
                //开始日期为1900年，
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nullDateTime.HasValue) beginDate = nullDateTime.Value;
                parameter.Add(new SqlParameter("@beginDate", beginDate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            else
            {
                parameter.Add(new SqlParameter("@beginDate", System.DBNull.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A parse that yields null keeps the far-future constant. An absent or blank
                // endDate binds DBNull and the report returns nothing.
                nullDateTime = conditions["endDate"].ToObject<DateTime?>();
                //结束日期为9999年，
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nullDateTime.HasValue)
                {
                    // End dates at or after now are replaced by comTime.
                    if (DateTime.Compare(nullDateTime.Value, DateTime.Now) >= 0 && comTime.HasValue)
                    {
                        //结束时间大于当前时间
                        endDate = comTime.Value;
                    }
                    else
                    {
                        //如果后台自己加了时间，则取当前值
                        DateTime selectDate = nullDateTime.Value;
                        // A time part is kept as given. A midnight date is extended by 23 h 59 m
                        // 59 s so the whole day falls inside BETWEEN.
                        if (selectDate.TimeOfDay.Ticks > 0)
                        {
                            endDate = nullDateTime.Value;
                        }
                        else
                        {
                            selectDate = nullDateTime.Value;
                            selectDate = selectDate.AddHours(23);
                            selectDate = selectDate.AddMinutes(59);
                            endDate = selectDate.AddSeconds(59);
                        }
                    }
                }
                parameter.Add(new SqlParameter("@endDate", endDate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            else
            {
                parameter.Add(new SqlParameter("@endDate", System.DBNull.Value) { SqlDbType = System.Data.SqlDbType.DateTime });
            }

            //门店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % makes the LIKE a prefix match, e.g. "0102" becomes "0102%".
                parameter.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                parameter.Add(new SqlParameter("@branch_no", System.DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The class code is compared against the same-length prefix of branch_clsno, so
                // sub-classes are included.
                parameter.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                parameter.Add(new SqlParameter("@branch_clsno", System.DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return parameter;

        }

        /// <summary>
        /// This report names no default sort column.
        /// </summary>
        protected override string GetDefaultSort() { return string.Empty; }

    }
}
