/*
 * Turns DistinctInnerItemInfo rows into item and detail DTOs for the YD service and recomputes
 * their derived quantities and amounts. The two converters copy the item's fields and look up the
 * supplier name and class name. The Refresh methods then derive large_qty, sub_amt, sale_total,
 * tax_amt and avg_rate from quantity, price, spec and tax, all with the same formulas. The import
 * overload copies mapped DataRow columns into the detail first, so the derived values reflect the
 * imported quantities and price.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
	public partial class YDAppService
	{




		
		/// <summary>
		/// Copies the item's fields into a new YDItemDTO and adds package_ratio, the main supplier
		/// name and the class name from repository lookups. cost_price comes from avg_cost, and
		/// spec and tax come from the purchase fields.
		/// </summary>
		protected override YDItemDTO Convert2ItemDTO(DistinctInnerItemInfo item){
			var dto = new YDItemDTO{
				item_no = item.item_no,
				item_name = item.item_name,
				item_rem = item.item_rem,
				item_supcust = item.item_supcust,
				item_subno = item.item_subno,
				item_size = item.item_size, 
				item_price = item.item_price, 
				spec = item.purchase_spec, 
				tax = item.purchase_tax,  
				unit_no = item.unit_no,
				pro_code1 = item.pro_code1, 
				pro_code2 = item.pro_code2, 
				pro_code3 = item.pro_code3, 
				pro_code4 = item.pro_code4, 
				pro_code5 = item.pro_code5, 
				pro_code6 = item.pro_code6,
				stock_type = item.stock_type,
				price = item.price, 
				cost_price = item.avg_cost, 
				sale_price = item.sale_price,
				product_area = item.product_area,
				stock_qty = item.stock_qty,
				item_clsno = item.item_clsno, 
				main_supcust = item.main_supcust,
				box_conn_qty = item.box_conn_qty
			};

			// package_ratio comes from the item master row with the same item_no, not from the
			// input item.
			dto.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;
			// Only supplier rows flagged "S" are matched, and when none is found the name is left
			// as an empty string.
			var supcust = this.Repository.t_bd_supcust_info.FirstOrDefault(e => e.supcust_flag == "S" && e.
			                                    	supcust_no == dto.main_supcust);
			dto.main_supcustname = supcust == null ? "" : supcust.sup_name;

			// When the class number has no matching row, item_clsname is an empty string.
			var itemCls = this.Repository.t_bd_item_cls.FirstOrDefault(e => e.item_clsno == dto.item_clsno);
			dto.item_clsname = itemCls == null ? "" : itemCls.item_clsname;
			
			return dto;
		}
		
		/// <summary>
		/// Builds a detail DTO from the item, with every quantity and amount set to zero and an
		/// empty memo, so a Refresh call must run before the totals mean anything. Unlike
		/// Convert2ItemDTO, package_ratio is taken from the input item, and the lookups go through
		/// a new EvmetorRepository.
		/// </summary>
		protected override YDDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
		{
			var sisRepository = new EvmetorRepository();
            var itemclass = sisRepository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            var item_clsname = itemclass == null ? "" : itemclass.item_clsname;

			var supcustT = sisRepository.t_bd_supcust_info.FirstOrDefault(t => t.supcust_flag == "S" &&
			                                                       t.supcust_no == item.main_supcust);
			var main_supcustname = supcustT == null ? "" : supcustT.sup_name;
			return new YDDetailDTO
				{
					item_no = item.item_no,
					item_name = item.item_name,
					item_subno = item.item_subno,
					item_supcust = item.item_supcust,
					item_rem = item.item_rem,
					item_size = item.item_size,
					spec = item.purchase_spec,
					tax = item.purchase_tax,
					unit_no = item.unit_no,
					item_price = item.item_price,
					pro_code1 = item.pro_code1,
					pro_code2 = item.pro_code2,
					pro_code3 = item.pro_code3,
					pro_code4 = item.pro_code4,
					pro_code5 = item.pro_code5,
					pro_code6 = item.pro_code6,
					stock_type = item.stock_type,
					product_area = item.product_area,
					
					large_qty = 0m,
					real_qty = 0m,
					send_qty = 0m,
					sale_price = item.sale_price,
					price = item.price,
					cost_price = item.avg_cost,
					package_ratio = item.package_ratio,
					
					sub_amt = 0m,
					sale_total = 0m,
					tax_amt = 0m,
					memo = "",
					item_clsno = item.item_clsno,
					item_clsname = item_clsname,
					main_supcust = item.main_supcust,
                    main_supcustname = main_supcustname,
                    box_conn_qty = item.box_conn_qty
                    
					
					};
		}
		
		/// <summary>
		/// Example: real_qty 24 and spec 12 give large_qty 2; a null spec divides by 1. Null
		/// quantities, prices and tax count as 0.
		/// </summary>
		protected override void RefreshScanDetailDTO(YDDetailDTO d){
			d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1m);
			d.sub_amt = d.price.GetValueOrDefault()* d.real_qty.GetValueOrDefault();
			// Sent quantity is included in the sale total but not in sub_amt, which uses only
			// real_qty.
			d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
			// Takes the tax already contained in sub_amt: sub_amt 113 with tax 0.13 gives 113 ×
			// 0.13 / 1.13 = 13.
			d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
			var tSaleTotal = d.sale_total.GetValueOrDefault();
			// Example: sale_total 150 and sub_amt 120 give (150 − 120) / 150 = 0.2. When
			// sale_total is 0 the divisor becomes 1, so the rate equals −sub_amt.
			d.avg_rate = (tSaleTotal - d.sub_amt.GetValueOrDefault()) / (tSaleTotal == 0m ? 1 : tSaleTotal);   //进销差价率
		}
		
		/// <summary>
		/// Applies the same formulas as RefreshScanDetailDTO to an item DTO.
		/// </summary>
		protected override void RefreshItemDTO(YDItemDTO d)
		{
			d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1m);
			d.sub_amt = d.price.GetValueOrDefault()* d.real_qty.GetValueOrDefault();
			d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
			d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
			var tSaleTotal = d.sale_total.GetValueOrDefault();
			d.avg_rate = (tSaleTotal - d.sub_amt.GetValueOrDefault()) / (tSaleTotal == 0m ? 1 : tSaleTotal);   //进销差价率
		}
		
		protected override void RefreshImportDetailDTO(YDDetailDTO d)
		{
            // box_conn_qty is compared as the string "0"; in that case large_qty is forced to 0
            // and the spec division is skipped.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1m);
            }
			d.sub_amt = d.price.GetValueOrDefault()* d.real_qty.GetValueOrDefault();
			d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
			d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
			var tSaleTotal = d.sale_total.GetValueOrDefault();
			d.avg_rate = (tSaleTotal - d.sub_amt.GetValueOrDefault()) / (tSaleTotal == 0m ? 1 : tSaleTotal);   //进销差价率
		}
		
		/// <summary>
		/// Fills the detail from one imported row and then recomputes its totals.
		/// </summary>
		protected override void RefreshImportDetailDTO(YDDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
		{
			// Each map's dest picks the field that is set, from the column named by source; dests
			// that are not listed are ignored, and a later map with the same dest overwrites an
			// earlier one.
			foreach (var m in columnMaps)
			{
				switch (m.dest)
				{
				case "send_qty":
					d.send_qty = importData[m.source].TryDec();
					break;
				case "real_qty":
					d.real_qty = importData[m.source].TryDec();
					break;
				case "price":
					d.price = importData[m.source].TryDec();
					break;
				case "item_barcode":
					d.item_barcode = importData[m.source].TryStr();
					break;
				case "produce_date":
					d.produce_date = importData[m.source].TryDateTime();
					break;
				case "valid_date":
					d.valid_date = importData[m.source].TryDateTime();
					break;
				}

			}
		    
            // Recomputes after the mapping loop so the totals use the imported real_qty, send_qty
            // and price.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1m);
            }
            d.sub_amt = d.price.GetValueOrDefault()* d.real_qty.GetValueOrDefault();
			d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
			d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
			var tSaleTotal = d.sale_total.GetValueOrDefault();
			d.avg_rate = (tSaleTotal - d.sub_amt.GetValueOrDefault()) / (tSaleTotal == 0m ? 1 : tSaleTotal);   //进销差价率
		}
		
	}
	
}
