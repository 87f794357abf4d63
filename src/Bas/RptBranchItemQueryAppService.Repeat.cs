/*
 * Turns the report's request conditions into SQL LIKE parameters, using prefix patterns for most
 * fields and a contains pattern for item_no, and names item_no as the default sort key. GetParams
 * uses the same key tests that GetSqlString uses before writing each LIKE @name clause, so the two
 * stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品基础档案表查询商品分店关联报表应用接口实现类
    /// </summary>
    public class RptBranchItemQueryAppService : BaseReportAppService<RptBranchItemQueryDTO>
    {

        
        protected override string GetSumSqlString()
        {
            return "";
        }


        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 根据查询条件获取sql参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">
        /// 导出时，如果从查询界面上点击导出，则有统计总计行，传该统计行统计时间；
        /// 如果从详情界面点击，则该参数传空，又sql语句直接传入
        /// </param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();
            // A field adds a parameter only when its key exists and its value is non-blank after
            // trimming, which is the same test that decides whether GetSqlString writes the
            // matching placeholder.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes a prefix match: ' 10 ' becomes '10%', which matches '101'
                // and '1002'.
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no is wrapped on both sides, so '23' becomes '%23%' and matches anywhere in
                // the code.
                sqlParams.Add(new SqlParameter("@item_no", '%' + conditions["item_no"].ToObject<string>().Trim()+'%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }

            return sqlParams;
        }
    }
}
