/*
 * Builds the SQL text and its parameters for a report of babies recorded against active member
 * cards, showing name, sex, birthday, age in months and milk and diaper preferences. GetSqlString
 * assembles a SELECT with a {0} slot that receives a WHERE clause. That clause is built from fixed
 * filters, optional user filters and operator-scope filters. GetParams supplies values for the @
 * placeholders under the same tests, so the two methods must change together. Operator scope
 * depends on card types from the VIP settings service, the granted branch list and the
 * vip_otherbranch_qty system value.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员结构分析宝宝档案查询
    /// </summary>
    public class RptVipStructuralAnalysisQueryBabyAppService : BaseReportAppService<RptVipStructuralAnalysisQueryBabyDTO>
    {
        #region IOC注入
        //会员门店授权
        private IVipSettingService _sysVipSet;
        #endregion 

        #region 构造函数
        /// <summary>
        /// Creates the settings service directly. GetSqlString uses it only to fetch the card-type
        /// list that can replace branch scoping.
        /// </summary>
        public RptVipStructuralAnalysisQueryBabyAppService()
            : base()
        {
            this._sysVipSet = new VipSettingService();
        }
        #endregion 
        #region 重写父类抽象方法
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<String, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            // Inner joins link the baby record to its member card, the card's branch and its card
            // type, so a baby whose card, branch or type row is missing is not listed. The sex
            // CASE maps only 'F' to the female label; 'M', null or any other value shows as male.
            // baby_age uses DATEDIFF(month), which counts month boundaries crossed: a baby born on
            // 31 January and checked on 1 February gets 1.
            StringBuilder strBuild = new StringBuilder();
            //基础SQL
            strBuild.Append(@"SELECT 
                        i.card_id AS card_id,
                        i.card_no AS card_no,
                        t.type_name AS card_type,
                        b.branch_name AS branch_name,
                        i.vip_name AS vip_name,
                        s.baby_name AS baby_name,
                        s.baby_zjm AS baby_zjm,
                        CASE WHEN s.baby_sex = 'F' THEN '女' ELSE '男' END AS baby_sex,
                        s.baby_birthday AS baby_birthday,
                        DATEDIFF(month,baby_birthday,GETDATE()) AS baby_age,
                        s.diaper_brand AS diaper_brand,
                        s.first_milk AS first_milk,
                        s.second_milk AS second_milk,
                        s.third_milk AS third_milk
                        FROM t_rm_vip_info_spec_mombaby s 
                        inner JOIN t_rm_vip_info i ON s.card_id = i.card_id
                        inner JOIN t_bd_branch_info b ON b.branch_no = i.branch_no
                        inner JOIN t_rm_vip_type t ON t.type_id = i.card_type
                    {0}  ");

            // The three fixed filters are always appended, so strWhere is never empty here and the
            // final clause always begins with where 1=1.
            StringBuilder strWhere = new StringBuilder();
            //会员状态必须生效
            strWhere.Append(" and i.card_status=0");
            //生宝
            strWhere.Append(" and s.birth_flag=1");
            //出生日期必须不为空
            strWhere.Append(" and s.baby_birthday!='' and s.baby_birthday is not null");
            //宝宝性别
            if (conditions.ContainsKey("baby_sex") && !string.IsNullOrEmpty(conditions["baby_sex"].ToObject<string>().Trim()))
            {
                // The value "A" means no sex filter. Any other non-blank value is compared to
                // s.baby_sex through @baby_sex, which GetParams fills with the trimmed value under
                // the same test.
                string baby_sex =conditions["baby_sex"].ToObject<string>(); 
                if (baby_sex!= "A")
                {
                    strWhere.Append(" AND s.baby_sex=@baby_sex");
                }
            }
            //宝宝月龄起始值
            if (conditions.ContainsKey("divBabyStartDate") && !string.IsNullOrEmpty(conditions["divBabyStartDate"].ToObject<string>().Trim()))
            {
                // The token is read as a number, and 0 leaves the lower age bound off, so entering
                // 0 and leaving the field blank behave the same. With 3, only babies whose month
                // difference is 3 or more remain.
                var divBabyStartDate= conditions["divBabyStartDate"].ToObject<float>();
                if (divBabyStartDate!=0)
                {
                    strWhere.Append(" AND DATEDIFF(month,baby_birthday,GETDATE())>=@beginDate ");
                }
            }
            //宝宝月龄结束值
            if (conditions.ContainsKey("divBabyEndDate") && !string.IsNullOrEmpty(conditions["divBabyEndDate"].ToObject<string>().Trim()))
            {
                // The same rule applies to the upper bound: 0 or blank means no upper limit, and
                // 12 keeps month differences up to 12.
                var divBabyEndDate= conditions["divBabyEndDate"].ToObject<float>();
                if (divBabyEndDate!=0)
                {
                    strWhere.Append(" AND DATEDIFF(month,baby_birthday,GETDATE())<=@endDate");
                }
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match on the card's home branch, because GetParams appends % to
                // the trimmed input; "01" matches "0101" and "0199".
                strWhere.Append(" AND i.branch_no like @branch_no");
            }
            //操作员权限
            if (currentOperId != "1001")
            {
                // Scoping applies to every operator id except 1001. operBranch is the granted
                // branch list from the base class, and it is spliced directly into the IN(...)
                // lists and subqueries below.
                var operBranch = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, rows are limited to cards whose sale_id equals @sale_id,
                    // and the card-type and branch checks in the else branch are skipped. The
                    // later vip_otherbranch_qty block still applies.
                    strWhere.Append(" and( i.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty cardTypes string is inserted into an IN list and, in both login
                    // paths below, limits rows by card type instead of by branch.
                    var cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //以地区账号登录
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            strWhere.Append(" and i.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            // With no card types and no granted branches, 1=2 makes the query
                            // return no rows rather than every row.
                            if (!string.IsNullOrEmpty(operBranch))
                                strWhere.Append(" AND left(i.branch_no,4) IN(" + operBranch + ")");
                            else
                                strWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            strWhere.Append(" and i.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            //区域门店
                            if (currentBranchTradeType == "1")
                            {
                                // conditions must contain IsVipOnly on this path, because it is
                                // read without a ContainsKey check. With "0", rows from
                                // isviponly='0' branches are also admitted alongside the
                                // header-branch subquery. Any other value keeps only the subquery.
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    strWhere.Append(" AND ( b.isviponly='0' or left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + operBranch + " or (trade_type = '1' and branch_no =" + operBranch + ") ) )");
                                }
                                else
                                {
                                    strWhere.Append(" AND left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + operBranch + " or (trade_type = '1' and branch_no =" + operBranch + ") )");
                                }
                            }
                            else//普通门店
                            {
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    strWhere.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    // Any IsVipOnly value other than "0" keeps only isviponly='1'
                                    // branches and further limits rows to the granted list.
                                    strWhere.Append(" AND b.isviponly='1'");
                                    strWhere.Append(" AND i.branch_no IN(" + operBranch + ")");
                                }
                            }
                        }
                    }
                }

                // This second restriction is ANDed onto whatever the first block added, so both
                // must hold. It runs for any branch other than 0000, and for 0000 only under area
                // login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // The branch limit applies when the vip_otherbranch_qty system value is "0" or
                    // IsVipOnly is "1"; otherwise this block adds nothing.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<String>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(operBranch))
                        {
                            // 区域控制
                            if (IsBranchHeader(currentBranchNo))
                            {
                                // For a branch that IsBranchHeader accepts, the first four
                                // characters of the card's branch must name a branch headed by
                                // operBranch, or operBranch itself with trade_type '1'. For other
                                // branches they must appear in the granted list.
                                strWhere.Append(" AND left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + operBranch + " or (trade_type = '1' and branch_no =" + operBranch + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(i.branch_no,4) IN(" + operBranch + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, all rows are blocked.
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // The WHERE text fills the {0} slot of the base query through string.Format, so the
            // base SQL must contain no other braces.
            var strHaving = strWhere.Length > 0 ? string.Format("where 1=1 {0}", strWhere.ToString()) : "";
            //生成指令
            var strSql = string.Format(strBuild.ToString(), strHaving);
            return strSql;
        }

        /// <summary>
        /// 获取SQL统计语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // This report supplies no summary SQL.
            return "";
        }

        ///<summary>
        ///默认排序字段
        /// </summary>
        /// 
        protected override string GetDefaultSort()
        {
            // Oldest birthdays come first; card_id and then vip_name break ties.
            return "baby_birthday asc,card_id asc,vip_name asc";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // beginDate, endDate, baby_sex and branch_no are each added under the same test that
            // made GetSqlString emit its placeholder, so each of those @names gets a value.
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            if (conditions.ContainsKey("divBabyStartDate") && !string.IsNullOrEmpty(conditions["divBabyStartDate"].ToObject<string>().Trim()))
            {
                var divBabyStartDate = conditions["divBabyStartDate"].ToObject<float>();
                if (divBabyStartDate != 0)
                {
                    // The age bound is passed as a float, for example 3.0 for an input of 3, and
                    // compared against the integer month difference.
                    sqlParameterList.Add(new SqlParameter("@beginDate", conditions["divBabyStartDate"].ToObject<float>()));
                }
            }
            if (conditions.ContainsKey("divBabyEndDate") && !string.IsNullOrEmpty(conditions["divBabyEndDate"].ToObject<string>().Trim()))
            {
                var divBabyEndDate = conditions["divBabyEndDate"].ToObject<float>();
                if (divBabyEndDate != 0)
                {
                    sqlParameterList.Add(new SqlParameter("@endDate", conditions["divBabyEndDate"].ToObject<float>()));
                }
            }
            if (conditions.ContainsKey("baby_sex") && !string.IsNullOrEmpty(conditions["baby_sex"].ToObject<string>().Trim()))
            {
                string baby_sex = conditions["baby_sex"].ToObject<string>();
                if (baby_sex!="A")
                {
                    sqlParameterList.Add(new SqlParameter("@baby_sex", conditions["baby_sex"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE into a prefix match.
                sqlParameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //业务员
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // This parameter is added whenever sale_flag is true, regardless of operator id. A
                // missing or null sale_id becomes an empty string, which matches only cards whose
                // sale_id is empty.
                string sale_id = conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : "";
                sqlParameterList.Add(new SqlParameter("@sale_id", sale_id));
            }

            return sqlParameterList;
        }

        #endregion
    }
}
