/*
 * Sums, per item, the quantity and money of sale flows that have a stored-value payment (pay_way
 * 'SAV'), and feeds the base report class its SQL, parameters, total expression and default sort.
 * GetSqlString fills two filter slots in one SQL template: {0} filters sale and item rows, and {1}
 * filters the payment, member and member-branch rows. GetParams must add a parameter for every
 * @name those filters reference, using the same presence tests, so the two methods have to change
 * together. Operator, branch, area-login and system settings add further restrictions. InsertLog
 * records an export in the operator log when a system switch is on.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值查询-消费商品汇总 
    /// </summary>
    public class RptSaveComsumItemSumAppService : BaseReportAppService<RptSaveComsumItemSumDTO>
    {
        #region 属性
        /// <summary>
        /// Gives the card-type list used to limit members when membership is managed by area; it is
        /// created in the constructor and read only in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;
        #endregion
        #region 构造函数
        public RptSaveComsumItemSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        #endregion

        #region 重载父类方法
        /// <summary>
        /// 构造查询sql
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId
            , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region Sql模板
            // The two UNION ALL parts cover two paths. The first takes sale rows whose flow has a
            // 'SAV' payment. The second takes flows listed in t_rm_gzcustomer whose pay_no has a
            // 'SAV' payment. The outer GROUP BY merges both parts into one row per item. Rows with
            // sell_way 'B' are negated, and 'C' adds quantity but no money. Example: a sale of qty
            // 2 and money 10 plus a 'B' row of qty 1 and money 5 gives qty 1 and money 5.
            string sSqlTemplate = @"
SELECT item_no ,
        item_name ,
        SUM(sale_money) AS sale_money ,
        SUM(sale_qty) AS sale_qty ,
        item_size ,
        unit_no
 FROM   ( SELECT    d.item_no ,
                    d.item_name ,
                    d.item_size ,
                    d.unit_no ,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
          FROM      t_rm_saleflow a
                    INNER JOIN t_bd_item_info d ON a.item_no = d.item_no
          WHERE (1=1) {0}
                    AND EXISTS ( SELECT 1
                                 FROM   t_rm_payflow b
                                        INNER JOIN t_rm_vip_info v ON b.pay_card = v.card_id
                                        INNER JOIN t_bd_branch_info as bd ON bd.branch_no = v.branch_no
                                 WHERE  b.flow_no = a.flow_no AND b.pay_way = 'SAV' {1} )
          GROUP BY  d.item_no ,
                    d.item_name ,
                    d.item_size ,
                    d.unit_no
          UNION ALL
          SELECT    d.item_no ,
                    d.item_name ,
                    d.item_size ,
                    d.unit_no ,
                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
          FROM      ( SELECT DISTINCT g.flow_no
                      FROM      t_rm_gzcustomer g
                                INNER JOIN t_rm_payflow b ON b.flow_no = g.pay_no 
                                INNER JOIN t_rm_vip_info v ON b.pay_card = v.card_id
								INNER JOIN t_bd_branch_info as bd ON bd.branch_no = v.branch_no 
                     WHERE (1=1) AND b.pay_way = 'SAV' {1}
                    ) c
                    INNER JOIN t_rm_saleflow a ON c.flow_no = a.flow_no
                    INNER JOIN t_bd_item_info d ON a.item_no = d.item_no
          WHERE (1=1) {0}
          GROUP BY  d.item_no ,
                    d.item_name ,
                    d.item_size ,
                    d.unit_no
        ) aa
 GROUP BY aa.item_no ,
        aa.item_name ,
        aa.item_size ,
        aa.unit_no";

            #endregion
            // Text for {0} may only use aliases a and d, which are in scope where {0} sits. Text
            // for {1} may use b, v and bd, which exist only inside the EXISTS and the subquery c.
            // Putting a filter in the wrong builder breaks the SQL.
            StringBuilder sFilterbiling = new StringBuilder();
            StringBuilder sFilterVip = new StringBuilder();

            // A condition counts only when its key exists and its value is not blank after
            // trimming; GetParams uses the same test, so each @name appended here gets a matching
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sFilterbiling.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sFilterbiling.Append(" AND a.oper_date <= @endDate ");
            }
            // GetParams appends '%' to the value, so this LIKE is a prefix match: "88" matches
            // card "8801".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sFilterVip.Append(" AND v.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sFilterVip.Append(" AND v.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sFilterbiling.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sFilterbiling.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sFilterVip.Append(" AND v.mobile = @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The class code also gets a trailing '%', so sale branches whose class starts
                // with the given code are kept.
                sFilterbiling.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)");
            }


            // Operator id "1001" skips every member and branch restriction in this block; the item
            // data-right filter below still applies.
            if (currentOperId != "1001")
            {
                // This value is spliced directly into IN lists and '=' comparisons, so it must
                // already be SQL literal text, such as a comma-separated list of quoted codes;
                // empty means no granted branch.
                string sGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //超级店账号不按登录机构管控

                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())//查询销售员自己的
                {
                    // With sale_flag set, only members whose sale_id equals the parameter are
                    // kept. The card-type and isviponly rules in the else branch are skipped, but
                    // the check at the block below still applies.
                    sFilterVip.Append(" and( v.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is spliced into an IN list on card_type and replaces the
                    // branch rules for this login.
                    string cardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // Branch "0000" logged in by area: limit by card type, otherwise by granted
                    // branch prefix.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(cardType))
                        {
                            //符合设置中的卡类型才能查
                            sFilterVip.Append(" and v.card_type in (" + cardType + ") ");
                        }
                        else
                        {
                            // An empty grant list appends 1=2 to the {1} filter, which empties
                            // both the EXISTS part and the subquery part, so the report returns no
                            // rows.
                            if (!string.IsNullOrEmpty(sGrantBranch))
                                sFilterVip.Append(@" AND left(b.branch_no,4) IN(" + sGrantBranch + ")");
                            else
                                sFilterVip.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // Other branches follow the same card-type rule first; the branch rules
                        // run only when no card type is set.
                        if (!string.IsNullOrEmpty(cardType))
                        {
                            //符合设置中的卡类型才能查
                            sFilterVip.Append(" and v.card_type in (" + cardType + ") ");
                        }
                        else
                        {
                            // For trade type "1", the first four characters of the paying branch
                            // must be a branch whose header is the granted value, or the granted
                            // branch itself with trade_type '1'. IsVipOnly is read with the
                            // indexer and no ContainsKey, so the conditions must contain it on
                            // this path or a KeyNotFoundException is thrown.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly "0" widens the rule with an OR, so members from
                                // branches with isviponly '0' are also allowed.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sFilterVip.Append(" AND ( bd.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + sGrantBranch + " or (trade_type = '1' and branch_no =" + sGrantBranch + ") ) )");
                                }
                                else
                                {
                                    sFilterVip.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                   + sGrantBranch + " or (trade_type = '1' and branch_no =" + sGrantBranch + ") )");
                                }
                            }
                            else
                            {
                                //如果是只看本店会员时，如果查询条件的门店非本店或管辖门店时，应该默认查询本店的数据
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Without trade type "1", IsVipOnly "0" keeps only members of
                                    // branches with isviponly '0'. Otherwise members must come
                                    // from isviponly '1' branches within the grant list.
                                    sFilterVip.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    sFilterVip.Append(" AND bd.isviponly='1'");
                                    sFilterVip.Append(" AND LEFT(b.branch_no,4) IN(" + sGrantBranch + ")");
                                }
                            }
                        }
                    }
                }

                // Runs unless the login is branch "0000" without area login, including when
                // sale_flag is set. Its conditions are ANDed after any appended above. It applies
                // when the vip_otherbranch_qty setting is "0" or IsVipOnly is "1", and it also
                // reads IsVipOnly without a key check.
                if (!(currentBranchNo == "0000" && isAreaLogin == false))
                {
                    //参数vip_otherbranch_qty=0  本店没有发卡权利   
                    //参数vip_branch_available=同区域门店   本店没有会员权利
                    //参数vip_manage_alone=1 区域账户不管辖全部会员
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // A non-empty grant list restricts the paying branch prefix as above. An
                        // empty one appends 1=2 to the {0} filter, so no sale rows match.
                        if (!string.IsNullOrEmpty(sGrantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                sFilterVip.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                    + sGrantBranch + " or (trade_type = '1' and branch_no =" + sGrantBranch + ") )");
                            }
                            else
                            {
                                sFilterVip.Append(" AND left(b.branch_no,4) IN(" + sGrantBranch + ")");
                            }
                        }
                        else
                            sFilterbiling.Append(" AND 1=2");
                    }
                }
            }
            // The item data-right filter applies to every operator, including "1001".
            if (UsePriceDataAuthorization())//商品进销存分析权限
            {
                string dataGrantBrand = "", dataGrantCls = "";
                DataRightType dr;
                // Returns whether the operator may see data. It also returns the kind of right in
                // dr and a code list in dataGrantBrand, which is spliced into IN lists and must
                // therefore be SQL literal text.
                bool grantAll = this.CheckDataGrant(currentOperId, out dr, out dataGrantBrand);
                if (grantAll)
                {

                    if (dr == DataRightType.Brand)//品牌
                    {
                        // When brand_one_level_6bit is "1", the whole brand code must be in the
                        // list. Otherwise its first two or first one characters must be: brand
                        // "0312" passes if the list holds '03' or '0'.
                        string brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel == "1")//商品品牌是否取1级码6位
                            sFilterbiling.AppendFormat(" AND (d.item_brand IN({0})) ", dataGrantBrand);
                        else
                            sFilterbiling.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", dataGrantBrand);
                    }
                    else if (dr == DataRightType.InItem)
                    {
                        // Item-class rights match the first two or first one characters of the
                        // class code, in the same way as brands.
                        sFilterbiling.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", dataGrantBrand);
                    }
                }
                else//0: 不能导出和汇总
                {
                    // No grant means 1=2, so the report is empty and there is nothing to export or
                    // total.
                    sFilterbiling.Append(" AND 1=2");
                }
            }


            // Each placeholder appears twice in the template, and string.Format fills every
            // occurrence, so both UNION parts get identical filters.
            string sSql = string.Format(sSqlTemplate, sFilterbiling.ToString(), sFilterVip.ToString());
            return sSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals are taken over the columns named in the outer SELECT, so these names must
            // stay in step with the template.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 构造参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstSqlParams = new List<SqlParameter>();
            // If the token does not convert to a date, the start falls back to 1900-01-01
            // midnight, which leaves the range open at the start.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? time1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date1 = new DateTime(1900, 01, 01, 0, 0, 0);
                if (time1 != null) date1 = time1.Value;
                lstSqlParams.Add(new SqlParameter("@beginDate", date1));

            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If the token is null, the end falls back to 9999-01-01. If the caller passes
                // time and the end date is today or later, time becomes the upper bound. Otherwise
                // the end date is moved to 23:59:59 of that day, so an end given at midnight still
                // includes that whole day.
                DateTime? time2 = conditions["endDate"].ToObject<DateTime?>();
                DateTime date2 = new DateTime(9999, 01, 01, 0, 0, 0);
                if (time2 != null)
                {
                    if (time.HasValue && DateTime.Now.Date <= time2.Value)
                        date2 = time.Value;
                    else
                        date2 = time2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                lstSqlParams.Add(new SqlParameter("@endDate", date2));

            }


            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The size is fixed at 20 characters, which includes the appended '%'.
                SqlParameter param = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                param.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                lstSqlParams.Add(param);
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {

                SqlParameter param = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                param.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                lstSqlParams.Add(param);
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //判断门店权限
                lstSqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                lstSqlParams.Add(param);
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                // Mobile has no '%' because GetSqlString compares it with '=' rather than LIKE.
                param.Value = conditions["mobile"].ToObject<string>().Trim();
                lstSqlParams.Add(param);
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lstSqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The sale_id token is formatted to text. A missing key gives an empty string,
                // which matches only members whose sale_id is empty.
                string saleId = conditions.ContainsKey("sale_id") ? string.Format("{0}", conditions["sale_id"]) : "";
                lstSqlParams.Add(new SqlParameter("@sale_id", saleId));
            }
            return lstSqlParams;
        }

        protected override string GetDefaultSort()
        {
            // Used when the caller gives no sort; it names the outer SELECT column, so the biggest
            // sales amounts come first.
            return "sale_money desc";
        }

        /// <summary>
        /// 导出后添加日志(导出)
        /// </summary>
        /// <param name="OperId">操作员</param>
        /// <param name="LoginBranchNo">登录机构</param>
        /// <param name="err">错误</param>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            // Nothing is written, and err is left unchanged, when the open_sysfile_log switch is
            // off.
            ISysSettingService iSysSettingService = new SysSettingService();
            var OpenSysFileLog = iSysSettingService.ShowSysVarId("open_sysfile_log");
            if (!OpenSysFileLog)
            {
                return;
            }
            else
            {
                //操作描述
                var DescriptionTxt = string.Format("用户{0}，登录机构{1}在储值查询-消费商品汇总进行了导出操作", OperId, LoginBranchNo);

                // The old value is empty here, so GetSubString returns it unchanged and
                // modify_values is stored as an empty string.
                string field_old_value = "";
                string table_name = "t_rm_vip_info";

                StringBuilder sbInsertLog = new StringBuilder();
                // Only the column list and placeholder names are built as text; every value is
                // passed as a parameter in the insert below.
                sbInsertLog.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");

                sbInsertLog.AppendFormat(") values (");

                sbInsertLog.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
                sbInsertLog.AppendFormat(") ");

                // The insert runs in its own transaction. It commits only when the command
                // succeeds; otherwise the exception text goes to err and the transaction rolls
                // back. A caller detects failure only by checking err.
                var trans = Repository.Database.BeginTransaction();
                try
                {
                    Repository.Database.ExecuteSqlCommand(sbInsertLog.ToString(),
                        new SqlParameter("@oper_date", DateTime.Now),
                        new SqlParameter("@oper_id", OperId ?? ""),
                        new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                        new SqlParameter("@trans_no", "储值查询-导出"),
                        new SqlParameter("@branch_no", LoginBranchNo ?? ""),
                        new SqlParameter("@description", DescriptionTxt),
                        new SqlParameter("@memo", "后台数据库日志"),
                        new SqlParameter("@modify_type", "U"),
                        new SqlParameter("@modify_values", GetSubString(field_old_value, 30)),
                        new SqlParameter("@table_name", table_name));
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                    trans.Rollback();
                }
            }
        }
        private string GetSubString(string str, int length)
        {
            string temp = str;
            int tempLenght = 0;
            int tempSubLength = 0;
            for (int i = 0; i < temp.Length; i++)
            {

                if (System.Text.RegularExpressions.Regex.IsMatch(temp.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    tempLenght += 2;
                }
                else
                {
                    tempLenght += 1;
                }
                if (tempLenght <= length)
                {
                    tempSubLength += 1;
                }
                if (tempLenght > length)
                {
                    return temp.Substring(0, tempSubLength) + "..";
                }
            }
            return temp;
        }
        #endregion
    }
    /// <summary>
    /// 储值查询-消费商品汇总 报表实体
    /// </summary>
    public class RptSaveComsumItemSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
    }
}
