/*
 * Fetches the detail rows of a member report in two steps. GetSPParams turns the condType and
 * tempTable conditions into SQL parameters for the stored procedure call in GetSPSqlString.
 * GetSqlString then reads a fixed column list from the global temporary table
 * ##RptVipAgeClsComseqAnalysisDetail, and those column names match the properties of
 * RptVipAgeClsComseqAnalysisDetailDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipAgeClsComseqAnalysisDetailAppService : BaseReportAppService<RptVipAgeClsComseqAnalysisDetailDTO>
    {
        #region 构建相关参数

        /// <summary>
        /// Adds a parameter only for each key that is present, so an empty dictionary gives an
        /// empty list. Values go through ToObject&lt;string&gt;, so a JSON number such as 3 arrives
        /// as the string "3".
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var spParams = new List<SqlParameter>();

            if (conditions.ContainsKey("condType"))
            {
                spParams.Add(new SqlParameter("@cond_type", conditions["condType"].ToObject<string>()));

            }
            if (conditions.ContainsKey("tempTable"))
            {
                spParams.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));

            }
            return spParams;
        }


        #endregion

        #region 构建sql字符串

        protected override string GetSPSqlString()
        {
            // The placeholder names @cond_type and @temp_table must match the SqlParameter names
            // built in GetSPParams.
            return "execute pr_vip_active_itemcls_vipinfo @cond_type=@cond_type,@temp_table=@temp_table;";
        }

        /// <summary>
        /// 拼装SqlString
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员编码</param>
        /// <param name="currentBranchNo">当前仓库</param>
        /// <param name="currentBranchTradeType">当前仓库商品经营类别</param>
        /// <param name="isAreaLogin">是否是区域经理登录</param>
        /// <param name="currentAreaNo">当前区域</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // The ## prefix makes this a SQL Server global temporary table, which other
            // connections can see while it exists. Its name is fixed here and does not come from
            // the tempTable condition.
            sb.Append(@"select 
                        card_id,
                        vip_name,
                        vip_sex,
                        birthday,
                        mobile,
                        live_place,
                        saledate_one,
                        saledate_two,
                        saledate_three,
                        saledate_last,
                        branch_no,
                        branch_name,
                        oper_date,
                        sale_id,
                        sale_name
                    from ##RptVipAgeClsComseqAnalysisDetail");

            return sb.ToString();
        }

        protected override string GetSumSqlString()
        {
            // Returns no aggregate expressions, where the other service in this document returns
            // sum(...) column expressions.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "card_id asc";
        }

        #endregion

    }

    /// <summary>
    /// Holds one member row of the detail report. The dates are nullable so a row with no birthday
    /// or sale date can still be represented.
    /// </summary>
    public class RptVipAgeClsComseqAnalysisDetailDTO : BaseReportDTO
    {

        public string card_id { get; set; }


        public string vip_name { get; set; }


        public string vip_sex { get; set; }

        public DateTime? birthday { get; set; }

        public string mobile { get; set; }


        public string live_place { get; set; }


        public DateTime? saledate_one { get; set; }

        public DateTime? saledate_two { get; set; }


        public DateTime? saledate_three { get; set; }

        public DateTime? saledate_last { get; set; }

        public string branch_no { get; set; }


        public string branch_name { get; set; }


        public DateTime? oper_date { get; set; }


        public string sale_id { get; set; }


        public string sale_name { get; set; }
    }
}
