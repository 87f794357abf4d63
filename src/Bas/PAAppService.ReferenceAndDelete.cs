/*
 * Builds reference information for one item, including price and main supplier, and deletes
 * automatic price sheets along with their detail and branch rows. LoadReferenceInfo fills a
 * ReferenceInfoDTO from several item and supplier tables, then blanks its prices according to the
 * operator's price rights. DeleteSheet checks that the sheet exists and is not approved, queues
 * removal of its master, detail and branch rows, and commits them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品定价单应用类
    /// </summary>
    public partial class PAAppService
    {
        /// <summary>
        /// 加载商品参考信息
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <returns></returns>
        public Domain.Common.Implement.ReferenceInfoDTO LoadReferenceInfo(string itemNo, string operId, string branchNo)
        {
            // Rights are read before the item lookup, so price masking applies even when no item
            // matches and the DTO stays otherwise empty.
            Domain.Admin.Implement.OperGrantService operGrantSrv = new Domain.Admin.Implement.OperGrantService();
            var priceGrantLst = operGrantSrv.GetPriceRights(operId);
            var itemInfo = Repository.t_bd_item_info.Where(x => x.item_no == itemNo).FirstOrDefault();

            var result = new Domain.Common.Implement.ReferenceInfoDTO();

            if (itemInfo != null)
            {
                Mapper(itemInfo, result);
                // When the item appears in a combine/split row, its price is replaced by the price
                // of the combined item whose combine_sta is "4"; other combined items leave the
                // mapped price.
                var combiItem = Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo).FirstOrDefault();
                if (combiItem != null)
                {
                    var combiInfo = Repository.t_bd_item_info.Where(x => x.item_no == combiItem.comb_item_no && x.combine_sta == "4").FirstOrDefault();
                    if (combiInfo != null)
                        result.price = combiInfo.price;
                }
                // The main supplier comes from this item's price row for the given branch;
                // main_supcust stays null when that row or a supplier with flag "S" is missing.
                var sup_no = Repository.t_pc_branch_price.Where(t => t.item_no == itemNo && t.branch_no == branchNo).Select(x => x.supcust_no).FirstOrDefault();
                result.main_supcust = Repository.t_bd_supcust_info.Where(x => x.supcust_no == sup_no && x.supcust_flag == "S").Select(x => x.sup_name).FirstOrDefault();
            }
            // sale_price is kept only when the rights list holds SalePriceNoGrant or NoGrant.
            if (!priceGrantLst.Contains(Domain.Admin.Contract.PriceGrantType.SalePriceNoGrant) &&
                !priceGrantLst.Contains(Domain.Admin.Contract.PriceGrantType.NoGrant))
            {
                result.sale_price = 0M;
            }
            // This runs after the combined-item override, so a replaced price is also zeroed
            // without PriceNoGrant or NoGrant.
            if (!priceGrantLst.Contains(Domain.Admin.Contract.PriceGrantType.PriceNoGrant) &&
                !priceGrantLst.Contains(Domain.Admin.Contract.PriceGrantType.NoGrant))
            {
                result.price = 0M;
            }
            return result;
        }

        //根据单据号返回明细
        public List<PADetailDTO> GetExcelDetailsBySheetNo(string sheet_no)
        {
            // The query is filtered by sheet number and handed unexecuted to GetDetailDTO.
            var dbResult = Repository.t_pc_price_auto_detail.Where(x => x.sheet_no == sheet_no);
            return GetDetailDTO(dbResult);
        }

        /// <summary>
        /// 根据单据号删除单据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                err = "单据号为空！";
                return false;
            }
            t_pc_price_auto_master masterObj = null;
            // The master row is loaded first so that an approved sheet (approve_flag "1") is
            // refused before anything is removed.
            masterObj = Repository.Query<t_pc_price_auto_master, string>(e => e.sheet_no == sheetNo, e => e.sheet_no, true).FirstOrDefault();

            if (masterObj == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }
            if (masterObj.approve_flag == "1")
            {
                err = "单据已被审核，不允许删除该单据！";
                return false;
            }
            //删除主表
            Repository.t_pc_price_auto_master.Remove(Repository.t_pc_price_auto_master.FirstOrDefault(x => x.sheet_no == sheetNo));
            //删除商品明细
            var dtlList = Repository.t_pc_price_auto_detail.Where(x => x.sheet_no == sheetNo);
            Repository.t_pc_price_auto_detail.RemoveRange(dtlList);
            //删除门店数据
            var branchList = this.Repository.t_pc_price_auto_branch.Where(x => x.sheet_no == sheetNo);
            Repository.t_pc_price_auto_branch.RemoveRange(branchList);
            // All three removals are committed in one SaveChanges, and the method reports success
            // only when at least one row was affected.
            return Repository.SaveChanges() > 0;
        }

    }
}
