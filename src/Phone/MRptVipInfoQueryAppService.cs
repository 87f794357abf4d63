/*
 * Searches active member cards for a phone report and counts each card's currently usable gift
 * certificates. GetSqlString fills two slots of a fixed query: card-level filters go into {0}
 * after WHERE, and branch-level filters go into {1} inside the INNER JOIN to the branch table.
 * GetParams binds the @-parameters those filters use. Which scoping applies depends on the
 * operator, current branch, area login, branch trade type, a sale_flag condition and a card-type
 * list from IVipSettingService, while only card_status 0 is ever returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptVipInfoQueryAppService : BasePhoneReportAppService<MRptVipInfoQueryDTO>
    {
        /// <summary>
        /// Gives the card types an operator may see under level-based rules; the constructor
        /// creates a VipSettingService directly, one per instance.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public MRptVipInfoQueryAppService()
        {
            this._sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Both filter builders start empty. Every clause they receive begins with AND, so any
        /// combination can follow 'where 1=1' or the join's ON condition.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder whereCardInfoStr = new StringBuilder();
            StringBuilder whereBranchStr = new StringBuilder();

            // giftcert_count recomputes each certificate's status. Stored '2' and '3' stay as they
            // are; otherwise a today within the begin and end dates, or before begin, gives '1',
            // and a today past end gives '2'. Only '1' is counted. Dates compare as yyyy-mm-dd
            // text, so both ends are inclusive, and a status '0' certificate that ended yesterday
            // counts 0. The outer LEFT JOINs add no selected column, so DISTINCT collapses the
            // rows they duplicate.
            StringBuilder sqlStr = new StringBuilder(@"SELECT DISTINCT 
a.card_id ,a.card_no ,a.vip_name ,a.mobile ,
a.residual_amt AS residual_amt ,
( ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0) ) AS acc_num ,
giftcert_count=(select count(*) from (
select (case status when '2' then '已终止' when '3' then '已用'
	else (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),g.begin_date,121) 
	and convert(varchar(10),g.end_date,121)) then '可用' when (convert(varchar(10),getdate(),121)<convert(varchar(10),g.begin_date,121)) 
	then '可用' else '已终止' end ) end ) as cert_status,
    (case status when '2' then '2' when '3' then '3'  else 
    (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),g.begin_date,121)
     and convert(varchar(10),g.end_date,121)) then '1' when (convert(varchar(10),getdate(),121)<convert(varchar(10),g.begin_date,121)) 
     then '1' else '2' end ) end ) as status 
     from t_rm_gift_certificate g  with(nolock) where g.card_id=a.card_id
     ) g where g.[status] like '1%')

FROM   t_rm_vip_info a with(nolock) 
INNER JOIN t_bd_branch_info b with(nolock)  ON a.branch_no = b.branch_no {1}
LEFT JOIN t_rm_saleman c with(nolock) ON a.sale_id=c.sale_id
LEFT JOIN t_rm_gift_certificate g  with(nolock) ON a.card_id=g.card_id and g.[status] like '1%'
where 1=1 {0}");
            if (currentOperId != "1001")// 1001永远不需要权限控制
            {
                // Pasted as raw text into the IN(...) lists below, so it must be a comma-separated
                // list of literals.
                var grantSaleBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // A true sale_flag limits cards to the one sale_id in @sale_flag_id and skips
                // every grant rule below.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereCardInfoStr.Append(" and( a.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    //总部&区域增加按会员等级来授权
                    var isVipManageByArea = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // At "0000" with area login, a non-empty card-type list replaces the branch
                    // grant. Without that list, cards must belong to a granted branch, or nothing
                    // is returned.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(isVipManageByArea))
                        {
                            whereCardInfoStr.Append(" and a.card_type in (" + isVipManageByArea + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantSaleBranchNo))
                                whereBranchStr.Append(" AND a.branch_no IN(" + grantSaleBranchNo + ")");
                            else
                                whereBranchStr.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(isVipManageByArea))
                        {
                            whereCardInfoStr.Append(" and a.card_type in (" + isVipManageByArea + ") ");
                        }
                        else if (currentBranchTradeType == "1")// 是总部
                        {
                            // Trade type "1" is scoped only when IsVipOnly is present; without
                            // that key, no branch filter is added.
                            if (conditions.ContainsKey("IsVipOnly"))
                            {
                                // An empty grant list becomes NULL, so IN(NULL) keeps the SQL
                                // valid while matching no branch.
                                var headerGrantList = string.IsNullOrEmpty(grantSaleBranchNo) ? "NULL" : grantSaleBranchNo;
                                // IsVipOnly "0" also admits any store whose isviponly is '0'. Any
                                // other value allows only branches under the granted headers, or
                                // the granted trade-type '1' branches themselves.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //过滤vip为0的门店
                                    whereBranchStr.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header IN(" + headerGrantList + ") or (trade_type = '1' and branch_no IN(" + headerGrantList + ")) ) )");
                                }
                                else
                                {
                                    whereBranchStr.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info with(nolock) where branch_header IN(" + headerGrantList + ") or (trade_type = '1' and branch_no IN(" + headerGrantList + ")) )");
                                }
                            }
                        }
                        else
                        {
                            if (conditions.ContainsKey("IsVipOnly"))
                            {
                                // Other trade types: IsVipOnly "0" shows stores with isviponly
                                // '0'. Any other value shows stores with isviponly '1' that are
                                // also granted, or nothing.
                                if (conditions["IsVipOnly"] != null) {
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        //过滤vip为0的门店
                                        whereBranchStr.Append(" AND b.isviponly='0'");
                                    }
                                    else
                                    {
                                        whereBranchStr.Append(" AND b.isviponly='1'");
                                        if (!string.IsNullOrEmpty(grantSaleBranchNo))
                                            whereBranchStr.Append(" AND b.branch_no IN(" + grantSaleBranchNo + ")");
                                        else
                                            whereBranchStr.Append(" AND 1=2");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //分店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // These optional filters apply to every operator, including "1001" and the
                // sale_flag case; branch_no lands in the join condition through {1}.
                whereBranchStr.Append(" AND b.branch_no LIKE @branch_no");
            }
            //最近消费营业员编号(全部按会员表来接收)
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                // When sale_flag is also set, this prefix match is combined with the equality on
                // @sale_flag_id.
                whereCardInfoStr.Append(" AND a.sale_id LIKE @sale_id");
            }
            //vip模糊查询(卡号卡号拼音机名称手机号)
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                whereCardInfoStr.Append(" AND (a.card_id like @query or a.card_no like @query or a.vip_zjm like @query or a.mobile like @query)");
            }

            //注销的会员不加载--不可见
            whereCardInfoStr.Append(" AND a.card_status IN (0)");

            // Card filters go to {0} and branch filters to {1}; {0} is never empty because the
            // card_status clause is always appended.
            var sql7 = string.Format(sqlStr.ToString(), whereCardInfoStr, whereBranchStr);
            return sql7;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Takes sale_id untrimmed through Convert.ToString, or an empty string when the
                // key is missing, which then matches only cards whose sale_id is empty.
                sqlParams.Add(new SqlParameter("@sale_flag_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : "")
                {
                    SqlDbType = SqlDbType.VarChar
                });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix pattern; Size 8 fits seven characters plus the %.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%')
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 8
                });
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + '%')
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 8
                });
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides for a contains match, so '138' becomes '%138%'.
                sqlParams.Add(new SqlParameter("@query", '%' + conditions["query"].ToObject<string>().Trim() + '%')
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 100
                });
            }
            return sqlParams;
        }


        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// One card row; acc_num is acc_num minus dec_num with nulls read as 0, and giftcert_count is
    /// the usable-certificate count from the subquery.
    /// </summary>
    public class MRptVipInfoQueryDTO : BasePhoneReportDTO
    {
        private string _cardId;
        public string card_id
        {
            get { return this._cardId; }
            set { this._cardId = value; }
        }
        private string _cardNo;
        public string card_no
        {
            get { return this._cardNo; }
            set { this._cardNo = value; }
        }
        private string _vipName;
        public string vip_name
        {
            get { return this._vipName; }
            set { this._vipName = value; }
        }
        private string _mobile;
        public string mobile
        {
            get { return this._mobile; }
            set { this._mobile = value; }
        }
        private string _residualAmt;
        public string residual_amt
        {
            get { return this._residualAmt; }
            set { this._residualAmt = value; }
        }
        private Nullable<decimal> _accNum;
        public Nullable<decimal> acc_num
        {
            get { return this._accNum; }
            set { this._accNum = value; }
        }
        private Nullable<int> _giftcertCount;
        public Nullable<int> giftcert_count
        {
            get { return this._giftcertCount; }
            set { this._giftcertCount = value; }
        }
    }
}
