/*
 * Produces the query and parameters for a report that totals member purchases per item brand code
 * and card type, with the brand name taken from dbo.fn_get_brand_name. The filters and access
 * rules match the per-branch report, but grouping is on b.item_brand. GetSqlString substitutes a
 * built WHERE clause into the {0} slot of the SELECT. GetParams returns a parameter for every
 * @name that clause can contain. Both test each condition the same way, so adding a filter means
 * changing both. The base report service takes its totals expression from GetSumSqlString and its
 * ordering from GetDefaultSort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员小类销售统计报表
    /// </summary>
    public class RptVipSaleRankBrandAppService : BaseReportAppService<RptVipSaleRankBrandDTO>
    {
        /// <summary>
        /// Settings service whose area result becomes a card-type IN list in the SQL.
        /// </summary>
        private IVipSettingService _sysVipSet;
        /// <summary>
        /// VipSettingService is constructed directly, one per report service instance.
        /// </summary>
        public RptVipSaleRankBrandAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Builds the full statement text. Only parameter names go into the text, and GetParams
        /// binds the values. The login arguments choose which member and sale-branch restrictions
        /// are added.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
                string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sales and returns are netted the same way as in the branch report: B rows are
            // subtracted, and C rows add quantity but no money. For example, a sale of 4 with
            // money 40 and a C row of 1 give sale_qty 5 and sale_money 40. Rows are grouped on
            // b.item_brand and d.card_type.
            string sqlStr = @"
SELECT  b.item_brand ,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname ,
        d.card_type ,
        dbo.fn_get_card_type_name(d.card_type) type_name ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
FROM    t_rm_saleflow a ,
        t_bd_item_info b ,
        t_rm_vip_info d ,
		t_bd_branch_info as bd  
{0}
GROUP BY b.item_brand,d.card_type";
            // The join predicates come first, so the comma-listed tables never form a cross
            // product. The builder is then never empty.
            StringBuilder whereSqlStr = new StringBuilder();
            whereSqlStr.Append(" AND a.item_no = b.item_no");
            whereSqlStr.Append(" AND a.card_id = d.card_id");
            whereSqlStr.Append(" AND d.branch_no = bd.branch_no ");

            // Each filter needs its key present and its trimmed text non-empty. The matching check
            // in GetParams keeps clause and parameter paired.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id")
                && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no")
                && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type")
                && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND d.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSqlStr.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With an item_brand filter, only the brand groups whose code begins with the
                // given prefix remain.
                whereSqlStr.Append(" AND b.item_brand LIKE @item_brand"); ;
            }

            // Operator 1001 bypasses the member and sale-branch scope below, but not the
            // data-right section.
            if (currentOperId != "1001")//默认操作员不受权限控制
            {
                //取得可访问的门店
                string grantBranchSqlStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // Setting sale_flag swaps the area and branch member rules for a plain d.sale_id
                // equality. The sale-branch rule further down is still added.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSqlStr.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // 读取会员管理方式
                    string vipManageByArea = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For head office with area login, a non-empty area result limits card types.
                    // Otherwise the grant list limits the member branch by its four-character
                    // prefix. An empty list forces 1=2 and no rows.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vipManageByArea))
                        {
                            whereSqlStr.Append(" and d.card_type in (" + vipManageByArea + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranchSqlStr))
                                whereSqlStr.Append(" AND left(d.branch_no,4) IN(" + grantBranchSqlStr + ")");
                            else
                                whereSqlStr.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipManageByArea))
                        {
                            whereSqlStr.Append(" and d.card_type in (" + vipManageByArea + ") ");
                        }
                        else
                        {
                            // Trade type 1 admits members from branches headed by, or equal to,
                            // the granted branch. IsVipOnly 0 also admits every member of an
                            // isviponly='0' branch. The IsVipOnly key must exist, because the
                            // indexer throws KeyNotFoundException otherwise.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereSqlStr.Append(
                                        " AND ( bd.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + grantBranchSqlStr + " or (trade_type = '1' and branch_no =" + grantBranchSqlStr + ") ) )");
                                }
                                else
                                    whereSqlStr.Append(
                                        " AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + grantBranchSqlStr + " or (trade_type = '1' and branch_no =" + grantBranchSqlStr + ") )");
                            }
                            else
                            {
                                // For any other trade type, IsVipOnly 0 means isviponly='0'
                                // branches only. Other values require isviponly='1' and an exact
                                // branch_no in the grant list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereSqlStr.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    whereSqlStr.Append(" AND bd.isviponly='1'");
                                    whereSqlStr.Append(" AND d.branch_no IN(" + grantBranchSqlStr + ")");
                                }
                            }
                        }
                    }
                }
                // This rule restricts where the sale happened, a.branch_no, for the same logins
                // that can reach member scope above. Head office without area login is excluded.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    #region 判断可访问的本地会员，参数配置：vip_otherbranch_qty：0-本地会员卡,只能查看授权本单位发出的卡；1-非本地会员卡,可以查看总部发出的卡
                    // The rule is skipped only when vip_otherbranch_qty is not 0 and IsVipOnly is
                    // not 1.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchSqlStr))
                        {
                            //判断操作员是否是总部操作员
                            if (IsBranchHeader(currentBranchNo))
                            {
                                whereSqlStr.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSqlStr + " or (trade_type = '1' and branch_no =" + grantBranchSqlStr + ") )");
                            }
                            else
                            {
                                whereSqlStr.Append(" AND left(a.branch_no,4) IN(" + grantBranchSqlStr + ")");
                            }
                        }
                        else
                            whereSqlStr.Append(" AND 1=2");
                    }
                    #endregion
                }
            }

            #region 数据权限控制
            // When price authorization is off, no item data-right clause is added. When it is on
            // and no grant is found, 1=2 empties the report.
            bool priceAuth = UsePriceDataAuthorization();
            DataRightType drType;
            string drValue;
            // drValue goes straight into IN(...), so it arrives as a comma-separated list of SQL
            // literals.
            bool checkGrant = CheckDataGrant(currentOperId, out drType, out drValue);
            if (priceAuth)
            {
                if (checkGrant)
                {
                    if (drType == DataRightType.Brand)
                    {
                        string brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // A setting of 1 means exact brand match. Any other value accepts a one-
                        // or two-character prefix, so a listed 12 admits 12 and 1234 but not 13.
                        if (brandOneLevel6Bit == "1")
                        {
                            whereSqlStr.AppendFormat(" AND (b.item_brand IN({0})) ", drValue);
                        }
                        else
                        {
                            whereSqlStr.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", drValue);
                        }
                    }
                    else if (drType == DataRightType.ItemClass)
                    {
                        // Item-class rights always use prefix matching. Types other than Brand and
                        // ItemClass leave the query unchanged.
                        whereSqlStr.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", drValue);
                    }
                }
                else
                {
                    whereSqlStr.Append(" AND 1=2");
                }
            }
            #endregion

            // The 1=1 head allows every fragment to start with AND.
            string whereStr = whereSqlStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSqlStr.ToString()) : "";
            // Literal braces in the SQL would be read as format items, so they must be written as
            // {{ or }}.
            string retSqlStr = string.Format(sqlStr, whereStr);

            return retSqlStr;
        }
        /// <summary>
        /// These names must equal the SELECT aliases, or the totals query will not find the
        /// columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }
        /// <summary>
        /// The tests match GetSqlString one for one. time, when present, is the end moment for an
        /// end date that is not in the past.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
              && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null date falls back to 1900-01-01 00:00.
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue) beginDate = dt.Value;
                parms.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate")
               && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A past end day D is sent as D 23:59:59. An end day of today or later uses time
                // when one is supplied, and otherwise also gets 23:59:59. A null date leaves year
                // 9999.
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    DateTime a = dt.Value;
                    if (DateTime.Compare(a, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns each code into a prefix search. A blank code was already
                // excluded, so a lone % that would match everything is never sent.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no")
                && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id")
                && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type")
                && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // An absent sale_id key binds an empty string, so the d.sale_id equality matches
                // only members whose sale_id equals an empty string.
                parms.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            return parms;
        }
        /// <summary>
        /// Lowest sales money first, then card type in descending order.
        /// </summary>
        protected override string GetDefaultSort()
        {//卡类型排序 不可更改
            return "sale_money asc,card_type desc";
        }
    }

    /// <summary>
    /// 会员小类销售统计报表DTO
    /// </summary>
    public partial class RptVipSaleRankBrandDTO
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        private string type_name_field;
        /// <summary>
        /// The property names equal the SELECT aliases type_name, item_brand, item_brandname,
        /// sale_qty and sale_money. No card_type property is declared here.
        /// </summary>
        public string type_name
        {
            get { return type_name_field; }
            set { type_name_field = value; }
        }

        /// <summary>
        /// 商品小类
        /// </summary>
        private string item_brand_field;
        public string item_brand
        {
            get { return item_brand_field; }
            set { item_brand_field = value; }
        }

        /// <summary>
        /// 小类名称
        /// </summary>
        private string item_brandname_field;
        public string item_brandname
        {
            get { return item_brandname_field; }
            set { item_brandname_field = value; }
        }

        /// <summary>
        /// 销售数量
        /// </summary>
        private decimal? sale_qty_field;
        /// <summary>
        /// The quantity is a net figure, so returns can drive it below zero.
        /// </summary>
        public decimal? sale_qty
        {
            get { return sale_qty_field; }
            set { sale_qty_field = value; }
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? sale_money_field;
        /// <summary>
        /// The money total leaves out C rows and subtracts B rows, so it can be lower than the
        /// gross sales.
        /// </summary>
        public decimal? sale_money
        {
            get { return sale_money_field; }
            set { sale_money_field = value; }
        }
    }
}
