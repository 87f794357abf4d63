/*
 * Builds the query for a report of VIP-member sale flows with spec_flag 'VPS', summed per item
 * class, together with the parameters, totals expression and default order that
 * BaseReportAppService uses with it. GetSqlString assembles one WHERE clause from several parts:
 * join predicates, optional prefix filters, member and selling-branch restrictions that depend on
 * the logged-in operator and branch, and product data-rights filters. GetParams must add a
 * SqlParameter for every @name that GetSqlString writes, using the same presence tests; otherwise
 * the command fails on an undeclared variable.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleClassAppService : BaseReportAppService<RptVipPlusSaleClassDTO>
    {
        /// <summary>
        /// Answers whether VIP management by area is active for the operator. GetSqlString uses it
        /// to choose card-type filtering over branch filtering.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPlusSaleClassAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// The branch arguments select the restriction path. Branch "0000" with isAreaLogin takes
        /// one path and any other branch number takes another. Branch "0000" without area login
        /// adds no member or selling-branch restriction at all.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Tables are listed with commas, so their join predicates are added to the {0} WHERE
            // clause. Lines with sell_way 'B' count negative, and lines with sell_way 'C' add
            // quantity but no money. Example: lines (A, qty 3, money 30), (B, qty 1, money 10) and
            // (C, qty 2, money 20) give sale_qty 3-1+2=4 and sale_money 30-10+0=20.
            string sql = @"
SELECT  b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
FROM    t_rm_saleflow a ,
        t_bd_item_info b ,
        t_rm_vip_info d,
		t_bd_branch_info as bd 
{0}
GROUP BY b.item_clsno";
            StringBuilder whereAry = new StringBuilder();
            StringBuilder wherePay = new StringBuilder();
            // Always appended first, so whereAry is never empty and the WHERE clause is always
            // emitted.
            whereAry.Append(" AND a.spec_flag='VPS' ");

            // Each optional filter uses the same key-present-and-not-blank test as GetParams,
            // which keeps placeholders and parameters in step.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND a.oper_date <= @endDate ");
            }
            // Join predicates for the comma-listed tables; without them FROM would yield a cross
            // product. The branch table is joined on the member's issuing branch (d.branch_no), so
            // bd.isviponly below describes that branch, not the selling one.
            whereAry.Append(" AND d.card_id = a.card_id");
            whereAry.Append(" AND b.item_no = a.item_no");
            whereAry.Append(" AND bd.branch_no = d.branch_no");
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND d.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                // vipbranch_no filters the member's issuing branch, while branch_no above filters
                // the selling branch a.branch_no.
                whereAry.Append(" AND d.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereAry.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Correlated on a.branch_no, so a sale qualifies only when its own selling branch
                // has a branch_clsno starting with the given prefix.
                whereAry.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            // The member and selling-branch restrictions in this block apply only to operators
            // whose id is not "1001".
            if (currentOperId != "1001")
            {
                // The returned string is pasted verbatim inside IN(...) and after '=', so it must
                // already be valid SQL list text. An empty result leads to the 1=2 predicates
                // below. The last argument passes the common_bhq condition as a bool.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, GetConditionValue<bool>(conditions, "common_bhq"));

                #region 设置营业员/导购/专属顾问
                // With sale_flag true, the member filter is only d.sale_id = @sale_id, and the
                // area and branch rules in the else branch are skipped. The selling-branch rule
                // further down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereAry.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is placed inside card_type in (...), so it is treated as
                    // a ready list of card types. When it is empty, the branch-based member rules
                    // are used instead.
                    var isVipByArea = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //管理权限区域
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        //会员区域管理激活
                        if (!string.IsNullOrEmpty(isVipByArea))
                        {
                            whereAry.Append(" and d.card_type in (" + isVipByArea + ") ");
                        }
                        else
                        {
                            // Area login without card-type management: members are matched on the
                            // first four characters of their issuing branch. With no granted
                            // branches, 1=2 makes the report empty.
                            if (!string.IsNullOrEmpty(grantBranch))
                                whereAry.Append(" AND left(d.branch_no,4) IN(" + grantBranch + ")");
                            else
                                whereAry.Append(" AND 1=2");
                        }
                    }
                    //管理权限市级
                    else if (currentBranchNo != "0000")
                    {
                        //会员区域管理激活
                        if (!string.IsNullOrEmpty(isVipByArea))
                        {
                            whereAry.Append(" and d.card_type in (" + isVipByArea + ") ");
                        }
                        else
                        {
                            // trade_type "1" sees members issued at branches whose branch_header
                            // equals grantBranch, or at grantBranch itself when its trade_type is
                            // "1". IsVipOnly is read on this path without a ContainsKey test, so a
                            // request reaching it must carry that key.
                            if (currentBranchTradeType == "1")
                            {
                                //包含本店
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // With IsVipOnly "0", members of any branch flagged
                                    // isviponly='0' are also included.
                                    whereAry.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    whereAry.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                //包含本店
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Other trade types: IsVipOnly "0" keeps only members of
                                    // isviponly='0' branches, with no branch list. Otherwise it
                                    // keeps members of isviponly='1' branches within grantBranch.
                                    whereAry.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    whereAry.Append(" AND bd.isviponly='1'");
                                    whereAry.Append(" AND d.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
                #endregion



                //非门店机构统计
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Selling-branch restriction for area logins and for branches other than
                    // "0000". It applies when system setting vip_otherbranch_qty is "0" or
                    // IsVipOnly is "1"; otherwise sales at any branch are kept.
                    if (_sysSetSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // A header branch sees sales at branches it heads, or at itself when
                            // its trade_type is "1". Any other branch sees only sales at the
                            // granted branches. Both compare the first four characters of
                            // a.branch_no.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                whereAry.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                whereAry.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }

                        }
                        else
                        {
                            whereAry.Append(" AND 1=2");
                        }
                    }

                }
            }
            
            #region 商品数据权限
            // Product data rights are applied for every operator, "1001" included, because this
            // block sits outside the operator test.
            try
            {
                bool usePriceDataAuthorization = UsePriceDataAuthorization();

                // dataRightType and categorynos are read only when price data authorization is in
                // use and the grant check succeeded.
                bool fg = CheckDataGrant(currentOperId, out var dataRightType, out var categorynos);
                if (usePriceDataAuthorization)
                {
                    if (fg)
                    {
                        if (dataRightType == Domain.Admin.Contract.DataRightType.AUTHORITY_BRAND)
                        {
                            string brandOneLevelSix = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                            //品牌编号为一级编号是6位
                            if (brandOneLevelSix == "1")
                            {
                                // When brand_one_level_6bit is "1", whole brand codes are compared
                                // with categorynos. Otherwise a brand qualifies when its first one
                                // or two characters are in the list; e.g. brand "0305" matches an
                                // entry "03" or "0".
                                whereAry.AppendFormat(" AND (b.item_brand IN({0})) ", categorynos);
                            }
                            else
                            {
                                whereAry.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", categorynos);
                            }
                            
                        }
                        else if (dataRightType == Domain.Admin.Contract.DataRightType.AUTHORITY_CATEGORY)
                        {
                            // Class rights use the same one-or-two-character prefix rule on
                            // item_clsno; other right types add no product filter.
                            whereAry.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", categorynos);
                        }
                    }
                    else
                    {
                        // Price data authorization on and no grant: 1=2 returns no rows.
                        whereAry.Append(" AND 1=2");
                    }
                }
                
            }catch(Exception e)
            {

            }
            

            #endregion

            // ' WHERE 1=1' lets every collected piece begin with AND.
            string where = whereAry.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereAry.ToString()) : "";
            string wherep = wherePay.Length > 0 ? string.Format(" WHERE 1=1 {0}", wherePay.ToString()) : "";
            var sqlSegment = string.Format(sql, where, wherep);

            return sqlSegment;
        }

        /// <summary>
        /// 统计数据汇总SQL - 由各实现类来定义
        /// </summary>
        /// <returns>汇总Sql</returns>
        protected override string GetSumSqlString()
        {
            // Evaluated over the report query's rows for the totals line; the names match the
            // sale_qty and sale_money aliases.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 返回加入参数的列表
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Mirrors the presence tests of GetSqlString so each @name written there gets a value.
            var paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var bdt = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate != null)
                    bdt = (DateTime)beginDate;
                paraList.Add(new SqlParameter("@beginDate", bdt));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var edt = new DateTime(9999, 01, 01);
                if (endDate != null)
                {
                    // Example: a past end date D yields D 23:59:59, and an end date of today or
                    // later with time given yields time unchanged. When time is null, every end
                    // date gets the 23:59:59 form.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        edt = ((DateTime)time);
                    }
                    else
                    {
                        edt = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", edt));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
           
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            // @sale_id accompanies the d.sale_id predicate. Without a sale_id key it is the empty
            // string, which matches only members whose sale_id is an empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                paraList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return paraList;
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Default order on the result: item classes with the largest sales amount first.
            return "sale_money desc";
        }
    }
}
