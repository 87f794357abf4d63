/*
 * Builds the query of the VIP-member item summary report. Sale flows with spec_flag 'VPS' are
 * joined to their member, item and the member's issuing branch, summed per item in an inner query,
 * and the item totals are then filtered by money bounds in an outer query. GetSqlString fills the
 * inner WHERE ({0}) with joins, prefix filters, operator scope and product rights, and fills the
 * outer WHERE ({1}) only with the min_money and max_money tests. GetParams supplies the @values
 * for both, and GetSumSqlString and GetDefaultSort work on the outer columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleItemSumAppService : BaseReportAppService<RptVipPlusSaleItemSumDTO>
    {

        /// <summary>
        /// Asked whether VIP management by area is active; a non-empty answer switches member
        /// filtering to card types.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPlusSaleItemSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }


        /// <summary>
        /// The branch arguments pick the scope path: "0000" with area login, or any other branch
        /// number. Branch "0000" without area login adds no member or selling-branch restriction.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query signs the lines: sell_way 'B' is negated and 'C' adds quantity but
            // no money. Example for one item: lines (A, qty 5, money 50) and (B, qty 1, money 10)
            // give sale_qty 4 and sale_money 40. Because the outer WHERE acts on these totals, a
            // min_money of 50 drops this item even though one line reached 50.
            string sql = @"
  SELECT item_no ,
        item_name ,
        sale_money ,
        sale_qty ,
        item_size ,
        unit_no
 FROM   ( SELECT    b.item_no ,
                    b.item_name ,
                    b.item_size ,
                    b.unit_no ,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
          FROM      t_rm_saleflow a ,
                    t_rm_vip_info c ,
                    t_bd_item_info b,
					t_bd_branch_info as bd 
                    {0}
          GROUP BY  b.item_no ,
                    b.item_name ,
                    item_size ,
                    unit_no
        ) aa
{1}";

            // Predicates for the inner query, placed after its 'WHERE 1=1'.
            StringBuilder saleConditions = new StringBuilder();
            // Predicates on the per-item totals aa.sale_money. When no money bound is given it
            // stays empty and no outer WHERE is written.
            StringBuilder moneyConditions = new StringBuilder();

            // Always first, so the inner WHERE clause is always emitted.
            saleConditions.Append(" AND a.spec_flag='VPS' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND a.oper_date <= @endDate ");
            }
            // Join predicates for the comma-listed tables; without them the FROM would be a cross
            // product. bd is the member's issuing branch (c.branch_no), not the selling one.
            saleConditions.Append(" AND c.card_id = a.card_id");
            saleConditions.Append(" AND b.item_no = a.item_no");
            saleConditions.Append(" AND bd.branch_no = c.branch_no");
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND c.card_type LIKE @card_type");
            }
            // branch_no filters the selling branch a.branch_no; vipbranch_no filters the member's
            // issuing branch c.branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                saleConditions.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            // A bound of "0" or blank is skipped, matching the test in GetParams, so @min_money
            // and @max_money exist exactly when they are referenced.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                moneyConditions.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                moneyConditions.Append(" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Correlated on a.branch_no: the selling branch's branch_clsno must start with the
                // given prefix.
                saleConditions.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            // The scope rules below apply only to operators whose id is not "1001".
            if (currentOperId != "1001")
            {
                // Used verbatim inside IN(...) and after '=', so it must already be SQL list text.
                // An empty result leads to 1=2 wherever it is checked.
                string isGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // sale_flag limits members to c.sale_id = @sale_id and skips the area and branch
                // member rules; the selling-branch rule below still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    saleConditions.Append(" and( c.sale_id = @sale_id ) ");
                }
                else
                {
                    string vipActiveCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vipActiveCardType))
                        {
                            saleConditions.Append(" and c.card_type in (" + vipActiveCardType + ") ");
                        }
                        else
                        {
                            // Area login without card-type management keeps members whose issuing
                            // branch's first four characters are granted. Otherwise 1=2 returns no
                            // rows.
                            if (!string.IsNullOrEmpty(isGrantBranch))
                                saleConditions.Append(" AND left(c.branch_no,4) IN(" + isGrantBranch + ")");
                            else
                                saleConditions.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipActiveCardType))
                        {
                            saleConditions.Append(" and c.card_type in (" + vipActiveCardType + ") ");
                        }
                        else
                        {
                            // trade_type "1" sees members of branches headed by isGrantBranch, or
                            // of isGrantBranch itself when its trade_type is "1". IsVipOnly "0"
                            // also admits members of isviponly='0' branches. IsVipOnly is read
                            // without a ContainsKey test, so requests on this path must send it.
                            if (currentBranchTradeType == "1")
                            {
                                //经营方式：联营
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    saleConditions.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + isGrantBranch + " or (trade_type = '1' and branch_no =" + isGrantBranch + ") ) )");
                                }
                                else
                                {
                                    saleConditions.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + isGrantBranch + " or (trade_type = '1' and branch_no =" + isGrantBranch + ") )");
                                }
                            }
                            else
                            {

                                //经营方式：直营等
                                //按照共享会员与否进行条件查询
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Other trade types: IsVipOnly "0" keeps members of
                                    // isviponly='0' branches. Otherwise it keeps only
                                    // isviponly='1' branches that are also granted.
                                    saleConditions.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    saleConditions.Append(" AND bd.isviponly='1'");
                                    saleConditions.Append(" AND c.branch_no IN(" + isGrantBranch + ")");
                                }
                            }
                        }
                    }
                }
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Selling-branch restriction, applied when vip_otherbranch_qty is "0" or
                    // IsVipOnly is "1"; otherwise sales at any branch count.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(isGrantBranch))
                        {
                            // A header branch sees sales at the branches it heads, and others only
                            // at the granted ones. Both compare the first four characters of
                            // a.branch_no.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                saleConditions.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + isGrantBranch + " or (trade_type = '1' and branch_no =" + isGrantBranch + ") )");
                            }
                            else
                            {
                                saleConditions.Append(" AND left(a.branch_no,4) IN(" + isGrantBranch + ")");
                            }
                        }
                        else
                        {
                            saleConditions.Append(" AND 1=2");
                        }
                    }
                }
            }

            // Product data rights apply to every operator, "1001" included.
            bool priceDataIsGrant = UsePriceDataAuthorization();
            DataRightType brightType = default(DataRightType);
            string brightValue = null;
            // brightType and brightValue matter only when priceDataIsGrant is true and the check
            // succeeds.
            bool isBGrant = CheckDataGrant(currentOperId, out brightType, out brightValue);
            if (priceDataIsGrant)
            {
                if (isBGrant)
                {
                    if (brightType == DataRightType.Brand)
                    {
                        string isOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When brand_one_level_6bit is "1", whole brand codes are compared with
                        // brightValue. Otherwise a brand passes when its first one or two
                        // characters are listed; e.g. "0305" passes for "03" or "0".
                        if (isOneLevel == "1")
                        {
                            saleConditions.AppendFormat(" AND (b.item_brand IN({0})) ", brightValue);
                        }
                        else
                        {
                            saleConditions.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brightValue);
                        }
                    }
                    else if (brightType == DataRightType.Item)
                    {
                        // DataRightType.Item applies the same prefix rule to item_clsno; other
                        // right types add no product filter.
                        saleConditions.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brightValue);
                    }
                }
                else
                {
                    // Price data authorization on but no grant: 1=2 yields no rows.
                    saleConditions.Append(" AND 1=2");
                }
            }


            string saleCond = saleConditions.Length > 0 ? string.Format(" WHERE 1=1 {0}", saleConditions.ToString()) : "";
            // Without money bounds, the {1} slot gets an empty string and the outer query returns
            // every item total.
            string moneyCond = moneyConditions.Length > 0 ? string.Format(" WHERE 1=1 {0}", moneyConditions.ToString()) : "";
            // {0} goes into the inner query and {1} after the derived table aa.
            string sqlS = string.Format(sql, saleCond, moneyCond);

            return sqlS;
        }

        protected override string GetSumSqlString()
        {
            // Evaluated on the outer rows; the names match the sale_qty and sale_money columns of
            // the outer SELECT.
            string sql = @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Uses the same presence tests as GetSqlString, so each @name written there receives a
            // value.
            List<SqlParameter> listParam = new List<SqlParameter>();

            DateTime? dateTimeValue;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dateTimeValue = conditions["beginDate"].ToObject<DateTime?>();

                DateTime tempValue = new DateTime(1900, 1, 1, 0, 0, 0);

                if (dateTimeValue.HasValue)
                    tempValue = dateTimeValue.Value;

                listParam.Add(new SqlParameter("@beginDate", tempValue));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateTimeValue = conditions["endDate"].ToObject<DateTime?>();

                DateTime tempValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateTimeValue.HasValue)
                {
                    //当前系统日期之前的则使用结束日期时间(24:00:00)查询数据
                    if (DateTime.Compare(dateTimeValue.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // Example: an end date of today or later with time given is bounded by
                        // time. A past end date D, or any end date when time is null, becomes D
                        // 23:59:59.
                        tempValue = time.Value;
                    }
                    else
                    {
                        // Midnight plus 23h 59m 59s, so the inclusive <= covers the whole chosen
                        // day.
                        tempValue = dateTimeValue.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                listParam.Add(new SqlParameter("@endDate", tempValue));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus '%' gives prefix matching; e.g. "01" matches "0101".
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // "0" and blank mean no bound. The comparison is textual, so "0.00" is passed as a
            // zero bound. The value is converted to decimal for the numeric comparison with
            // aa.sale_money.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                listParam.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                listParam.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Added on every call; an absent or null sale_id becomes the empty string. The query
            // refers to @sale_id only when sale_flag is true for an operator other than "1001".
            listParam.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));

            return listParam;
        }

        protected override string GetDefaultSort()
        {
            // Items with the largest sales amount first when no sort is requested.
            return "sale_money desc";
        }
    }
}
