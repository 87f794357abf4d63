/*
 * Turns an item into an item DTO, first filling its custom attribute names if enabled, then
 * setting the quantity for weighed fresh goods before the fresh-item and refresh steps.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System.Security.Cryptography;
namespace EVMETOR.ESHOP5.Application.Pur
{
   public partial class POAppService
    {
       private void GetItemsEx(ref POItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, POItemDTO item)
       {
           if (isProCodeOpen)
           {
               try
               {
                   CompleteProCodeName_new(item);
               }
               catch (Exception ex)
               {
                   // A failure here does not stop the conversion; the error is appended to msg as
                   // "msg;label:error".
                   msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
               }
           }
           // The incoming itemDTO is replaced, so any value the caller passed in is discarded.
           itemDTO = Convert2ItemDTO_new(item);
           // Only weighed fresh items take decFreshQty, and it is set before FreshItem runs.
           if (bFreshItem && bFreshWgt)
           {
               itemDTO.real_qty = decFreshQty;
           }
           FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
           RefreshItemDTO(itemDTO);
       }
    }
}
