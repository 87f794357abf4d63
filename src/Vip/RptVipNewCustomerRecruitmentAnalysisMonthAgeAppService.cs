/*
 * Builds a per-section report over newly joined members of a mother-and-baby programme, with one
 * row for each row of t_vip_baby_section_set. Each row counts members who joined in the three
 * months up to now and whose due date or baby birthday falls in that section's window. It then
 * gives their purchase and return amounts and counts, per-transaction and per-buyer averages, and
 * how many distinct four-character branch prefixes they bought at. GetSqlString fills a fixed SQL
 * template with three filter fragments, and GetParams supplies the SqlParameter values those
 * fragments name. Both methods test the four condition keys in the same way, so each @name is
 * declared exactly when it appears in the text. GetSumSqlString and GetDefaultSort give the base
 * report class a totals column list and an ordering.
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
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 月龄新客招募分析  RptVipNewCustomerRecruitmentAnalysisMonthAgeAppService
    /// </summary>
    public class RptVipNewCustomerRecruitmentAnalysisMonthAgeAppService : BaseReportAppService<RptVipNewCustomerRecruitmentAnalysisMonthAgeDTO>
    {
        /// <summary>
        /// Settings service that GetSqlString asks for the member card types an operator may see;
        /// it is assigned only in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;
        /// <summary>
        /// Creates the concrete VipSettingService directly, so every report instance owns its own
        /// settings service and nothing is injected from outside.
        /// </summary>
        public RptVipNewCustomerRecruitmentAnalysisMonthAgeAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns SQL text and executes nothing. Each metric is its own subquery that starts from
        /// t_vip_baby_section_set and LEFT JOINs the matched members, so a section with no members
        /// still gets a row. There COUNT(DISTINCT) yields 0, and the outer ISNULL turns empty SUMs
        /// into 0. A member's date is mapped to a section by a scalar TOP 1 subquery, so a member
        /// lands in at most one section. A date outside every window yields NULL and matches no
        /// section row. The subqueries are comma-joined on equal section_id.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every subquery repeats the same window arithmetic. time_type 'D' keeps
            // section_start/section_end as days, 'W' multiplies them by 7, and anything else gives
            // 0. preg_type 1 becomes birth_flag 0 and is matched against pre_birthdate as a future
            // date, 280 minus the day count from today. Any other preg_type becomes birth_flag 1
            // and is matched against baby_birthday counted back from today. Example: 'W' 12 to 16
            // is 84 to 112 days, so a pregnancy matches when pre_birthdate is between today+168
            // and today+196. A 'D' 30 to 60 birth section matches birthdays between today−60 and
            // today−30.
            string sqlStr = @"
                SELECT l.section_id,l.section_name,isnull(a.new_vip_num,0) as new_vip_num,isnull(b.new_vip_bind_num,0) as new_vip_bind_num,isnull(c.onesale_num,0) as onesale_num,
                        --isnull(d.onesale_rate,0) as onesale_rate,
                        case when isnull(a.new_vip_num,0)=0 then 0 else round(convert(decimal(16,4),isnull(c.onesale_num,0))/isnull(a.new_vip_num,0),4) end as onesale_rate,
                       isnull(e.onesale_amt,0) as onesale_amt,isnull(f.onesale_saleamt,0) as onesale_saleamt,isnull(g.onesale_salenum,0) as onesale_salenum,isnull(h.onesale_retamt,0) as onesale_retamt,isnull(i.onesale_retnum,0) as onesale_retnum,
                	   isnull(j.cust_price,0) as cust_price,isnull(k.cust_avg_price,0) as cust_avg_price,isnull(m.branch_num,0) as branch_num
                FROM 
                (
				SELECT s.section_id,COUNT(DISTINCT card_id) AS new_vip_num FROM t_vip_baby_section_set s LEFT JOIN (
	            SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.card_id
				FROM (
                SELECT  b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday,v.card_id
                FROM t_rm_vip_info v,
				     t_rm_vip_info_spec_mombaby b
                WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
				{0}
                --AND v.sale_id LIKE '%%'
                --GROUP BY v.sale_id
				) AS t
				) AS x ON x.section_id=s.section_id
				 GROUP BY s.section_id
                ) AS a,
                --新增会员绑定数
                (
				SELECT s.section_id,COUNT(DISTINCT card_id) AS new_vip_bind_num FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.card_id
				FROM (
                SELECT b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday,v.card_id
                FROM t_rm_vip_info v,
				     t_rm_vip_info_spec_mombaby b
                WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				AND ISNULL(v.openid,'')<>''
				AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                {0}
                --AND v.sale_id LIKE '%%'
                --GROUP BY v.sale_id
				) AS t
				) AS t ON s.section_id = t.section_id
				GROUP BY s.section_id
                ) AS b,
                --一购人数
                (
				SELECT s.section_id,COUNT(DISTINCT card_id) AS onesale_num FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.card_id
				FROM (
                SELECT f.birth_flag,f.baby_birthday,f.card_id
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE  v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
				) AS t
				) AS x ON x.section_id=s.section_id
				GROUP BY s.section_id
                ) AS c,
                --一购转化率
                  --(
    --            SELECT x.section_id,(CASE x.new_vip_num WHEN 0 THEN 0 ELSE t.onesale_num/x.new_vip_num end) AS onesale_rate
    --            FROM 
    --            (
    --              SELECT s.section_id,COUNT(DISTINCT card_id) AS new_vip_num FROM t_vip_baby_section_set s LEFT JOIN (
	   --         SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
    --                                                         (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
    --                                                         (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
    --                                                         FROM (
    --                                                         SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
    --                                                                (CASE time_type WHEN ''D'' THEN section_start WHEN ''W'' THEN 7*section_start ELSE 0 END )AS section_start,
    --                                                                (CASE time_type WHEN ''D'' THEN section_end WHEN ''W'' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
    --                                                         ) AS x
    --                                                  ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		  --             ) AS section_id,t.card_id
				--FROM (
    --            SELECT  b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday,v.card_id
    --            FROM t_rm_vip_info v,
				--     t_rm_vip_info_spec_mombaby b
    --            WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				--AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
				
    --            --AND v.sale_id LIKE ''%%''
    --            --GROUP BY v.sale_id
				--) AS t
				--) AS x ON x.section_id=s.section_id
				-- GROUP BY s.section_id
    --            ) AS x
    --            LEFT JOIN
    --            (
    --            SELECT s.section_id,COUNT(DISTINCT card_id) AS onesale_num FROM t_vip_baby_section_set s LEFT JOIN (
				--SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
    --                                                         (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
    --                                                         (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
    --                                                         FROM (
    --                                                         SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
    --                                                                (CASE time_type WHEN ''D'' THEN section_start WHEN ''W'' THEN 7*section_start ELSE 0 END )AS section_start,
    --                                                                (CASE time_type WHEN ''D'' THEN section_end WHEN ''W'' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
    --                                                         ) AS x
    --                                                  ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		  --             ) AS section_id,t.card_id
				--FROM (
    --            SELECT f.birth_flag,f.baby_birthday,f.card_id
    --            FROM 
    --            (
    --            SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
    --            FROM t_rm_saleflow a,
    --                 t_rm_vip_info v,
    --            	 t_rm_vip_info_spec_mombaby b
    --            WHERE a.card_id=v.card_id AND v.card_id=b.card_id
    --             AND a.oper_date >= @beginDate  AND a.oper_date <= @endDate 
    --            --AND a.oper_date >= ''2018-02-25 00:00:00''  AND a.oper_date <= ''2018-07-25 23:59:59''
    --            --AND v.sale_id LIKE ''%%''
    --            ) AS f
    --            WHERE f.card_id IN 
    --            (
    --             SELECT DISTINCT v.card_id
    --             FROM t_rm_vip_info v,
    --                  t_rm_vip_info_spec_mombaby b
    --             WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				--       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 
    --             --AND v.sale_id LIKE ''%%''
    --            )
				--) AS t
				--) AS x ON x.section_id=s.section_id
				--GROUP BY s.section_id
    --            ) AS t ON x.section_id =t.section_id
    --            ) AS 
                --一购金额
                (
				SELECT s.section_id,sum(CASE x.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -x.sale_money WHEN 'A' THEN x.sale_money ELSE 0 end) AS onesale_amt FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.sell_way,t.sale_money
				FROM (
				SELECT f.birth_flag,f.baby_birthday,f.sell_way,f.sale_money-- onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS e,
                --消费金额
                (
				SELECT s.section_id,sum(ISNULL(x.sale_money,0)) AS onesale_saleamt FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.sale_money
				FROM (
				SELECT f.birth_flag,f.baby_birthday,f.sale_money-- onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='A'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS f,
                --消费次数
                (
				SELECT s.section_id,count(DISTINCT x.flow_no) AS onesale_salenum FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.flow_no
				FROM (
				SELECT f.flow_no,f.birth_flag,f.baby_birthday
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='A'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS g,
                --退货金额
                (
				SELECT s.section_id,sum(ISNULL(x.sale_money,0)) AS onesale_retamt FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.sale_money
				FROM (
				SELECT f.birth_flag,f.baby_birthday,f.sale_money-- onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='B'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS h,
                --退货次数
                (
				SELECT s.section_id,count(DISTINCT x.flow_no) AS onesale_retnum FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.flow_no
				FROM (
				SELECT f.flow_no,f.birth_flag,f.baby_birthday
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='B'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS i,
                --客单价
                (
				
                SELECT a.section_id,(CASE WHEN (ISNULL(c.onesale_salenum,0)+ISNULL(d.onesale_retnum,0))=0 THEN 0 ELSE ((ISNULL(a.onesale_saleamt,0))-(ISNULL(b.onesale_retamt,0)))/(c.onesale_salenum+d.onesale_retnum) end) AS cust_price
                FROM (
                
                SELECT s.section_id,sum(ISNULL(x.sale_money,0)) AS onesale_saleamt FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.sale_money
				FROM (
				SELECT f.birth_flag,f.baby_birthday,f.sale_money-- onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='A'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS a,
                (
                SELECT s.section_id,sum(ISNULL(x.sale_money,0)) AS onesale_retamt FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.sale_money
				FROM (
				SELECT f.birth_flag,f.baby_birthday,f.sale_money-- onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='B'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS b,
                (
                SELECT s.section_id,count(DISTINCT x.flow_no) AS onesale_salenum FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.flow_no
				FROM (
				SELECT f.flow_no,f.birth_flag,f.baby_birthday
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='A'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS c,
                (
                SELECT s.section_id,count(DISTINCT x.flow_no) AS onesale_retnum FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.flow_no
				FROM (
				SELECT f.flow_no,f.birth_flag,f.baby_birthday
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='B'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS d
                WHERE a.section_id =b.section_id AND b.section_id = c.section_id AND c.section_id =d.section_id
				
                ) AS j,
                --客均价
                (
				
                SELECT a.section_id,(CASE WHEN (ISNULL(c.onesale_num,0))=0 THEN 0 ELSE ((ISNULL(a.onesale_saleamt,0))-(ISNULL(b.onesale_retamt,0)))/(c.onesale_num) end) AS cust_avg_price
                FROM (
                
                SELECT s.section_id,sum(ISNULL(x.sale_money,0)) AS onesale_saleamt FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.sale_money
				FROM (
				SELECT f.birth_flag,f.baby_birthday,f.sale_money-- onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='A'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS a,
                (
                SELECT s.section_id,sum(ISNULL(x.sale_money,0)) AS onesale_retamt FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.sale_money
				FROM (
				SELECT f.birth_flag,f.baby_birthday,f.sale_money-- onesale_amt
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
				AND a.sell_way='B'
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                  SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
                ) AS t
				) AS x ON x.section_id = s.section_id
				GROUP BY s.section_id
                ) AS b,
                (
                SELECT s.section_id,COUNT(DISTINCT card_id) AS onesale_num FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.card_id
				FROM (
                SELECT f.birth_flag,f.baby_birthday,f.card_id
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
                {1}
                --AND a.oper_date >= '2018-02-25 00:00:00'  AND a.oper_date <= '2018-07-25 23:59:59'
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
				) AS t
				) AS x ON x.section_id=s.section_id
				GROUP BY s.section_id
                ) AS c
                WHERE a.section_id =b.section_id AND b.section_id = c.section_id
				
                ) AS k,
                (
                   SELECT section_id,section_name,birth_flag,
                   (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                   (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                   FROM (
                   SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                          (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                          (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                   ) AS x
                ) AS l,
                (
                SELECT s.section_id,COUNT(DISTINCT branch_no) AS branch_num FROM t_vip_baby_section_set s LEFT JOIN (
				SELECT (SELECT TOP 1 section_id FROM (SELECT section_id,section_name,birth_flag,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_end,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_end,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_start,
                                                             (CASE x.birth_flag when 0 THEN DATEADD(dd,280-x.section_start,GETDATE()) WHEN 1 THEN DATEADD(dd,-x.section_start,GETDATE()) ELSE DATEADD(dd,0,GETDATE()) end) AS section_end
                                                             FROM (
                                                             SELECT section_id,section_name,(CASE preg_type WHEN 1 THEN 0 ELSE 1 end) AS birth_flag,
                                                                    (CASE time_type WHEN 'D' THEN section_start WHEN 'W' THEN 7*section_start ELSE 0 END )AS section_start,
                                                                    (CASE time_type WHEN 'D' THEN section_end WHEN 'W' THEN 7*section_end ELSE 0 end) AS section_end FROM t_vip_baby_section_set
                                                             ) AS x
                                                      ) AS x WHERE t.baby_birthday>=x.section_start AND t.baby_birthday<=x.section_end AND x.birth_flag=t.birth_flag
		               ) AS section_id,t.branch_no
				FROM (
                SELECT f.birth_flag,f.baby_birthday,LEFT(f.branch_no,4) AS branch_no
                FROM 
                (
                SELECT a.flow_no,a.branch_no,v.card_id,a.sale_qnty,a.sale_money,a.sell_way,b.birth_flag,(CASE b.birth_flag WHEN 0 THEN b.pre_birthdate ELSE b.baby_birthday END) AS baby_birthday
                FROM t_rm_saleflow a,
                     t_rm_vip_info v,
                	 t_rm_vip_info_spec_mombaby b
                WHERE a.card_id=v.card_id AND v.card_id=b.card_id
                {1}
                --AND v.sale_id LIKE '%%'
                ) AS f
                WHERE f.card_id IN 
                (
                 SELECT DISTINCT v.card_id
                 FROM t_rm_vip_info v,
                      t_rm_vip_info_spec_mombaby b
                 WHERE v.card_id=b.card_id and v.oper_date<=getdate() and v.oper_date>=DATEADD(MONTH,-3,GETDATE())
				       AND (b.pre_birthdate IS NOT NULL OR b.baby_birthday IS NOT null)
                 {0}
                 --AND v.sale_id LIKE '%%'
                )
				) AS t
				) AS x ON x.section_id=s.section_id
				GROUP BY s.section_id) AS m
                WHERE a.section_id=b.section_id 
                  AND b.section_id=c.section_id 
                  --AND c.section_id=d.section_id 
                  --AND d.section_id=e.section_id 
                  AND c.section_id=e.section_id 
                  AND e.section_id=f.section_id 
                  AND f.section_id=g.section_id 
                  AND g.section_id=h.section_id 
                  AND h.section_id=i.section_id 
                  AND i.section_id=j.section_id 
                  AND j.section_id=k.section_id
				  AND k.section_id=l.section_id
                  and l.section_id=m.section_id
                  {2}";

            // Text for placeholder {0}. It sits in the cohort filters of the new-member and bind
            // subqueries and in the IN(...) membership test of every sales subquery. A card-type
            // restriction here therefore shrinks both the cohort and the purchases counted for it.
            StringBuilder appendWhere1 = new StringBuilder();
            // Text for placeholder {1}. It appears only inside the joins on t_rm_saleflow (alias
            // a), so date and branch restrictions change onesale_num and every later sales metric,
            // including branch_num. new_vip_num and new_vip_bind_num never see this text.
            StringBuilder appendWhere2 = new StringBuilder();
            // Text for placeholder {2}. It is appended after the last join condition of the outer
            // WHERE, so each fragment must begin with AND. It drops whole section rows rather than
            // changing any figures inside them.
            StringBuilder appendWhere3 = new StringBuilder();

            #region 日期筛选
            // A key counts as present only when it exists and its text is non-empty after
            // trimming, so a whitespace-only value is treated as absent. GetParams uses the
            // identical test, so @beginDate is declared exactly when this text references it. The
            // cohort window, members whose oper_date lies within three months before GETDATE(), is
            // fixed in the template and ignores these dates.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Fragments start with a space and AND because they are glued onto WHERE clauses
                // that already hold conditions; this bound on the sale's oper_date is inclusive.
                appendWhere2.Append(" AND a.oper_date >= @beginDate ");
            }
            // The end bound is inclusive as well. GetParams widens a plain past day to 23:59:59 of
            // that day, so sales made later that day still count.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                appendWhere2.Append(" AND a.oper_date <= @endDate ");
            }
            // monthage_start is compared with l.section_start, the computed date on which the
            // section's window begins. This is a date comparison, not a count of months.
            if (conditions.ContainsKey("monthage_start") && !string.IsNullOrEmpty(conditions["monthage_start"].ToObject<string>().Trim()))
            {
                // Keeps only sections whose window starts on or after the given date; a section
                // that starts earlier is dropped entirely, even if part of it lies later.
                appendWhere3.Append(" AND l.section_start >=@monthage_start");
            }
            // Together with the start test this keeps only sections lying fully inside the chosen
            // range. A section that straddles either bound disappears from the result rather than
            // being trimmed.
            if (conditions.ContainsKey("monthage_end") && !string.IsNullOrEmpty(conditions["monthage_end"].ToObject<string>().Trim()))
            {
                // l.section_end is compared with a value that GetParams has extended to 23:59:59
                // of the given day, so a window ending any time that day still qualifies.
                appendWhere3.Append(" AND l.section_end <=@monthage_end");
            }
            #endregion

            #region 权限处理
            // GetGrantBranch belongs to the base class. Its text is placed straight into IN(...)
            // lists below, and for trade type "1" it is also compared with "=". It therefore works
            // as SQL text, not as a parameter value. It is computed before the operator check even
            // though operator "1001" never uses it.
            string grantSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            //非管理员需要进行权限验证
            if (currentOperId != "1001")
            {
                // When this returns a non-empty card-type list, it takes precedence in both
                // branches below: members are limited by card_type and no branch restriction is
                // put on sales. An operator of "1001", and branch "0000" without area login, fall
                // through every condition, so all members and all branches are reported.
                string vipTypeStr = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //司总部直接看全部店
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // Head office with area login, case with card types: only {0} gets a filter,
                    // and sales from every branch of those members are counted.
                    if (!string.IsNullOrEmpty(vipTypeStr))//有会员的权限，只按照会员权限的会员隔离的会员查询
                    {
                        appendWhere1.Append(" and v.card_type in (" + vipTypeStr + ") ");
                    }
                    else
                    {
                        // Head office with area login and no card types: an empty grant list
                        // produces AND 1=2, which is false for every row. Every sales subquery is
                        // then empty and purchase metrics show 0, while new_vip_num still counts
                        // the whole cohort because {1} never reaches it.
                        if (!string.IsNullOrEmpty(grantSql))appendWhere2.Append(" AND left(a.branch_no,4) IN("+grantSql+")");
                        else appendWhere2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // Any branch other than "0000" follows the same precedence: card types from
                    // the settings service, when present, replace all branch filtering.
                    if (!string.IsNullOrEmpty(vipTypeStr))//有会员的权限，只按照会员权限的会员隔离的会员查询
                    {
                        appendWhere1.Append(" and v.card_type in (" + vipTypeStr + ") ");
                    }
                    else
                    {
                        // Trade type is passed in by the caller as a string; only the exact value
                        // "1" selects the header-based branch list below.
                        string branchTradeTypeStr = currentBranchTradeType;
                        if (branchTradeTypeStr == "1")
                        {
                            // For trade type "1" the allowed branches are the t_bd_branch_info
                            // rows whose branch_header equals grantSql, plus grantSql itself when
                            // it is trade type '1'. Here grantSql must be a single scalar SQL
                            // expression, because it is used with "=", not inside a list.
                            appendWhere2.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                        }
                        else
                        {
                            // Otherwise the sale's branch must be in the grant list. Branch codes
                            // are compared on the first four characters of a.branch_no, the same
                            // truncation that branch_num counts in subquery m.
                            appendWhere2.Append(" AND left(a.branch_no,4) IN("+grantSql+")");
                        }
                    }
                }

            }
            #endregion

            // An empty builder gives an empty placeholder, so the template's own conditions stand
            // unchanged for that slot.
            string where1 = appendWhere1.Length > 0 ? appendWhere1.ToString() : "";
            string where2 = appendWhere2.Length > 0 ? appendWhere2.ToString() : "";
            string where3 = appendWhere3.Length > 0 ? appendWhere3.ToString() : "";
            // string.Format treats every brace in the template as format syntax, so any literal {
            // or } added to the SQL must be doubled or Format throws FormatException. Each
            // placeholder occurs many times, and every copy receives the same text; for example,
            // {1} appears in each sales subquery.
            string sql = string.Format(sqlStr, where1, where2, where3);

            // In the returned statement, onesale_rate is onesale_num over new_vip_num, converted
            // to decimal(16,4) to avoid integer division and rounded to four places: 3 buyers of 8
            // new members gives 0.3750. cust_price is (A amount − B amount)/(A count + B count):
            // 1000 sold and 200 returned over 8 sales and 2 returns gives 80. cust_avg_price
            // divides the same 800 by onesale_num, so 5 buyers gives 160. Each of these is 0 when
            // its divisor is 0.
            return sql;
        }

        /// <summary>
        /// Column list for a totals row. It leaves out onesale_rate, cust_price, cust_avg_price and
        /// branch_num. Summing per-section ratios does not give the overall ratio: rates 3/8 and
        /// 1/2 add up to 0.875, while the combined rate is 4/10. A branch prefix used in several
        /// sections would also be counted more than once.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // new_vip_num counts distinct cohort cards per section, and new_vip_bind_num counts
            // those with a non-empty openid. onesale_num counts cohort cards with any sale row
            // passing {1}, whatever its sell_way. onesale_amt adds sell_way A, subtracts B and
            // counts C or anything else as 0. onesale_saleamt and onesale_salenum are the sum and
            // the distinct flow_no count for A; onesale_retamt and onesale_retnum are the same for
            // B, with amounts as stored.
            return @"SUM(new_vip_num) AS new_vip_num,sum(new_vip_bind_num) as new_vip_bind_num,
                     sum(onesale_num) as onesale_num,sum(onesale_amt) as onesale_amt,sum(onesale_saleamt) as onesale_saleamt,
                     sum(onesale_salenum) as onesale_salenum,sum(onesale_retamt) as onesale_retamt,sum(onesale_retnum) as onesale_retnum";
        }

        /// <summary>
        /// Builds the parameters for the fragments GetSqlString may add, using the same key tests
        /// so names and text stay in step. The time argument is used only to cap endDate.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Stays empty when no condition is set; the SQL then references no @ names.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Same presence test as GetSqlString. If only one of the two is changed, the statement
            // either references an undeclared @beginDate or carries an unused parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Json.NET converts the token to a nullable date. A null result keeps the fallback
                // below.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback of the earliest usable lower bound, so a null conversion leaves the
                // sale range open at the bottom.
                DateTime beginDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null) beginDate2 = (DateTime)beginDate;
                // The value is passed as given; a date without a time stays at midnight, which
                // includes the whole first day.
                sqlParams.Add(new SqlParameter("@beginDate", beginDate2));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Converted the same way as beginDate. A null result leaves the open-ended
                // fallback below.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound far in the future, so a null conversion keeps every later
                // sale.
                DateTime endDate2 = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate != null)
                {
                    // DateTime.Compare against today's midnight returns 0 or more for today or any
                    // later day. The supplied time then replaces the chosen day, so the range ends
                    // at that moment rather than at end of day. Example: endDate today with time
                    // at 10:15 counts sales only up to 10:15.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 &&time!=null)
                    {
                        // Taken as is; the time of day is not extended.
                        endDate2 = (DateTime)time;
                    }
                    else
                    {
                        // A past day D, or a later day when time is null, becomes D 23:59:59 so
                        // the whole day is inclusive. A sale at 23:59:59.500 still falls outside,
                        // because the added bound has no fractional second.
                        endDate2 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Added only inside the presence test, matching the single place GetSqlString
                // writes @endDate.
                sqlParams.Add(new SqlParameter("@endDate", endDate2));
            }
            // Same presence test as the AND l.section_start fragment in GetSqlString.
            if (conditions.ContainsKey("monthage_start") && !string.IsNullOrEmpty(conditions["monthage_start"].ToObject<string>().Trim()))
            {
                // Parsed as a date because l.section_start is a computed datetime, not a month
                // count.
                DateTime? monthage_start = conditions["monthage_start"].ToObject<DateTime?>();
                // Fallback that leaves the lower end of the section range open when conversion
                // yields null.
                DateTime monthage_start2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (monthage_start != null) monthage_start2 = (DateTime)monthage_start;
                // Used without a time adjustment, so it compares against midnight of the given
                // day.
                sqlParams.Add(new SqlParameter("@monthage_start", monthage_start2));
            }
            // Same presence test as the AND l.section_end fragment in GetSqlString.
            if (conditions.ContainsKey("monthage_end") && !string.IsNullOrEmpty(conditions["monthage_end"].ToObject<string>().Trim()))
            {
                // Parsed as a nullable date in the same way as monthage_start.
                DateTime? monthage_end = conditions["monthage_end"].ToObject<DateTime?>();
                // Far-future fallback, so a null conversion keeps every section on the upper side.
                DateTime monthage_end2 = new DateTime(9999, 1, 1, 0, 0, 0);
                // Extended to 23:59:59 of the given day with no cap from the time argument. A
                // section window ending during that day still passes l.section_end <=
                // @monthage_end.
                if (monthage_end != null) monthage_end2 = monthage_end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                // Declared only when GetSqlString has written AND l.section_end <=@monthage_end.
                sqlParams.Add(new SqlParameter("@monthage_end", monthage_end2));
            }

            // Holds zero to four parameters, one for each condition key that passed its test.
            return sqlParams;
        }

        /// <summary>
        /// Default ordering handed to the base report class. It names a column of the outer select,
        /// so renaming section_id there requires changing this text too.
        /// </summary>
        protected override String GetDefaultSort()
        {
            // Ascending section_id orders rows by the section table's identifiers, not by the
            // computed window dates.
            return "section_id asc";
        }
    }
}
