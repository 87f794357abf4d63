/*
 * Builds the phone report query for VIP member details, returning one row per member with contact,
 * type, birthday, latest consumption date, comma-joined tags and mother-baby profile fields.
 * GetSqlString and GetParams test the optional card_id condition in the same way, so the @card_id
 * filter and its parameter appear together or not at all. The base report class is typed with
 * MVipInfoDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    public class MVipInfoAppService : BasePhoneReportAppService<MVipInfoDTO>
    {
        /// <summary>
        /// Fills the {0} slot of the query with optional filters; a card_id that is absent, null or
        /// only whitespace adds no filter, so every member is listed.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder where = new StringBuilder();
            // The LEFT JOINs keep members that lack a mother-baby, type or brand row, and those
            // joined columns come back null. vip_tel falls back to mobile when it is empty, and
            // vip_tag joins tag names with commas via FOR XML PATH, with STUFF dropping the
            // leading comma.
            string SqlString = @" SELECT 
                                info.card_id,info.vip_name,
                                (CASE info.vip_tel WHEN '' THEN info.mobile ELSE info.vip_tel end) AS vip_tel,
                                ISNULL(type.type_name,'') AS type_name,
                                birthday = CONVERT(VARCHAR(10),info.birthday,120),
                                latest_consum_date = isnull((SELECT TOP 1 (CASE oper_date WHEN NULL THEN '' ELSE CONVERT(VARCHAR(10),oper_date,120) END) FROM dbo.t_rm_payflow WHERE card_id=info.card_id AND flow_id=1 ORDER BY oper_date desc),''),
                                vip_tag=ISNULL((SELECT stuff((select ',' + b.tag_name FROM t_rm_vip_info_tag t,t_bd_vip_tag b WHERE t.tag_id=b.tag_id and t.card_id=info.card_id for xml path('')),1,1,'')),''),
                                baby.mother_name,
                                pre_birthdate = CONVERT(VARCHAR(10),baby.pre_birthdate,120),
                                baby.baby_name,
                                baby_birthday = CONVERT(VARCHAR(10),baby.baby_birthday,120),
                                birth_flag = (CASE info.bth_flag WHEN '0' THEN '公历' ELSE '农历'END),
                                baby_sex=(CASE WHEN baby.baby_sex IS NULL THEN '' WHEN baby.baby_sex = 'M' THEN '男' ELSE '女' END),
                                diaper_brand = ISNULL(b.item_brandname,''),
                                oper_date=convert(varchar(10),info.oper_date,120)
                                FROM t_rm_vip_info info
                                LEFT JOIN t_rm_vip_info_spec_mombaby baby ON baby.card_id = info.card_id
                                LEFT JOIN t_rm_vip_type type ON info.card_type=type.type_id
                                LEFT JOIN dbo.t_bd_item_brand b ON baby.diaper_brand=b.item_brand
                                WHERE 1=1 {0}";
           

            // 3. 对 参数以及个性化查询语句 进行填充转换
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty((conditions["card_id"].ToObject<string>() ?? "").Trim()))
            {
                where.Append(" AND info.card_id = @card_id");
            }
            // With a card_id of "A01" the tail becomes "WHERE 1=1  AND info.card_id = @card_id";
            // the 1=1 lets every filter start with AND.
            string Sql_String = string.Format(SqlString, where);

            return Sql_String;
        }

        /// <summary>    
        /// 获取SqlString对应的参数集合，并进行相应的初始化设置   
        /// </summary>
        /// <param name="conditions">筛选条件</param>
        /// <returns></returns>   
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> pars = new List<SqlParameter>();

            #region 对sql进行参数化处理

            // 4. 设置参数
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty((conditions["card_id"].ToObject<string>() ?? "").Trim()))
            {
                // Repeats the GetSqlString test so the parameter exists exactly when the SQL names
                // @card_id; the value is trimmed and sent as VarChar(20).
                pars.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
            }
            #endregion

            return pars;
        }

        /// <summary>
        /// 获取报表默认的排序语句
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // An empty string supplies no default sort expression.
            return "";
        }
    }
}
