/*
 * Builds the SQL and parameters for the detail report of approved 'OO' adjustment sheets. Each row
 * is a sheet line grouped by item, price, dates, memo and the six property codes, with a signed
 * quantity and amount and an in/out label. GetSqlString fills the {0} slot of the fixed query with
 * optional filters, branch scoping and data-right conditions. GetParams supplies the matching
 * @-parameters under the same non-empty tests. Compared with the summary report it also filters by
 * reason_no and sheet_no, totals only real_qty and sub_amt, and sorts by item_no by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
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
    /// 门店商品报损查询
    /// </summary>
    public class RptStockAdjustQueryTopAppService : BaseReportAppService<RptStockAdjustQueryTopDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, JToken> conditions, 
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            // The six LEFT JOINs resolve pro_code1..pro_code6 against base codes of types S1..S6,
            // giving '' when no code matches. The reason subquery has no fallback, so an unmatched
            // reason gives null. db_no becomes '出库' for '-' and '入库' for '+'. real_qty and sub_amt
            // are signed: a '-' line with real_qty 3 and valid_price 4 gives -3 and -12. Lines of
            // one sheet that agree on every GROUP BY column, including valid_price and sale_price,
            // merge into one row.
            sql.Append(@"SELECT 
                            A.item_no,A.item_barcode,B.item_name,B.item_subno,B.item_size,B.unit_no,
                            dbo.fn_get_branch_name(m.branch_no) as branch_name,
                            m.sheet_no,--单号
                            dbo.fn_get_oper_name(m.order_man) as order_name,--业务员
                            reason=(select code_name from t_bd_base_code where type_no ='OO' and code_id=m.reason_no),--原因
                            a.valid_price,a.memo,
                            a.sale_price,--零售价
                            (case when m.db_no='-' then '出库' when m.db_no='+' then '入库' end) as db_no,
                            sum((case when m.db_no='-' then (a.real_qty*-1) when m.db_no='+' then a.real_qty else 0 end)) as real_qty, --数量
                            sum((case when m.db_no='-' then (A.real_qty*(A.valid_price*-1)) when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end)) as sub_amt, --金额
                            a.produce_date,a.valid_date,
                            pro_code1 = isnull(s1.code_name,''), 
                            pro_code2 =  isnull(s2.code_name,''), 
                            pro_code3 =  isnull(s3.code_name,''), 
                            pro_code4 =  isnull(s4.code_name,''), 
                            pro_code5 =  isnull(s5.code_name,''), 
                            pro_code6 =  isnull(s6.code_name,'')
                        FROM 
                            t_im_sheet_detail a join t_im_sheet_master m on a.sheet_no=m.sheet_no
                            join t_bd_item_info b on A.item_no = B.item_no
                            join t_bd_branch_info h on left(m.branch_no,4) = h.branch_no
                            LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                            LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                            LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                            LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                            LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                            LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6 
                        WHERE  m.approve_flag = 1 and
                                  m.trans_no = 'OO' and
                                  m.work_date between @beginDate and @endDate 
                                {0}
                                  group by  a.valid_price,m.db_no,m.sheet_no,m.branch_no,m.order_man,m.reason_no,
                            A.item_no,A.item_barcode,B.item_name,B.item_subno,B.item_size,B.unit_no,a.memo,a.produce_date,a.valid_date
                            ,s1.code_name,s2.code_name,s3.code_name,s4.code_name,s5.code_name,s6.code_name,a.sale_price
                                ");

            // Each clause begins with AND, so the pieces can follow the fixed WHERE clause.
            StringBuilder sqlWhere = new StringBuilder();

            // A clause is added only when the key exists and its trimmed value is non-empty, the
            // same test GetParams uses to add the parameter. A clause without its parameter would
            // make the query fail.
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

            // Prefix match on the reason code. GetParams appends '%' to the value.
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.reason_no like @reason_no ");
            }

            // Prefix match on the sheet number, so a partial number lists every sheet starting
            // with it.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND m.sheet_no like @sheet_no ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.item_clsno like @item_clsno ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.item_brand like @item_brand ");
            }

            // Evaluated for every operator, but read only when isAreaLogin is true.
            var result = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // result is spliced into IN(...) unchanged, so it must already be SQL-ready
                    // list text. Area users also see only branches whose header is 0000 and whose
                    // trade_type is not '1'.
                    sqlWhere.Append(" AND left(m.branch_no,4) IN(" + result + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    // Escapes single quotes for the literals built below. A null branch becomes an
                    // empty string.
                    string branchNoLiteral = (currentBranchNo ?? string.Empty).Replace("'", "''");
                    // Head-office login: super operators see every branch, and others are limited
                    // to header-0000, non-'1' trade-type branches.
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
                        // A header branch sees its member branches, and itself only when its
                        // trade_type is '1'.
                        sqlWhere.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoLiteral + "' or ( trade_type='1' and branch_no='" + branchNoLiteral + "')) ");
                    }
                    else
                    {
                        // A plain branch sees only sheets whose branch number starts with its own
                        // four-character code.
                        sqlWhere.Append($" and left(m.branch_no,4) = '{branchNoLiteral}' ");
                    }
                }
            }

            #region 数据权限控制
            DataRightType dataType;
            string dataValue;

            // Both checks run up front. CheckDataGrant sets dataType and dataValue as out
            // parameters even when authorization is off.
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool resultCheckDataGrant = CheckDataGrant(currentOperId, out dataType, out dataValue);

            // The data-right filter applies only when price data authorization is enabled.
            if (usePriceDataAuth)
            {
                if (resultCheckDataGrant)
                {
                    if (dataType == DataRightType.DATA_TYPE_BRAND)
                    {
                        // A value of "1" selects exact brand matching. The default "0" or any
                        // other value selects prefix matching.
                        string brand_header_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_header_6bit == "1")
                        {
                            // dataValue goes straight into IN(...), so it must be a ready list of
                            // quoted codes.
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataValue);
                        }
                        else
                        {
                            // Matches a brand by its first two or first one character against the
                            // granted codes.
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataValue);
                        }
                    }
                    else if (dataType == DataRightType.DATA_TYPE_ITMCLS)
                    {
                        // Item-class grants match by the first two or first one character of
                        // item_clsno.
                        sqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataValue);
                    }
                }
                else
                {
                    // With no grant, the always-false 1=2 empties the report.
                    sqlWhere.Append(" AND 1=2");
                }
            }
            #endregion

            // Puts the conditions into {0}. The query text must hold no other braces, or
            // string.Format fails.
            string sqlString = string.Format(sql.ToString(), sqlWhere);

            return sqlString;
        }

        /// <summary>
        /// 求和字段的SQL语法
        /// </summary>
        /// <returns>求和字段的SQL语法</returns>
        protected override string GetSumSqlString()
        {
            // Totals only the signed quantity and amount columns. Names must match the query
            // aliases.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows sort by item code unless the caller chooses another order.
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();

            // Wide defaults make the date filter a no-op when no range is given.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? db = conditions["beginDate"].ToObject<DateTime?>();
                if (db != null)
                    beginDate = db.Value;

            }
            // Always added, because the fixed query always uses @beginDate.
            ret.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? db = conditions["endDate"].ToObject<DateTime?>();
                if (db != null)
                {
                    DateTime dbval = db.Value;     //结束时间 当天
                    DateTime dt = System.DateTime.Now;     //系统日期

                    // If the end date is today or later and a time was passed, the range ends at
                    // that time. Otherwise the range ends at the end of the chosen day.
                    if (DateTime.Compare(dbval, dt.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Adds 23h 59m 59s to the given date, so a midnight end date covers that
                        // whole day.
                        dt = db.Value;
                        dt = dt.AddHours(23);
                        dt = dt.AddMinutes(59);
                        endDate = dt.AddSeconds(59);
                    }
                }

            }
            // Always added. It keeps the year-9999 default when no valid end date arrives.
            ret.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed value plus '%' turns the LIKE clause into a prefix match.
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

            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                // Supplies @reason_no for the reason filter, with '%' appended for prefix
                // matching.
                ret.Add(new SqlParameter("@reason_no", conditions["reason_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Supplies @sheet_no, so "SO1" matches every sheet number starting with SO1.
                ret.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // The list holds the two date parameters plus one entry for each filter that
            // GetSqlString added.
            return ret;

        }


    }
}
