/*
 * Builds the SQL, parameters and aggregation settings for the stock-adjustment summary report. It
 * totals approved sheets with trans_no 'OO' per item and reason, with separate outbound ('-') and
 * inbound ('+') quantities and amounts. GetSqlString fills the {0} slot of a fixed query with
 * filter clauses, branch-scope clauses and data-right clauses. GetParams supplies the @-parameters
 * those clauses use, so each optional filter must pass the same non-empty test in both methods.
 * GetSumSqlString, GetSumDictionary, GetGroupByFields and GetDefaultSort hand the base class the
 * summed columns and the reason grouping and sort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店商品盘点查询
    /// </summary>
    public class RptStockAdjustQuerySumGroupAppService : BaseGroupReportAppService<RptStockAdjustQuerySumDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // Uses comma joins in the WHERE clause. Sheets reach a branch row through the first
            // four characters of m.branch_no. m.reason_no is in the GROUP BY, so one item with two
            // reasons yields two rows. Example: an outbound detail with real_qty -4 and
            // valid_price 2.5 adds 4 to Creal_qty and -4*(2.5*-1)=10 to Csub_amt. The {0} must
            // stay the only brace pair, because string.Format later fills it.
            sql.Append(@"SELECT 
                        a.item_no,b.item_name,b.item_subno,b.item_size,b.unit_no,
                        SUM(case when m.db_no='-' then (a.real_qty*-1) else 0 end) as Creal_qty, --出库数量
                        SUM(case when m.db_no='-' then (a.real_qty*(a.valid_price*-1)) else 0 end) as Csub_amt, --出库金额
                        SUM(case when m.db_no='+' then a.real_qty else 0 end) as Rreal_qty, --入库数量
                        SUM(case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end) as Rsub_amt, --入库金额
                        SUM((case when m.db_no='-' then a.real_qty*-1 else 0 end) + (case when m.db_no='+' then a.real_qty else 0 end)) as real_qty,--汇总数量
                        sum((case when m.db_no='-' then (A.real_qty*(A.valid_price*-1)) else 0 end) + (case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end)) as sub_amt,--汇总金额
                        reason=isnull((select code_name from t_bd_base_code where type_no='oo' and code_id=isnull(m.reason_no,'')),'无')
                        FROM 
                        t_im_sheet_detail a,
                        t_im_sheet_master m,
                        t_bd_item_info b,
                        t_bd_branch_info h
                        WHERE a.item_no = b.item_no and  
	                          a.sheet_no = m.sheet_no and
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
	                          m.trans_no = 'OO' and
	                          m.work_date between @beginDate and @endDate 
                              {0}
                              group by A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no,m.reason_no ");

            // Collects every extra condition. Each piece starts with AND, so it can follow the
            // fixed WHERE clause directly.
            StringBuilder sqlWhere = new StringBuilder();

            // A filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams uses the identical test to add the matching parameter, whose value ends in
            // '%', so LIKE does a prefix match.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.item_no like @item_no");
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.order_man like @order_man ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.item_clsno like @item_clsno ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.item_brand like @item_brand ");
            }

            // Computed before the operator check, but only the area-login branch below uses it.
            var result = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips all branch scoping, so it sees sheets of every branch.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // result is concatenated into IN(...) as-is, so it must already be a
                    // comma-separated SQL value list. Area users are further limited to branches
                    // whose header is 0000 and whose trade_type is not '1'.
                    sqlWhere.Append(" AND left(m.branch_no,4) IN(" + result + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    // Doubling single quotes lets the branch number sit inside the quoted literals
                    // below. A null branch becomes an empty string.
                    string branchNoLiteral = (currentBranchNo ?? string.Empty).Replace("'", "''");
                    // At head office 0000, only non-super operators get the header/trade_type
                    // limit. Super operators get no branch clause.
                    if (currentBranchNo == "0000")
                    {
                        IOperGrantService opService = new OperGrantService();
                        var is_super = opService.SuperGrant_flag(currentOperId);
                        if (!is_super)
                        {
                            sqlWhere.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                        }
                    }
                    else if (this.IsBranchHeader(currentBranchNo))
                    {
                        // For a header branch, this matches every branch whose header is this
                        // branch, plus this branch itself when its trade_type is '1'.
                        sqlWhere.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoLiteral + "' or ( trade_type='1' and branch_no='" + branchNoLiteral + "')) ");
                    }
                    else
                    {
                        // Any other branch sees only sheets whose first four branch characters
                        // equal its own code.
                        sqlWhere.Append($" and left(m.branch_no,4) = '{branchNoLiteral}' ");
                    }
                }
            }

            #region 数据权限控制
            DataRightType dataType;
            string dataValue;

            // Both are evaluated even when price data authorization is off. CheckDataGrant also
            // fills dataType and dataValue.
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool resultCheckDataGrant = CheckDataGrant(currentOperId, out dataType, out dataValue);

            // With price data authorization off, no data-right clause is added, whatever the grant
            // result.
            if (usePriceDataAuth)
            {
                if (resultCheckDataGrant)
                {
                    if (dataType == DataRightType.DATA_TYPE_BRAND)
                    {
                        // System setting read with default "0". Only the value "1" switches to
                        // exact brand matching.
                        string brand_header_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_header_6bit == "1")
                        {
                            // dataValue is inserted raw into IN(...), so it must be a ready list
                            // of quoted codes.
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataValue);
                        }
                        else
                        {
                            // Otherwise a brand matches when its first two or its first one
                            // character is in the granted list.
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataValue);
                        }
                    }
                    else if (dataType == DataRightType.DATA_TYPE_ITMCLS)
                    {
                        // Item classes match on the first two or first one character of
                        // item_clsno. Other data types add no clause.
                        sqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataValue);
                    }
                }
                else
                {
                    // An operator without a data grant gets an always-false condition, so the
                    // report returns no rows.
                    sqlWhere.Append(" AND 1=2");
                }
            }
            #endregion

            // Replaces {0} with the built conditions. An empty builder leaves just the fixed
            // query.
            string sqlString = string.Format(sql.ToString(), sqlWhere);

            return sqlString;
        }

        /// <summary>
        /// 求和字段的SQL语法
        /// </summary>
        /// <returns>求和字段的SQL语法</returns>
        protected override string GetSumSqlString()
        {
            // Sums the aliases of the inner query's result columns, so each name here must match
            // an alias in GetSqlString.
            return "SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt,SUM(Rreal_qty) AS Rreal_qty,SUM(Rsub_amt) AS Rsub_amt,SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }
        /// <summary>
        /// 求和运算类对象
        /// </summary> 
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are DTO property names mapped to the same SUM expressions as GetSumSqlString.
            // The two lists must stay in step.
            return new Dictionary<string, SumExpression>(){
                {"Creal_qty",new SumExpression("SUM(Creal_qty)")},
                {"Csub_amt",new SumExpression("SUM(Csub_amt)")},
                {"Rreal_qty",new SumExpression("SUM(Rreal_qty)")},
                {"Rsub_amt",new SumExpression("SUM(Rsub_amt)")},
                {"real_qty",new SumExpression("SUM(real_qty)")},
                {"sub_amt",new SumExpression("SUM(sub_amt)")}
            };
        }

        protected override List<string> GetGroupByFields()
        {
            // Rows are grouped by the reason name.
            List<string> fields = new List<string>() { "reason" };

            return fields;
        }

        /// <summary>
        /// 排序字段
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            // No extra order-by fields; sorting falls back to GetDefaultSort.
            List<string> list = new List<string>();

            return list;
        }

        protected override string GetDefaultSort()
        {
            return "reason";
        }

        protected override List<SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();

            // Defaults make the BETWEEN cover every date when the caller gives no range.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? db = conditions["beginDate"].ToObject<DateTime?>();
                if (db != null)
                    beginDate = db.Value;

            }
            // Always added, because the fixed query references @beginDate unconditionally.
            ret.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? db = conditions["endDate"].ToObject<DateTime?>();
                if (db != null)
                {
                    DateTime dbval = db.Value;     //结束时间 当天
                    DateTime dt = System.DateTime.Now;     //系统日期

                    // An end date of today or later, with a time supplied, ends the range at that
                    // moment. Otherwise the range ends at 23:59:59 of the given day, so the whole
                    // day is included. For example, an end date two days ago at midnight becomes
                    // that day 23:59:59.
                    if (DateTime.Compare(dbval, dt.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        dt = db.Value;
                        dt = dt.AddHours(23);
                        dt = dt.AddMinutes(59);
                        endDate = dt.AddSeconds(59);
                    }
                }

            }
            // Always added, like @beginDate. With no end date given it stays at the year-9999
            // default.
            ret.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed value plus '%': "01" becomes "01%", matching every branch number
                // starting with 01.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return ret;
        }
    }
}
