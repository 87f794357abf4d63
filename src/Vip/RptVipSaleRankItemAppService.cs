/*
 * Builds the SQL text, the parameters, the totals expression and the default sort for a report
 * that sums member sales by item and member card type. The report base class runs these pieces.
 * GetSqlString fills the template's WHERE slot with several kinds of clause: join conditions,
 * optional date and prefix filters including item_no, branch and card-type scope from the
 * operator's grants, and a brand or class data-right filter. GetParams reads the same conditions
 * dictionary and creates the matching @ parameters. Each optional key is tested identically in
 * both methods, so a filter added to or removed from one method must be changed in the other.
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
    public class RptVipSaleRankItemAppService : BaseReportAppService<RptVipSaleRankItemDTO>
    {
        /// <summary>
        /// Assigned a new VipSettingService in the constructor. GetSqlString asks it for the
        /// card-type list that the operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipSaleRankItemAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// Returns the complete query. Dates, LIKE values and sale_id are passed as @ parameters.
        /// Branch lists, the card-type list and the right values are placed directly into the text.
        /// For example, for operator 1001 with only item_no set and price data authorization off,
        /// the WHERE clause holds the three joins and the item_no prefix filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The four tables are listed with commas, so the three join clauses appended first are
            // what join them. item_size and unit_no are grouped so they can appear in the output
            // next to each item. A 'B' sell_way is subtracted. A 'C' row adds its quantity but 0
            // money. So 5 units for 50 and 2 units 'B' for 20 give sale_qty 3 and sale_money 30.
            string tpl = @"
SELECT  b.item_no ,
        dbo.fn_get_item_name(b.item_no) AS item_name ,
        d.card_type ,
        dbo.fn_get_card_type_name(d.card_type) type_name ,
        b.item_size ,
        b.unit_no ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
FROM    t_rm_saleflow a ,
        t_bd_item_info b ,
        t_rm_vip_info d ,
		t_bd_branch_info as bd  
{0}
GROUP BY b.item_no,d.card_type,b.item_size,b.unit_no";
            // Every clause begins with " AND " so that it can follow the "WHERE 1=1" added at the
            // end.
            StringBuilder sbCondition = new StringBuilder();//生成 like 条件
            sbCondition.Append(" AND a.item_no = b.item_no");
            sbCondition.Append(" AND a.card_id = d.card_id");
            sbCondition.Append(" AND d.branch_no = bd.branch_no ");
            // A filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams repeats this test so each @ name is declared exactly when it is used.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND a.oper_date <= @endDate ");
            }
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
            // Like the other LIKE filters, this becomes a prefix match: item_no 6901 matches every
            // item whose code starts with 6901.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                sbCondition.Append(" AND a.item_no LIKE @item_no");
            }

            // Branch and card scope are skipped only for operator id 1001. For 1001, only the
            // data-right filter can still narrow the rows.
            if (currentOperId != "1001")
            {
                // branchCondition is used as an IN list, and in the header subqueries as a single
                // value compared with branch_header and branch_no.
                string branchCondition = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, rows are kept only for members with sale_id equal to
                // @sale_id, and the card-type and member-branch scope below is not applied.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbCondition.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is put inside IN(...) on card_type and replaces the
                    // member-branch scope.
                    string str = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch 0000 under area login and with no card-type list, the first four
                    // characters of a member's branch_no must be in the grant. An empty grant adds
                    // 1=2, so no rows come back. Branch 0000 without area login adds no member
                    // scope here.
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
                            // For trade type 1, members qualify through branches headed by the
                            // granted value, or through that branch itself when its trade_type is
                            // 1. IsVipOnly 0 also admits any branch with isviponly 0. IsVipOnly is
                            // read with no key check, so it must be present.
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
                                // In the other case, IsVipOnly 0 keeps members of isviponly 0
                                // branches. Other values keep members of isviponly 1 branches that
                                // are in the granted list.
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
                // This scope filters the sale rows by the branch where each sale happened. It
                // applies to every branch except 0000 without area login, and it runs whatever
                // sale_flag is.
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // It applies when vip_otherbranch_qty is 0, its default here, or when
                    // IsVipOnly is 1. Otherwise sales at other branches are kept.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(branchCondition))
                        {
                            // A header branch expands the list to the branches it heads, plus
                            // itself when its trade_type is 1. Other branches compare with the
                            // granted list directly.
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
            // authorization off it adds nothing. With it on and no grant it adds 1=2. A right type
            // other than Brand or Class adds nothing.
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
                        // When brand_one_level_6bit is 1, a brand must be one of the right values.
                        // Otherwise a match on its first two or first one characters is enough, so
                        // right value 3 admits brand 31.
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
            // The builder always holds the join clauses, so the text always receives WHERE 1=1
            // followed by every clause.
            var condition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            var resultSqlString = string.Format(tpl, condition);
            return resultSqlString;
        }
        /// <summary>
        /// Totals are taken over the grouped rows. These names must match the template's aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Produces the @ parameters for the placeholders that GetSqlString wrote. time is used as
        /// the upper bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // When the token yields no date, the constant set on the next line is the lower
                // bound.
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
                    // If the end date is today or later and time has a value, time is the bound.
                    // Otherwise the bound is the end date plus 23:59:59, covering that whole day.
                    // Without time, even today's date is bounded at 23:59:59.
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
            // Each LIKE value is trimmed and given a trailing % so it matches as a prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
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
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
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
                // sale_id falls back to empty text when the key is missing, so a true sale_flag
                // always declares @sale_id.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                parms.Add(new SqlParameter("@sale_id", saleId));
            }

            return parms;
        }

        /// <summary>
        /// Sorts by lowest sale_money first, then by card_type descending. Both are columns of the
        /// query.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money asc,card_type desc";
        }
    }
}
