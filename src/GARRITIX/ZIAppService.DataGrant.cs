/*
 * Decides whether an operator may see a given item and, if so, returns that item's main_supcust.
 * CheckDataGrant reduces the operator's data rights from _grantSrv to one right type plus a
 * quoted, comma-joined list of brand or class codes. checkItemNo unpacks that list and compares it
 * against the active item row from t_bd_item_info. An empty string from checkItemNo stands for
 * every refusal: the price_data_grant setting not being "1", the operator having no rights, no
 * active item, or no code match.
 */
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        #region 判断操作员是否有品牌权限
        /// <summary>
        /// Returns false only when the operator has no rights at all, leaving AllGrant and empty
        /// data. Any AllGrant entry keeps AllGrant with empty data. Otherwise each BrandGrant or
        /// TypeGrant entry with codes overwrites both outputs, so the last such entry in list order
        /// wins. If no entry has codes, the result stays AllGrant with empty data and true is
        /// returned.
        /// </summary>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.AllGrant;
            grantData = string.Empty;
            var rightLst = _grantSrv.GetDataRights(operId);
            if (rightLst.Any())
            {
                if (!rightLst.Any(e => e.dataRightType == DataRightType.AllGrant))
                {
                    foreach (var right in rightLst)
                    {
                        if (right.dataRightType == DataRightType.BrandGrant)
                        {
                            if (right.typeList.Count > 0)
                            {
                                type = DataRightType.BrandGrant;
                                // Codes are single-quoted before joining, so ["01","A"] becomes
                                // "'01','A'".
                                List<string> tmpList = right.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", tmpList);
                            }
                        }
                        if (right.dataRightType == DataRightType.TypeGrant)
                        {
                            if (right.typeList.Count > 0)
                            {
                                type = DataRightType.TypeGrant;
                                List<string> tmpList = right.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                                grantData = string.Join(",", tmpList);
                            }
                        }
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 品号数据权限检查
        /// <summary>
        /// 判断品号是否有数据权限
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="curOperId"></param>
        /// <returns></returns>
        private string checkItemNo(string item_no, string curOperId)
        {
            DataRightType type;
            string grantData;
            var dataGrant = _sysSetSrv.GetSystemValByVarId("price_data_grant") == "1" ? true : false;
            // Rights are read before the setting is tested, so the grant service is called even
            // when price_data_grant is not "1".
            var check = CheckDataGrant(curOperId, out type, out grantData);
            if (dataGrant)
            {
                if (check)
                {
                    // Undoes the quoting from CheckDataGrant: "'01','A'" gives ["01","A"]. Empty
                    // grant data gives a single empty code.
                    var typeList = grantData.Split(',');
                    for (int i = 0; i < typeList.Length; i++)
                    {
                        typeList[i] = typeList[i].Replace("'", "");
                    }
                    // Only an item with status "1" counts; when none is found, every branch below
                    // returns an empty string.
                    var result = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
                    if (type == DataRightType.BrandGrant)
                    {
                        // With this setting at "1" the brand must equal a code exactly. Otherwise
                        // its first two characters, or the whole brand if it is shorter, and its
                        // first character are compared, so brand "0312" matches code "03" or "0".
                        var brand_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_level == "1")
                        {
                            if (result == null)
                                return string.Empty;
                            if (Array.IndexOf(typeList, result.item_brand) != -1)
                                return result.main_supcust;
                            else
                                return string.Empty;

                        }
                        else
                        {
                            if (result == null)
                                return string.Empty;
                            if (!string.IsNullOrEmpty(result.item_brand) && (Array.IndexOf(typeList, result.item_brand.Substring(0, Math.Min(2, result.item_brand.Length))) != -1
                                || Array.IndexOf(typeList, result.item_brand.Substring(0, 1)) != -1))
                                return result.main_supcust;
                            else
                                return string.Empty;

                        }
                    }
                    if (type == DataRightType.TypeGrant)
                    {
                        if (result == null)
                            return string.Empty;
                        // The class number is compared by its trimmed first two characters or its
                        // first character, so "1205" matches code "12" or "1".
                        if (Array.IndexOf(typeList, result.item_clsno.Substring(0, 2).Trim()) != -1
                            || Array.IndexOf(typeList, result.item_clsno.Substring(0, 1)) != -1)
                            return result.main_supcust;
                        else
                            return string.Empty;
                    }
                    // AllGrant permits any active item that exists.
                    if (type == DataRightType.AllGrant)
                    {
                        if (result == null)
                            return string.Empty;

                        return result.main_supcust;

                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            else
                return string.Empty;

            return string.Empty;

        }
        #endregion
    }
}
