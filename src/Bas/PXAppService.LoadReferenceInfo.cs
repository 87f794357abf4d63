/*
 * Builds a reference view of one item for an operator at a branch, and fetches price-flow detail
 * rows by sheet number. LoadReferenceInfo maps the item row into the DTO, may replace its price
 * with that of a combined item, and adds the branch's main supplier name. It then zeroes any price
 * the operator's grants do not cover, so the masking also applies to a price taken from the
 * combined item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo,string operId,string branchNo)
        {
            OperGrantService operGrantService = new OperGrantService();

            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);

            t_bd_item_info item = Repository.t_bd_item_info.Where(x => x.item_no == itemNo).FirstOrDefault();
            ReferenceInfoDTO refInfo = new ReferenceInfoDTO();
            // When no item matches, an empty DTO still goes through the same price masking.
            if (item != null)
            {
                Mapper(item, refInfo);
                //获取组合商品
                var combiItem = Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo)
                                                           .FirstOrDefault();
                if (combiItem != null)
                {
                    // Only a combined item whose combine_sta is "4" supplies the price; otherwise
                    // the mapped price stays.
                    var combItemInfo = Repository.t_bd_item_info.Where(x => x.item_no == combiItem.comb_item_no && x.combine_sta == "4").FirstOrDefault();
                    if (combItemInfo != null)
                    {
                        refInfo.price = combItemInfo.price;
                    }
                }
                //遍历自身供应商
                var sup_no = Repository.t_pc_branch_price.Where(t => t.item_no == itemNo && t.branch_no == branchNo)
                        .Select(x => x.supcust_no).FirstOrDefault();
                // The name comes only from a supplier row flagged "S"; with no match main_supcust
                // stays null.
                refInfo.main_supcust = Repository.t_bd_supcust_info.Where(x => x.supcust_no == sup_no && x.supcust_flag == "S")
                                                            .Select(x => x.sup_name).FirstOrDefault();
            }
            //权限判断设置

            if (!priceRights.Contains(PriceGrantType.销售) && !priceRights.Contains(PriceGrantType.全部))
            {
                // An operator holding only 进价 sees sale_price 0 but keeps price; 全部 keeps both.
                refInfo.sale_price = 0;
            }

            if (!priceRights.Contains(PriceGrantType.进价) && !priceRights.Contains(PriceGrantType.全部))
            {
                refInfo.price = 0;
            }

            return refInfo;
        }

        public List<PXDetailDTO> GetExcelDetailsBySheetNo(string sheet_no)
        {
             IQueryable<t_pc_price_flow_detail> details=Repository.t_pc_price_flow_detail.Where(x => x.sheet_no == sheet_no);
             // The filtered query is handed to GetDetailDTO, which shapes the rows into DTOs.
             return GetDetailDTO(details);
        }
    }
}
