/*
 * Produces per-salesman sales and profit totals over a date range, and each row also carries the
 * turnover total of the selected branches. GetSqlString fills the {0} slot of one grouped query
 * with clauses derived from the current operator. These are branch-permission clauses plus brand
 * or item-class grant clauses. GetParams turns the request conditions into @beginDate, @endDate,
 * @branch_no and @branch_clsno. It always adds all four, as DBNull when a value is not given,
 * because the SQL references each one. Rows map onto ChartSellManStartSellDTO, which adds a
 * computed profit rate and the aliases no and name.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class ChartSellManStartSellAppService : BasePhoneReportAppService<ChartSellManStartSellDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            StringBuilder whereSql = new StringBuilder();

            OperGrantService operGrantSrv = new OperGrantService();
            // sale_way 'A' and 'C' add and 'B' subtracts, so a sale of 100 plus a return of 40
            // nets 60; any other way adds 0. The sumamt subquery has no link to the grouped row,
            // so every salesman row carries the same day-summary turnover. That turnover skips
            // summary rows whose quantities and amounts are all zero. A NULL @branch_no or
            // @branch_clsno disables its filter. Otherwise @branch_clsno must equal the leading
            // characters of branch_clsno.
            sql = @" SELECT s.sale_id,s.sale_name,
SUM(CASE A.sale_way
	WHEN 'A' THEN A.sheet_amt
	WHEN 'B' THEN -A.sheet_amt
	WHEN 'C' THEN A.sheet_amt
	ELSE '0'
END) as sale_amt 
,SUM(CASE A.sale_way
	WHEN 'A' THEN A.profit_amt
	WHEN 'B' THEN -A.profit_amt
	WHEN 'C' THEN A.profit_amt
	ELSE '0'
END) as profit_amt,
--总营业额
(SELECT sum(isnull(so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) FROM t_da_jxc_daysum sd with(nolock) INNER JOIN t_bd_branch_info br with(nolock)
on sd.branch_no=br.branch_no WHERE  sd.oper_date 
between @beginDate and @endDate AND (@branch_no is null or sd.branch_no like @branch_no)
and not (sd.pos_qty = 0 and sd.pos_amt = 0 and sd.pos_ret_qty = 0 and sd.pos_send_qty = 0 and sd.so_qty = 0 and sd.so_amt = 0 )
AND  (@branch_clsno is null or left(br.branch_clsno,len(@branch_clsno))=@branch_clsno) )AS sumamt
FROM t_im_flow A with(nolock)  
left join t_rm_saleman S with(nolock) on A.order_man=S.sale_id 
inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no 
left join t_bd_branch_info C with(nolock) on a.branch_no=C.branch_no 
WHERE 1=1 AND (A.order_man is not null or A.order_man <> '') AND S.sale_id is not null
and (@branch_no is null or A.branch_no like @branch_no) 
AND A.oper_date between @beginDate and @endDate
AND  (@branch_clsno is null or left(C.branch_clsno,len(@branch_clsno))=@branch_clsno){0}
GROUP BY S.sale_id,S.sale_name 
                ";

            // The returned grant scope is spliced as text into the branch clauses below. When it
            // is empty, each branch of the logic appends 1=2, so the query returns no rows.
            string isHeadOffice = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch clause, but the brand and item-class grant check
            // further down still applies.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(isHeadOffice))
                    {
                        // A branch header sees branches whose branch_header equals the granted
                        // value, plus the granted branch itself when its trade_type is '1'. Any
                        // other branch sees only rows whose first four characters of branch_no
                        // equal the granted value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSql.Append(" AND left(A.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + isHeadOffice + " or (trade_type = '1' and branch_no =" + isHeadOffice + ") )");
                        }
                        else
                        {
                            whereSql.Append(" AND left(A.branch_no,4)=" + isHeadOffice);
                        }
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
                else
                {
                    // For an area login at "0000", rows are limited to the granted list. Without
                    // super grant, trade_type '1' branches are excluded as well.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(isHeadOffice))
                        {
                            whereSql.Append(" AND left(A.branch_no,4) IN(" + isHeadOffice + ")");
                            if (!operGrantSrv.SuperGrant_flag(currentOperId))
                            {
                                whereSql.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                            }
                        }
                        else
                            whereSql.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        if (!string.IsNullOrEmpty(isHeadOffice))
                        {
                            // For "0000" without area login, only operators lacking super grant
                            // are restricted. They are limited to branches whose branch_header is
                            // '0000' and whose trade_type is not '1'.
                            if (!operGrantSrv.SuperGrant_flag(currentOperId))
                            {
                                whereSql.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                            }
                        }
                        else
                            whereSql.Append(" AND 1=2");
                    }
                }
            }
            DataRightType dataRightType;
            string grantValue;
            // When price data authorization is on, an operator with no grant sees nothing (1=2).
            // With a grant, the clause depends on dataRightType, and types other than Brand and
            // ItemCls add no clause.
            bool isOpenBrandGrant = this.UsePriceDataAuthorization();
            bool hasBrandGrant = this.CheckDataGrant(currentOperId, out dataRightType, out grantValue);
            if (isOpenBrandGrant)
            {
                if (hasBrandGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {

                        // grantValue is placed verbatim inside IN(...). If the setting
                        // brand_one_level_6bit is "1", item_brand must match a listed value
                        // exactly. Otherwise its first two or first one characters must match.
                        string brandMonthFlag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandMonthFlag == "1")
                        {
                            whereSql.AppendFormat(" AND (B.item_brand IN({0})) ", grantValue);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", grantValue);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemCls)
                    {
                        // Item-class grants match on the first two or first one characters of
                        // item_clsno.
                        whereSql.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", grantValue);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }
            // The tail lands after the branch_clsno test and before GROUP BY, so every appended
            // clause must start with AND.
            string sqlString = string.Format(sql, whereSql);

            return sqlString;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // The moment used as the clamp for end dates that are not in the past.
            DateTime? endDate_flag = DateTime.Now;
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? date;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                // If the conversion yields no value, a fixed early default is used instead of
                // DBNull.
                if (date.HasValue)
                    beginDate = date.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate) { SqlDbType = SqlDbType.DateTime });

            }
            else
            {
                parameters.Add(new SqlParameter("@beginDate", DBNull.Value) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date at or after the current time is clamped to endDate_flag.
                    if (DateTime.Compare(date.Value, DateTime.Now) >= 0 && endDate_flag.HasValue)
                    {
                        endDate = endDate_flag.Value;
                    }
                    else
                    {
                        // A date that has a time part is used as given. A bare date at midnight is
                        // stretched to 23:59:59 of that day, so the whole day falls inside
                        // BETWEEN.
                        if (date.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate = date.Value;
                        }
                        else
                        {
                            endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    } 
                }
                parameters.Add(new SqlParameter("@endDate", endDate) { SqlDbType = SqlDbType.DateTime });

            }
            else
            {
                parameters.Add(new SqlParameter("@endDate", DBNull.Value) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes @branch_no a prefix LIKE, in both the flow filter and the
                // turnover subquery.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // No % is added, since the SQL compares the value with the leading
                // len(@branch_clsno) characters of branch_clsno.
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_clsno", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return parameters;

        }

        /// <summary>
        /// No default sort column is supplied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    public class ChartSellManStartSellDTO : BasePhoneReportDTO
    {
        private string _saleId;
        private string _saleName;
        private decimal? _saleAmt;
        private decimal? _profitAmt;

        public string sale_id
        {
            get { return _saleId; }
            set { _saleId = value; }
        }

        public string sale_name
        {
            get { return _saleName; }
            set { _saleName = value; }
        }

        public decimal? sale_amt
        {
            get { return _saleAmt; }
            set { _saleAmt = value; }
        }

        public decimal? profit_amt
        {
            get { return _profitAmt; }
            set { _profitAmt = value; }
        }

        /// <summary>
        /// Returns 0 when either amount is null or zero; otherwise it returns profit divided by
        /// sales. For example, profit 25 on sales 100 gives 0.25. The value is computed on every
        /// read and has no setter.
        /// </summary>
        public decimal? profit_rate
        {
            get
            {
                if (this.sale_amt == null || this.sale_amt == 0)
                    return 0;
                else if (this.profit_amt == null || this.profit_amt == 0)
                    return 0;
                else
                {
                    return this.profit_amt.Value / this.sale_amt.Value;
                }
            }
        }

        /// <summary>
        /// no and name expose sale_id and sale_name under generic names.
        /// </summary>
        public string no
        {
            get
            {
                return this.sale_id;
            }
        }

        public string name
        {
            get
            {
                return this.sale_name;
            }
        }

        /// <summary>
        /// Unlike the other amounts, this is a non-nullable decimal, so it holds 0 until set.
        /// </summary>
        private decimal _sumAmt;

        public decimal sumamt
        {
            get { return _sumAmt; }
            set { _sumAmt = value; }
        }
    }
}
