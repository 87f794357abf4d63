/*
 * Builds the SQL, parameters, sum and sort for a gift and voucher certificate report that lists
 * detail rows with their type label, base-info memo, branch name and operator name. GetSqlString
 * appends optional filters to a fixed WHERE 1=1 template, and for every operator except "1001" it
 * also adds branch-permission conditions. GetParams supplies the matching named parameters from
 * the same condition keys. A status condition is always appended, so the conditions passed to both
 * methods must contain a status key.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Prc
{
	/// <summary>
	/// 礼品券，代金券查询(按编号)
	/// </summary>
	public class RptGiftCertificateQueryByNumAppService : BaseReportAppService<RptGiftCertificateQueryByNumDTO>
	{
        /// <summary>
        /// Each optional filter is added only when its key exists and its trimmed value is not
        /// empty, the same test GetParams uses before adding the parameter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // gift_type '0' and '1' each map to their own label. Every other value, null included,
            // falls to the third label. {0} receives all appended conditions after WHERE 1=1.
            string strSQL = @" 
           SELECT a.giftcert_no,
		(CASE b.gift_type
                WHEN '0' THEN
                    '代金券'
                ELSE
           (CASE b.gift_type
                WHEN '1' THEN
                    '领用券'
                ELSE
                    '折扣券'
            END
           )
            END
           ) AS cert_typename,
		   c.memo AS cert_memo ,
		   
	   a.flow_no,
	   a.faceamt,
	   a.gift_money,
	   a.count,
	   a.card_id,
	   a.memo,
	   a.branchno,
	   a.operdate,
	   t.branch_name AS branch_name,
	   w.oper_name,
	   a.oper_id
FROM dbo.t_rm_certificate_detail a
    LEFT JOIN t_rm_gift_certificate b
        ON a.giftcert_no = b.giftcert_no
    LEFT OUTER JOIN t_rm_giftcert_baseinfo c
        ON b.cert_code = c.cert_code
    --获取收银员、营业员  or a.send_flowno=x.flow_no
    LEFT JOIN t_rm_saleflow x
        ON (a.flow_no = x.flow_no)
           AND x.flow_id = 1
    LEFT JOIN t_rm_saleman z
        ON z.sale_id = x.sale_man
    LEFT JOIN t_sys_operator w
        ON w.oper_id = a.oper_id
     LEFT JOIN dbo.t_bd_branch_info t 
	 ON a.branchno = t.branch_no
	 WHERE 1=1

            {0}";



            StringBuilder strBuild = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both sides are cut to the first ten characters of style 121, the yyyy-mm-dd
                // part, so rows are compared by calendar day and the time of day is ignored.
                strBuild.Append(" AND  convert(varchar(10),a.operdate,121) >=convert(varchar(10),@beginDate,121) ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strBuild.Append(" AND convert(varchar(10),a.operdate,121) <= convert(varchar(10),@endDate,121) ");
            }
            
			if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
			{
				strBuild.Append(" AND b.gift_type like @gift_type");
			}
			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
			{
				strBuild.Append(" AND a.card_id like  @card_id");
			}
			if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
			{
				strBuild.Append(" AND a.giftcert_no like  @giftcert_no");
			}


			string branchPremise;

			// Operator "1001" skips every branch condition below, including the sale_flag one.
			if (currentOperId != "1001") //不需要做权限控制的操作员，直接列出所有作业信息
			{
				// The returned string is concatenated directly into the SQL below, either as a
				// single value or as an IN list.
				branchPremise = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

				//如果是营业员或店组长登陆，作点特别处理
				if ((conditions.ContainsKey("sale_flag")) && conditions["sale_flag"].ToObject<bool>())
				{
					// With sale_flag set, only certificates with no card id, or whose sale_id
					// equals @sale_id, are kept, and no branch condition is added.
					strBuild.Append(" and( (b.card_id is null) or b.sale_id = @sale_id ) ");
				}
				else
				{
					if (currentBranchNo != "0000")
					{
						// An empty permission result adds 1=2, so the query returns no rows
						// instead of all branches.
						if (!string.IsNullOrEmpty(branchPremise))
						{
							if (IsBranchHeader(currentBranchNo))//如果是总店登陆, 连此总管理的分店权限一起选取
							{
								// For a header branch, a row qualifies when the first four
								// characters of send_branch name a branch under that header, or
								// the header itself when its trade_type is '1'.
								strBuild.Append(" AND left(a.send_branch,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchPremise + " or (trade_type = '1' and branch_no =" + branchPremise + ") )");
							}
							else
							{
								strBuild.Append(" AND left(a.send_branch,4)=" + branchPremise);
							}
						}
						else
							strBuild.Append(" AND 1=2");
					}
					else if (currentBranchNo == "0000" && isAreaLogin == true)
					{
						if (!string.IsNullOrEmpty(branchPremise))
						{
							// At branch 0000 with area login, the permission string becomes the
							// contents of an IN list.
							strBuild.Append(" AND left(a.send_branch,4) IN(" + branchPremise + ")");
						}
						else
							strBuild.Append(" AND 1=2");
					}
					else if (currentBranchNo == "0000")
					{
						//--分店总经理不应该取到同级或上级总经理操作的记录
						if (!string.IsNullOrEmpty(branchPremise))
						{
							// Excludes rows whose send_branch prefix is a branch with a header
							// other than '0000'.
							strBuild.Append(" AND left(a.send_branch,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
						}
						else
							strBuild.Append(" AND 1=2");
					}
				}
			}



            // Appended for every operator. An empty status value becomes "%", which matches any
            // non-null status.
            strBuild.Append(" and  b.status like @status ");


			// strBuild always holds at least the status condition, so the premise is always the
			// formatted text.
			string strPremise = strBuild.Length > 0 ? string.Format(" {0} ", strBuild.ToString()) : "";
			string sqlText = string.Format(strSQL, strPremise);
            return sqlText;
        }


		protected override string GetSumSqlString()
		{
            // Refers to the gift_money alias from GetSqlString's select list.
            return "sum(gift_money) as gift_money";
		}

        protected override string GetDefaultSort()
        {
            return "giftcert_no desc ";
        }

		/// <summary>
		/// The time argument is used only in the end-date test below.
		/// </summary>
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			List<SqlParameter> param = new List<SqlParameter>();
			DateTime? beginDate;
            DateTime? endDate;
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				beginDate = conditions["beginDate"].ToObject<DateTime?>();
				DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate.HasValue) beginTime = beginDate.Value;
				param.Add(new SqlParameter("@beginDate", beginTime));
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				endDate = conditions["endDate"].ToObject<DateTime?>();
				DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
				if (endDate.HasValue)
				{
					// Both outcomes set the end bound to 23:59:59 of the given day. Since the SQL
					// compares only the date part, the added time does not change which rows
					// match.
					if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
						endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
					else
						endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
				}
				param.Add(new SqlParameter("@endDate", endTime));
			}

			if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
			{
                param.Add(new SqlParameter("@gift_type", conditions["gift_type"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
			{
				param.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() +"%"));
			}
			if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
			{
				param.Add(new SqlParameter("@giftcert_no", conditions["giftcert_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("send_branch") && !string.IsNullOrEmpty(conditions["send_branch"].ToObject<string>().Trim()))
			{
				param.Add(new SqlParameter("@send_branch", conditions["send_branch"].ToObject<string>().Trim() +"%"));
			}
			if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
			{
				param.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
			}
			if (conditions.ContainsKey("cert_clsno") && !string.IsNullOrEmpty(conditions["cert_clsno"].ToObject<string>().Trim()))
			{
				param.Add(new SqlParameter("@cert_clsno", "%" + conditions["cert_clsno"].ToObject<string>().Trim() + "%"));
			}
			// @sale_id is added only when sale_flag is true, matching the condition that
			// references it. A missing or null sale_id becomes an empty string.
			if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
			{
				param.Add(new SqlParameter("@sale_id", (conditions.ContainsKey("sale_id") && conditions["sale_id"] != null) ? conditions["sale_id"].ToString() : ""));
			}
			// The status key is read without a ContainsKey check, so conditions lacking it throw
			// KeyNotFoundException. The trimmed value is used as a prefix pattern.
			param.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim() + "%"));
			return param;
		}

	}

	public class RptGiftCertificateQueryByNumDTO : BaseReportDTO
    {
         /// <summary>
         /// 礼券编号
         /// </summary>
		public string giftcert_no { get; set; }

        /// <summary>
        /// 凭证类型名称
        /// </summary>
        public string cert_typename { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
		public decimal? gift_money { get; set; }

        /// <summary>
        /// 抵用券优惠方案备注
        /// </summary>
        public string cert_memo { get; set; }
        /// <summary>
        /// 小票号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 面值
        /// </summary>
        public decimal? faceamt { get; set; }

        /// <summary>
        /// 张数
        /// </summary>
        public int? count { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 营业机构
        /// </summary>
        public string branchno { get; set; }

        /// <summary>
        /// 发生日期
        /// </summary>
        public DateTime? operdate { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作员ID
        /// </summary>
        public string oper_id { get; set; }
	}
}
