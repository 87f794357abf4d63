/*
 * Decides whether an operator may see an item, using the operator's data rights and two system
 * settings, and if so returns the item's main_supcust value. CheckDataGrant reduces the operator's
 * rights to one right type and a quoted, comma-joined code list. checkItemNo unquotes that list
 * and matches the item's brand or class code against it. A refused grant, a missing or inactive
 * item, and a disabled setting all give an empty string, so callers cannot tell these cases apart.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {
        #region 校验数据权限
        protected bool CheckDataGrant(string operId,out DataRightType type,out string grantData)
        {
            // These defaults are what callers see when the method returns false.
            type = DataRightType.lose;
            grantData = string.Empty;
            List<DataRight> list = _grantSrv.GetDataRights(operId);
            if (!list.Any())
            {
                return false;
            }
            // Brand or class codes are only picked up when no right is of type lose. A single lose
            // right leaves type as lose and grantData empty, and the method still returns true.
            if (!list.Any(h => h.dataRightType == DataRightType.lose))
            {
                // Each brand or cls entry with codes overwrites both outputs, so the last one
                // wins. For example, brand ["03"] followed by cls ["1"] yields cls and "'1'".
                // Entries with an empty typeList are skipped.
                foreach (var e in list)
                {
                    if (e.dataRightType == DataRightType.brand)
                    {
                        if (e.typeList.Count > 0)
                        {
                            type = DataRightType.brand;
                            // Each code is wrapped in single quotes before joining, so ["03","05"]
                            // becomes "'03','05'".
                            var items = e.typeList.Select(h => string.Format("'{0}'", h)).ToList();
                            grantData = string.Join(",", items);
                        }
                    }
                    if (e.dataRightType == DataRightType.cls)
                    {
                        if (e.typeList.Count > 0)
                        {
                            type = DataRightType.cls;
                            var items = e.typeList.Select(h => string.Format("'{0}'", h)).ToList();
                            grantData = string.Join(",", items);
                        }
                    }
                }
            }
            // True is also returned when no entry supplied codes; type then stays lose, which
            // checkItemNo treats as unrestricted.
            return true;
        }
        #endregion

        #region 校验商品货号是否有数据权象
        private string checkItemNo(string item_no, string curOperId)
        {
            DataRightType type;
            string grantData;
            // Only the exact string "1" turns the check on.
            bool enforceSetValue = _sysSetSrv.GetSystemValByVarId("price_data_grant") == "1";
            // The rights are looked up even when checking is off, though the result is then
            // ignored.
            var flag = CheckDataGrant(curOperId, out type, out grantData);

            //如果启用数据权限
            if (enforceSetValue)
            {
                if (flag)
                {             
                    // This undoes the quoting, so "'03','05'" becomes ["03","05"].
                    var grantCodes = grantData.Split(',');
                    for (int i = 0; i < grantCodes.Length; i++)
                    {
                        grantCodes[i] = grantCodes[i].Replace("'", "");
                    }
                    // Only items with status "1" are found; any other item is handled as missing.
                    var item_info = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
                    if (type == DataRightType.brand)
                    {
                        // When this setting is "1", brand codes are compared whole, with no prefix
                        // matching.
                        var brandLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit");  //是否存在六位编码
                        if (brandLevel == "1")  //是否存在六位编码
                        {
                            if (item_info == null)  //  商品不存在
                            {
                                return string.Empty;
                            }
                            // The brand must equal a granted code exactly, so brand "0312" does
                            // not match a grant of "03".
                            if (Array.IndexOf(grantCodes, item_info.item_brand) != -1)  //商品所录入的品牌代码在授权品牌层级范围内
                            {
                                return item_info.main_supcust;
                            }
                            return string.Empty;
                        }
                        else
                        {
                            if (item_info==null)  //  商品不存在
                            {
                                return string.Empty;
                            }
                            // Without six-digit codes, a brand matches on its first two or first
                            // one characters. For example, brand "0312" matches a grant of "03" or
                            // "0".
                            if (!string.IsNullOrEmpty(item_info.item_brand) && (Array.IndexOf(grantCodes, item_info.item_brand.Substring(0, Math.Min(2, item_info.item_brand.Length))) != -1   //取商品所录入的品牌代码前2位与授权品牌比较
                                || Array.IndexOf(grantCodes,item_info.item_brand.Substring(0,1))!=-1))   //取商品所录入的品牌代码前1位与授权品牌比较
                            {
                                return item_info.main_supcust;
                            }
                            return string.Empty;
                        }

                    }       
                    else if (type == DataRightType.cls)
                    {
                        if (item_info == null)  //  商品不存在
                        {
                            return string.Empty;
                        }
                        // The class code matches on its first two characters (trimmed) or its
                        // first character. For example, class "0512" matches a grant of "05" or
                        // "0".
                        if (Array.IndexOf(grantCodes, item_info.item_clsno.Substring(0,2).Trim()) != -1    //取商品所属类型前2位与授权类型比较
                            || Array.IndexOf(grantCodes, item_info.item_clsno.Substring(0,1)) != -1)    //取商品所属类型前1位与授权类型比较
                        {
                            return item_info.main_supcust;
                        }
                        return string.Empty;

                    }                   
                    else if (type == DataRightType.lose)
                    {
                        // Type lose places no restriction, so any active item that exists is
                        // allowed.
                        if (item_info == null)  //商品不存在
                        {
                            return string.Empty;
                        }
                        return item_info.main_supcust;
                    }
                    else
                    {
                        return string.Empty;
                    }              
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // When checking is disabled the result is empty, the same as a denial.
                return string.Empty;
            }
        }
        #endregion
    }
}
