/*
 * Builds the per-line query of the VIP-member sale detail report: every sale flow with spec_flag
 * 'VPS', joined to its item, its member, the member's issuing branch and the member's salesperson.
 * It also supplies the parameters, totals and default order that BaseReportAppService needs.
 * GetSqlString collects AND predicates from optional prefix filters, the operator's member and
 * selling-branch scope, and product data rights, then places them after 'WHERE 1=1' in the
 * template. GetParams has to supply a value for every @name that ends up in that WHERE clause,
 * under the same presence tests.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员会员加价销售明细表应用服务
    /// </summary>
    public class RptVipPlusSaleItemDetailAppService: BaseReportAppService<RptVipPlusSaleItemDetailDTO>
    {
        /// <summary>
        /// Used to ask whether VIP management by area is active, which switches member filtering
        /// from branches to card types.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPlusSaleItemDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// 获取查询SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店贸易类型</param>
        /// <param name="isAreaLogin">是否大区级登录</param>
        /// <param name="currentAreaNo">所在大区</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Quantity and money are signed: sell_way 'B' lines are negated and 'C' lines carry no
            // money. avg_amt is signed money minus cost_price times signed quantity. With
            // cost_price 10 and quantity 2, an 'A' line with money 30 gives 10, a 'B' line with
            // money 30 gives -30+20 = -10, and a 'C' line gives 0-20 = -20. The salesperson is
            // LEFT JOINed, so members without one keep their row with sale_name ''. DISTINCT drops
            // rows whose every output column is identical.
            string SqlTemplate = @"
SELECT DISTINCT
        a.cost_price as cost_amt,
        (( CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END )-(a.cost_price*( CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END )))  as avg_amt, 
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
        d.oper_date as oper_dtdate,
        dbo.fn_get_branch_name(d.branch_no) AS card_issuer_branch_name,
        isnull(e.sale_name,'') sale_name
FROM    t_rm_saleflow a 
        join t_bd_item_info b on  b.item_no = a.item_no
        join t_rm_vip_info d  on a.card_id = d.card_id
		join t_bd_branch_info as bd on bd.branch_no = d.branch_no
        left join t_rm_saleman e on e.sale_id=d.sale_id
{0}";
            // Collects AND-prefixed predicates that follow 'WHERE 1=1'.
            StringBuilder FilterString = new StringBuilder();
            StringBuilder FilterMasterString = new StringBuilder();
            // Always added first, so the filter is never empty and only 'VPS' sale lines are
            // listed.
            FilterString.Append(" AND a.spec_flag='VPS' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND a.oper_date <= @endDate ");
            }
            // Each filter is added only under the same key-present-and-not-blank test that
            // GetParams uses, so every placeholder has its parameter.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND d.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters the selling branch a.branch_no; vipbranch_no below filters the member's
                // issuing branch instead.
                FilterString.Append(" AND a.branch_no LIKE @branch_no");
                
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND d.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND a.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                FilterString.Append(" AND d.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Correlated on a.branch_no: the selling branch must have a branch_clsno starting
                // with the given prefix.
                FilterString.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }
            //非admin管理员
            if (currentOperId != "1001")
            {
                //设置部门权限
                var grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // sale_flag replaces the area and branch member rules with d.sale_id = @sale_id;
                // the selling-branch rule further down still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    FilterString.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty vipTypeCode is inserted as the contents of card_type in (...).
                    // When empty, member scope falls back to granted branches.
                    string vipTypeCode = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Area login on branch "0000" uses the card-type list if there is one.
                    // Otherwise it keeps members whose issuing branch's first four characters are
                    // granted, or applies 1=2 and returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin)//大区登录
                    {
                        if (!string.IsNullOrEmpty(vipTypeCode))
                        {
                            FilterString.Append($" and d.card_type in ({vipTypeCode}) ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch)) FilterString.Append(" AND left(d.branch_no,4) IN(" + grantBranch + ")");
                            else FilterString.Append(" AND 1=2");

                        }
                    }
                    else if (currentBranchNo != "0000")//总部或门店
                    {
                        // Any branch other than "0000"; branch "0000" without area login gets no
                        // member restriction here.
                        if (!string.IsNullOrEmpty(vipTypeCode))
                        {
                            FilterString.Append($" and d.card_type in ({vipTypeCode}) ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // trade_type "1" sees members issued at branches headed by
                            // grantBranch, or at grantBranch itself when its trade_type is "1".
                            // With IsVipOnly "0", members of isviponly='0' branches are added.
                            // IsVipOnly has no ContainsKey guard, so requests reaching here must
                            // include it.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                FilterString.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            else
                                FilterString.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");                         
                        }
                        else
                        {
                            // Other trade types: IsVipOnly "0" keeps members of isviponly='0'
                            // branches regardless of branch. Otherwise it keeps only isviponly='1'
                            // branches that are also granted.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                FilterString.Append(" AND bd.isviponly='0'");
                            else
                            {
                                FilterString.Append(" AND bd.isviponly='1'");
                                FilterString.Append(" AND d.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }
                //非后台管理
                if (currentBranchNo != "0000" || currentBranchNo == "0000" && isAreaLogin)
                {
                    //是否可以查询其他门店[添加判断条件仅vip会员查看模块生效]，没权限则开放
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // Reached when vip_otherbranch_qty is "0" or IsVipOnly is "1"; with no
                        // granted branches, 1=2 empties the report.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // A header branch sees sales at the branches it heads, and others only
                            // at granted branches. Both match on the first four characters of the
                            // selling branch.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                FilterString.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                FilterString.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            FilterString.Append(" AND 1=2");
                        }
                    }
                    
                }
            }

            //检查数据权限
            var viewPrice = UsePriceDataAuthorization();
            // Run for every operator, "1001" included. dataColumn and rightText matter only when
            // viewPrice is true and the check succeeds.
            var canView = CheckDataGrant(currentOperId, out DataRightType dataColumn, out string rightText);
            if (viewPrice)
            {
                if (canView)
                {
                    // Brand-level rights restrict b.item_brand; class-level rights in the next
                    // branch restrict b.item_clsno.
                    if (dataColumn == DataRightType.品牌级)
                    {
                        //约定6位Brand为三级            
                        var pone = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When brand_one_level_6bit is "1", whole brand codes are compared with
                        // rightText. Otherwise the first one or two characters must be listed;
                        // e.g. brand "0305" passes for an entry "03" or "0".
                        if (pone == "1")
                        {
                            FilterString.AppendFormat(" AND (b.item_brand IN({0})) ", rightText);
                        }
                        else
                        {
                            FilterString.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rightText);
                        }
                    }
                    else if (dataColumn == DataRightType.分类级)
                    {
                        // Class rights apply the same one-or-two-character prefix rule to
                        // item_clsno.
                        FilterString.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rightText);
                    }
                }
                else
                {
                    // Price data authorization on but no grant: 1=2 returns nothing.
                    FilterString.Append(" AND 1=2");
                }
            }

            // FilterString always holds the 'VPS' predicate, so the WHERE clause is always
            // emitted.
            string strFilter = FilterString.Length > 0 ? string.Format(" WHERE 1=1 {0}", FilterString.ToString()) : "";
            string strMFilter = FilterMasterString.Length > 0 ? string.Format(" WHERE 1=1 {0}", FilterMasterString.ToString()) : "";
            string sql = string.Format(SqlTemplate, strFilter, strMFilter);
            return sql;
        }
        /// <summary>
        /// 获取汇总SQL语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals over the detail rows; the names must match the template aliases sale_qnty,
            // sale_money and avg_amt.
            return "SUM(sale_qnty) AS sale_qnty,SUM(sale_money) AS sale_money,SUM(avg_amt) AS avg_amt";
        }
        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">结束日期不早于今天时取该时间,否则取结束日期23:59:59</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds parameters under the same tests GetSqlString uses: a condition counts only
            // when its key exists and its trimmed value is non-empty.
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // Reused for the begin date and then the end date.
            DateTime? Date;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                Date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime leftDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (Date.HasValue) leftDate = Date.Value;
                sqlParameters.Add(new SqlParameter("@beginDate", leftDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                Date = conditions["endDate"].ToObject<DateTime?>();
                DateTime rightDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (Date.HasValue)
                {
                    var rightTempDate = Date.Value;
                    //如果选择的是大于等于当前日期，那么设置为日期当前时间
                    if (DateTime.Compare(rightTempDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // An end date of today or later with time given uses time itself as the
                        // bound. Example: a past end date D instead gives D 23:59:59, and so does
                        // any end date when time is null.
                        rightDate = time.Value;
                    }
                    else
                    {
                        // Midnight plus 23:59:59, so the inclusive <= covers the whole chosen day
                        // to its last second.
                        rightDate = Date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", rightDate));
            }
            // '%' is appended so LIKE matches codes starting with the entered text; e.g. "01"
            // matches "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()+"%"));
            }
            // Added only when sale_flag is true, the same condition under which GetSqlString can
            // write the d.sale_id predicate.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // An absent or null sale_id becomes the empty string, which matches only members
                // whose sale_id is an empty string.
                sqlParameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return sqlParameters;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Highest sales amount first when no sort is requested.
            return "sale_money desc";
        }
    }
}
