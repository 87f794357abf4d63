/*
 * Returns the main supplier code of an active item when the operator's data grant covers that
 * item, or an empty string otherwise. Item-level control is switched on by the "price_data_grant"
 * system value. CheckDataGrant then supplies a grant type and a comma-separated list of granted
 * codes. Those codes are matched against the item's brand or category prefix, while a region grant
 * lets any found item through.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using System.Data.OleDb;
using System.Data;
using Quartz;
using System.Net.NetworkInformation;
using Gma.QrCodeNet.Encoding;
using System.Drawing.Imaging;

using Newtonsoft.Json;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService

    {

        /// <summary>
        /// 根据商品货号获取所有主供应商信息
        /// </summary>
        private string checkItemNo(string item_no,string curOperId)
        {
            string supInfos="";
            string item_clsno="";
            DataRightType type;
            string grantData;
            // Only the value "1" enables item-level control; any other value makes the method
            // return an empty string at once.
            Boolean ItemCtrl = _sysSetSrv.GetSystemValByVarId("price_data_grant", null, true) == "1";
            // type and grantData are only read when this call returns true; when it returns false
            // supInfos stays empty and that is the result.
            Boolean canview_all = this.CheckDataGrant(curOperId,out type, out grantData);
            if (ItemCtrl)//商品授权
            {
                if (canview_all)
                {
                    // Granted codes arrive quoted and comma-separated; for example "'01','02'"
                    // becomes ["01","02"] once the quotes are stripped below.
                    string[] types = grantData.Split(',');
                    for (int i = 0; i < types.Length; i++)
                    {
                        types[i] = types[i].Replace("'", "");
                    }

                    // Only items with status "1" are considered; a missing item gives an empty
                    // string in every grant branch.
                    var itemInfo = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
                    if (type == DataRightType.品牌)
                    {
                        string brand_6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With the 6-bit brand setting on, the item's brand must appear exactly as
                        // one of the granted codes.
                        if (brand_6 == "1")
                        {
                            if (itemInfo == null)
                            { 
                                return "";
                            }
                            
                            if (Array.IndexOf(types, itemInfo.item_brand) != -1)
                            {
                                supInfos = itemInfo.main_supcust;
                            }
                        }
                        else
                        {
                            if (itemInfo == null)
                            {
                                return "";
                            }
                            // Otherwise the brand matches when its first two characters (or the
                            // whole brand if shorter) or its first character are granted; for
                            // example brand "0105" passes a grant of "01".
                            if (!string.IsNullOrEmpty(itemInfo.item_brand) && (Array.IndexOf(types, itemInfo.item_brand.Substring(0, Math.Min(2, itemInfo.item_brand.Length))) != -1 ||
                                Array.IndexOf(types, itemInfo.item_brand.Substring(0, 1)) != -1))
                            {
                                supInfos = itemInfo.main_supcust;
                            }
                        }
                    }
                    else if (type == DataRightType.商品类别)
                    {
                        if (itemInfo == null)
                        {
                            return "";
                        }
                        item_clsno = itemInfo.item_clsno;
                        // A category matches on its trimmed first two characters or its first
                        // character; for example class "0312" passes a grant of "03" or "0".
                        if (Array.IndexOf(types, item_clsno.Substring(0, 2).Trim()) != -1 ||
                                Array.IndexOf(types, item_clsno.Substring(0, 1)) != -1)
                        {
                            supInfos = itemInfo.main_supcust;
                        }
                        
                        
                    }
                    else if(type == DataRightType.区域)
                    {
                        if (itemInfo == null)
                        {
                            return "";
                        }
                        // Region grants do not filter by item, so any active item returns its main
                        // supplier.
                        supInfos = itemInfo.main_supcust;
                    }
                }
            }
            else
            {
                return "";
            }

            // Also reached with an empty value when the grant type matches none of the three
            // branches.
            return supInfos;
        }
    }
}
