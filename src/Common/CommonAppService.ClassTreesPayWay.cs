/*
 * Query methods that read item classes, scale codes, scale branches, VIP types, purchase items and
 * payment methods from the repository and map them to DTOs. Item-class and VIP-type lookups are
 * narrowed by the operator's data rights when price data authorization is enabled in system
 * settings. Other lookups either return every distinct value or delegate to a sheet-specific item
 * service. Payment-method queries keep only rows whose pay_flag is "2", and the list query also
 * filters by code or name and pages the ordered result.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 查询品类
        /// </summary>
        public List<ItemClassDTO> QueryItemClasses(string pid, string curOperId)
        {
            // Repository.Query starts with every class ordered by item_clsno, and later Where
            // calls narrow that query before it runs.
            var list = Repository.Query<t_bd_item_cls>(e => true, e => e.item_clsno);
        // An empty pid asks for top-level classes, and only that branch applies data rights.
        if (string.IsNullOrEmpty(pid)) 
            {
            // Root classes are marked three ways: a null parent, a blank parent, or the literal
            // text "NULL".
            list = list.Where(a => a.cls_parent == null || a.cls_parent.Trim() == "" || a.cls_parent.Trim() == "NULL");
                if (_sysSet.UsePriceDataAuthorization())
                {
                    var rights = _operGrant.GetDataRights(curOperId);
                    // An operator with no rights at all gets nothing, while one with rights but no
                    // ItemClassType entry gets every root class unfiltered.
                    if (rights.Count > 0)
                    {
                        var right = rights.FirstOrDefault(e => e.dataRightType == DataRightType.ItemClassType);
                        if (right != null)
                        {
                            list = list.Where(e => right.typeList.Contains(e.item_clsno));
                        }
                    }
                    else
                    {
                        list = list.Where(e => false);
                    }
                }
            }
            else
            {
            // Child lookups skip the rights filter entirely.
            list = list.Where(a => a.cls_parent == pid);//参数pid传进来的就是cls_parent
            }
            // ToList runs the query first, so Convert is applied in memory rather than translated
            // into SQL.
            var priceClses = list.ToList().Select(b => Convert(b)).ToList();
            return priceClses;
        }
        /// <summary>
        /// 查询规格
        /// </summary>
        public List<ItemScaleDTO> QueryScaleClasses(string pid, string curOperId)
        {
            // pid and curOperId are not used, and every distinct scale code is returned as one DTO
            // each.
            var list = Repository.Query<t_bd_scale_info>(e => true, e => e.scale_code);
            List<string> item_scale_code = list.Select(a => a.scale_code).Distinct().ToList();

            var retList = item_scale_code.Distinct().ToList().Select(b => Convert(b)).ToList();

            return retList;

        }
        /// <summary>
        /// 查询门店
        /// </summary>
        public List<ItemScaleDTO> QueryScaleBranch(string pid, string curOperId)
        {
            // Same pattern as QueryScaleClasses, but over distinct branch numbers mapped through
            // Converts.
            var list = Repository.Query<t_bd_scale_info>(e => true, e => e.branch_no);
            List<string> item_scale_code = list.Select(a => a.branch_no).Distinct().ToList();

            var retList = item_scale_code.Distinct().ToList().Select(b => Converts(b)).ToList();

            return retList;
        }
        /// <summary>
        /// 查询会员
        /// </summary>
        public List<VipTypeDTO> QueryVipTypes(string pid, string curOperId)
        {
            var list = Repository.Query<t_rm_vip_type>(e => true, e => e.type_id);

            // VIP type ids are checked against the ItemClassType right list, and a non-empty pid
            // skips filtering, returning all types.
            if (string.IsNullOrEmpty(pid))
            {
                if (_sysSet.UsePriceDataAuthorization())
                {
                    var rights = _operGrant.GetDataRights(curOperId);
                    if (rights.Count > 0)
                    {
                        var right = rights.FirstOrDefault(e => e.dataRightType == DataRightType.ItemClassType);
                        if (right != null)
                        {
                            list = list.Where(e => right.typeList.Contains(e.type_id));
                        }
                    }
                    else
                    {
                        list = list.Where(e => false);
                    }
                }

            }
            var priceClses = list.ToList().Select(b => Convert(b)).ToList();
            return priceClses;
        }
        public List<BaseItemDTO> QueryItems(string type, string id, string sheetType,
            Dictionary<string, object> dicQueryParams, string itemNo, string currentOperId, string currentBranchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            IItemService itemserv = null;
            total = 0;
            // Only the "PO" sheet type is handled, and any other type returns null with total left
            // at 0.
            switch (sheetType)
            {
                case "PO":
                    itemserv = new POItemService();
                    var po_objs = itemserv.GetItems(type, id, dicQueryParams, currentOperId, itemNo, pageIndex, pageSize, out total);
                    // Each item returned by the service is deserialized into a POItemDTO and
                    // upcast to BaseItemDTO.
                    return po_objs.Select(i => i.ToObject<POItemDTO>()).ToList<BaseItemDTO>();
            }
            return null;
        }
        /// <summary>
        /// 按付款号码查询相关的付款信息
        /// </summary>
        public int QueryPayWayById(string pay_way, out PayWayDTO pDto, ref string msg)
        {
            pDto = null;
            // A blank code returns 0 and leaves pDto null.
            if (string.IsNullOrEmpty(pay_way.Trim())) return 0;
            // The match uses pay_way exactly as passed, not the trimmed value checked above.
            var list = Repository.t_bd_payment_info.Where(t => t.pay_flag=="2" && t.pay_way == pay_way).ToList();
            var c = list.Count();
            // pDto is filled only for exactly one match, and the returned count lets the caller
            // tell "not found" (0) from duplicates (more than 1).
            if (c == 1)
            {
                var first = list.FirstOrDefault();
                pDto = new PayWayDTO
                {
                    pay_way = first.pay_way,
                    pay_name = first.pay_name,
                    rate = first.rate,
                    pay_memo = first.pay_memo
                };
            }
            return c;
        }
        /// <summary>
        /// 查询付款信息
        /// </summary>
        public List<PayWayDTO> QueryPayWay(string query, int? pageIndex, int? pageSize, out int total)
        {
            var list = Repository.t_bd_payment_info
                .Where(t => t.pay_flag=="2");
            if (!string.IsNullOrEmpty(query))
            {
                // The code is matched exactly after upper-casing and trimming, while the name is
                // matched by substring.
                list = list.Where(t => t.pay_way.Equals(query.ToUpper().Trim()) || t.pay_name.Contains(query.Trim()));
            }
            // The "CZP" method is hidden unless setting supcust_async_vip is "1", and a missing
            // setting defaults to "0".
            if (_sysSet.GetSystemValByVarId("supcust_async_vip","0", true) != "1")
            {
                list = list.Where(t => t.pay_way != "CZP");
            }
            var sql = list.OrderBy(t => t.pay_way)
                .Select(t => new PayWayDTO
                {
                    pay_way = t.pay_way,
                    pay_name = t.pay_name,
                    pay_memo = t.pay_memo,
                    rate = t.rate
                });
            // total counts all filtered rows before paging.
            total = sql.Count();
            var index = !pageIndex.HasValue ? 1 : pageIndex.Value;
            // A null pageSize gives 0, so Take(0) returns an empty page even though total is set.
            // For example, pageIndex 3 with size 20 skips 40 rows and takes 20.
            var size = !pageSize.HasValue ? 0 : pageSize.Value;
            var listPay = sql.Skip((index - 1) * size).Take(size);
            return listPay.ToList();
        }
    }
}
