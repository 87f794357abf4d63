/*
 * Decides whether the current operator may act on a given item and, if so, returns that item's
 * main supplier code. CheckDataGrant turns the operator's data rights from _grantSrv into a right
 * type plus a comma-separated list of quoted codes. checkItemNo reads the "price_data_grant"
 * system setting, calls CheckDataGrant, strips the quotes again and matches the active item's
 * brand or class number against those codes. An empty string means both "not allowed" and "item
 * not found".
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService
    {
        /// <summary>
        /// 校验商品权限，是否越权操作
        /// </summary>
        /// <param name="operId">当前用户</param>
        /// <returns></returns>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            // These defaults are what an operator with no rights gets back, together with false.
            type = DataRightType.NONE;
            grantData = string.Empty;
            List<DataRight> dataRights = _grantSrv.GetDataRights(operId);
            // An operator with no data rights at all is refused.
            if (!dataRights.Any())
            {
                return false;
            }
            else if (dataRights.Any(e => e.dataRightType == DataRightType.NONE))
            {
                // A single unrestricted (NONE) right outweighs any restricted ones, so type stays
                // NONE, which means access to every item.
                return true;
            }
            else
            {
                // Later rights overwrite earlier ones, so when several restricted rights carry
                // codes, only the last one's type and codes are returned. Rights with an empty
                // typeList are skipped; if all are skipped, the method still returns true with
                // type NONE.
                foreach (DataRight d in dataRights)
                {
                    if (d.dataRightType == DataRightType.SUCCESSIONDATA)
                    {
                        if (d.typeList.Count > 0)
                        {
                            type = DataRightType.SUCCESSIONDATA;
                            // Each code is wrapped in single quotes, e.g. codes 03 and 1 become
                            // "'03','1'".
                            List<string> temp = d.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                            grantData = string.Join(",", temp);
                        }
                    }
                    if (d.dataRightType == DataRightType.CASCADINGORDATA)
                    {
                        if (d.typeList.Count > 0)
                        {
                            type = DataRightType.CASCADINGORDATA;
                            List<string> temp = d.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                            grantData = string.Join(",", temp);
                        }
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// 校验是否越权，返回商品对应的供应商
        /// </summary>
        /// <param name="item_no">商品</param>
        /// <param name="curOperId">当前用户</param>
        /// <returns></returns>
        private string checkItemNo(string item_no, string curOperId)
        {
            DataRightType type;
            string grantData;

            // Restriction applies only when this setting equals "1"; otherwise every item is
            // refused with an empty result.
            var dataGrant = _sysSetSrv.GetSystemValByVarId("price_data_grant", null, true) == "1";
            var bIsGranted = CheckDataGrant(curOperId, out type, out grantData);

            if (dataGrant)
            {
                if (bIsGranted)
                {
                    // Undoes the quoting done by CheckDataGrant: "'03','1'" becomes ["03","1"].
                    string[] grants = grantData.Split(',');
                    for (int i = 0; i < grants.Length; i++)
                    {
                        grants[i] = grants[i].Replace("'", "");
                    }
                    // Only items with status "1" are considered, so a missing or inactive item
                    // yields an empty result in every branch.
                    var oneItem = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
                    if (type == DataRightType.SUCCESSIONDATA)
                    {
                        // When this setting is "1", brands must match a granted code exactly;
                        // otherwise only their prefix is compared.
                        var brand6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand6bit == "1")
                        {
                            if(oneItem == null)
                            {
                                return string.Empty;
                            }

                            if(Array.IndexOf(grants, oneItem.item_brand) != -1)
                            {
                                return oneItem.main_supcust;
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                        else
                        {
                            if (oneItem == null)
                            {
                                return string.Empty;
                            }

                            // Otherwise a grant matches the brand's first two or first character,
                            // e.g. brand "0312" matches "03" or "0".
                            if (!string.IsNullOrEmpty(oneItem.item_brand) && (Array.IndexOf(grants, oneItem.item_brand.Substring(0, Math.Min(2, oneItem.item_brand.Length))) != -1 || Array.IndexOf(grants, oneItem.item_brand.Substring(0, 1)) != -1))
                            {
                                return oneItem.main_supcust;
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }                        
                    }
                    else if (type == DataRightType.CASCADINGORDATA)
                    {
                        if (oneItem == null)
                        {
                            return string.Empty;
                        }

                        // Class numbers are matched by prefix: class "0312" is allowed by grant
                        // "03" or "0". The two-character prefix is trimmed, so a class such as "1
                        // " still matches grant "1".
                        if (Array.IndexOf(grants, oneItem.item_clsno.Substring(0, 2).Trim()) != -1 || Array.IndexOf(grants, oneItem.item_clsno.Substring(0, 1)) != -1)
                        {
                            return oneItem.main_supcust;
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else if (type == DataRightType.NONE)
                    {
                        // Reached for an unrestricted right, or for restricted rights that carried
                        // no codes; every active item is allowed.
                        if (oneItem == null)
                        {
                            return string.Empty;
                        }

                        return oneItem.main_supcust;

                    }
                }
                else
                {
                    // CheckDataGrant returned false, meaning the operator has no data rights at
                    // all.
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }

            return string.Empty;
        }
    }
}
