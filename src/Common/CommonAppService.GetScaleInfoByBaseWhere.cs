using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.OleDb;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {

        #region ****** 计量单位  ******

        /// <summary>
        /// 根据查询条件查询计量单位信息
        /// </summary>
        protected virtual IQueryable<t_bd_scale_info> GetScaleInfoByBaseWhere(Dictionary<string, object> dicQueryParams, String curOperId, String curBranchNo)
        {
            // A missing key reads as an empty string, which skips its filter.
            String itemNo = System.Convert.ToString(dicQueryParams.ContainsKey("itemNo") == true ? dicQueryParams["itemNo"] : "");
            String measureType = System.Convert.ToString(dicQueryParams.ContainsKey("try_flag") == true ? dicQueryParams["try_flag"] : "");
            String itemNoType = System.Convert.ToString(dicQueryParams.ContainsKey("itemNoType") == true ? dicQueryParams["itemNoType"] : "");
            String measureFlag = System.Convert.ToString(dicQueryParams.ContainsKey("measureFlag") == true ? dicQueryParams["measureFlag"] : "");
            String Subclass = System.Convert.ToString(dicQueryParams.ContainsKey("Subclass") == true ? dicQueryParams["Subclass"] : "");
            String searchVal = System.Convert.ToString(dicQueryParams.ContainsKey("searchVal") == true ? dicQueryParams["searchVal"] : "");
            String ItemCls = System.Convert.ToString(dicQueryParams.ContainsKey("ItemCls") == true ? dicQueryParams["ItemCls"] : "");

            // Only scales with status "0" are returned.
            IQueryable<t_bd_scale_info> queryResult = Repository.t_bd_scale_info.AsQueryable().Where(a => a.status == "0");

            if (!String.IsNullOrEmpty(itemNo))  //根据名称查询
            {
                // The itemNo value is matched as a substring of scale_name.
                queryResult = queryResult.Where(a => a.scale_name.Contains(itemNo));

            }

            // Branch "0000" sees the scales of every branch; any other branch sees only its own.
            if (curBranchNo != "0000")
            {  // 添加机构号的查询条件
                queryResult = queryResult.Where(a => a.branch_no == curBranchNo);
            }

            return queryResult;
        }
        #endregion
    }
}
