/*
 * Builds the SQL for a breakage report that totals approved sheet lines with trans_no 'JO' for
 * each four-character branch prefix and reason, including an untaxed amount and a tax amount taken
 * from each item's purchase_tax. GetSqlString fills the template's {0} slot with optional filters,
 * a branch-scope clause and a data-authorization clause. GetParams supplies the @ parameters those
 * filters name, and it must follow the same non-blank tests so that every @name in the text has a
 * value. Query forwards to the base group report class, and the other overrides return the
 * summary, grouping and default-sort strings it receives. The DTO's properties use the query's
 * column aliases as names, and the column control adds the money columns only for operators with
 * HQ or Branch price rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损汇总查询门店报损主题报表APP
    /// </summary>
    public class RptBreakageQueryBranchReasonGroupAppService : BaseGroupReportAppService<RptBreakageQueryBranchReasonGroupDTO>
    {
        /// <summary>
        /// Returns the finished query text; string.Format makes {0} the only placeholder, so any
        /// literal brace later added to the template would have to be doubled or Format throws.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // Only lines whose master db_no is '-' add to the sums; other lines add 0 but can
            // still form a group row. Worked example: sub_amt 100 with purchase_tax 0.13 gives
            // not_tax_inPrice 87 and purchase_tax_amt 13. Because purchase_tax and m.reason_no are
            // in the GROUP BY, one branch and reason can yield several rows, one per tax rate.
            // reason falls back to '无' when no code_name of type 'oo' matches, and a null
            // reason_no is compared as ''.
            sbSql.Append(
                @"SELECT 
                        left(m.branch_no,4) as branch_no,h.branch_name,
                        reason=isnull((select code_name from t_bd_base_code where type_no='oo' and code_id=isnull(m.reason_no,'')),'无'),
                        SUM(case when m.db_no='-' then (a.real_qty) else 0 end) as real_qty, --出库数量
                        SUM(case when m.db_no='-' then (a.real_qty*a.valid_price) else 0 end) as sub_amt, --出库金额
                        (SUM(case when m.db_no='-' then (a.real_qty*a.valid_price) else 0 end)*(1-isnull(b.purchase_tax,0))) AS not_tax_inPrice,
                        isnull(b.purchase_tax,0) as purchase_tax,
                        (SUM(case when m.db_no='-' then (a.real_qty*a.valid_price) else 0 end)*isnull(b.purchase_tax,0)) as purchase_tax_amt

                        FROM 
                        t_im_sheet_detail a,
                        t_im_sheet_master m,
                        t_bd_item_info b,
                        t_bd_branch_info h
                        WHERE a.item_no = b.item_no and  
	                          a.sheet_no = m.sheet_no and
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
	                          m.trans_no = 'JO' and
	                          m.work_date between @beginDate and @endDate 
                              {0}
                              group by left(m.branch_no,4),h.branch_name,m.reason_no,b.purchase_tax ");
            #region 查询条件

            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty, the same test GetParams uses before adding the parameter.
            StringBuilder whereCondition = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the value, so this is a prefix match on the full
                // branch_no: "01" matches "0101" and "01A".
                whereCondition.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND m.reason_no like @reason_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND m.order_man like @order_man ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND b.item_clsno like @item_clsno ");
            }
            //6.24需求 增加权限控制：总部-全部，门店-本门店，区域-区域
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator id "1001" gets no branch-scope clause, so every branch is included.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // An area login is limited to prefixes in the granted list, and the joined
                    // branch row must also have branch_header '0000' and trade_type other than
                    // '1'.
                    whereCondition.Append(" AND left(m.branch_no,4) IN(" + branchNos + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // For branch "0000" there is no prefix limit, only the same header and
                        // trade_type test on the joined branch row.
                        whereCondition.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                    }
                    else if (this.IsBranchHeader(currentBranchNo))
                    {
                        // A branch header sees the branches it heads, plus itself when its own
                        // trade_type is '1'. The branch number is written as a literal, not a
                        // parameter, so quotes are doubled first.
                        whereCondition.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + EscapeSqlLiteral(currentBranchNo) + "' or ( trade_type='1' and branch_no='" + EscapeSqlLiteral(currentBranchNo) + "')) ");
                    }
                    else
                    {
                        // Any other branch sees only rows whose branch prefix equals its own
                        // number.
                        whereCondition.Append(" and left(m.branch_no,4) = '" + EscapeSqlLiteral(currentBranchNo) + "' ");
                    }
                }
            }
            #region 数据授权 增加商品品牌授权
            Domain.Admin.Contract.DataRightType dataType;
            string allowedDatas = null;
            bool useDataAuth = UsePriceDataAuthorization();
            // Both values are read on every call, but they only matter when price data
            // authorization is switched on.
            bool grant = CheckDataGrant(currentOperId, out dataType, out allowedDatas);
            if (useDataAuth)
            {
                if (grant)
                {
                    if (dataType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        ///品牌
                        string brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When setting brand_one_level_6bit is "1" (default "0"), brands must
                        // match exactly; otherwise the first two or first one characters of
                        // item_brand are compared, so brand "AB12" matches an allowed "AB" or "A".
                        if (brand_one_level == "1")
                        {
                            // allowedDatas is inserted as raw text into IN(...), so it must
                            // already be a quoted SQL list.
                            whereCondition.AppendFormat(" AND (b.item_brand IN({0})) ", allowedDatas);
                        }
                        else
                        {
                            whereCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", allowedDatas);
                        }
                    }
                    else if (dataType == Domain.Admin.Contract.DataRightType.Class)
                    {
                        ///分类
                        whereCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", allowedDatas);
                    }
                }
                else
                {
                    // With authorization on but no grant, 1=2 makes the query return no rows. With
                    // a grant of a type other than Brand or Class, no clause is added.
                    whereCondition.Append(" AND 1=2");
                }
            }
            #endregion

            #endregion
            string sql = string.Format(sbSql.ToString(), whereCondition);
            return sql;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a T-SQL string literal: O'B becomes
        /// O''B. Null is returned as null, and concatenation then writes nothing between the
        /// quotes.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Totals run over the column aliases of the grouped result; purchase_tax is a rate, so it
        /// is left out.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                   SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(purchase_tax_amt) AS purchase_tax_amt";
        }

        /// <summary>
        /// Keys must equal the query's column aliases, and each entry holds the same SUM as
        /// GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"real_qty",new SumExpression("SUM(real_qty)")},
                {"sub_amt",new SumExpression("SUM(sub_amt)")},
                {"not_tax_inPrice",new SumExpression("SUM(not_tax_inPrice)")},
                {"purchase_tax_amt",new SumExpression("SUM(purchase_tax_amt)")}
            };
        }

        protected override List<string> GetGroupByFields()
        {
            // These are alias names from the SELECT, not the raw columns in its GROUP BY.
            return new List<string>() { "branch_no","reason" };
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> s = new List<string>();
            // No order fields are given, so ordering comes from the sort argument or
            // GetDefaultSort.
            return s;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,reason";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> Params = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin value is used as given, time of day included.
                var t = conditions["beginDate"].ToObject<DateTime?>();
                if (t != null)
                    beginDate = t.Value;
            }
            Params.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var t = conditions["endDate"].ToObject<DateTime?>();
                if (t != null)
                {
                    DateTime tempEndDate = t.Value;
                    DateTime now = DateTime.Now;
                    // The full end value is compared with today's midnight. If it is today or
                    // later and a time is supplied, the range stops at that time instead of the
                    // end of the day.
                    if (DateTime.Compare(tempEndDate, now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // The hours are added to the parsed value, so an end date at midnight
                        // becomes 23:59:59 of the same day.
                        endDate = t.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                   
            }
            Params.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The '%' suffix makes LIKE a prefix match; any '%' or '_' the user types also
                // acts as a wildcard.
                Params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@reason_no", conditions["reason_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            return Params;
        }

        public override List<RptBreakageQueryBranchReasonGroupDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Returns the base result unchanged.
            var re = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            return re;
        }
    }

    /// <summary>
    /// One report row. Each property name equals a column alias in the query, the amounts are
    /// nullable decimals, and branch_no holds the four-character prefix.
    /// </summary>
    public class RptBreakageQueryBranchReasonGroupDTO : BaseReportDTO
    {
        private string _branch_no;
        public string branch_no
        {
            get
            {
                return _branch_no;
            }
            set
            {
                this._branch_no = value;
            }
        }
        private string _branch_name;
        public string branch_name
        {
            get
            {
                return _branch_name;
            }
            set
            {
                this._branch_name = value;
            }
        }
        private decimal? _real_qty;
        public decimal? real_qty
        {
            get
            {
                return _real_qty;
            }
            set
            {
                this._real_qty = value;
            }
        }
        private decimal? _sub_amt;
        public decimal? sub_amt
        {
            get
            {
                return _sub_amt;
            }
            set
            {
                this._sub_amt = value;
            }
        }
        private string _reason;
        public string reason
        {
            get
            {
                return _reason;
            }
            set
            {
                this._reason = value;
            }
        }

        private decimal? _not_tax_inprice;
        /// <summary>
        /// Property casing follows the SQL alias not_tax_inPrice, while the backing field is all
        /// lower case.
        /// </summary>
        public decimal? not_tax_inPrice
        {
            get
            {
                return _not_tax_inprice;
            }
            set
            {
                this._not_tax_inprice = value;
            }
        }

        private decimal? _purchase_tax;
        public decimal? purchase_tax
        {
            get
            {
                return _purchase_tax;
            }
            set
            {
                this._purchase_tax = value;
            }
        }
        private decimal? _purchase_tax_amt;
        public decimal? purchase_tax_amt
        {
            get
            {
                return _purchase_tax_amt;
            }
            set
            {
                this._purchase_tax_amt = value;
            }
        }
    }

    /// <summary>
    /// Builds the four money and tax column settings for this grid, with orderIndex 5 to 8. The HQ
    /// and Branch price rights each add all four, and an operator with neither gets none of them.
    /// The base column handling is not called here.
    /// </summary>
    public class RptBreakageQueryBranchReasonGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, System.Collections.Generic.List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService grantService = new Domain.Admin.Implement.OperGrantService();
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting subAmt = new Entity.t_sys_grid_column_setting() { flag = "RptBreakageQueryBranchReasonGroup", field = "sub_amt", title = "报损金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5 ,operId=""};
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting not_tax_inPrice = new Entity.t_sys_grid_column_setting() { flag = "RptBreakageQueryBranchReasonGroup", field = "not_tax_inPrice", title = "不含税报损金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6,operId="" };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting purchase_tax = new Entity.t_sys_grid_column_setting() { flag = "RptBreakageQueryBranchReasonGroup", field = "purchase_tax", title = "税率", width = 120, align = "right", halign = "center", formatter = "rate", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7 ,operId=""};
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting purchase_tax_amt = new Entity.t_sys_grid_column_setting() { flag = "RptBreakageQueryBranchReasonGroup", field = "purchase_tax_amt", title = "税额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8,operId="" };
            var rights = grantService.GetPriceRights(operId);//查看价格权限
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.HQ))
            {
                cols.Add(subAmt);
                cols.Add(not_tax_inPrice);
                cols.Add(purchase_tax);
                cols.Add(purchase_tax_amt);
            }
            else if (rights.Contains(Domain.Admin.Contract.PriceGrantType.Branch))
            {
                cols.Add(subAmt);
                cols.Add(not_tax_inPrice);
                cols.Add(purchase_tax);
                cols.Add(purchase_tax_amt);
            }
        }
    }
}
