/*
 * Builds the SQL text, the parameters, the totals expression and the default sort for a report
 * that sums member sales by item class and member card type. The report base class runs these
 * pieces. GetSqlString fills the template's WHERE slot with several kinds of clause: join
 * conditions, optional date and LIKE filters, branch and card-type scope taken from the operator's
 * grants, and a brand or class data-right filter. GetParams reads the same conditions dictionary
 * and creates the @ parameters that those clauses use. Both methods test each optional key in the
 * same way, so a change to one filter must be made in both methods.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 商品销售数量、金额排行查询Service服务
    /// </summary>
    public class RptVipSaleRankClassAppService : BaseReportAppService<RptVipSaleRankClassDTO>
    {
        /// <summary>
        /// Set once by the constructor to a new VipSettingService. GetSqlString asks it for the
        /// card-type list that the operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipSaleRankClassAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// Returns the full query text. Dates, LIKE values and sale_id stay as @ parameters. Branch
        /// lists, the card-type list and the right values are written straight into the text. For
        /// example, with operator 1001, only beginDate set and price data authorization off, the
        /// WHERE clause holds the three joins and the oper_date lower bound.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The FROM clause lists four tables with commas and no ON clauses, so the first three
            // appended conditions are what join them. A 'B' sell_way subtracts. A 'C' row counts
            // in quantity but adds 0 to money. So rows of 3 units for 30, 2 units 'C' for 15 and 1
            // unit 'B' for 10 give sale_qty 4 and sale_money 20.
            string tpl = @"
SELECT  b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        d.card_type ,
        dbo.fn_get_card_type_name(d.card_type) type_name ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
FROM    t_rm_saleflow a ,
        t_bd_item_info b ,
        t_rm_vip_info d ,
		t_bd_branch_info as bd   
{0}
GROUP BY b.item_clsno,d.card_type";
            // Every clause begins with " AND " so that it can follow the "WHERE 1=1" added at the
            // end.
            StringBuilder sbCondition = new StringBuilder();//生成 like 条件
            sbCondition.Append(" AND a.item_no = b.item_no");
            sbCondition.Append(" AND a.card_id = d.card_id");
            sbCondition.Append(" AND d.branch_no = bd.branch_no ");
            // An optional filter is added only when its key exists and its trimmed text is
            // non-empty. GetParams uses the same test, so each @ name is declared exactly when it
            // is used.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND a.oper_date <= @endDate ");
            }
            // These LIKE filters match by prefix because GetParams appends % to each value. For
            // example, card_type 01 matches 01 and 012.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND d.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND b.item_brand LIKE @item_brand");
            }
            // Branch and card scope apply to every operator id except 1001. For 1001, only the
            // data-right filter below can narrow the rows.
            if (currentOperId != "1001")
            {
                // branchCondition serves as an IN list. In the header subqueries it also serves as
                // the single value compared with branch_header and branch_no.
                string branchCondition = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, only members whose sale_id equals @sale_id are kept. The
                // card-type and member-branch scope in the else branch is then skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbCondition.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result goes inside IN(...) on card_type and takes the place of
                    // the member-branch scope.
                    string str = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch 0000 with area login and no card-type list, a member's branch_no
                    // must start with a granted four-character branch. No grant adds 1=2, which
                    // returns no rows. Branch 0000 without area login gets no member scope here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            sbCondition.Append(" and d.card_type in (" + str + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(branchCondition))
                                sbCondition.Append(" AND left(d.branch_no,4) IN(" + branchCondition + ")");
                            else
                                sbCondition.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            sbCondition.Append(" and d.card_type in (" + str + ") ");
                        }
                        else
                        {
                            // For trade type 1, members qualify through the branches headed by the
                            // granted value, or through that branch itself when its trade_type is
                            // 1. IsVipOnly 0 also admits members of any branch whose isviponly is
                            // 0. IsVipOnly is read without a key check, so the key must be present
                            // or the indexer throws.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbCondition.Append(" AND ( bd.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchCondition + " or (trade_type = '1' and branch_no =" + branchCondition + ") ) )");
                                }
                                else
                                {
                                    sbCondition.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchCondition + " or (trade_type = '1' and branch_no =" + branchCondition + ") )");
                                }
                            }
                            else
                            {
                                // In the other case, IsVipOnly 0 keeps members of branches with
                                // isviponly 0. Any other value keeps members of isviponly 1
                                // branches that are also in the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbCondition.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    sbCondition.Append(" AND bd.isviponly='1'");
                                    sbCondition.Append(" AND d.branch_no IN(" + branchCondition + ")");

                                }
                            }
                        }
                    }
                }
                // This second scope limits the sale rows by the branch where each sale was made.
                // It runs for every branch except 0000 without area login, and it runs whatever
                // sale_flag is.
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // It applies when the vip_otherbranch_qty setting is 0, which is the default
                    // passed here, or when IsVipOnly is 1. Otherwise sales made at other branches
                    // stay in.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(branchCondition))
                        {
                            // A header branch widens the list to the branches it heads, plus
                            // itself when its trade_type is 1. Other branches match the granted
                            // list directly.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchCondition + " or (trade_type = '1' and branch_no =" + branchCondition + ") )");
                            }
                            else
                            {
                                sbCondition.Append(" AND left(a.branch_no,4) IN(" + branchCondition + ")");
                            }
                        }
                        else
                        {
                            sbCondition.Append(" AND 1=2");
                        }
                    }
                }

            }

            // The data-right filter is checked for every operator, including 1001. With price data
            // authorization off, nothing is added. With it on and no grant, 1=2 is added. A grant
            // of a type other than Brand or Class adds nothing.
            DataRightType rightType = default(DataRightType);
            string rightValues = null;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool hasDataGrant = CheckDataGrant(currentOperId, out rightType, out rightValues);
            if (usePriceDataAuth)
            {
                if (hasDataGrant)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // When brand_one_level_6bit is 1, a brand must equal a right value
                        // exactly. Otherwise its first two or first one characters must match, so
                        // a right value 0A admits brand 0A12.
                        string brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel6Bit == "1")
                        {
                            sbCondition.AppendFormat(" AND (b.item_brand IN({0})) ", rightValues);
                        }
                        else
                        {
                            sbCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rightValues);
                        }
                    }
                    else if (rightType == DataRightType.Class)
                    {
                        // Class rights match the first two or first one characters of item_clsno.
                        // rightValues fills both {0} slots.
                        sbCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rightValues);
                    }
                }
                else
                {
                    sbCondition.Append(" AND 1=2");
                }
            }
            // The length test always passes because the join clauses were appended first, so the
            // text always gets WHERE 1=1 followed by every clause.
            var condition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            var resultSqlString = string.Format(tpl, condition);
            return resultSqlString;
        }
        /// <summary>
        /// Totals are taken over the grouped rows, so these names must stay equal to the aliases in
        /// the template.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Declares one @ parameter for each placeholder that GetSqlString wrote. time is the
        /// moment used as the upper bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // If the token yields no date, the constant set on the next line is used as the
                // lower bound.
                DateTime? tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);//初始化
                if (tmpBeginDate.HasValue)
                {
                    beginDate = tmpBeginDate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);//初始化
                if (tmpEndDate.HasValue)
                {
                    DateTime time1 = tmpEndDate.Value;
                    DateTime ne = DateTime.Now;
                    // If the end date is today or later and time is given, time itself is the
                    // bound. Otherwise the bound is the end date plus 23:59:59, so a plain date
                    // includes that whole day. Without time, even today's date gets the 23:59:59
                    // bound.
                    if (DateTime.Compare(time1, ne.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        ne = tmpEndDate.Value;
                        ne = ne.AddHours(23);
                        ne = ne.AddMinutes(59);
                        endDate = ne.AddSeconds(59);//改为到结束日期最后一刻
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // Each LIKE value is trimmed and then gets a trailing % for a prefix match.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is the token's text, or empty when the key is missing, so a true
                // sale_flag always declares @sale_id.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                parms.Add(new SqlParameter("@sale_id", saleId));
            }

            return parms;
        }
        /// <summary>
        /// Orders by lowest sale_money first, then by card_type descending. Both are columns of the
        /// query.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money asc,card_type desc";
        }
    }
}
