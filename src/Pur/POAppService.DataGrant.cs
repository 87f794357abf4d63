/*
 * Decides whether an operator may use an item under brand or category data rights, returning the
 * item's main supplier if so and an empty string if not. CheckDataGrant reads the operator's
 * rights from _grantSrv and returns a rights type with a comma-joined, single-quoted code list.
 * checkItemNo strips the quotes off again and compares the codes with prefixes of the item's brand
 * or category code. Checking runs only when the system value "price_data_grant" is "1" and the
 * operator has rights rows; otherwise the result is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单服务实现
    /// </summary>
    public partial class POAppService
    {
        /// <summary>
        /// 是否有数据权限并获取数据权限条件
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="type"></param>
        /// <param name="grantData"></param>
        /// <returns></returns>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            // These defaults mean no restriction and are what the caller sees when the method
            // returns early.
            type = DataRightType.无;
            grantData = string.Empty;

            List<DataRight> dt = _grantSrv.GetDataRights(operId);
            // With no rights rows at all the method returns false, so checkItemNo returns an empty
            // string.
            if (!dt.Any()) return false;

            // A single row of type 无 makes the operator unrestricted, even if brand or category
            // rows also exist; type stays 无 and grantData stays empty.
            if (dt.Any(e => e.dataRightType == DataRightType.无)) return true;

            // Each brand or category row that has codes overwrites type and grantData, so the last
            // such row wins. Rows with an empty typeList are skipped, and if every row is skipped
            // the result is true with type 无.
            foreach (var row in dt)
            {
                if (row.dataRightType == DataRightType.品牌)
                {
                    if (row.typeList.Count > 0)
                    {
                        type = DataRightType.品牌;
                        // Codes are wrapped in single quotes, e.g. ["01","02"] becomes
                        // "'01','02'".
                        List<string> codeList = row.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                        grantData = string.Join(",", codeList);
                    }
                }

                if (row.dataRightType == DataRightType.类别)
                {
                    if (row.typeList.Count > 0)
                    {
                        type = DataRightType.类别;
                        List<string> codeList = row.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                        grantData = string.Join(",", codeList);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// 检查商品
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        private string checkItemNo(string item_no, string curOperId)
        {
            DataRightType type;
            string grantData = null;
            // The switch is read on every call, and checking depends on it.
            bool isNotNull = _sysSetSrv.GetSystemValByVarId("price_data_grant")=="1";
            var isCheck = this.CheckDataGrant(curOperId, out type, out grantData);
            if ((isNotNull && isCheck))
            {
                // This undoes CheckDataGrant's quoting: "'01','02'" splits into "'01'" and "'02'",
                // which become "01" and "02". An empty grantData gives an array holding one empty
                // string.
                string[] grantDatas = grantData.Split(',');
                for (var i = 0; i < grantDatas.Length; i++)
                {
                    grantDatas[i] = grantDatas[i].Replace("'", "");
                }
                // Only an item with status "1" is found; for any other item itemInfo is null and
                // the result is empty.
                t_bd_item_info itemInfo = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
                if (type == DataRightType.品牌)
                {
                    var brand_one_level_6bit_ret = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit");
                    // When this setting is "1", the whole brand code must equal a granted code.
                    if (brand_one_level_6bit_ret == "1")
                    {
                        if (itemInfo == null)
                        {
                            return string.Empty;
                        }
                        if (Array.IndexOf(grantDatas, itemInfo.item_brand) != -1)
                        {
                            return itemInfo.main_supcust;
                        }
                        return string.Empty;
                    }
                    else
                    {
                        if (itemInfo == null)
                        {
                            return string.Empty;
                        }

                        // Brand grants match either the first two or the first character of
                        // item_brand. For example, brand "0315" passes with grant "03" or "0".
                        if (!string.IsNullOrEmpty(itemInfo.item_brand) && (Array.IndexOf(grantDatas, itemInfo.item_brand.Substring(0, Math.Min(2, itemInfo.item_brand.Length))) != -1 || Array.IndexOf(grantDatas, itemInfo.item_brand.Substring(0, 1)) != -1))
                        {
                            return itemInfo.main_supcust;
                        }
                        return string.Empty;
                    }
                }
                else if (type == DataRightType.类别)
                {
                    if (itemInfo == null)
                    {
                        return string.Empty;
                    }

                    // Category codes match on their first two characters (trimmed) or their first
                    // character. For example, clsno "0512" passes with grant "05" or "0".
                    if (Array.IndexOf(grantDatas, itemInfo.item_clsno.Substring(0, 2).Trim()) != -1 || Array.IndexOf(grantDatas, itemInfo.item_clsno.Substring(0, 1)) != -1)
                    {
                        return itemInfo.main_supcust;
                    }
                    return string.Empty;
                }
                else if (type == DataRightType.无)
                {
                    // An unrestricted operator passes any item that was found.
                    if (itemInfo == null)
                    {
                        return string.Empty;
                    }
                    return itemInfo.main_supcust;
                }
            }
            else
            {
                return string.Empty;
            }

            // This is reached only when type is none of the three values handled above.
            return string.Empty;
        }

    }
}
