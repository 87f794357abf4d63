/*
 * Builds the SQL for a report of member-card sales totalled by item class, and writes an export
 * entry to the operator log. The report base class is expected to call GetSqlString, GetParams,
 * GetSumSqlString and GetDefaultSort. GetSqlString emits named placeholders only when a filter
 * condition is present and non-blank. GetParams must add a parameter of the same name under
 * exactly the same test, or the query would reference an undeclared parameter. The text filters
 * become prefix matches because GetParams appends "%" to their values. Permission filters depend
 * on the operator, login branch, area login flag and system settings, and they are spliced into
 * the WHERE text directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System;
using System.Text;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service whose rows are RptVipSaleQueryClassDTO. It fills in the query pieces that
    /// BaseReportAppService asks for.
    /// </summary>
    public class RptVipSaleQueryClassAppService : BaseReportAppService<RptVipSaleQueryClassDTO>
    {
        /// <summary>
        /// Card-type permission lookup used in GetSqlString. It is created once per service
        /// instance in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipSaleQueryClassAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the full query text. It builds one WHERE clause from optional filters, fixed
        /// join conditions and permission rules, then puts it into the {0} slot of the template.
        /// Each operator and login case can append further conditions, so the order of steps only
        /// affects the text, not the result.
        /// </summary>
        protected override string GetSqlString(Dictionary<String, JToken> conditions, String currentOperId
            , String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
        {
            // Tables a, b, d and bd use comma joins, so their join conditions live in the WHERE
            // clause built below. Sales flow rows with sell_way 'B' are subtracted from both
            // quantity and money. Rows with 'C' count toward quantity but add 0 money. Example:
            // rows of 3 (sell_way A) and 1 (sell_way B) give sale_qty 2. Rows are grouped per
            // first four characters of the sale branch and per item class. The mother-baby table m
            // is left-joined, so sales without an m row are kept unless an m filter is applied.
            String strConsSql = @"
SELECT  b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
FROM    t_rm_saleflow a with(nolock) left join t_rm_vip_info_spec_mombaby m with(nolock) on m.card_id=a.card_id ,
        t_bd_item_info b with(nolock) ,
        t_rm_vip_info d with(nolock),
		t_bd_branch_info as bd with(nolock)
{0}
GROUP BY LEFT(a.branch_no, 4) ,b.item_clsno";
            StringBuilder whereClause = new StringBuilder();
            StringBuilder vipWhereClause = new StringBuilder();

            // A date filter is added only when the key exists and its trimmed text is non-empty.
            // GetParams applies the same test before adding @beginDate or @endDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.oper_date <= @endDate ");
            }
            // These three join conditions are always appended. Without them the comma joins would
            // yield a cross product. Because they are always added, whereClause is never empty and
            // the filter always starts with " WHERE 1=1".
            whereClause.Append(" AND d.card_id = a.card_id");
            whereClause.Append(" AND b.item_no = a.item_no");
            whereClause.Append(" AND bd.branch_no = d.branch_no");

            // The card, branch, item, operator and salesperson filters use LIKE. GetParams appends
            // "%" to each value, so "01" matches every value starting with "01".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND d.card_type LIKE @card_type");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND d.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            // With setting brand_one_level_6bit equal to "1", the brand must match exactly.
            // Otherwise it is a prefix match. GetParams reads the same setting, so the operator
            // and the "%" suffix stay in step.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    whereClause.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    whereClause.Append(" AND b.item_brand like @item_brand");
                }
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.oper_id LIKE @oper_id");
            }


            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND (a.sale_man LIKE @sale_man)");
            }

            // Keeps only sales whose branch has a branch class starting with the given value.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }

            // The baby-birthday and expected-date filters compare columns of the left-joined m
            // table. Sales with no m row have NULL there and drop out as soon as any of these four
            // filters is set.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND m.baby_birthday >=@start_babybirth");
            }

            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND m.baby_birthday <=@end_babybirth");
            }

            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND m.pre_birthdate >=@start_edc");
            }


            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND m.pre_birthdate <=@end_edc");
            }


            // Operator "1001" skips every branch and card-type permission filter below. All other
            // operators get the grant and card-type lists first, and both branches below use them.
            if (currentOperId != "1001")
            {
                //分店
                String currentBranchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //可以查看发卡和销售的会员卡类型
                String currentCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // When sale_flag is true, only cards whose sale_id equals @sale_id are kept. The
                // VIP-branch rules in the else part are then skipped, but the sales-branch rule
                // after this block still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereClause.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // Area login on branch "0000". The filter is applied only when setting
                    // vip_otherbranch_qty is "0" or IsVipOnly is "1". IsVipOnly is read only when
                    // the setting is not "0", and then the key must exist or the dictionary
                    // indexer throws.
                    if (currentBranchNo == "0000" && isAreaLogin)//所属分区登录
                    {
                        if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                        {
                            if (!string.IsNullOrEmpty(currentCardType))
                            {
                                whereClause.Append(" and d.card_type in (" + currentCardType + ") ");
                            }
                            else
                            {
                                // An empty grant list appends "1=2", which makes the query return
                                // no rows.
                                if (!string.IsNullOrEmpty(currentBranchGrant)) whereClause.Append(" AND left(a.branch_no,4) IN(" + currentBranchGrant + ")");//报表查看的销售门店
                                else whereClause.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")//指定门店登录
                    {
                        //过滤操作员对卡类型的权限
                        if (!string.IsNullOrEmpty(currentCardType))
                        {
                            // Store login. A non-empty card-type list is put into IN(...) as
                            // given, so it must already be a quoted, comma-separated SQL list.
                            whereClause.Append(" and d.card_type in (" + currentCardType + ") ");
                        }
                        else
                        {
                            // Trade type "1": the card's issuing branch must be the granted branch
                            // or one of the branches under it as branch_header. IsVipOnly "0" also
                            // admits cards whose branch has isviponly '0'. The IsVipOnly key must
                            // exist here.
                            if (currentBranchTradeType == "1")
                            {
                                //总部登录时
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // The grant value is spliced in after "=", so this text only
                                    // parses when the grant holds a single branch value.
                                    whereClause.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchGrant + " or (trade_type = '1' and branch_no =" + currentBranchGrant + ") ) )");
                                }
                                else
                                {
                                    whereClause.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchGrant + " or (trade_type = '1' and branch_no =" + currentBranchGrant + ") )");
                                }

                            }
                            else
                            {
                                // Other trade types with IsVipOnly "0" keep cards issued by
                                // branches flagged isviponly '0'.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereClause.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    // With IsVipOnly not "0", the card must come from a branch
                                    // flagged isviponly '1' and be in the granted branch list.
                                    whereClause.Append(" AND bd.isviponly='1'");
                                    whereClause.Append(" AND d.branch_no IN(" + currentBranchGrant + ")");
                                }
                            }
                        }
                    }
                }
                // Applies for every login except a non-area login on "0000", whatever sale_flag
                // is. It limits the sale branch by its first four characters, under the same
                // setting and IsVipOnly test as above.
                if (currentBranchNo != "0000"
                    || (currentBranchNo == "0000" && isAreaLogin))
                {
                    //在参数变量设置中，是否启用分部发卡采分消费客户卡，1启用，0不启用
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // An empty grant list gives "1=2", which returns no rows.
                        if (!string.IsNullOrEmpty(currentBranchGrant))
                        {
                            // For a header branch, the sale branch must be the granted branch or a
                            // branch under it. Otherwise it must be in the grant list.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                //总部登录时
                              
                                whereClause.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchGrant + " or (trade_type = '1' and branch_no =" + currentBranchGrant + ") )");//报表查看的销售门店

                            }
                            else whereClause.Append(" AND left(a.branch_no,4) IN(" + currentBranchGrant + ")");//报表查看的销售门店
                        }
                        else whereClause.Append(" AND 1=2");
                    }
                }
                    
            }

            //ISHOP3.x加入分店过滤，部分权限管理
            Boolean usePriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant is always called, but its out values are used only when price data
            // authorization is on.
            DataRightType currentEntranceDataRight;
            String currentEntranceDataRightValue;
            Boolean checkDataGrant = CheckDataGrant(currentOperId, out currentEntranceDataRight, out currentEntranceDataRightValue);
            if (usePriceDataAuthorization)
            {
                if (checkDataGrant)
                {
                    // For a brand right, the value list is matched on the whole brand when
                    // brand_one_level_6bit is "1". Otherwise the first one or two characters of
                    // the brand are matched against it.
                    if (currentEntranceDataRight == DataRightType.Brand)
                    {
                        String brandOneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel6bit == "1")
                        {
                            whereClause.AppendFormat(" AND (b.item_brand IN({0})) ", currentEntranceDataRightValue);
                        }
                        else
                        {
                            whereClause.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", currentEntranceDataRightValue);
                        }
                    }
                    else if (currentEntranceDataRight == DataRightType.Category)
                    {
                        // For a category right, the first one or two characters of the item class
                        // must be in the list. Other right types add no filter.
                        whereClause.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", currentEntranceDataRightValue);
                    }
                }
                else
                {
                    // Authorization is on but no data grant was found, so no rows are returned.
                    whereClause.Append(" AND 1=2");
                }
            }

            // The filter text is put between FROM and GROUP BY through the {0} slot.
            string filter = whereClause.Length > 0 ? String.Format(" WHERE 1=1 {0}", whereClause.ToString()) : "";
            string filterVip = vipWhereClause.Length > 0 ? String.Format(" WHERE 1=1 {0}", vipWhereClause.ToString()) : "";
            string sqlStr = String.Format(strConsSql, filter, filterVip);
            return sqlStr;
        }

        /// <summary>
        /// Aggregate select list over the report's own columns. The names must match the sale_qty
        /// and sale_money aliases in GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sqlStr = "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
            return sqlStr;
        }

        /// <summary>
        /// Builds one SqlParameter for each placeholder that GetSqlString can emit, using the same
        /// presence and blank checks. Text values are trimmed, and most get a trailing "%" for
        /// LIKE.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // A non-empty value that gives a null DateTime? falls back to a far-past default, so
            // the lower bound then admits every row.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    tBeginDate = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", tBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime tEndDate = new DateTime(9999, 1, 1, 0, 0, 0);

                // A null end date keeps the far-future default.
                if (endDate.HasValue)
                {
                    //解决当天销售，输入当天时间点后的问题（跨越了）
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // An end date of today or later is capped at the supplied time when one is
                        // given. This keeps sales after that moment out of the report.
                        tEndDate = time.Value;
                    }
                    else
                    {
                        // An end date in the past includes its whole day, so day D becomes D
                        // 23:59:59.
                        tEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", tEndDate));
            }
            // The branch, item, class, operator, salesperson, card and branch-class filters get
            // "%" appended, making the LIKE in GetSqlString a prefix match.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number and card values are typed VarChar with a fixed size, 40 and 20,
                // instead of an inferred type.
                SqlParameter spItemNo = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                spItemNo.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                sqlParams.Add(spItemNo);
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            // Brand gets "%" only when brand_one_level_6bit is not "1". This matches the "="
            // versus LIKE choice in GetSqlString.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true).Equals("1"))
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            //会员编号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                SqlParameter card_no = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                card_no.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                sqlParams.Add(card_no);
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                SqlParameter card_id = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                card_id.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                sqlParams.Add(card_id);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // @sale_id is added whenever sale_flag is true. A missing or null sale_id becomes
                // an empty string, and a present token is taken through JToken.ToString().
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }

            // The baby-birthday and expected-date bounds follow the beginDate rules. Their end
            // values always extend to 23:59:59 of the given day, with no cap at the current time.
            if (conditions.ContainsKey("start_babybirth") && !string.IsNullOrEmpty(conditions["start_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["start_babybirth"].ToObject<DateTime?>();
                DateTime tBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    tBeginDate = beginDate.Value;
                sqlParams.Add(new SqlParameter("@start_babybirth", tBeginDate));
            }

            if (conditions.ContainsKey("end_babybirth") && !string.IsNullOrEmpty(conditions["end_babybirth"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["end_babybirth"].ToObject<DateTime?>();
                DateTime tEndDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate.HasValue)
                {
                    tEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@end_babybirth", tEndDate));
            }

            if (conditions.ContainsKey("start_edc") && !string.IsNullOrEmpty(conditions["start_edc"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["start_edc"].ToObject<DateTime?>();
                DateTime tBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    tBeginDate = beginDate.Value;
                sqlParams.Add(new SqlParameter("@start_edc", tBeginDate));
            }

            if (conditions.ContainsKey("end_edc") && !string.IsNullOrEmpty(conditions["end_edc"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["end_edc"].ToObject<DateTime?>();
                DateTime tEndDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate.HasValue)
                {
                    tEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@end_edc", tEndDate));
            }


            return sqlParams;
        }

        /// <summary>
        /// Rows with the highest sale money come first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }


        /// <summary>
        /// Writes one row to t_sys_operator_log recording an export by the given operator and login
        /// branch. Nothing is written when setting open_sysfile_log is off. On failure, the
        /// exception text is placed in err and the transaction is rolled back. On success, err is
        /// left unchanged.
        /// </summary>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            ISysSettingService _Service = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
            //正式环境是不开启的
            bool openLog = _Service.ShowSysVarId("open_sysfile_log");
            // Returns before any SQL is built when logging is disabled.
            if (!openLog) return;

            //插入操作日志
            string operType = "会员消费查询";
            string operDesc = string.Format("用户{0}，登录机构{1}在会员消费查询-类别汇总进行了导出操作", OperId, LoginBranchNo);
            string value = "U";
            string value1 = "";
            string table_name = "t_rm_vip_info";
            StringBuilder SQLBuilder = new StringBuilder();
            SQLBuilder.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            SQLBuilder.AppendFormat(") values (");
            SQLBuilder.AppendFormat("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            SQLBuilder.AppendFormat(") ");
            // The insert runs inside its own transaction on the repository's database. It is
            // committed only if ExecuteSqlCommand does not throw.
            DbContextTransaction trans = Repository.Database.BeginTransaction();
            try
            {
                // A null OperId or LoginBranchNo is sent as DBNull. oper_date is passed as the
                // current time converted to text.
                Repository.Database.ExecuteSqlCommand(SQLBuilder.ToString(),
                    new SqlParameter("@oper_date", DateTime.Now.ToString()),
                    new SqlParameter("@oper_id", (object)OperId ?? DBNull.Value),
                    new SqlParameter("@computer_name", System.Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", "会员消费查询-导出"),
                    new SqlParameter("@branch_no", (object)LoginBranchNo ?? DBNull.Value),
                    new SqlParameter("@description", operDesc),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", "U"),
                    new SqlParameter("@modify_values", GetSubString(value1, 30)),
                    new SqlParameter("@table_name", table_name));
                trans.Commit();
            }
            catch (Exception ex)
            {
                // err is set before Rollback, so the message is kept even if Rollback itself
                // throws.
                err = ex.ToString();
                trans.Rollback();
            }
        }

        /// <summary>
        /// 截取指定长度的字符串
        /// </summary>
        /// <param name="str">输入的字符串</param>
        /// <param name="length">需要截取的长度</param>
        /// <returns>截取后的字符串</returns>
        private String GetSubString(string str, int length)
        {
            // Measures width by counting each character in U+4E00–U+9FA5 as 2 and any other
            // character as 1. It returns the longest prefix that fits within length plus "..", or
            // the input unchanged if it never exceeds length. Example with length 5 and "ab中文c":
            // widths run 1, 2, 4, then 6 at 文. curLen stops at 3, so the result is "ab中..". An
            // empty string returns empty.
            string strTemp = str;
            int iNum = 0;
            int curLen = 0;
            for (int i = 0; i < strTemp.Length; i++)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(strTemp.Substring(i, 1), "[\u4e00-\u9fa5]+"))//汉字UNICODE编码范围
                {
                    iNum += 2;
                }
                else
                {
                    iNum++;
                }
                // curLen counts characters only while the running width still fits, so the cut
                // happens before the character that overflows.
                if (!(iNum > length))
                {
                    curLen++;
                }
                if (iNum > length)
                {
                    return strTemp.Substring(0, curLen) + "..";
                }
            }
            return str;
        }
    }
}
