/*
 * Builds the SQL and parameters for a report that lists expectant-mother VIP records with their
 * due date, card type, opening branch and a contact number. The base report service calls
 * GetSqlString for the query text, GetParams for its values, GetDefaultSort for ordering and
 * GetSumSqlString for a totals expression. The two methods that read conditions must test the same
 * keys in the same way, so that every @placeholder written into the SQL has a matching
 * SqlParameter. User filters are added first. Then, for any operator other than "1001", permission
 * fragments narrow the rows by granted card types or branches.
 */
using Newtonsoft.Json;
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
    /// <summary>
    /// VIP孕妈预产期查询
    /// </summary>
    public class RptVipPreBirthQueryAppService : BaseReportAppService<RptVipPreBirthQueryDTO>
    {
        /// <summary>
        /// Supplies the granted card-type list; the constructor creates it, so it is non-null for
        /// each instance.
        /// </summary>
        IVipSettingService _sysVipSet = null;
        public RptVipPreBirthQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Fills the {0} slot of the query with a WHERE clause built from fragments that each start
        /// with AND; when no fragment is added, the query runs with no WHERE clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string,JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pre_birthdate is converted with style 121 and cut to 10 characters, giving a
            // yyyy-mm-dd string for the string property of the row DTO; mobile falls back to
            // vip_tel when mobile is null or empty.
            string queryString = (@"select a.card_id,b.vip_name,c.[type_name],b.branch_no,d.branch_name,a.mother_name,convert(varchar(10),a.pre_birthdate,121) as pre_birthdate,
                        (case isnull(mobile,'') when '' then vip_tel else mobile end) as mobile
                        from t_rm_vip_info_spec_mombaby a
                        inner join t_rm_vip_info b on a.card_id=b.card_id 
                        inner join t_rm_vip_type c on b.card_type=c.type_id
                        inner join t_bd_branch_info d on b.branch_no=d.branch_no
                        {0}");
            StringBuilder sbWhere = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed value is non-blank.
            // GetParams repeats this exact test, so changing one side alone leaves a placeholder
            // unbound or a parameter unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.pre_birthdate >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.pre_birthdate <= @endDate ");
            }
            // LIKE acts as a prefix match because GetParams appends % to the value, e.g. branch_no
            // "01" matches "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.card_type LIKE @card_type");
            }
            // Stays empty for operator "1001", which skips every permission fragment below.
            var grantBranchNo = "";
            if (currentOperId != "1001")
            {
                grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, the only fragment this if/else adds is the sales-staff
                // match; GetParams binds @sale_id to the sale_id condition, or to an empty string
                // when that key is absent.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty card-type list takes priority: rows are limited by card type,
                    // and the branch-based rules in the else arms are not applied.
                    var grantCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantCardType))
                        {
                            sbWhere.Append(" and b.card_type in (" + grantCardType + ") ");
                        }
                        else
                        {
                            // Branches are compared on the first four characters of b.branch_no;
                            // an empty grant list yields AND 1=2, which returns no rows rather
                            // than all rows.
                            if (!string.IsNullOrEmpty(grantBranchNo))
                                sbWhere.Append(" AND left(b.branch_no,4) IN(" + grantBranchNo + ")");
                            else
                                sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantCardType))
                        {
                            sbWhere.Append(" and b.card_type in (" + grantCardType + ") ");
                        }
                        else
                        {
                            // IsVipOnly is read without a ContainsKey check, so it must be present
                            // in conditions whenever this arm runs. For trade type "1", the
                            // allowed branches are those whose branch_header equals grantBranchNo,
                            // plus grantBranchNo itself when it has trade type "1". With IsVipOnly
                            // "0", members of any branch flagged isviponly='0' are also allowed.
                            if (currentBranchTradeType == "1")
                            {
                                //增加VIP登记标识权限检查
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //VIP登记门店和直属下级交易门店VIP可登记全部会员
                                    sbWhere.Append(" AND ( d.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") ) )");
                                }
                                else
                                {
                                    //VIP登记门店和他下级交易门店VIP
                                    sbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" keeps only members of
                                // branches flagged isviponly='0'; any other value keeps members of
                                // flagged branches that are also in the grant list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //门店可登记全部会员
                                    sbWhere.Append(" AND d.isviponly='0'");
                                }
                                else
                                {
                                    //本门店
                                    sbWhere.Append(" AND d.isviponly='1'");
                                    sbWhere.Append(" AND b.branch_no IN(" + grantBranchNo + ")" );
                                }
                            }
                        }
                    }
                }
                // This check runs after the fragments above, including on the sale_flag path, and
                // all fragments are joined by AND. It skips only branch "0000" without area login.
                // It restricts rows to granted branches when the vip_otherbranch_qty setting, read
                // with default "0", is "0", or when IsVipOnly is "1".
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if(SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            // When the current branch is a header, the subquery adds the branches
                            // listed under grantBranchNo; otherwise only the granted branch codes
                            // themselves match.
                            if (IsBranchHeader(currentBranchNo))
                                sbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '1' and branch_no =" + grantBranchNo + ") )");
                            else
                                sbWhere.Append(" AND left(b.branch_no,4) IN(" + grantBranchNo + ")");
                        }
                        else
                        {
                            // An empty grant list here yields no rows.
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // The leading 1=1 lets every fragment begin with AND.
            var whereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            var returnStr = string.Format(queryString, whereStr);
            return returnStr;
        }

        /// <summary>
        /// Supplies no totals expression for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        /// <summary>
        /// The time argument is not read here; each parameter is added under the same key test used
        /// in GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used as the lower bound when a non-blank beginDate converts to null.
                var returnBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    returnBeginDate = beginDate.Value;
                paramList.Add(new SqlParameter("@beginDate", returnBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var returnEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {

                    // Moves the upper bound to 23:59:59 of the given day so that due dates on that
                    // day are included; e.g. an end day given at midnight becomes that same day at
                    // 23:59:59.
                    returnEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramList.Add(new SqlParameter("@endDate", returnEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match; the same
                // holds for card_id and card_type below.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                paramList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            return paramList;
        }

        /// <summary>
        /// Rows are ordered by card, then by member name.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id,vip_name";
        }
    }
}
