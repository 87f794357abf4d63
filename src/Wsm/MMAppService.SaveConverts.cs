/*
 * Turns imported spreadsheet rows and stored item records into MM sheet item and detail DTOs, and
 * recalculates a detail's amounts from its quantities and prices. It also builds a new
 * t_wm_sheet_master from a master DTO and adds a step to the post-save flow. Each method overrides
 * a protected hook of the base application service, so the base class decides when each one runs.
 * Convert2TDetailDTO starts every quantity and amount at zero, and RefreshImportDetailDTO later
 * overwrites mapped fields from an import row and derives the rest. Class and brand names come
 * from a separate EvmetorRepository, while sheet details and item info come from the service's own
 * Repository.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService

    {

        /// <summary>
        /// Copies the mapped columns of one import row onto an existing detail, then recomputes
        /// every derived amount from the result. Fields with no map entry keep their values, for
        /// example those set earlier by Convert2TDetailDTO.
        /// </summary>
        protected override void RefreshImportDetailDTO(MMDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Maps are applied in list order, so if two maps target the same dest, the later one
            // wins. A dest that matches no case is ignored.
            foreach (ImportColumnMap m in columnMaps)
            {
                switch (m.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "valid_price":
                        d.valid_price = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "orgi_price":
                        d.orgi_price = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[m.source], "");
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[m.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[m.source]);
                        break;
                    case "num1":
                        d.num1 = SIConverter.TryDec(importData[m.source]);
                        break;
                }
            }
            // 计算其他字段
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);        // 大单位数量 = 商品数量 / 规格值
            // Only real_qty counts here, so gift quantity adds nothing to sub_amt. By contrast,
            // sale_amt, orgi_amt and cost_amt below use real_qty plus send_qty.
            d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(); // 小计 = 实收数量 × 有效期价格
            d.sale_amt = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault()); // 销售金额 = 销售数量 × 销售价格
            // sub_amt is treated as tax-inclusive, and the tax share is taken out of it. For
            // example, sub_amt 113 with tax 0.13 gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);
            d.orgi_amt = d.orgi_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault()); // 原售价金额  = 原售价 × (实收数量 + 赠送数量)
            d.total_qty = d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault();                  // 总数量 = 实收数量 + 赠送数量
            d.send_amt = d.send_qty.GetValueOrDefault() * d.valid_price.GetValueOrDefault();    // 赠送金额 = 赠送数量 × 成本单价
            // num1 is defaulted to 1 only here, after every calculation that could use it, so it
            // changes only the stored value. An imported num1 does not rescale valid_price in this
            // method.
            d.num1 = (d.num1).GetValueOrDefault(1);
            // This is the net counterpart of tax_amt. With sub_amt 113 and tax 0.13 it gives 113 /
            // 1.13 = 100, and untaxed_income plus tax_amt equals sub_amt.
            d.untaxed_income = d.sub_amt.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);             // 不含税收入
            // A null cost_price counts as 0 here, so cost_amt is already computed before the next
            // line stores the defaulted price.
            d.cost_amt = d.cost_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault()); // 成本金额
            // Replaces a null cost_price with 0, so the saved detail carries a number rather than
            // null.
            d.cost_price = d.cost_price.GetValueOrDefault();                                                // 默认情况下，成本价为零  
        }


        /// <summary>
        /// Returns every detail row whose sheet_no equals sheetNo exactly, as a materialised list.
        /// The list is empty when the sheet has no rows.
        /// </summary>
        public override List<t_wm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_wm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// Builds an item DTO from item data. The class and brand names come from lookups by code,
        /// and an unmatched code gives an empty name rather than null.
        /// </summary>
        protected override MMItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            string itemClsName;
            string itemBrandName;
            // A fresh repository is created on every call. The two name lookups below are the only
            // queries against it.
            EvmetorRepository _evmetorRepo = new EvmetorRepository();
            var cls = _evmetorRepo.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            itemClsName = cls == null ? "" : cls.item_clsname;
            var brand = _evmetorRepo.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            itemBrandName = brand == null ? "" : brand.item_brandname;
            // valid_price is base_price scaled by num1 when num1 is present. For example,
            // base_price 10 and num1 1.2 give 12, and a null num1 gives 10. stock_qty and
            // cost_price fall back to 0 when their sources are null.
            var itemDTO = new MMItemDTO()
            {
                // BaseItemDTO
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_rem = item.item_rem,
                unit_no = item.unit_no,
                item_size = item.item_size,
                spec = item.purchase_spec,
                base_price = item.base_price,
                tax = item.sale_tax,
                sale_price = item.sale_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                // MMItemDTO
                stock_type = item.stock_type,
                stock_qty = item.stock_qty == null ? 0 : item.stock_qty,
                item_clsno = item.item_clsno,
                item_clsname = itemClsName,
                item_brand = item.item_brand,
                item_brandname = itemBrandName,                                       // 商品品牌名称
                cost_price = item.avg_cost ?? 0,                                                   // 成本价
                cost_amt = 0,                                                           // 成本金额
                main_supcust = item.main_supcust,                                       // 主供应商
                product_area = item.product_area,                                       // 产地
                valid_days = item.valid_days,
                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,   // 有效期价格
                not_sale_days = item.not_sale_days,                                         // 拒销期
                place_no = item.place_no,                                               // 存放区域编码
                place_name = item.place_name,                                           // 存放区域名称
            };

            // This reads the t_bd_item_info row for item_no. Without one, package_ratio keeps its
            // default value.
            var itemInfo = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == itemDTO.item_no);
            // Unlike Convert2TDetailDTO, which copies package_ratio straight from the item, this
            // value comes from the t_bd_item_info row for the same item_no.
            if (itemInfo != null)
            {
                itemDTO.package_ratio = itemInfo.package_ratio;  // 箱包装系数
            }

            return itemDTO;
        }

        /// <summary>
        /// Builds a blank detail line for an item, with the same class and brand name lookup as
        /// Convert2ItemDTO. Every quantity and amount starts at zero, ready to be filled in and
        /// recomputed, for example by RefreshImportDetailDTO.
        /// </summary>
        protected override MMDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            string itemClsName;
            string itemBrandName;
            EvmetorRepository _evmetorRepo = new EvmetorRepository();
            var cls = _evmetorRepo.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            itemClsName = cls == null ? "" : cls.item_clsname;
            var brand = _evmetorRepo.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            itemBrandName = brand == null ? "" : brand.item_brandname;

            // orgi_price takes the unscaled base_price, while valid_price applies num1. With
            // base_price 10 and num1 1.2, orgi_price is 10 and valid_price is 12. Unlike the item
            // DTO, stock_qty is copied as is, so it may stay null.
            var detailDTO = new MMDetailDTO()
            {
                // BaseItemDTO                
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,                
                unit_no = item.unit_no,
                item_size = item.item_size,
                
                // MMDetailDTO
                large_qty = 0,                                                          // 大单位数量
                real_qty = 0,                                                           // 商品数量

                valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1,   // 有效期价格
                num1 = item.num1 ?? 1,                                                  // 计算系数
                sub_amt = 0,                                                            // 小计
                tax = item.sale_tax,                                                    // 增值税率
                tax_amt = decimal.Zero,                                                 // 增值税额
                send_qty = decimal.Zero,                                                // 赠送数量
                total_qty = 0,                                                          // 总数量
                untaxed_income = 0,                                                     // 不含税收入
                sale_price = item.sale_price,                                           // 售价
                sale_amt = 0,                                                           // 销售金额
                orgi_price = item.base_price,                                           // 原售价
                orgi_amt = decimal.Zero,                                                // 原售价金额
                spec = item.purchase_spec,                                              // 规格
                // 属性                    
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,                                           // 商品类型
                item_clsno = item.item_clsno,                                           // 商品大类编码
                item_clsname = itemClsName,                                             // 商品大类名称
                item_brand = item.item_brand,                                           // 商品品牌
                item_brandname = itemBrandName,                                             // 商品品牌名称
                cost_price = item.avg_cost ?? 0,                                                   // 成本价
                cost_amt = 0,                                                           // 成本金额
                main_supcust = item.main_supcust,                                       // 主供应商
                send_amt = decimal.Zero,                                                // 赠送金额
                product_area = item.product_area,                                       // 产地
                stock_qty = item.stock_qty,                                             // 可用库存
                valid_days = item.valid_days,                                           // 有效期天数
                memo = "",                                                              // 备注
                not_sale_days = item.not_sale_days,                                     // 拒销期
                place_no = item.place_no,                                               // 存放区域编码
                place_name = item.place_name,                                           // 存放区域名称

                package_ratio = item.package_ratio                                      // 箱包装系数
            };

            return detailDTO;
        }

        protected override MMMasterDTO GetMasterDTO(t_wm_sheet_master master)
        {
            var wmsheet = new MMMasterDTO()
            {
            };

            return wmsheet;
        }


        /// <summary>
        /// Returns null for a null DTO. Otherwise it maps the DTO onto a new master for branchNo
        /// under the MM transaction code, starting as not approved with order status Not.
        /// </summary>
        protected override t_wm_sheet_master CreateNewMaster(MMMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // branch_no comes from the DTO, but branch_flag and the sheet number prefix come from
            // the branchNo argument. The DTO's deliveryAreaId is stored in the master's other
            // column.
            var master = new t_wm_sheet_master()
            {
                // BaseBusinessMaster 赋值
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                other = dto.deliveryAreaId,
                memo = dto.memo,
                pay_date = dto.pay_date,
                // BaseSheetMaster 赋值
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("MM", branchNo),
                branch_flag = branchNo,
                approve_flag = Domain.Core.ApproveFlag.NotApproved,
                order_status = Domain.Core.OrderStatus.Not,
                db_no = "-",
                trans_no = "MM",
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                valid_date = dto.valid_date
            };

            return master;
        }


        /// <summary>
        /// CombineStaToComponent runs before the base post-save step. If it returns false, this
        /// method returns false with whatever err it set, and the base step is skipped.
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details,
                string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

    }
}
