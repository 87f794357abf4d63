/*
 * Returns the main supplier of an active item only when the price data grant setting is "1",
 * CheckDataGrant succeeds for the operator, and the granted values cover the item. Otherwise it
 * returns an empty string. The granted values are split on commas and stripped of quotes. They are
 * then compared with the item's brand or class number, depending on the grant type.
 */
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using System;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Transactions;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class YXAppService
    {
        private string checkItemNo(string item_no, string curOperId)
        {
            DataRightType drType;
            string drBrand;
            bool isEnableGrantRule, drFlag;
            string[] drBrandArr;
            isEnableGrantRule = this._sysSetSrv.GetSystemValByVarId(V_SystemSet.price_data_grant) == "1";
            drFlag = CheckDataGrant(curOperId, out drType, out drBrand);
            if (isEnableGrantRule == false)
            {
                return "";
            }
            if (drFlag == false)
            {
                return "";
            }
            drBrandArr = drBrand.Split(',');
            for (int i = 0; i < drBrandArr.Length; ++i)
            {
                // Strips the quotes from each granted value, so a grant string like "'01','02'"
                // becomes the values 01 and 02.
                drBrandArr[i] = drBrandArr[i].Replace("'", "");
            }
            var item = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
            if (drType == DataRightType.Brand)
            {
                // When this setting is "1", brands are matched exactly, with no prefix matching.
                var brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId(V_SystemSet.brand_one_level_6bit, "0");
                if (brand_one_level_6bit == "1")
                {
                    if (item == null) return "";
                    if (Array.IndexOf(drBrandArr, item.item_brand) != -1)
                    {
                        return item.main_supcust;
                    }
                    return "";
                }
                if (item == null) return "";
                // Otherwise a brand matches on its first two or first one characters. For example,
                // brand "0135" is granted by "01" or "0".
                if (!string.IsNullOrEmpty(item.item_brand) && (Array.IndexOf(drBrandArr, item.item_brand.Substring(0, Math.Min(2, item.item_brand.Length))) != -1 || Array.IndexOf(drBrandArr, item.item_brand.Substring(0, 1)) != -1))
                {
                    return item.main_supcust;
                }
                return "";
            }
            else if (drType == DataRightType.ProClass)
            {
                if (item == null) return "";
                // Class numbers match on their trimmed first two characters or their first
                // character.
                if (Array.IndexOf(drBrandArr, item.item_clsno.Substring(0, 2).Trim()) != -1 ||
                    Array.IndexOf(drBrandArr, item.item_clsno.Substring(0, 1)) != -1)
                {
                    return item.main_supcust;
                }
                return "";
            }
            else if(drType == DataRightType.none)
            {
                // With no restricting grant type, any active item yields its supplier.
                if (item == null) return "";
                return item.main_supcust;
            }
            return "";
        }
    }
}
