/*
 * Produces a VIP purchase report split into baby-age sections, one row per section configured in
 * t_vip_baby_section_set, showing member count, net sales, share of total sales, purchase
 * frequency, average spend and average quantity. GetSqlString fills two placeholders in one large
 * query from the request conditions. GetParams builds the SqlParameter list from the same
 * conditions, so both must test the same keys in the same way or the query names a parameter that
 * was never added. GetSumSqlString and GetDefaultSort give the base report class its totals column
 * list and its default ordering.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Sections come from t_vip_baby_section_set, where preg_type '1' maps to birth_flag 0 and
    /// every other value maps to 1. For time_type 'D', section_start and section_end stay as days,
    /// while 'W' multiplies them by 7, so weeks 4 to 8 become days 28 to 56. Any other time_type
    /// yields 0 to 0, an empty range, so that section shows zeros.
    /// </summary>
    public class RptVipPurchaseFrequencyFBabyAgeAppService : BaseReportAppService<RptVipPurchaseFrequencyFBabyAgeDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipPurchaseFrequencyFBabyAgeAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        #region Override

        /// <summary>
        /// Returns the query text with {0} replaced by a complete WHERE clause, or nothing, for the
        /// subqueries that total all sales, and {1} replaced by extra AND conditions, or nothing,
        /// for the per-member grouped query. The other parameters of the override are not read
        /// here; filtering comes only from the beginDate, endDate, branch_no and sale_man keys.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each of the six output columns repeats the same derived table f, which groups joined
            // sales, VIP and mother-baby rows by birth_flag, pre_birthdate and baby_birthday, then
            // keeps groups with the outer section's birth_flag and birth_days in [section_start,
            // section_end). For birth_flag 0, birth_days is DATEDIFF from pre_birthdate to today
            // plus 280 days, so a due date 100 days away gives 180; otherwise it is the number of
            // days since baby_birthday. sell_way 'A' adds sale_money or sale_qnty, 'B' subtracts
            // it, and 'C' or any other value counts zero. ISNULL turns a section with no matching
            // groups into 0.
            var sqlText = @"
               SELECT t.section_name,
                      ISNULL((SELECT SUM(ISNULL(num_card_id,0)) FROM (SELECT f.birth_days,f.birth_flag,
                      f.num_card_id,f.sale_amt,
               	   (SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	    {0}
                     --WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                   ) AS sale_sum,
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                  ) as numeric(16,2))) end ) sale_per,    
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_price,
               (case sale_qty when 0 then 0 else (cast(f.sale_qty as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_buynum,
               (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) AS num_freq
               FROM (
                SELECT                        CASE baby.birth_flag WHEN 0 THEN DATEDIFF(DAY,baby.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,baby.baby_birthday,GETDATE()) END AS birth_days,
               				               baby.birth_flag,
                                       	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 end ) AS sale_amt,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_qnty WHEN 'A' THEN a.sale_qnty ELSE 0 end ) AS sale_qty,
               							   COUNT(DISTINCT a.card_id) AS num_card_id
                                       FROM t_rm_saleflow a WITH(nolock),
                                            t_rm_vip_info v with(nolock),
               							 t_rm_vip_info_spec_mombaby baby WITH(nolock)
                                       WHERE a.card_id = v.card_id
               						     AND v.card_id = baby.card_id
                                            and a.card_id IS NOT NULL
                                       	 AND a.card_id <>''
                                          {1}  --AND a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733' 
                                          
                                       	 GROUP BY  baby.birth_flag,baby.pre_birthdate,baby.baby_birthday
               
               ) f) s WHERE s.birth_flag=t.birth_flag and s.birth_days>=t.section_start AND s.birth_days<t.section_end),0) AS num_card_id,
               	   ISNULL((SELECT SUM(ISNULL(sale_amt,0)) FROM (SELECT f.birth_days,f.birth_flag,
                      f.num_card_id,f.sale_amt,
               	   (SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                ) AS sale_sum,
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                ) as numeric(16,2))) end ) sale_per,    
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_price,
               (case sale_qty when 0 then 0 else (cast(f.sale_qty as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_buynum,
               (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) AS num_freq
               FROM (
                SELECT                        CASE baby.birth_flag WHEN 0 THEN DATEDIFF(DAY,baby.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,baby.baby_birthday,GETDATE()) END AS birth_days,
               				               baby.birth_flag,
                                       	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 end ) AS sale_amt,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_qnty WHEN 'A' THEN a.sale_qnty ELSE 0 end ) AS sale_qty,
               							   COUNT(DISTINCT a.card_id) AS num_card_id
                                       FROM t_rm_saleflow a WITH(nolock),
                                            t_rm_vip_info v with(nolock),
               							 t_rm_vip_info_spec_mombaby baby WITH(nolock)
                                       WHERE a.card_id = v.card_id
               						     AND v.card_id = baby.card_id
                                            and a.card_id IS NOT NULL
                                       	 AND a.card_id <>''
                                         {1}   --AND a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733' 
                                          
                                       	 GROUP BY  baby.birth_flag,baby.pre_birthdate,baby.baby_birthday
               
               ) f) s WHERE s.birth_flag=t.birth_flag and s.birth_days>=t.section_start AND s.birth_days<t.section_end),0) AS sale_amt,
               	   ISNULL((SELECT SUM(ISNULL(sale_per,0)) FROM (SELECT f.birth_days,f.birth_flag,
                      f.num_card_id,f.sale_amt,
               	   (SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                   ) AS sale_sum,
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                   ) as numeric(16,2))) end ) sale_per,    
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_price,
               (case sale_qty when 0 then 0 else (cast(f.sale_qty as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_buynum,
               (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) AS num_freq
               FROM (
                SELECT                        CASE baby.birth_flag WHEN 0 THEN DATEDIFF(DAY,baby.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,baby.baby_birthday,GETDATE()) END AS birth_days,
               				               baby.birth_flag,
                                       	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 end ) AS sale_amt,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_qnty WHEN 'A' THEN a.sale_qnty ELSE 0 end ) AS sale_qty,
               							   COUNT(DISTINCT a.card_id) AS num_card_id
                                       FROM t_rm_saleflow a WITH(nolock),
                                            t_rm_vip_info v with(nolock),
               							 t_rm_vip_info_spec_mombaby baby WITH(nolock)
                                       WHERE a.card_id = v.card_id
               						     AND v.card_id = baby.card_id
                                            and a.card_id IS NOT NULL
                                       	 AND a.card_id <>''
                                         {1}--AND a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733' 
                                          
                                       	 GROUP BY  baby.birth_flag,baby.pre_birthdate,baby.baby_birthday
               
               ) f) s WHERE s.birth_flag=t.birth_flag and s.birth_days>=t.section_start AND s.birth_days<t.section_end),0) AS sale_per,
               	   ISNULL((SELECT CAST(SUM(num_card_gm) AS numeric(16,2))/NULLIF(SUM(num_card_id),0) FROM (SELECT f.birth_days,f.birth_flag,
                      f.num_card_id,f.sale_amt,f.num_card_gm,
               	   (SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                  ) AS sale_sum,
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                 ) as numeric(16,2))) end ) sale_per,    
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_price,
               (case sale_qty when 0 then 0 else (cast(f.sale_qty as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_buynum,
               (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) AS num_freq
               FROM (
                SELECT                        CASE baby.birth_flag WHEN 0 THEN DATEDIFF(DAY,baby.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,baby.baby_birthday,GETDATE()) END AS birth_days,
               				               baby.birth_flag,
                                       	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 end ) AS sale_amt,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_qnty WHEN 'A' THEN a.sale_qnty ELSE 0 end ) AS sale_qty,
               							   COUNT(DISTINCT a.card_id) AS num_card_id
                                       FROM t_rm_saleflow a WITH(nolock),
                                            t_rm_vip_info v with(nolock),
               							 t_rm_vip_info_spec_mombaby baby WITH(nolock)
                                       WHERE a.card_id = v.card_id
               						     AND v.card_id = baby.card_id
                                            and a.card_id IS NOT NULL
                                       	 AND a.card_id <>''
                                         {1}  -- AND a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733' 
                                          
                                       	 GROUP BY  baby.birth_flag,baby.pre_birthdate,baby.baby_birthday
               
               ) f) s WHERE s.birth_flag=t.birth_flag and s.birth_days>=t.section_start AND s.birth_days<t.section_end),0) AS num_freq,
               	   ISNULL((SELECT CAST(SUM(sale_amt) AS numeric(16,2))/NULLIF(SUM(num_card_id),0) FROM (SELECT f.birth_days,f.birth_flag,
                      f.num_card_id,f.sale_amt,
               	   (SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                   ) AS sale_sum,
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                   ) as numeric(16,2))) end ) sale_per,    
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_price,
               (case sale_qty when 0 then 0 else (cast(f.sale_qty as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_buynum,
               (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) AS num_freq
               FROM (
                SELECT                        CASE baby.birth_flag WHEN 0 THEN DATEDIFF(DAY,baby.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,baby.baby_birthday,GETDATE()) END AS birth_days,
               				               baby.birth_flag,
                                       	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 end ) AS sale_amt,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_qnty WHEN 'A' THEN a.sale_qnty ELSE 0 end ) AS sale_qty,
               							   COUNT(DISTINCT a.card_id) AS num_card_id
                                       FROM t_rm_saleflow a WITH(nolock),
                                            t_rm_vip_info v with(nolock),
               							 t_rm_vip_info_spec_mombaby baby WITH(nolock)
                                       WHERE a.card_id = v.card_id
               						     AND v.card_id = baby.card_id
                                            and a.card_id IS NOT NULL
                                       	 AND a.card_id <>''
                                         {1}--AND a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733' 
                                          
                                       	 GROUP BY  baby.birth_flag,baby.pre_birthdate,baby.baby_birthday
               
               ) f) s WHERE s.birth_flag=t.birth_flag and s.birth_days>=t.section_start AND s.birth_days<t.section_end),0) AS avg_price,
               	   ISNULL((SELECT CAST(SUM(sale_qty) AS numeric(16,2))/NULLIF(SUM(num_card_id),0) FROM (SELECT f.birth_days,f.birth_flag,
                      f.num_card_id,f.sale_amt,f.sale_qty,
               	   (SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                   ) AS sale_sum,
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast((SELECT SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 END ) FROM t_rm_saleflow a WITH(NOLOCK) 
               	   {0}--WHERE a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733'
                   ) as numeric(16,2))) end ) sale_per,    
               (case sale_amt when 0 then 0 else (cast(f.sale_amt as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_price,
               (case sale_qty when 0 then 0 else (cast(f.sale_qty as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) avg_buynum,
               (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) AS num_freq
               FROM (
                SELECT                        CASE baby.birth_flag WHEN 0 THEN DATEDIFF(DAY,baby.pre_birthdate,DATEADD(d,280,GETDATE())) ELSE DATEDIFF(DAY,baby.baby_birthday,GETDATE()) END AS birth_days,
               				               baby.birth_flag,
                                       	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money WHEN 'A' THEN a.sale_money ELSE 0 end ) AS sale_amt,
               							   SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_qnty WHEN 'A' THEN a.sale_qnty ELSE 0 end ) AS sale_qty,
               							   COUNT(DISTINCT a.card_id) AS num_card_id
                                       FROM t_rm_saleflow a WITH(nolock),
                                            t_rm_vip_info v with(nolock),
               							 t_rm_vip_info_spec_mombaby baby WITH(nolock)
                                       WHERE a.card_id = v.card_id
               						     AND v.card_id = baby.card_id
                                            and a.card_id IS NOT NULL
                                       	 AND a.card_id <>''
                                         {1}--AND a.oper_date >= '2018-06-25 00:00:00'  AND a.oper_date <= '2018-07-25 11:45:41.733' 
                                          
                                       	 GROUP BY  baby.birth_flag,baby.pre_birthdate,baby.baby_birthday
               
               ) f) s WHERE s.birth_flag=t.birth_flag and s.birth_days>=t.section_start AND s.birth_days<t.section_end),0) AS avg_buynum
               FROM
               (SELECT s.section_name,(CASE s.preg_type WHEN '1' THEN 0 ELSE 1 end) AS birth_flag,
               (CASE s.time_type WHEN 'D' THEN s.section_start WHEN 'W' THEN 7*s.section_start ELSE 0 end) AS section_start,
               (CASE s.time_type WHEN 'D' THEN s.section_end WHEN 'W' THEN 7*s.section_end ELSE 0 end) AS section_end
                FROM t_vip_baby_section_set s) AS t";
            // Collects the AND conditions for placeholder {1}, the grouped query that joins
            // t_rm_saleflow a with t_rm_vip_info v, so both date bounds and the v.branch_no and
            // v.sale_id filters can go here.
            var condiStr = new StringBuilder();
            // Collects conditions for placeholder {0}, the total-sales subqueries that read
            // t_rm_saleflow a alone. Only the date bounds go here, since a condition on v would
            // name a table those subqueries do not join, so sale_per's denominator is total sales
            // in the period across all branches and salesmen.
            var condiStr1 = new StringBuilder();
            // A key whose value is blank or only spaces adds no filter; GetParams applies the
            // identical test, so the @beginDate reference and its parameter always appear
            // together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condiStr.Append(" AND a.oper_date >= @beginDate ");
                condiStr1.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condiStr.Append(" AND a.oper_date <= @endDate ");
                condiStr1.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: GetParams appends % to the trimmed value, so branch 01 also
                // selects members registered to branch 0101.
                condiStr.Append(" AND v.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man condition key is bound to the @sale_id parameter name, a pairing
                // GetParams must keep.
                condiStr.Append(" AND (v.sale_id LIKE @sale_id)");
            }

            // An empty builder yields an empty string, so {1} vanishes and the grouped query keeps
            // only its join and card_id tests.
            var finalIStr = condiStr.Length > 0 ? condiStr.ToString() : "";
            // WHERE 1=1 lets every collected condition start with AND. With both dates set this
            // becomes WHERE 1=1 AND a.oper_date >= @beginDate AND a.oper_date <= @endDate; with no
            // dates it is empty, so the totals cover every row in t_rm_saleflow.
            var finalIStr1 = condiStr1.Length > 0 ? string.Format(" WHERE 1=1 {0}", condiStr1.ToString()) : "";
            // Argument order matters: finalIStr1 fills {0} and finalIStr fills {1}. The SQL text
            // contains no other braces, so adding a literal brace to it would make string.Format
            // throw.
            var sqlStr = string.Format(sqlText, finalIStr1, finalIStr);

            return sqlStr;
        }

        #endregion

        /// <summary>
        /// Column list for the totals row: num_card_id and sale_amt add up directly, while
        /// num_freq, avg_price and avg_buynum are sums of per-section ratios rather than a
        /// recomputed ratio, and sale_per gets no total. Within a section those ratios come from
        /// the summed groups; for example, groups with 3 cards and 6 distinct flow_no plus 2 cards
        /// and 4 flow_no give num_freq 10/5 = 2.00. For a zero-card section, NULLIF makes the ratio
        /// NULL, which ISNULL reports as 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(num_card_id) AS num_card_id,SUM(sale_amt) AS sale_amt,sum(num_freq) as num_freq,sum(avg_price) as avg_price,sum(avg_buynum) as avg_buynum";
        }

        /// <summary>
        /// Builds parameters for exactly the placeholders GetSqlString emitted, keyed on the same
        /// conditions with the same blank-value test; time, when supplied, becomes the end bound
        /// for a query that reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // The list stays empty when no condition key carries a value, matching SQL text with
            // both placeholders empty.
            var list = new List<SqlParameter>();
            DateTime? dateValue;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that converts to null falls back to the start of year 1900 as the
                // lower bound.
                dateValue = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dateValue.HasValue) beginDate = dateValue.Value;
                list.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateValue = conditions["endDate"].ToObject<DateTime?>();
                // Without a usable value, the upper bound defaults to the start of year 9999.
                var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateValue.HasValue)
                {
                    // An end date of today or later, with time given, is capped at time, so rows
                    // up to that moment are included. Otherwise, including when time is null, the
                    // date is stretched to 23:59:59 of that day: a midnight value for day D
                    // becomes D 23:59:59, keeping that day's later sales inside the <= @endDate
                    // test.
                    if (DateTime.Compare(dateValue.Value, DateTime.Now.Date) >= 0 && time.HasValue) //选择了当天
                    {
                        endDate = time.Value; //取目前时间
                    }
                    else
                        endDate = dateValue.Value.AddHours(23).AddMinutes(59).AddSeconds(59); //若先后，则查到当天最后时间.
                }
                list.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match on the trimmed
                // branch number.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Same prefix match for the salesman; the name must stay @sale_id to match the
                // SQL.
                list.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }

        /// <summary>
        /// section_name is text, so the descending sort compares characters rather than ages; a
        /// name starting with 9 lands before one starting with 10.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "section_name desc";
        }
    }
}
