/*
 * Produces a report of net sales per member card and salesperson, with one row per card, issuing
 * branch and serving salesperson. GetSqlString builds the SQL text from the supplied conditions,
 * the operator's branch grants and the item data rights. GetParams supplies the matching
 * SqlParameter values, and GetSumSqlString and GetDefaultSort give the report total and its
 * ordering. The two builders must agree: every @name that GetSqlString emits needs a parameter
 * that GetParams adds under the same condition test, or the query fails on an undeclared variable.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service over RptVipSaleSummaryBySaleManDTO rows; the selected column names match that
    /// type's properties.
    /// </summary>
    public class RptVipSaleSummaryBySaleManAppService : BaseReportAppService<RptVipSaleSummaryBySaleManDTO>
    {
        /// <summary>
        /// Used only in the data-permission branch, to get the list of card types active for the
        /// current login scope.
        /// </summary>
        private IVipSettingService _sysVipSet = null;

        public RptVipSaleSummaryBySaleManAppService()
        {
            // Each report service instance creates and keeps its own settings service.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// The inner query groups sale rows per card, salesperson and issuing branch, and {0}
        /// filters those raw rows before grouping. The outer query wraps the result as derived
        /// table aa, and {1} filters the aggregated totals; it is emitted as a WHERE on aa, not as
        /// a HAVING. Every clause begins with " AND", so any subset can follow the "WHERE 1=1"
        /// prefix added at the end.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Net amount per group: sell_way 'C' adds 0, 'B' subtracts, and anything else adds;
            // rows of 100 (normal), 30 ('B') and 50 ('C') give 70. sale_man comes from each sale
            // row while sale_id and sale_name come from the member record, so one card served by
            // two salespeople yields two rows. The left join keeps members with no matching
            // saleman row, with a null sale_name. The inner join on bd drops members whose issuing
            // branch is missing from the branch table.
            string sqlFormat = @"
SELECT card_type ,
        type_name ,
        sale_money ,
        card_id ,
        card_no ,
        vip_name ,
        sale_name,
        branch_name ,sale_id,
                    sale_man
 FROM   ( SELECT    c.card_type ,
                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                    SUM(( CASE a.sell_way  WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END )) AS sale_money ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.sale_id,
                    a.sale_man,
                    d.sale_name,
                    dbo.fn_get_branch_name(c.branch_no) AS branch_name
          FROM      t_rm_saleflow a
                    --,t_rm_vip_info c ,
                    --t_bd_item_info b,
                    --t_rm_saleman d
                    join t_rm_vip_info c  on c.card_id = a.card_id
                    join t_bd_item_info b on b.item_no = a.item_no
					join t_bd_branch_info bd on bd.branch_no = c.branch_no 
                    left join t_rm_saleman d on d.sale_id = c.sale_id
                    {0}
          GROUP BY  c.card_type ,
                    c.card_id ,
                    c.card_no ,
                    c.vip_name ,
                    c.sale_id,
                    a.sale_man,
                    d.sale_name,
                    c.branch_no
        ) aa
{1}";

            // Clauses on individual sale, member and item rows, placed inside the grouped query.
            StringBuilder joinStr = new StringBuilder();
            // Clauses on the netted sale_money, applied after grouping.
            StringBuilder havingStr = new StringBuilder();

            // A clause is added only when the key exists and its trimmed text is not empty;
            // GetParams repeats the same test, so the placeholder and its parameter appear
            // together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND a.oper_date <= @endDate ");
            }

            // LIKE plus the trailing "%" that GetParams appends makes this a prefix match: "80"
            // matches card ids that start with "80".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND c.card_id LIKE @card_id");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND c.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND c.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters on the branch where the sale happened; vipbranch_no below filters on the
                // branch that issued the card.
                joinStr.Append(" AND a.branch_no LIKE @branch_no");
            }

            //卡发行门店
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND c.branch_no LIKE @vipbranch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Item class and brand filters work through the joined item info row b, so they
                // restrict which sale lines count toward the total.
                joinStr.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND b.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            //最小消费
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                 && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // A text of exactly "0" means no lower bound. The test compares text, so "0.00"
                // still adds a ">= 0" bound. The bound applies to the net total, so a card netting
                // 70 passes a minimum of 50.
                havingStr.Append(" AND aa.sale_money >=@min_money");
            }

            //最大消费
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
                && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                havingStr.Append(" AND aa.sale_money <=@max_money");
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                joinStr.Append(" AND c.mobile LIKE @mobile");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Correlated subquery that keeps sale rows whose branch's class code starts with
                // the given prefix.
                joinStr.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            //数据权限
            if (currentOperId != "1001")
            {
                // The grant list is computed once and used in both permission blocks below. This
                // whole block runs only when the operator id is not "1001".
                string grantBranchsStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //导购条件
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // Limits the report to members whose assigned salesperson is @sale_id.
                    // GetParams sends "" when sale_id is absent, which matches only an empty
                    // sale_id.
                    joinStr.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    // The returned text is spliced verbatim into an IN list, so it must already be
                    // a valid SQL value list.
                    string activeVips = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For an area login at branch "0000", members are limited by the active card
                    // types. Without those, they are limited by the first four characters of the
                    // issuing branch against the grant list. An empty grant list adds "1=2" and
                    // returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(activeVips))
                        {
                            joinStr.Append(" and c.card_type in (" + activeVips + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranchsStr))
                                joinStr.Append(" AND left(c.branch_no,4) IN(" + grantBranchsStr + ")");
                            else
                                joinStr.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(activeVips))
                        {
                            joinStr.Append(" and c.card_type in (" + activeVips + ") ");
                        }
                        else
                        {
                            // Trade type "1" compares branch_header and branch_no to the grant
                            // text with "=", so that text is used as a single value. IsVipOnly is
                            // read without a ContainsKey check, so on this path the conditions
                            // must carry it.
                            if (currentBranchTradeType == "1")
                            {
                                //参照总部逻辑
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // With IsVipOnly "0", members whose issuing branch has
                                    // isviponly '0' are added to the members of the headed
                                    // branches.
                                    joinStr.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchsStr + " or (trade_type = '1' and branch_no ="+ grantBranchsStr + ") ) )");
                                }
                                else
                                {
                                    joinStr.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchsStr + " or (trade_type = '1' and branch_no =" + grantBranchsStr + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" keeps members of branches
                                // flagged isviponly '0'. Any other value keeps only flagged
                                // branches that are also in the grant list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    joinStr.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    joinStr.Append(" AND bd.isviponly='1'");
                                    joinStr.Append(" AND c.branch_no IN(" + grantBranchsStr + ")");
                                }
                            }
                        }
                        
                    }
                }

                // A second, separate restriction on where the sale happened (a.branch_no), which
                // is skipped for an area login at "0000". It applies when the system value
                // vip_otherbranch_qty is "0" (also the default passed in) or when IsVipOnly is
                // "1".
                if (!(currentBranchNo == "0000" && isAreaLogin))
                {
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim()=="1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchsStr))
                        {
                            // A branch header may see sales from the branches it heads and from
                            // trade-type-1 branches matching the grant text. Other branches
                            // compare the first four characters of the sale branch with the grant
                            // list.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                joinStr.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchsStr + " or (trade_type = '1' and branch_no =" + grantBranchsStr + ") )");
                            }
                            else
                            {
                                joinStr.Append(" AND left(a.branch_no,4) IN(" + grantBranchsStr + ")");
                            }
                        }
                        else
                            joinStr.Append(" AND 1=2");
                    }
                }
            }

            // Item data rights are checked for every operator, including the one that skips the
            // block above. When price data authorization is off, no item restriction is added.
            bool usePriceDataGrant = UsePriceDataAuthorization();
            DataRightType dataRigthType;
            string clsnos = "";
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRigthType, out clsnos);
            if (usePriceDataGrant)
            {
                if (hasDataGrant)
                {
                    // Only Brand and ItemCategory rights add a clause; any other right type adds
                    // nothing. clsnos is spliced into the IN lists as-is.
                    if (dataRigthType == DataRightType.Brand)
                    {
                        //品牌数据权限
                        string brandRule = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // Rule "1" matches whole brand codes. Otherwise the first two or the first
                        // one characters are compared, so brand "0312" passes a list holding "03"
                        // or "0".
                        if (brandRule == "1")
                        {
                            joinStr.AppendFormat(" AND (b.item_brand IN({0})) ", clsnos);
                        }
                        else
                        {
                            joinStr.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", clsnos);
                        }
                    }
                    else if (dataRigthType == DataRightType.ItemCategory)
                    {
                        //商品品类权限
                        joinStr.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", clsnos);
                    }
                }
                else
                {
                    // Authorization is on but the operator has no data grant, so the query returns
                    // no rows.
                    joinStr.Append(" AND 1=2");
                }
            }

            // With no row conditions at all, {0} becomes empty and the inner query runs
            // unfiltered.
            string joinCondition = joinStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", joinStr.ToString()) : "";
            // Uses WHERE because it targets columns of the derived table aa.
            string havingCondition = havingStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", havingStr.ToString()) : "";

            // string.Format fills {0} and {1}; any literal brace added to the SQL text or to the
            // clauses in sqlFormat would break this call.
            string result = string.Format(sqlFormat, joinCondition, havingCondition);
            return result;
        }

        /// <summary>
        /// Aggregate expression over the report's netted sale_money column.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Builds one parameter for each placeholder GetSqlString may emit. The time argument caps
        /// end dates that reach today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text does not convert to a date, a fixed early default is used, so the
                // bound stays open-ended.
                DateTime? bdate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bdate.HasValue)
                    beginDate = bdate.Value;

                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? edate = conditions["endDate"].ToObject<DateTime?>();
                // Used only when the text does not convert to a date, giving a far-future bound.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (edate.HasValue)
                {
                    // An end day of today or later is replaced by time when time is given, so the
                    // range stops there. A past end day is widened to 23:59:59 of that day so all
                    // of its sales are included.
                    if (DateTime.Compare(edate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = edate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended "%" pairs with the LIKE in GetSqlString to make a prefix match;
                // every text filter below does the same.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //卡发行门店
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // Sent as a decimal so it compares numerically with the aggregated sale_money.
                parameters.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
                && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                parameters.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing or null sale_id becomes an empty string. The parameter is added
                // whenever sale_flag is true, even where GetSqlString does not use it.
                string saleId = conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : "";
                parameters.Add(new SqlParameter("@sale_id", saleId));
            }
            return parameters;
        }

        /// <summary>
        /// By default, rows are listed from the highest net sales to the lowest.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
}
