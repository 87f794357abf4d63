/*
 * Builds item queries for sheet lookups and hooks into sheet deletion. The class-number, brand and
 * supplier lookups each start from GetItemsByBaseWhere and then narrow by their id. The base
 * filter applies the stock/check number, item number, validity and parameter-driven conditions.
 * Before a sheet is deleted, BeforeDelete resets is_quote on the check record named by the sheet's
 * voucher_no. After deletion, AfterDelete writes an operator log row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using EntityIM = EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            // A whitespace-only id adds no filter, but the untrimmed id is used for the prefix
            // length. id must not be null, since Trim is called on it.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Prefix match: id "01" keeps item_clsno "0103" and "01".
                items = items.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }
            return items;
        }

        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The setting defaults to "0" when absent. Only "1" switches to exact brand
                // matching; any other value falls back to prefix matching.
                string brandOneLevel6bitFlag = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brandOneLevel6bitFlag))
                {
                    items = items.Where(i => i.item_brand == id);
                }
                else
                {
                    items = items.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }
            return items;
        }

        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The supplier is compared exactly, with no prefix matching.
                items = items.Where(i => i.main_supcust == id);
            }
            return items;
        }

        /// <summary>
        /// 根据基础查询条件进行过滤
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // Missing keys become empty strings, so each parameter is optional.
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : String.Empty;
            string checkNo = dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : String.Empty;
            string itemNoType =dicQueryParams.ContainsKey("filterItemNoType")? Convert.ToString(dicQueryParams["filterItemNoType"]) : String.Empty;
            if (!string.IsNullOrEmpty(checkNo))
            {
                // With a check number, stock "01" and check "CK1" become "01|CK1" before being
                // handed on.
                stockNo += "|" + checkNo;
            }

            IQueryable<InnerItemInfo> items = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);
            items = GetValidQueryableItems(items);
            var selectWhereExprs = CreateSelectItemWhereExpr(dicQueryParams);
            if (selectWhereExprs != null && selectWhereExprs.Count > 0)
            {
                foreach (var selectWhereExpr in selectWhereExprs)
                {
                    // Each expression is ANDed onto the query in list order.
                    items = items.Where(selectWhereExpr);
                }
            }
            if(!string.IsNullOrEmpty(itemNoType))
            items = items.Where(t => !itemNoType.Contains(t.combine_sta));
            return items;
        }



        protected override void BeforeDelete(string sheetNo, string operId, string branchNo)
        {
            // The sheet is assumed to exist; former is dereferenced without a null check.
            EntityIM.t_im_check_master former = Repository.t_im_check_master.FirstOrDefault(p => p.sheet_no == sheetNo);
            EntityIM.t_im_checkrecord_master m = new EntityIM.t_im_checkrecord_master();
            if (!string.IsNullOrEmpty(former.voucher_no))
            {
                // The referenced record is assumed to exist; m is updated without a null check.
                m = Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == former.voucher_no);
                // Resetting is_quote to "0" releases the record so the deleted sheet no longer
                // counts as quoting it.
                m.is_quote = "0"; 
                Repository.Update(m);
            }
           
            // Save runs even when no record was updated.
            Repository.Save();
        }

        protected override void AfterDelete(string sheetNo, string operId, string branchNo)
        {
            // The base delete handling runs before the log entry is written.
            base.AfterDelete(sheetNo, operId, branchNo);
            EntityIM.t_sys_operator_log log = new EntityIM.t_sys_operator_log();
            log.oper_date = DateTime.Now;
            log.oper_id = operId;
            // The machine name is stored upper-cased.
            log.computer_name = System.Environment.MachineName.ToUpper();
            log.trans_no = "存货盘点单";
            log.branch_no = branchNo;
            // "D" marks a deletion, and modify_values holds the deleted sheet number.
            log.modify_type = "D";
            log.modify_values = sheetNo;
            log.table_name = "t_im_check_master";
            log.memo = "后台数据库日志";
            log.description = "删除成功";
            Repository.Add(log);
            Repository.Save();
        }


    }
}
