/*
 * Builds and runs a member-card report against t_rm_vip_info, with its paging, sorting, totals,
 * per-branch lookup and export log. GetSqlString assembles a large SELECT whose WHERE and join
 * fragments depend on which keys in conditions are non-empty and on the caller's operator, branch
 * and area scope. GetParams supplies the matching @-parameters. Query wraps that SELECT in a
 * ROW_NUMBER CTE for sorting, filtering and paging, runs it at read-uncommitted, then decrypts
 * each row's residual_amt1 through LockOper in batches. CreateReportSum takes base totals from
 * QuerySum and replaces the residual_amt1 total with a sum of decrypted values from the slimmer
 * GetSqlSumString query. The two SQL builders and GetParams must stay in step, because every @name
 * a fragment uses has to be created under the same condition.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data.Entity.Infrastructure;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{

    [BaseAdditional("RptVipInfoQuery", "RptVipInfoQuery")]
    public class RptVipInfoQueryAppService : BaseReportVipDecryAppService<RptVipInfoQueryDTO>
    {
        /// <summary>
        /// Card-type scope service, created in the constructor; the two SQL builders use its
        /// IsVipManageByAreaActive result as a comma list inlined into "card_type in (...)".
        /// </summary>
        private IVipSettingService _sysVipSet;
        /// <summary>
        /// Overrides the base flag with a constant true.
        /// </summary>
        public override bool IsItemAdditionalVipps
        {
            get { return true; }
        }
        public RptVipInfoQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Fills the template's two placeholders: {0} takes the fragments appended after "where
        /// 1=1" and {1} takes extra conditions on the INNER JOIN with branch table b. A filter is
        /// added only when its key exists and its trimmed value is non-empty; apart from
        /// card_status and the scope lists, values are bound through parameters from GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // now_acc_num is acc_num minus dec_num with nulls as 0, so 10 and 3 give 7. tag_name
            // is built by FOR XML PATH as ",A,B", and STUFF removes the first comma to give "A,B".
            // tag1 keeps only the max tag_id per card and is used only to test whether the card
            // has any tag. The plus subquery yields '2' when stop_flag is '1', '1' when end_date
            // has passed, and '0' otherwise. annex_property10 joins on type_no 'V0'.
            // residual_amt1_old is the consum_amt sum for oper types 4, 6, G and H minus the sum
            // for 5 and 7, cast to varchar.
            string _newModeSql = @"
SELECT  -- DISTINCT
        a.card_id ,
        card_no ,
        consum_count ,
        vip_name ,
        vip_zjm ,
        vip_sex ,
        vip_add ,
        vip_tel ,
        vip_email ,
        a.oper_date ,
        CONVERT(VARCHAR(10), birthday, 121) AS birthday ,
        mobile ,
        vip_start_date ,
        vip_end_date ,
        isnull(b.branch_name,'') AS branch_name ,
        sav_start_date ,
        sav_end_date ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_id_name ,
        use_num ,
        dbo.fn_get_card_type_name(card_type) AS card_type ,
        card_type as card_typeno,
        ( ISNULL(acc_num, 0) - ISNULL(dec_num, 0) ) AS now_acc_num ,
        ISNULL(acc_num, 0) AS acc_num ,
        ISNULL(dec_num, 0) AS dec_num ,
        ISNULL(save_amt, 0) AS save_amt ,
        residual_amt AS residual_amt1,
        isnull(consum_amt,0) consum_amt,
        ISNULL(a.branch_no, '') AS branch_no ,
        source_card_id ,
        CASE card_status
          WHEN 0 THEN '正常'
          WHEN 1 THEN '无效'
          WHEN 2 THEN '挂失'
          WHEN 3 THEN '作废'
          WHEN 4 THEN '黑名单'
          ELSE ''
        END AS CARDSTATUS ,
        a.vip_spec_date1 ,
        a.vip_spec_date2 ,
        a.vip_spec_date3 ,
        a.father_card,
        a.openid,
        v1.code_name as annex_property1,
        v2.code_name as annex_property2,
        v3.code_name as annex_property3,
        v4.code_name as annex_property4,
        v5.code_name as annex_property5,
        v6.code_name as annex_property6,
        v7.code_name as annex_property7,
        v8.code_name as annex_property8,
        v9.code_name as annex_property9,
        v10.code_name as annex_property10,
		c.sale_name as sale_man,
        a.vip_creditamt,
        (case ISNULL(a.openid,'') when '' then '否' else '是' end) as isWXVip,
        a.modify_oper,
        dbo.fn_get_oper_name(a.modify_oper) AS modify_oper_name ,
        a.modify_date,m.baby_birthday,
		a.referrer_id,
		--会员标签
		(case isnull(tag1.tag_id,'') when '' then '' else 
			(
				STUFF(( SELECT  ','+RTRIM(tag_name)  FROM (
					select tag_name from t_bd_vip_tag
					where tag_id in (select tag_id from t_rm_vip_info_tag where card_id=a.card_id)
				)as a FOR XML PATH ('')),1,1,'')
			)end
		)as tag_name ,
		ISNULL(t.t_acc_num,0) t_acc_num,
		ISNULL(t.t_dec_num,0) t_dec_num,
		ISNULL(t.t_remain_amt,0) t_remain_amt
        
        ,(case when ISNULL(plus.plus_status,'') ='0' then '是' else '否' end ) as   plus_status,
         cast(((select isnull(sum(t_rm_vip_savelist.consum_amt),0)
           from t_rm_vip_savelist
           where ( t_rm_vip_savelist.card_id=a.card_id )   and ( t_rm_vip_savelist.oper_type = '4' or   t_rm_vip_savelist.oper_type = '6' or 
           t_rm_vip_savelist.oper_type = 'G' or
           t_rm_vip_savelist.oper_type = 'H') ) - (select isnull(sum(t_rm_vip_savelist.consum_amt),0)
           from t_rm_vip_savelist
           where ( t_rm_vip_savelist.card_id=a.card_id )   and
           ( t_rm_vip_savelist.oper_type = '5'  or t_rm_vip_savelist.oper_type = '7'  )  ) ) as varchar) as residual_amt1_old

        FROM    t_rm_vip_info a with(nolock) 
		INNER JOIN t_bd_branch_info b with(nolock)  ON a.branch_no = b.branch_no {1}
        
        left join (
			select  card_id,
				CASE WHEN ISNULL(stop_flag,'0')='1' THEN '2' WHEN end_date<GETDATE() THEN '1' ELSE '0' END AS plus_status
			from t_rm_vip_plusinfo 
		)as plus on plus.card_id = a.card_id

        LEFT JOIN t_rm_vip_info_spec_mombaby m with(nolock) ON m.card_id=a.card_id
		LEFT JOIN t_rm_saleman c with(nolock) ON a.sale_id=c.sale_id
        LEFT JOIN t_bd_base_code v1 with(nolock)  ON v1.type_no = 'V1' AND v1.code_id = a.annex_property1
        LEFT JOIN t_bd_base_code v2 with(nolock)  ON v2.type_no = 'V2' AND v2.code_id = a.annex_property2
        LEFT JOIN t_bd_base_code v3 with(nolock)  ON v3.type_no = 'V3' AND v3.code_id = a.annex_property3
        LEFT JOIN t_bd_base_code v4 with(nolock)  ON v4.type_no = 'V4' AND v4.code_id = a.annex_property4
        LEFT JOIN t_bd_base_code v5 with(nolock)  ON v5.type_no = 'V5' AND v5.code_id = a.annex_property5
        LEFT JOIN t_bd_base_code v6 with(nolock)  ON v6.type_no = 'V6' AND v6.code_id = a.annex_property6
        LEFT JOIN t_bd_base_code v7 with(nolock)  ON v7.type_no = 'V7' AND v7.code_id = a.annex_property7
        LEFT JOIN t_bd_base_code v8 with(nolock)  ON v8.type_no = 'V8' AND v8.code_id = a.annex_property8
        LEFT JOIN t_bd_base_code v9 with(nolock)  ON v9.type_no = 'V9' AND v9.code_id = a.annex_property9
        LEFT JOIN t_bd_base_code v10 with(nolock)  ON v10.type_no = 'V0' AND v10.code_id = a.annex_property10
		--关联会员标签表
		LEFT JOIN (select card_id, max(tag_id) as tag_id from t_rm_vip_info_tag with(nolock) group by card_id) tag1 on tag1.card_id=a.card_id
		LEFT JOIN t_bd_vip_tag tag2 with(nolock) on tag2.tag_id=tag1.tag_id
        LEFT JOIN (select card_id ,SUM(acc_num) as t_acc_num, SUM(dec_num) as t_dec_num 
					,isnull(SUM(acc_num),0)-isnull(SUM(dec_num),0) as t_remain_amt
					from t_rm_vip_specsav group by card_id) t on a.card_id = t.card_id
where 1=1 
{0}";
            // Every fragment starts with AND, so they can be appended in any order after "where
            // 1=1".
            StringBuilder conditionSql = new StringBuilder();
            // Text placed in the ON clause of the INNER JOIN with b; since it is an inner join,
            // rows failing it drop out just as they would under WHERE.
            StringBuilder branchSql = new StringBuilder();
            // Both date bounds compare a.oper_date; GetParams turns endDate into the end of that
            // day, or into the query time when the day is today or later.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.oper_date <= @endDate ");
            }
            // LIKE works as a prefix match because GetParams appends "%", so card_id "123" matches
            // "12345".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.card_type = @card_type");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.sale_id LIKE @sale_man");
            }
            // card_status is inlined rather than bound; the regex removes every character except
            // digits and commas, so " 0, 2 " becomes "0,2" and gives IN (0,2).
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                conditionSql.AppendFormat(" AND a.card_status IN ({0})", Regex.Replace(conditions["card_status"].ToObject<string>().Trim(), "[^0-9,]", ""));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.mobile = @mobile");
            }
            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.referrer_id like @referrer_id");
            }
            if (conditions.ContainsKey("vip_end_date") && !string.IsNullOrEmpty(conditions["vip_end_date"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.vip_end_date <= @vip_end_date");
            }
            // Only "0" and "1" add a filter, and "-1" or any other value adds nothing. "1" also
            // keeps cards with no plus row, because ISNULL turns the missing status into ''.
            if (conditions.ContainsKey("is_plus") && !string.IsNullOrEmpty(conditions["is_plus"].ToObject<string>().Trim()))
            {
                if (conditions["is_plus"].ToObject<string>().Trim() != "-1")
                {
                    if (conditions["is_plus"].ToObject<string>().Trim() == "0")
                    {
                        conditionSql.Append(" AND ISNULL(plus.plus_status,'') ='0' ");
                    }
                    if (conditions["is_plus"].ToObject<string>().Trim() == "1")
                    {
                        conditionSql.Append(" AND ISNULL(plus.plus_status,'') <>'0' ");
                    }
                }
            }

            // "0" keeps rows with a non-empty openid; any other non-empty value keeps rows whose
            // openid is null or empty.
            if (conditions.ContainsKey("viptype") && !string.IsNullOrEmpty(conditions["viptype"].ToObject<string>().Trim()))
            {
                if (conditions["viptype"].ToObject<string>().Trim() == "0")//微信会员
                {
                    conditionSql.Append(" AND isnull(a.openid,'')<>'' ");
                }
                else//非微信会员
                {
                    conditionSql.Append(" AND isnull(a.openid,'')='' ");
                }
            }

            // Operator "1001" skips all operator, branch and card-type scoping below. A "0000"
            // login without area login matches neither inner branch and also gets no scope filter.
            if (currentOperId != "1001")
            {
                // grantBranch is concatenated straight into SQL text below, not bound as a
                // parameter.
                string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, the only scope restriction is the salesman match;
                // @sale_id comes from GetParams whenever the sale_flag key exists.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    conditionSql.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // An empty result means no card-type restriction, and the branch-based scoping
                    // is used instead.
                    string var_card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId,currentBranchNo,isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        // The setting is read with default "0"; only a trimmed value of "1" turns
                        // on card-type or granted-branch scoping here. _sysSetSrv comes from the
                        // base class.
                        bool bln_vip_manage_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area","0",true).Trim() == "1";
                        if (bln_vip_manage_area)
                        {
                            if (!string.IsNullOrEmpty(var_card_type))
                            {
                                conditionSql.Append(" and a.card_type in (" + var_card_type + ") ");

                            }
                            else
                            {
                                // With no card-type list, rows are limited to the granted
                                // branches; an empty grantBranch appends "1=2" to the join, so no
                                // rows return.
                                if (!string.IsNullOrEmpty(grantBranch)) branchSql.Append(" AND a.branch_no IN(" + grantBranch + ")"); else branchSql.Append(" AND 1=2");

                            }
                           
                        }
                        // Appended on this path whether or not the setting is on. It keeps branch
                        // "0000" and branches headed by "0000" with IsVipOnly '0' and trade_type
                        // '3'.
                        conditionSql.Append(" AND a.branch_no IN( select branch_no  from t_bd_branch_info where (branch_header='0000' and IsVipOnly='0' and trade_type='3') or branch_no='0000') ");
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For any other branch a card-type list, when present, replaces all
                        // branch-based scoping.
                        if (!string.IsNullOrEmpty(var_card_type))
                        {
                            conditionSql.Append(" and a.card_type in (" + var_card_type + ") ");
                        }
                        else
                        {
                            // On this path grantBranch is compared with "=" instead of being used
                            // as an IN list, so it must form a single SQL value.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read without a ContainsKey check, so the key must
                                // be present on this path or a KeyNotFoundException is thrown.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Keeps rows from any branch with isviponly '0', plus rows
                                    // whose first four branch_no characters belong to the granted
                                    // header's branches.
                                    branchSql.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    branchSql.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                // Same IsVipOnly precondition as above, for branches whose trade
                                // type is not "1".
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    branchSql.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    // Non-"0" IsVipOnly keeps only VIP-only branches, and the next
                                    // line narrows them to the granted list.
                                    branchSql.Append(" AND b.isviponly='1'");
                                    branchSql.Append(" AND b.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
            }
            //用于查询指定门店所有卡
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on b.branch_no, because GetParams appends "%"; "01" matches "0101".
                conditionSql.Append(" AND b.branch_no LIKE @branch_no");
            }
            //用于查询指定标签会员
            if (conditions.ContainsKey("tag_id") && !string.IsNullOrEmpty(conditions["tag_id"].ToObject<string>().Trim()))
            {
                // EXISTS tests the tag without joining, so a card holding several tags still
                // yields one row.
                conditionSql.Append(" AND EXISTS (select 1 from t_rm_vip_info_tag it with(nolock) inner join t_bd_vip_tag vt with(nolock) on vt.tag_id=it.tag_id where it.card_id=a.card_id and vt.tag_id = @tag_id)");
            }
            // Format fills {0} and {1}; any literal brace later added to the template would have
            // to be doubled.
            string sql = string.Format(_newModeSql, conditionSql.ToString(),branchSql.ToString());
            return sql;
        }

        /// <summary>
        /// Applies the same filters and scoping as GetSqlString but selects only card_id and the
        /// stored residual_amt1, for CreateReportSum to decrypt and add up. Its condition code
        /// duplicates GetSqlString, so a change to one must be copied to the other or the total
        /// will no longer match the listed rows.
        /// </summary>
        protected string GetSqlSumString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The plus and b joins are kept because condition fragments refer to the aliases plus
            // and b.
            string _newModeSql = @"
SELECT  -- DISTINCT
        a.card_id ,
        residual_amt AS residual_amt1
        FROM    t_rm_vip_info a with(nolock) 
		INNER JOIN t_bd_branch_info b with(nolock)  ON a.branch_no = b.branch_no {1}
        
        left join (
			select  card_id,
				CASE WHEN ISNULL(stop_flag,'0')='1' THEN '2' WHEN end_date<GETDATE() THEN '1' ELSE '0' END AS plus_status
			from t_rm_vip_plusinfo 
		)as plus on plus.card_id = a.card_id

        LEFT JOIN t_rm_vip_info_spec_mombaby m with(nolock) ON m.card_id=a.card_id
		LEFT JOIN t_rm_saleman c with(nolock) ON a.sale_id=c.sale_id
        LEFT JOIN t_bd_base_code v1 with(nolock)  ON v1.type_no = 'V1' AND v1.code_id = a.annex_property1
        LEFT JOIN t_bd_base_code v2 with(nolock)  ON v2.type_no = 'V2' AND v2.code_id = a.annex_property2
        LEFT JOIN t_bd_base_code v3 with(nolock)  ON v3.type_no = 'V3' AND v3.code_id = a.annex_property3
        LEFT JOIN t_bd_base_code v4 with(nolock)  ON v4.type_no = 'V4' AND v4.code_id = a.annex_property4
        LEFT JOIN t_bd_base_code v5 with(nolock)  ON v5.type_no = 'V5' AND v5.code_id = a.annex_property5
        LEFT JOIN t_bd_base_code v6 with(nolock)  ON v6.type_no = 'V6' AND v6.code_id = a.annex_property6
        LEFT JOIN t_bd_base_code v7 with(nolock)  ON v7.type_no = 'V7' AND v7.code_id = a.annex_property7
        LEFT JOIN t_bd_base_code v8 with(nolock)  ON v8.type_no = 'V8' AND v8.code_id = a.annex_property8
        LEFT JOIN t_bd_base_code v9 with(nolock)  ON v9.type_no = 'V9' AND v9.code_id = a.annex_property9
        LEFT JOIN t_bd_base_code v10 with(nolock)  ON v10.type_no = 'V0' AND v10.code_id = a.annex_property10
		--关联会员标签表
		LEFT JOIN (select card_id, max(tag_id) as tag_id from t_rm_vip_info_tag with(nolock) group by card_id) tag1 on tag1.card_id=a.card_id
		LEFT JOIN t_bd_vip_tag tag2 with(nolock) on tag2.tag_id=tag1.tag_id
        LEFT JOIN (select card_id ,SUM(acc_num) as t_acc_num, SUM(dec_num) as t_dec_num 
					,isnull(SUM(acc_num),0)-isnull(SUM(dec_num),0) as t_remain_amt
					from t_rm_vip_specsav group by card_id) t on a.card_id = t.card_id
where 1=1 
{0}";
            // Same builder roles as in GetSqlString: conditionSql goes to {0} and branchSql to the
            // join at {1}.
            StringBuilder conditionSql = new StringBuilder();
            StringBuilder branchSql = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.card_type = @card_type");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // Same digit-and-comma cleanup as GetSqlString before the list is inlined.
                conditionSql.AppendFormat(" AND a.card_status IN ({0})", Regex.Replace(conditions["card_status"].ToObject<string>().Trim(), "[^0-9,]", ""));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.mobile = @mobile");
            }
            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.referrer_id like @referrer_id");
            }
            if (conditions.ContainsKey("vip_end_date") && !string.IsNullOrEmpty(conditions["vip_end_date"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND a.vip_end_date <= @vip_end_date");
            }
            if (conditions.ContainsKey("is_plus") && !string.IsNullOrEmpty(conditions["is_plus"].ToObject<string>().Trim()))
            {
                if (conditions["is_plus"].ToObject<string>().Trim() != "-1")
                {
                    if (conditions["is_plus"].ToObject<string>().Trim() == "0")
                    {
                        conditionSql.Append(" AND ISNULL(plus.plus_status,'') ='0' ");
                    }
                    if (conditions["is_plus"].ToObject<string>().Trim() == "1")
                    {
                        conditionSql.Append(" AND ISNULL(plus.plus_status,'') <>'0' ");
                    }
                }
            }

            if (conditions.ContainsKey("viptype") && !string.IsNullOrEmpty(conditions["viptype"].ToObject<string>().Trim()))
            {
                if (conditions["viptype"].ToObject<string>().Trim() == "0")//微信会员
                {
                    conditionSql.Append(" AND isnull(a.openid,'')<>'' ");
                }
                else//非微信会员
                {
                    conditionSql.Append(" AND isnull(a.openid,'')='' ");
                }
            }

            // Identical scoping tree to GetSqlString, kept so the summed balances cover the same
            // cards as the listed rows.
            if (currentOperId != "1001")
            {
                string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    conditionSql.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    string var_card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Same "0000" area-login path, including the unconditional branch_header
                    // '0000' restriction at the end.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        bool bln_vip_manage_area = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true).Trim() == "1";
                        if (bln_vip_manage_area)
                        {
                            if (!string.IsNullOrEmpty(var_card_type))
                            {
                                conditionSql.Append(" and a.card_type in (" + var_card_type + ") ");

                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(grantBranch)) branchSql.Append(" AND a.branch_no IN(" + grantBranch + ")"); else branchSql.Append(" AND 1=2");

                            }

                        }
                        conditionSql.Append(" AND a.branch_no IN( select branch_no  from t_bd_branch_info where (branch_header='0000' and IsVipOnly='0' and trade_type='3') or branch_no='0000') ");
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(var_card_type))
                        {
                            conditionSql.Append(" and a.card_type in (" + var_card_type + ") ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // Same IsVipOnly requirement: the key must exist when this path is
                                // reached.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    branchSql.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    branchSql.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    branchSql.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    branchSql.Append(" AND b.isviponly='1'");
                                    branchSql.Append(" AND b.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
            }
            //用于查询指定门店所有卡
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND b.branch_no LIKE @branch_no");
            }
            //用于查询指定标签会员
            if (conditions.ContainsKey("tag_id") && !string.IsNullOrEmpty(conditions["tag_id"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND EXISTS (select 1 from t_rm_vip_info_tag it with(nolock) inner join t_bd_vip_tag vt with(nolock) on vt.tag_id=it.tag_id where it.card_id=a.card_id and vt.tag_id = @tag_id)");
            }
            // The template has no literal braces, so Format only substitutes the two fragments.
            string sql = string.Format(_newModeSql, conditionSql.ToString(), branchSql.ToString());
            return sql;
        }

        /// <summary>
        /// Builds one batch: optional beginSql setup text, a det CTE holding the report query, a
        /// ret CTE that numbers rows and applies the grid filter, a final select bounded by rn,
        /// then cleanup. It runs the batch and returns the rows with residual_amt1 decrypted.
        /// </summary>
        public override List<RptVipInfoQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string beginSql = this.GetBranchSqlString(conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sqlString = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> paramList = this.GetParams(conditions, time);
            string defSortkey = this.GetDefaultSort();
            string filter = string.Empty;
            // The grid filter passes through GridFilter.Checked and is inlined into ret's WHERE,
            // so it can name any column of the det query.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());
            int startPage = beginPosition.HasValue && endPosition.HasValue ? beginPosition.Value : -1;
            int pageSize = beginPosition.HasValue && endPosition.HasValue ? endPosition.Value - beginPosition.Value + 1 : -1;

            string srt = defSortkey;
            // A caller sort is used only if it has letters, digits and underscores alone;
            // otherwise the default "card_typeno,card_id" applies.
            if (!string.IsNullOrEmpty(sort) && sort.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) srt = sort;

            // Direction is added only when sort is non-empty, so a rejected sort with asc false
            // gives "ORDER BY card_typeno,card_id DESC", and DESC then applies to card_id alone.
            // rn starts at 1 and both bounds are inclusive, so beginPosition 1 and endPosition 20
            // return rows 1 to 20. The cleanup text assumes beginSql created #branch. ARITHABORT
            // is switched on for the batch and off after it.
            string sql = string.Format("set ARITHABORT ON; {6} WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; {7} set ARITHABORT OFF ",
                sqlString,
                srt,
                !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "",
                beginSql,
                string.IsNullOrEmpty(beginSql) ? "" : "TRUNCATE TABLE #branch;DROP TABLE #branch;");

            // Called before BeginTransaction, so whatever database choice it makes is in place
            // when the transaction opens.
            this.UseHisDb(conditions, currentOperId);

            // Read-uncommitted matches the NOLOCK hints in the query; the transaction covers only
            // the SELECT.
            var trans = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                DbRawSqlQuery<RptVipInfoQueryDTO> sqlQ = this.Repository.Database.SqlQuery<RptVipInfoQueryDTO>(sql, paramList.ToArray());
                List<RptVipInfoQueryDTO> q = sqlQ.ToList();

                // Committed as soon as the rows are materialized, before decryption starts.
                trans.Commit();
                //解密
                try
                {
                    // Decryption writes into the same DTO objects and returns the same list.
                    return BatchAmountDecrypt(q);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                if (trans != null) trans.Dispose();
            }
        }

        /// <summary>
        /// Returns a totals row: the base totals from QuerySum, with residual_amt1 replaced by the
        /// sum of decrypted per-card balances.
        /// </summary>
        public override ReportSumDTO<RptVipInfoQueryDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            ReportSumDTO<RptVipInfoQueryDTO> item = new ReportSumDTO<RptVipInfoQueryDTO>();
            // One timestamp feeds both QuerySum and GetParams, so an endDate of today cuts off at
            // the same instant in both queries.
            item.time = DateTime.Now;
            // Its residual_amt1 total comes from GetSumSqlString, SUM(save_amt) - SUM(consum_amt),
            // and is overwritten below.
            DataTable dt = this.QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, item.time);

            string sqlString = GetSqlSumString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            decimal residual_amt_She1 = 0;
            List<SqlParameter> paramList = this.GetParams(conditions, item.time);
            var trans = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                DbRawSqlQuery<RptVipInfoQueryDTO> sqlQ = this.Repository.Database.SqlQuery<RptVipInfoQueryDTO>(sqlString, paramList.ToArray());
                List<RptVipInfoQueryDTO> q = sqlQ.ToList();
                trans.Commit();
                try
                {
                    List<RptVipInfoQueryDTO> nfsi = BatchAmountDecrypt(q);
                    // A value that fails to convert is skipped by the empty catch, so "12.50",
                    // "abc" and "3" add up to 15.50.
                    if (nfsi != null) nfsi.ForEach((RptVipInfoQueryDTO vip) => {
                        try
                        {
                            residual_amt_She1 += Convert.ToDecimal(vip.residual_amt1);
                        }
                        catch { }
                        
                    });
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
            // The totals row is filled only when QuerySum returned a row; if the residual_amt1
            // column cannot take the decimal, the empty catch leaves the base value.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                try
                {
                    dr["residual_amt1"] = residual_amt_She1;
                }
                catch { }
                // total is read as an int through SIConverter.TryInt, then the row's values are
                // copied into item.row, which is marked level 0.
                item.total = SIConverter.TryInt(dr["total"]);
                this.SyncPropertyValue(item.row, dr);
                item.row.level = 0;
            }
            return item;

        }


        /// <summary>
        /// Gathers each row's residual_amt1, decrypts the values through
        /// LockOper.BatchAmountDecrypt, and writes the results back by position, so the returned
        /// values must keep the input order. Rows beyond the count of returned values keep their
        /// old value.
        /// </summary>
        private List<RptVipInfoQueryDTO> BatchAmountDecrypt(
        List<RptVipInfoQueryDTO> data)
        {
            // Up to 40 values go in one call; above that, values are sent in chunks of 10000. So
            // 41 to 10000 values also make one call, through the loop.
            int perMaxNum = 40;//不分批解密的最大数量
            int perByteNum = 10000;//分批解密每批数量

            // Concatenating "" turns a null amount into an empty string, so every row keeps a slot
            // and positions stay aligned.
            List<string> allAmounts = data.Select(d => d.residual_amt1 + "").ToList();
            int totalNum = allAmounts.Count();
            if (totalNum == 0) return data;

            List<string> decryptAmounts = new List<string>();
            //不需要分批解密
            if (totalNum <= perMaxNum)
            {
                // Values are joined with quote, newline, quote, so ["a","b"] becomes a'\n'b with
                // no outer quotes added here.
                decryptAmounts = LockOper.BatchAmountDecrypt(
                    string.Join("\'\n\'", allAmounts.ToArray())).ToList();
            }
            else
            {
                int count;
                // Ceiling division: 25000 values give 25000 % 10000 = 5000, so count is 3 and the
                // chunks are 10000, 10000 and 5000.
                if (totalNum % perByteNum == 0)
                {
                    count = totalNum / perByteNum;
                }
                else
                {
                    count = totalNum / perByteNum + 1;
                }
                //分批解密
                for (int i = 0; i < count; i++)
                {
                    string[] olds = allAmounts.Skip(perByteNum * i).Take(perByteNum).ToArray();
                    List<string> deOlds = LockOper.BatchAmountDecrypt(
                        string.Join("\'\n\'", olds)).ToList();
                    decryptAmounts.AddRange(deOlds);
                }
            }
            for (int i = 0; i < decryptAmounts.Count(); i++)
            {
                data[i].residual_amt1 = decryptAmounts[i];
            }

            return data;
        }


        /// <summary>
        /// Returns the isviponly flag of a branch whose number is exactly 4 characters long. A null
        /// or empty flag and a missing branch both give "0".
        /// </summary>
        public string GetIsVipOnly(string branchNo)
        {
            string sqlBase = @" select (case when isnull(isviponly,'0')='' then '0' else isnull(isviponly,'0') end) from t_bd_branch_info with(nolock) where branch_no = @branchNo and len(branch_no) = 4 ";

            SqlParameter[] param = new[] { new SqlParameter("@branchNo", SqlDbType.NVarChar, 20) };
            param[0].Value = branchNo;

            List<string> dt = this.Repository.Database.SqlQuery<string>(sqlBase, param).ToList();
            if (dt.Count > 0)
            {
                return SIString.TryStr(dt[0], "0").Trim();
            }
            else
                return "0";
        }

        /// <summary>
        /// Aggregate list applied over the report columns, so each alias must exist in the det
        /// query. residual_amt1 here is saved minus consumed: 500 and 120 give 380.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(save_amt) AS save_amt,SUM(consum_amt) AS consum_amt,(SUM(save_amt) - SUM(consum_amt)) AS residual_amt1,  \r\n                     SUM(acc_num) AS acc_num,SUM(dec_num) AS dec_num,SUM(now_acc_num) AS now_acc_num";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the bound defaults to midnight 1900-01-01.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue) beginDate = beginTime.Value;
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endTime.HasValue)
                {
                    // An end day of today or later, with a time given, becomes that exact time, so
                    // both queries stop at the report's moment. A past day D becomes D 23:59:59. A
                    // null token leaves 9999-01-01.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the LIKE fragments prefix matches; card_id, card_no,
                // sale_man and referrer_id are built the same way.
                paramList.Add(new SqlParameter("@branch_no",
                    conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") &&
                !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Typed VarChar(20), and the value includes the appended "%".
                SqlParameter param = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                param.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                paramList.Add(param);
            }

            if (conditions.ContainsKey("card_no") &&
                !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                param.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                paramList.Add(param);
            }

            if (conditions.ContainsKey("card_type") &&
                !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_type",
                    conditions["card_type"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sale_man") &&
                !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag"))
            {
                // Added whenever the sale_flag key exists, even when it is false, so the sale_id
                // fragment always has its parameter. A missing sale_id gives an empty string.
                paramList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            if (conditions.ContainsKey("mobile") &&
                !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Exact match, so no "%" is appended, unlike the LIKE fields.
                SqlParameter param = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                param.Value = conditions["mobile"].ToObject<string>().Trim();
                paramList.Add(param);
            }
            if (conditions.ContainsKey("referrer_id") &&
                !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@referrer_id", conditions["referrer_id"].ToObject<string>().Trim() + "%"));
            }
            //用于查询指定标签会员
            if (conditions.ContainsKey("tag_id") &&
                !string.IsNullOrEmpty(conditions["tag_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@tag_id",
                    conditions["tag_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("vip_end_date") &&
              !string.IsNullOrEmpty(conditions["vip_end_date"].ToObject<string>().Trim()))
            {
                DateTime endVipTime = default(DateTime);
                // The token is parsed as text; if parsing fails, the day two years from now is
                // used instead.
                if (!DateTime.TryParse(conditions["vip_end_date"].ToString().Trim(), out endVipTime))
                {
                    endVipTime = DateTime.Now;
                    endVipTime = endVipTime.AddYears(2);
                }

                // Extends the bound to 23:59:59 of the parsed day, so a card expiring on that day
                // still matches "<=".
                DateTime endDate = endVipTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                paramList.Add(new SqlParameter("@vip_end_date",
                    endDate));
            }

            return paramList;
        }

        /// <summary>
        /// Used when no sort is given or the given one is rejected; it sorts by card_typeno, then
        /// card_id.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_typeno,card_id";
        }

        /// <summary>
        /// Writes one export audit row to t_sys_operator_log, but only when
        /// ShowSysVarId("open_sysfile_log") is true. A failure is rolled back and its text is
        /// returned through err instead of being thrown; err is not touched on success.
        /// </summary>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            ISysSettingService sysSrv = new SysSettingService();
            bool print = sysSrv.ShowSysVarId("open_sysfile_log");
            if (print == false)
            {
                return;
            }
            else
            {
                string ModuleName = "会员查询";
                string description = string.Format("用户{0}，登录机构{1}在会员查询进行了导出操作", OperId, LoginBranchNo);
                string modifytypes = "U";
                string modifyvalues = "";
                string tablename = "t_rm_vip_info";

                StringBuilder sbsql = new StringBuilder();
                // The format strings have no placeholders, so the "" argument is ignored and the
                // text is appended as written.
                sbsql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name", "");
                sbsql.AppendFormat(@") values (", "");

                sbsql.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
                sbsql.AppendFormat(") ", "");
                // Every value is bound as a parameter; a null OperId or LoginBranchNo is stored as
                // an empty string.
                SqlParameter[] logParams = new[]
                {
                    new SqlParameter("@oper_date", DateTime.Now),
                    new SqlParameter("@oper_id", (object)OperId ?? ""),
                    new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", "会员查询-导出"),
                    new SqlParameter("@branch_no", (object)LoginBranchNo ?? ""),
                    new SqlParameter("@description", description),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", "U"),
                    new SqlParameter("@modify_values", GetSubString(modifyvalues, 30)),
                    new SqlParameter("@table_name", tablename)
                };
                // A separate transaction wraps the single insert so a failed insert is rolled
                // back.
                var trans = this.Repository.Database.BeginTransaction();
                try
                {
                    this.Repository.Database.ExecuteSqlCommand(sbsql.ToString(), logParams);
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                    trans.Rollback();
                }
            }
        }

        /// <summary>
        /// Cuts str to a display width of length, counting characters in U+4E00–U+9FA5 as 2 and all
        /// others as 1, and appends ".." when cut. With length 30 and 16 such characters, 15 fit
        /// (width 30), the 16th makes 32, so the first 15 plus ".." are returned. The result can
        /// therefore be length + 2 wide. str must not be null.
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string s = str;
            int i = 0;
            int j = 0;
            for (int k = 0; k < s.Length; k++)
            {
                if (Regex.IsMatch(s.Substring(k, 1), @"[\u4e00-\u9fa5]+"))
                {
                    i += 2;
                }
                else
                {
                    i++;
                }
                if (i <= length) { j++; }
                if (i > length) { return s.Substring(0, j) + ".."; }
            }
            return s;
        }
    }
}
