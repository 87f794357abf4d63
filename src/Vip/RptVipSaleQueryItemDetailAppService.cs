/*
 * Builds the query behind a member-sales report with one row per sold item line on a member card,
 * joining sales flow to item, card, branch, salesperson and mother-baby data. The four overrides
 * supply the base report class with the SQL text, its parameter values, the totals expression and
 * the default sort. GetSqlString and GetParams test each condition key with the same check, so
 * every @placeholder added to the SQL gets a matching SqlParameter. GetSqlString also limits rows
 * by the caller's branch, card-type and item data permissions, read from system settings.
 * InsertLog separately writes one export entry to the operator log.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Vip
{
	///<summary>
	///会员消费查询-商品消费明细。
	///</summary>
	public class RptVipSaleQueryItemDetailAppService : BaseReportAppService<RptVipSaleQueryItemDetailDTO>
	{
        /// <summary>
        /// Created per instance in the constructor; GetSqlString uses it only to fetch the card
        /// types the operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipSaleQueryItemDetailAppService()
        {
            _sysVipSet = new VipSettingService(); 
        }
		#region 报表接口实现
		/// <summary>
		/// 获得标准SQL
		/// </summary>
		protected override string GetSqlString             (Dictionary<string, JToken> conditions
                                                          , string currentOperId
                                                          , string currentBranchNo
                                                          , string currentBranchTradeType
                                                          , bool isAreaLogin
                                                          , string currentAreaNo)
		{
            // _isShow picks one of two templates; both leave {0} for the WHERE clause built below.
            string sqlTemplate = string.Empty;
            // _isShow comes from the rptsale_vip setting; only this template joins t_rm_vip_type
            // and returns type_id and type_name.
            if (_isShow)
            {
                // avg_amt is the margin, negated for sell_way 'B': sale_money 100, cost_price 6,
                // qnty 10 gives 100-60=40, or -40 for 'B'. For 'C' sale_money shows 0 but avg_amt
                // keeps the computed margin. branch_no shows only the first four characters of the
                // sale branch.
                sqlTemplate = @"
SELECT 
        a.cost_price as cost_amt,
        ( CASE a.sell_way WHEN 'B' THEN -1 ELSE 1 END )*(a.sale_money-(a.cost_price*a.sale_qnty))  as avg_amt, 
        a.flow_id ,
        a.flow_no ,
        LEFT(a.branch_no, 4) AS branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.item_no ,
        b.item_name ,
        a.source_price ,
        a.sale_price ,
        ( CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END ) AS sale_qnty ,
        ( CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END ) AS sale_money ,
        a.sell_way ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.sale_man ,
        a.oper_date ,
        a.shift_no ,
        b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        b.item_brand ,
        b.unit_no,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname ,
        a.card_no ,
        f.type_id,
        f.type_name,
        d.vip_name ,
        d.birthday ,
        d.vip_add ,
        d.vip_tel ,
        d.mobile ,
        dbo.fn_get_oper_name(d.oper_id) AS oper_name1 ,
        a.item_barcode ,
        CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date ,
        CONVERT(VARCHAR(10), a.valid_date, 121) AS valid_date ,
        dbo.fn_get_branch_name(d.branch_no) AS card_issuer_branch_name,
        isnull(e.sale_name,'') sale_name,
		m.baby_birthday,
		m.pre_birthdate 
FROM    t_rm_saleflow a with(nolock)
        join t_bd_item_info b with(nolock) on  b.item_no = a.item_no
        join t_rm_vip_info d  with(nolock) on a.card_id = d.card_id
		join t_rm_vip_type f with(nolock) on d.card_type = f.type_id
		join t_bd_branch_info as bd with(nolock) on bd.branch_no = d.branch_no
        left join t_rm_saleman e with(nolock) on e.sale_id=d.sale_id 
        left join t_rm_vip_info_spec_mombaby m with(nolock) on m.card_id = a.card_id 
{0}";
            }
            else
            {
                // Same columns and joins as the other template, minus the card-type join and its
                // two columns.
                sqlTemplate = @"
SELECT 
        a.cost_price as cost_amt,
        ( CASE a.sell_way WHEN 'B' THEN -1 ELSE 1 END )*(a.sale_money-(a.cost_price*a.sale_qnty))  as avg_amt, 
        a.flow_id ,
        a.flow_no ,
        LEFT(a.branch_no, 4) AS branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.item_no ,
        b.item_name ,
        a.source_price ,
        a.sale_price ,
        ( CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END ) AS sale_qnty ,
        ( CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END ) AS sale_money ,
        a.sell_way ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.sale_man ,
        a.oper_date ,
        a.shift_no ,
        b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        b.item_brand ,
        b.unit_no,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname ,
        a.card_no ,
        d.vip_name ,
        d.birthday ,
        d.vip_add ,
        d.vip_tel ,
        d.mobile ,
        dbo.fn_get_oper_name(d.oper_id) AS oper_name1 ,
        a.item_barcode ,
        CONVERT(VARCHAR(10), a.produce_date, 121) AS produce_date ,
        CONVERT(VARCHAR(10), a.valid_date, 121) AS valid_date ,
        dbo.fn_get_branch_name(d.branch_no) AS card_issuer_branch_name,
        isnull(e.sale_name,'') sale_name,
		m.baby_birthday,
		m.pre_birthdate 
FROM    t_rm_saleflow a with(nolock)
        join t_bd_item_info b with(nolock) on  b.item_no = a.item_no
        join t_rm_vip_info d  with(nolock) on a.card_id = d.card_id
		join t_bd_branch_info as bd with(nolock) on bd.branch_no = d.branch_no
        left join t_rm_saleman e with(nolock) on e.sale_id=d.sale_id 
        left join t_rm_vip_info_spec_mombaby m with(nolock) on m.card_id = a.card_id 
{0}";
            }          
			// Every fragment starts with AND, so they can be joined in any order behind the WHERE
			// 1=1 prefix added at the end.
			StringBuilder condSql = new StringBuilder();
			StringBuilder sumSql = new StringBuilder();
			#region 通过条件获取相关的sql

			// A key counts only if it is present and not blank after trimming; GetParams uses the
			// same test so the @beginDate parameter exists exactly when this clause is added.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND a.oper_date >= @beginDate ");
			}

			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND a.oper_date <= @endDate ");
			}
			// card_date selects a one-day window of card issue dates; GetParams derives
			// @card_end_date from the same value.
			if (conditions.ContainsKey("card_date") && !string.IsNullOrEmpty(conditions["card_date"].ToObject<string>().Trim()))
			{
				condSql.Append(" and d.oper_date >= @card_date and d.oper_date < @card_end_date  ");
			}

			// These LIKE filters act as prefix matches, because GetParams appends "%" to each
			// value.
			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
			{
                    condSql.Append(" AND d.card_id LIKE @card_id");
			}

		    if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
			{
                    condSql.Append(" AND d.card_no LIKE @card_no");
			}

			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND d.card_type LIKE @card_type");
			}

			// Filters on the full sale branch number, not the four-character branch_no shown in
			// the result.
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND a.branch_no LIKE @branch_no");
			}

            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                condSql.Append(" AND d.branch_no LIKE @vipbranch_no");
            }

			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND a.item_no LIKE @item_no");
			}

			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND b.item_clsno LIKE @item_clsno");
			}

            // With brand_one_level_6bit set to "1" the brand must match exactly; otherwise it is a
            // prefix match. GetParams reads the same setting to decide whether to append "%".
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    condSql.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    condSql.Append(" AND b.item_brand like @item_brand");
                }
            }

			if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND a.item_barcode LIKE @item_barcode");
			}

			if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND a.oper_id LIKE @oper_id");
			}

			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND (a.sale_man LIKE @sale_man)");
			}

			if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND d.mobile LIKE @mobile");
			}

			// The subquery is correlated on a.branch_no, so it keeps sales whose own branch has a
			// class number starting with the given value.
			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				condSql.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
			}
            // The baby-birthday and expected-date bounds apply to the left-joined mother-baby row,
            // so any of them drops cards that have no such row.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                condSql.Append(" AND m.baby_birthday >=@start_babybirth");
            }
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                condSql.Append(" AND m.baby_birthday <=@end_babybirth");
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                condSql.Append(" AND m.pre_birthdate >=@start_edc");
            }
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                condSql.Append(" AND m.pre_birthdate <=@end_edc");
            }
			#endregion
            #region 数据权限处理

            // Operator "1001" skips the whole branch and card-type permission block below.
            if (currentOperId != "1001")
            {
                string grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                
                // With sale_flag true, only cards tied to the salesperson in @sale_id are kept,
                // and the card-type and issuing-branch checks in the else branch are skipped.
                if(conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    condSql.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is put as is inside an IN (...) list, so it must already
                    // be a valid SQL value list.
                    string cardTypeGranted = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" with area login is restricted only when vip_otherbranch_qty is
                    // "0" or IsVipOnly is "1". Branch "0000" without area login gets no
                    // restriction here.
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        // IsVipOnly is read with the indexer, so the key must exist whenever
                        // vip_otherbranch_qty is not "0".
                        if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                        {
                            // Card-type grants take priority; only without them does the filter
                            // fall back to granted sale branches, and with neither, "1=2" returns
                            // no rows.
                            if (!string.IsNullOrEmpty(cardTypeGranted))
                            {
                                condSql.Append(" and d.card_type in (" + cardTypeGranted + ") ");
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(grantBranchNo))
                                    condSql.Append(" AND left(a.branch_no,4) IN(" + grantBranchNo + ")");
                                else
                                    condSql.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For any other branch, the card-type grant again comes first; otherwise
                        // the issuing branch of the card is checked.
                        if (!string.IsNullOrEmpty(cardTypeGranted))
                        {
                            condSql.Append(" and d.card_type in (" + cardTypeGranted + ") ");
                        }
                        else
                        {
                            // For trade type "1", granted branches cover branches whose header is
                            // grantBranchNo plus grantBranchNo itself when it has trade type "1".
                            // IsVipOnly "0" also lets through cards from branches with isviponly
                            // '0'.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condSql.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") ) )");
                                }
                                else
                                {
                                    condSql.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" keeps cards from branches
                                // with isviponly '0'; "1" keeps only cards issued by granted
                                // branches marked isviponly '1'.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condSql.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    condSql.Append(" AND bd.isviponly='1'");
                                    condSql.Append(" AND d.branch_no IN(" + (grantBranchNo) + ")");
                                }
                            }
                        }
                    }
                }

                // This second filter limits the sale branch, while the block above limits the
                // card; both can apply to the same query.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin == true))
                {
                    // Same setting and IsVipOnly test as the area-login case above, so IsVipOnly
                    // must be present here as well.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            // For a header branch the allowed sale branches are its subordinates
                            // and itself; otherwise only grantBranchNo. Both compare the first
                            // four characters of a.branch_no.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                condSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                            }
                            else
                            {
                                condSql.Append(" AND left(a.branch_no,4) IN(" + (grantBranchNo) + ")");
                            }
                        }
                        else
                        {
                            // No granted branch means no visible sales, so "1=2" empties the
                            // result.
                            condSql.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion

            #region 商品数据权限

            //商品数据权限
            bool isPassPriceDataGrant = this.UsePriceDataAuthorization();
            DataRightType dataRightType = default(DataRightType);
            string dataRightGratned = null;
            // CheckDataGrant runs even when price-data authorization is off, but its results are
            // used only when it is on.
            bool isPriceDataGrantValid = CheckDataGrant(currentOperId, out dataRightType, out dataRightGratned);
            // When authorization is on but no valid grant exists, "1=2" hides every row rather
            // than showing unfiltered data.
            if (isPassPriceDataGrant)
            {
                if (isPriceDataGrantValid)
                {
                    // dataRightGratned is inserted as is into IN lists; {0} appears twice in each
                    // format string, so the same list is used for both prefix lengths.
                    if (dataRightType == DataRightType.Brand)
                    {
                        var brandOneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel6bit == "1")
                        {
                            condSql.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightGratned);
                        }
                        else
                        {
                            // A granted brand code matches items whose brand starts with it when
                            // the code has one or two characters, e.g. a grant of 1 matches brand
                            // 1xxx via left(...,1).
                            condSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightGratned);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        // Category grants use the same one- or two-character prefix rule on the
                        // item class number.
                        condSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightGratned);
                    }
                }
                else
                {
                    // Authorization is required but no valid grant exists, so no rows are
                    // returned.
                    condSql.Append(" AND 1=2");
                }
            }

            #endregion

			// With no conditions the query has no WHERE clause at all.
			string mainConditions = condSql.Length > 0
				? string.Format(" WHERE 1=1 {0}", condSql.ToString()) : "";
			string mainSumConditions = sumSql.Length > 0
				? string.Format(" WHERE 1=1 {0}", sumSql.ToString()) : "";
			// The template has only the {0} slot, so only mainConditions ends up in the SQL.
			string result = string.Format(sqlTemplate, mainConditions, mainSumConditions);
			return result;
		}
		/// <summary>
		/// 在GetSqlString方法返回的标准SQL基础上，获得相应的统计数据（统计字段）
		/// 如:SUM(sale_qnty)
		/// </summary>
		/// <returns></returns>
		protected override string GetSumSqlString()
		{
			// Totals run over the signed columns from GetSqlString, so 'B' lines reduce the
			// quantity, amount and margin totals, and 'C' lines add no amount.
			return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money,SUM(avg_amt) AS avg_amt";
		}

		/// <summary>
		/// 根据参数集合conditions生成参数对象
		/// </summary>
		protected override List<SqlParameter> GetParams                    (Dictionary<string, JToken> conditions
                                                                           , DateTime? time)
		{
			// Each block mirrors a clause in GetSqlString and must keep the same key test, or the
			// SQL will reference a parameter that is missing.
			List<SqlParameter> parameters = new List<SqlParameter>();
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				// If the value converts to null, the bound falls back to the start of 1900, which
				// leaves the lower end open.
				DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
				DateTime beginOperDate = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate.HasValue) beginOperDate = beginDate.Value;
				parameters.Add(new SqlParameter("@beginDate", beginOperDate));
			}

			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				// The upper bound defaults to year 9999 when the value converts to null, leaving
				// the range open at the top.
				DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
				DateTime endOperDate = new DateTime(9999, 1, 1, 0, 0, 0);
				if (endDate.HasValue)
				{
                    // For today or a later day, a supplied time becomes the cut-off; otherwise the
                    // end of the chosen day is used.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0
                        && time.HasValue)
					{
						endOperDate = time.Value;
					}
					else
					{
						// A date D becomes D 23:59:59, so sales during that last second are
						// included, but later fractions of a second are not.
						endOperDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
					}
				}
				parameters.Add(new SqlParameter("@endDate", endOperDate));
			}
			// The card issue window starts at D and @card_end_date is D 23:59:59; the SQL uses <
			// for the end, so that final second is left out.
			if (conditions.ContainsKey("card_date") && !string.IsNullOrEmpty(conditions["card_date"].ToObject<string>().Trim()))
			{
				DateTime? beginDate = conditions["card_date"].ToObject<DateTime?>();
				DateTime beginOperDate = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate.HasValue) beginOperDate = beginDate.Value;
				parameters.Add(new SqlParameter("@card_date", beginOperDate));

				// Only reached when card_date is non-empty, so the 9999 fallback applies only if
				// the value converts to null.
				DateTime endOperDate = new DateTime(9999, 1, 1, 0, 0, 0);
				if (beginDate.HasValue)
				{
					endOperDate = beginDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
				}
				parameters.Add(new SqlParameter("@card_end_date", endOperDate));
			}

			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// Trimming then appending "%" makes a prefix pattern: "01" becomes "01%".
				parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
			}

            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Typed VarChar with size 40; the card_no, card_id and mobile parameters below are
                // sized at 20.
                SqlParameter param = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                parameters.Add(param);
            }

			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
                // Reads the same setting as GetSqlString: "1" means exact brand with no "%",
                // anything else means a prefix pattern.
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
			}

			if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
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
				SqlParameter param = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
				param.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
				parameters.Add(param);
			}

			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
			{
				SqlParameter param = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
				param.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
				parameters.Add(param);
			}

			if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
			{
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
			}

			if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
			{
				SqlParameter param = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
				param.Value = conditions["mobile"].ToObject<string>().Trim() + "%";
				parameters.Add(param);
			}

			if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
			}
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // @sale_id is the string form of the sale_id token, or an empty string when the
                // key is absent or its value is null.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            // The baby-birthday and expected-date bounds use the same fallbacks as the sale dates:
            // a 1900 start, and a 9999 or day-end 23:59:59 finish.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["start_babybirth"].ToObject<DateTime?>();
                DateTime beginOperDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginOperDate = beginDate.Value;
                parameters.Add(new SqlParameter("@start_babybirth", beginOperDate));
            }
            // Unlike endDate, this bound ignores the time argument and always extends to the end
            // of the chosen day.
            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["end_babybirth"].ToObject<DateTime?>();
                DateTime endOperDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    endOperDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@end_babybirth", endOperDate));
            }
            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["start_edc"].ToObject<DateTime?>();
                DateTime beginOperDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginOperDate = beginDate.Value;
                parameters.Add(new SqlParameter("@start_edc", beginOperDate));
            } 
            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["end_edc"].ToObject<DateTime?>();
                DateTime endOperDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    endOperDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@end_edc", endOperDate));
            }

			return parameters;
		}

		/// <summary>
		/// 获得默认排序字符串
		/// </summary>
		/// <returns>默认排序字符串</returns>
		protected override string GetDefaultSort()
		{
            // sale_money is signed in the SQL, so 'B' lines sort below every ordinary sale.
            return "sale_money desc";
		}
		#endregion
        /// <summary>
        /// Static, so one service object is shared by every instance; it must be initialised before
        /// _isShow, which reads it.
        /// </summary>
        static ISysSettingService _sysSettingService = new SysSettingService();
        /// <summary>
        /// Read once per instance when it is created, so a changed rptsale_vip setting applies only
        /// to instances created afterwards.
        /// </summary>
        private bool _isShow = _sysSettingService.GetSystemValByVarId("rptsale_vip", "0", true) == "1";
       
        #region 导出日志记录
        //记录日志
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            // Logging is skipped entirely unless open_sysfile_log is enabled.
            ISysSettingService systemSettingService = new SysSettingService();
            bool bl = systemSettingService.ShowSysVarId("open_sysfile_log");
            if (!bl)
            {
                return;
            }
            string subSys = "会员消费查询";
            string desc = string.Format("用户{0}，登录机构{1}在会员消费查询-商品消费明细进行了导出操作", OperId, LoginBranchNo);
            string modifyType = "U";
            string modifyValues = "";
            string tableName = "t_rm_vip_info";

            // The statement uses only named parameters; every value below is bound rather than put
            // into the text.
            StringBuilder insert = new StringBuilder();
            insert.AppendFormat(
                        @"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            insert.AppendFormat(@") values (");
            insert.AppendFormat(@"@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            insert.AppendFormat(@") ");
            // The transaction wraps a single insert; on failure it is rolled back and the caller
            // is told through err.
            var trans = Repository.Database.BeginTransaction();
            try
            {
                // A null OperId or LoginBranchNo is stored as DBNull; modify_values is cut by
                // GetSubString to fit 30 units.
                base.Repository.Database.ExecuteSqlCommand(insert.ToString(),
                    new SqlParameter("@oper_date", DateTime.Now),
                    new SqlParameter("@oper_id", (object)OperId ?? DBNull.Value),
                    new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", subSys + "-导出"),
                    new SqlParameter("@branch_no", (object)LoginBranchNo ?? DBNull.Value),
                    new SqlParameter("@description", desc),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", "U"),
                    new SqlParameter("@modify_values", GetSubString(modifyValues, 30)),
                    new SqlParameter("@table_name", tableName));
                trans.Commit();
            }
            catch (Exception ex)
            {
                // err is set only on failure; on success the caller's value is left as it was.
                err = ex.ToString();
                trans.Rollback();
            }
        }
        private string GetSubString(string str, int length)
        {
            string temp = str;
            int count = 0;
            int strCount = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                // The regex is applied to one character at a time, so the + only ever matches that
                // single character.
                if (System.Text.RegularExpressions.Regex.IsMatch(temp.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    count = count + 2; //如果是汉字，占用2个字节长度
                }
                else
                {
                    count = count + 1; //非汉字字符,占用1个字节长度
                }
                // strCount grows only while the running total still fits, so it ends as the number
                // of characters that fit.
                if (count <= length)
                {
                    strCount = strCount + 1; //当该字节长度小于限定的长度，则截取字符串+1，以便截取到限定长度的字符串
                }
                //当统计的字符串字节长度大于限定长度时，则截取该子字符串
                if (count > length)
                {
                    // With length 5, "ab中文c" counts 1, 2, 4, then 6 at 文, so the result is
                    // "ab中.."; the ".." is not counted toward the limit.
                    return temp.Substring(0, strCount) + "..";
                }

            }
            // The whole string fits, so it is returned unchanged without "..", and an empty string
            // comes back as is.
            return temp;
        }
        #endregion

	}
}
