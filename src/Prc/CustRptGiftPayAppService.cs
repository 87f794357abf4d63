/*
 * Builds and parameterises the SQL for a report of stored-value card payments. GetSqlString joins
 * each payment-flow row to the first sale line of the same transaction, and to the item, branch,
 * gift-certificate, member, salesperson, area and payment-name tables. It then fills the query's
 * {0} slot with a WHERE clause assembled from the optional filters in conditions. GetParams
 * creates the matching SqlParameter list from the same keys, using the same non-empty-after-trim
 * test, so each @name placed in the SQL gets a value. Two small overrides supply the aggregate
 * expression and the default sort column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 自定义报表-储值卡付款统计 应用服务
    /// </summary>
    public class CustRptGiftPayAppService : BaseReportAppService<CustRptGiftPayDTO>
    {
        #region 重载方法
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录用户</param>
        /// <param name="currentBranchNo">当前登录门店</param>
        /// <param name="currentBranchTradeType">当前登录门店模式</param>
        /// <param name="isAreaLogin">是否公司职能部门登录</param>
        /// <param name="currentAreaNo">登录人所属区域编码</param>
        /// <returns>返回查询语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pay_amount is signed by sell_way and then multiplied by coin_rate: a 'B' row paid 50
            // at rate 1 yields -50, or 0 when its pay_way is 'GIF'; a 'D' row of 10 yields -10; a
            // 'C' row yields 0; any other code keeps the positive amount. sale_amount is negated
            // only for 'B'. SUBSTRING from position 0 with length 6 returns the first five
            // characters, so any memo starting with the five-character phrase collapses to just
            // that phrase. The inner join to t_bd_supcust_info on ce.card_id drops rows without a
            // matching certificate and member, even though ce itself is left-joined.
            var clause = @"SELECT  t_rm_payflow.com_no,
	                     t_rm_payflow.flow_id,   
                         t_rm_payflow.flow_no,   
                         t_rm_payflow.branch_no,   
                         t_bd_branch_info.branch_name,
                         t_rm_payflow.pay_way,  
						 p.pay_name as pay_name,
						 t_rm_payflow.coin_no,   
                         t_rm_payflow.coin_rate,   
						 ( case t_rm_payflow.sell_way  when 'B' then (case t_rm_payflow.pay_way  when 'GIF' then 0 else -t_rm_payflow.pay_amount  end ) 
                                                       when 'C' then 0  
                                                       when 'D' then  -t_rm_payflow.pay_amount else  t_rm_payflow.pay_amount end ) * t_rm_payflow.coin_rate  as  pay_amount, 
                         ( case t_rm_payflow.sell_way  when 'C' then '赠送' when 'B' then '退货' when 'D' then '找零' else  '销售' end ) as sell_way, 
					     ( case t_rm_payflow.sell_way  when 'B' then  -t_rm_payflow.sale_amount  else  t_rm_payflow.sale_amount end ) as sale_amount,
                         t_rm_payflow.pay_card, 
                         (case t_rm_payflow.pay_way when 'SHP' then co.code_name else '' end) as pay_card_name,
                         ce.card_id as card_id,   
                         isnull(pv.sup_name,'') as sup_name,
                         t_rm_payflow.oper_date,   
                         t_rm_payflow.oper_id,
                         t_rm_payflow.other1,
                         t_rm_payflow.rdm_no,    
                         dbo.fn_get_oper_name(t_rm_payflow.oper_id) as oper_name, 
                         t_rm_payflow.sale_man,   
                         isnull(sm.sale_name,'默认营业员') as sale_name, 
                         case when substring(t_rm_payflow.memo,0,6)='储值卡付款' then '储值卡付款' else t_rm_payflow.memo end  as memo,
                         t_bd_branch_info.branch_clsno,t_rm_saleflow.item_no,bd.item_name,CONVERT(varchar(10),ce.oper_date,121) as send_date,
                         ba.branch_clsname as branch_clsname,
                         case when len(isnull(t_rm_payflow.voucher_no,''))>=20 then '' else t_rm_payflow.voucher_no end as voucher_no
                    FROM t_rm_payflow
						 INNER JOIN t_rm_saleflow ON t_rm_saleflow.flow_no=t_rm_payflow.flow_no AND t_rm_saleflow.branch_no=t_rm_payflow.branch_no AND t_rm_saleflow.oper_id=t_rm_payflow.oper_id  and t_rm_saleflow.flow_id=1
						 inner JOIN t_bd_item_info bd on bd.item_no=t_rm_saleflow.item_no
                         left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_payflow.branch_no
                         left join t_rm_gift_certificate ce on ce.giftcert_no=t_rm_payflow.pay_card
                         left join t_bd_base_code co on (ce.gift_type=co.code_id and co.type_no='GC') 
                         inner JOIN t_bd_supcust_info pv on (pv.supcust_no=ce.card_id)
                         left JOIN t_rm_saleman sm ON sm.sale_id=t_rm_payflow.sale_man
                         LEFT JOIN t_bd_branch_area ba ON t_bd_branch_info.branch_clsno = ba.branch_clsno
                         left join t_bd_payment_info p on (p.pay_way = t_rm_payflow.pay_way and p.pay_flag ='0')
                         {0}";

            // Every fragment starts with " AND ", so the text can follow the "1=1" that is
            // prefixed at the end.
            var builder = new StringBuilder();
            // This filter is always added, so the builder is never empty by the time the WHERE
            // clause is formed.
            builder.Append(" AND ce.gift_type='1' ");
            // The date range is applied to both the sale line and the payment row. GetParams
            // widens a date-only end value to 23:59:59 of that day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_saleflow.oper_date >= @beginDate "); 
                builder.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
                builder.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            // Only payment rows with pay_flag '1' are ever reported, whatever the conditions.
            builder.Append(" AND t_rm_payflow.pay_flag='1' ");

            // LIKE filters match by prefix because GetParams appends '%' to their values: a
            // branch_no of "01" matches "01" and "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND pv.supcust_no LIKE @vip_no ");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND pv.supcust_clsno LIKE @supcust_clsno ");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.rdm_no LIKE @rdm_no");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND pv.supcust_clsno LIKE @supcust_clsno");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way is the one free-text filter compared with '='; its parameter carries no
                // '%'.
                builder.Append(" AND t_rm_payflow.pay_way = @pay_way");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The POS number is read as characters 5 to 8 of flow_no: "AB12345678" gives LEFT
                // 8 "AB123456" and then RIGHT 4 "3456", which is prefix-matched against pos_no.
                builder.Append(" AND RIGHT(LEFT(t_rm_payflow.flow_no,8),4) LIKE @pos_no");
            }

            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_payflow.pay_card LIKE @pay_card");
            }
            // The text returned by GrantByBranch, built for the t_rm_payflow.branch_no column and
            // the login context, is appended unchanged. Its content decides which branches the
            // current user sees.
            string grant = GrantByBranch("t_rm_payflow", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(grant);

            // Only "A" and "B" add a sell_way filter, written as literals. Any other value, such
            // as "C" or "D", leaves all sell_way codes in the result.
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                if (conditions["sell_way"].ToObject<string>().Trim() == "A")
                {
                    builder.Append(" AND t_rm_payflow.sell_way = 'A' ");
                }
                else if (conditions["sell_way"].ToObject<string>().Trim() == "B")
                {
                    builder.Append(" AND t_rm_payflow.sell_way = 'B' ");
                }
            }

            // Because the builder always holds the gift_type filter, this always produces a WHERE
            // clause.
            string where = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            // string.Format treats braces in clause as placeholders, so any literal brace added to
            // the SQL template must be doubled.
            string sqlTxt = string.Format(clause, where);
            return sqlTxt;
        }

        protected override string GetSumSqlString()
        {
            // Sums the pay_amount alias, so the total uses the already signed and rate-converted
            // amounts.
            return "SUM(pay_amount) AS pay_amount";
        }
        protected override string GetDefaultSort()
        {
            // Rows are ordered by operation time unless the caller gives another sort.
            return "oper_date";
        }


        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>返回查询参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under exactly the same key test as its SQL fragment.
            // Otherwise the query would name an @parameter that has no value.
            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The key is known to hold non-blank text here; if it converts to null, the
                // 1900-01-01 fallback below is used.
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime __beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_beginDate.HasValue)
                    __beginDate = _beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", __beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                // When the end value converts to null, 9999-01-01 is used, which in effect leaves
                // the range open.
                DateTime __endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_endDate.HasValue)
                {
                    // A date-only end value for today is midnight, which is earlier than
                    // DateTime.Now. So it takes the else branch and becomes 23:59:59 of today.
                    // Only end values at or after the current moment switch to time, and only when
                    // time is supplied.
                    if (DateTime.Compare(_endDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        //对于结束日期为今天的特殊处理，将结束日期当作管理系统时间，减少根据客户端时间进行修改的情况
                        __endDate = time.Value;
                    }
                    else
                    {
                        // A value with zero time of day, such as midnight, is pushed to 23:59:59
                        // of the same day. A value carrying any time of day is kept as given.
                        if (_endDate.Value.TimeOfDay.Ticks > 0)
                            __endDate = _endDate.Value;
                        else
                            __endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", __endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes the LIKE in GetSqlString a prefix match; the same applies
                // to every value below that gets '%'.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@vip_no", conditions["vip_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // The value is trimmed but not padded with '%'.
                sqlParams.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The prefix is matched against the four characters cut from flow_no, so a
                // two-character value such as "34" matches "3456".
                sqlParams.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pay_card", conditions["pay_card"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
        #endregion
    }
}
