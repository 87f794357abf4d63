/*
 * Static helpers for the partial service that set price and amount fields on detail DTOs, total
 * the outstanding balance for a master DTO, and replace car_no with a member name.
 * CalcDetailWithPrice copies prices from lists onto a detail. CalcDetail then derives amounts from
 * prices and quantities already on the DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    //wsm uiservice
    public partial class UIAppService


    {
        private static void CalcDetailWithPrice(RIDetailDTO p, List<PriceDTO> priceLst, List<PriceDTO> costPriceLst, List<PriceDTO> salePriceLst)
        {
            string item_no = p.item_no;
            // First throws if no entry matches item_no. base_price, valid_price and orgi_price all
            // come from the same priceLst entry.
            p.base_price = priceLst.First(s => s.item_no == p.item_no).price;
            p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            p.valid_price = priceLst.First(s => s.item_no == p.item_no).price;
            p.orgi_price = priceLst.First(s => s.item_no == p.item_no).price;
            p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
            // spec defaults to 1, so price 5 with spec 12 gives 60.
            p.com_price = (p.valid_price ?? 0) * (p.spec ?? 1);
        }

        private static void CalcDetail(RIDetailDTO dto, bool isValidPrice)
        {
            // A null valid_price is not equal to 0, so it stays null when isValidPrice is true.
            if (!isValidPrice || dto.valid_price == 0)
            {
                dto.valid_price = dto.num1 == null ? dto.base_price : dto.base_price * dto.num1;
            }

            dto.sale_amt = (dto.sale_price ?? 0) * ((dto.real_qty ?? 0) + (dto.send_qty ?? 0));
            // Tax is treated as included in sub_amt: sub_amt 113 with tax 0.13 gives tax_amt 13
            // and not_tax_amt 100.
            dto.tax_amt = ((dto.sub_amt ?? 0) * (dto.tax ?? 0) / (1 + (dto.tax ?? 0)));
            dto.not_tax_amt = ((dto.sub_amt ?? 0) / (1 + (dto.tax ?? 0)));
            dto.orgi_amt = (dto.orgi_price ?? 0) * ((dto.real_qty ?? 0) +(dto.send_qty??0));
            dto.send_amt = (dto.valid_price ?? 0) * (dto.send_qty ?? 0);
            dto.total_qty = (dto.real_qty ?? 0) + (dto.send_qty ?? 0); 
            dto.com_price = (dto.valid_price ?? 0)  * (dto.spec ?? 1);
        }

        private static void QueryMustGetAmt(RIMasterDTO c, IQueryable<t_fm_recpay_flow> item)
        {
            // Each flow's due amount less both paid amounts, with nulls counted as zero, is summed
            // over the whole query.
            c.last_amt = item.Sum(p => (p.should_amt ?? 0) - (p.already_amt ?? 0) - (p.already_amt2 ?? 0));
        }

        #region 会员消费

        private static void FillCarNoByVip(RIMasterDTO c, List<VipCardName> queryVIP)
        {
            if (!string.IsNullOrEmpty(c.car_id))
            {
                // The first card matching the trimmed car_id wins. An empty or missing name leaves
                // car_no unchanged.
                var vipName = queryVIP.Where(i => i.card_id == c.car_id.Trim()).Select(d => d.vip_name).FirstOrDefault();
                if (!string.IsNullOrEmpty(vipName))
                {
                    c.car_no = vipName;
                }
            }
        }

        private sealed class VipCardName
        {
            public string card_id { get; set; }
            public string vip_name { get; set; }
        }

        #endregion
    }
}
