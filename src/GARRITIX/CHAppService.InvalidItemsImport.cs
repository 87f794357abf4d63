/*
 * Screens items for import, fills import detail DTOs and derives their amounts, and loads a
 * sheet's master and detail rows by sheet number. GetInValidQueryableItems narrows the caller's
 * item query to flagged items and groups their numbers into a message. Both RefreshImportDetailDTO
 * overloads end with the same quantity, amount, tax and rate derivation, so a change to one must
 * be copied to the other. The screening method returns true on every path, so callers learn about
 * flagged items only through msg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService

    {
        #region -- 方法重写 --

        /// <summary>
        /// 判断无效的商品列表，自动将成分商品转为商品
        /// </summary>
        /// <param name="items"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Where returns a new query, so the narrowing below leaves the caller's queryable
            // unchanged.
            var query = items;

            #region -- 将成分商品改为联合商品 --
            //自动将成分商品转为联合商品

            //需要更新的商品列表
            List<string> itemList = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, item => item.item_no, c => c.comb_item_no,
                (i, c) => new { i = i, c = c })
                .Where(h => h.i.combine_sta == "4").Select(h => h.c.item_no).ToList();

            // An item is flagged if any one of the four conditions holds.
            query = query.Where(e => e.status == "0"
                        || e.item_sup_flag == "C"
                        || e.sale_flag == "2"
                        || itemList.Contains(e.item_no)
                        );

            #endregion

            // Runs the query once, and the grouping loop works on this in-memory list.
            var lstInvalidItem = query.ToList();
            // When nothing is flagged, msg is cleared and the method returns at once.
            if (!(lstInvalidItem.Count > 0))
            {
                msg = string.Empty;
                return true;
            }

            var refusenoListinfo = string.Empty; //禁止状态
            var comblistinfo = string.Empty; //组合商品信息
            var refuselistinfo = string.Empty; //淘汰商品信息
            var publicliistinfo = string.Empty; //联营商品信息
            msg = string.Empty; //提示标致

            // Each item lands in exactly one group, and the first matching test wins. An item with
            // status "0" that is also a component is listed only as not purchasable. The final
            // else is reached only by items matched through itemList.
            foreach (var item in lstInvalidItem)
            {
                if (item.status == "0")
                {
                    if (string.IsNullOrWhiteSpace(refusenoListinfo))
                    {
                        refusenoListinfo = "<br>不允许采购：";
                    }
                    // Each number is followed by a comma; for example, items A and B give
                    // "<br>不允许采购：A,B,".
                    refusenoListinfo += string.Format("{0},", item.item_no);
                }
                else if (item.item_sup_flag == "C")
                {
                    if (string.IsNullOrWhiteSpace(publicliistinfo))
                    {
                        publicliistinfo = "<br>联营的商品：";
                    }
                    publicliistinfo += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2") //已淘汰
                {
                    if (string.IsNullOrWhiteSpace(refuselistinfo))
                    {
                        refuselistinfo = "<br>已淘汰：";
                    }
                    refuselistinfo += string.Format("{0},", item.item_no);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(comblistinfo))
                    {
                        comblistinfo = "<br>自动转换的成分商品：";
                    }
                    comblistinfo += string.Format("{0},", item.item_no);
                }
            }

            // Groups are added to msg in the order status, component, joint-sale, obsolete, which
            // differs from the test order in the loop. Cutting the last character turns "…A,B,"
            // into "…A,B", and then "。" is appended.
            if (!string.IsNullOrWhiteSpace(refusenoListinfo))
            {
                refusenoListinfo = refusenoListinfo.Substring(0, refusenoListinfo.Length - 1); //去掉最后一个逗号
                msg += refusenoListinfo + "。";
            }
            if (!string.IsNullOrWhiteSpace(comblistinfo))
            {
                comblistinfo = comblistinfo.Substring(0, comblistinfo.Length - 1); //去掉最后一个逗号
                msg += comblistinfo + "。";
            }
            if (!string.IsNullOrWhiteSpace(publicliistinfo))
            {
                publicliistinfo = publicliistinfo.Substring(0, publicliistinfo.Length - 1); //去掉最后一个逗号
                msg += publicliistinfo + "。";
            }
            if (!string.IsNullOrWhiteSpace(refuselistinfo))
            {
                refuselistinfo = refuselistinfo.Substring(0, refuselistinfo.Length - 1); //去掉最后一个逗号
                msg += refuselistinfo + "。";
            }

            return true;
        }

        /// <summary>
        /// 创建选择数据时的查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns>返回值之间为OR的关系</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Returns the base expressions unchanged, so import selection uses the same filters as
            // the base query.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 初始化导入的明细DTO
        /// </summary>
        /// <param name="detDTO"></param>
        protected override void RefreshImportDetailDTO(CHDetailDTO detDTO)
        {
            // A box_conn_qty of "0" forces large_qty to 0. Otherwise large_qty is real_qty divided
            // by spec, with a null or zero spec treated as 1. For example, 24 units with spec 12
            // give 2, and with spec 0 they give 24.
            if (detDTO.box_conn_qty == "0") //保存时会用到
            {
                detDTO.large_qty = 0;
            }
            else
            {
                detDTO.large_qty = detDTO.real_qty.GetValueOrDefault() / (detDTO.spec.GetValueOrDefault(0) == 0 ? 1 : detDTO.spec.Value);
            }

            // Null price, sale_price or real_qty count as 0, so the totals become 0 rather than
            // null.
            detDTO.sub_amt = detDTO.price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            detDTO.sale_total = detDTO.sale_price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            // Takes the tax already contained in sub_amt. For example, sub_amt 113 with tax 0.13
            // gives 113 × 0.13 / 1.13 = 13.
            detDTO.tax_amt = detDTO.sub_amt.GetValueOrDefault() * detDTO.tax.GetValueOrDefault() / (1M + detDTO.tax.GetValueOrDefault());
            var avgdivide = detDTO.sale_total.GetValueOrDefault();
            // Margin as a share of sale_total: a sale of 100 against a cost of 80 gives 0.2. When
            // sale_total is 0, the divisor becomes 1 and the result is -sub_amt.
            detDTO.avg_rate = (avgdivide - detDTO.sub_amt.GetValueOrDefault()) / (avgdivide == 0 ? 1 : avgdivide);
        }

        /// <summary>
        /// Copies only the mapped columns whose dest is one of the five names below; other dests
        /// are ignored, and fields that are not mapped keep their current values. The same
        /// derivation as the single-argument overload then follows.
        /// </summary>
        protected override void RefreshImportDetailDTO(CHDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var colmap in columnMaps)
            {
                switch (colmap.dest)
                {
                    case "real_qty":
                        detDTO.real_qty = SIConverter.TryDec(importData[colmap.source]);
                        break;
                    case "price":
                        detDTO.price = SIConverter.TryDec(importData[colmap.source]);
                        break;
                    case "item_barcode":
                        // The barcode is read only when stock_type is "P" and is otherwise set to
                        // empty, so stock_type must already be set on detDTO.
                        detDTO.item_barcode = detDTO.stock_type == "P" ? SIConverter.TryStr(importData[colmap.source]) : "";
                        break;
                    case "produce_date":
                        detDTO.produce_date = SIConverter.TryDateTime(importData[colmap.source]);
                        break;
                    case "valid_date":
                        detDTO.valid_date = SIConverter.TryDateTime(importData[colmap.source]);
                        break;

                }
            }
            if (detDTO.box_conn_qty == "0") //保存时会用到
            {
                detDTO.large_qty = 0;
            }
            else
            {
                detDTO.large_qty = detDTO.real_qty.GetValueOrDefault() / (detDTO.spec.GetValueOrDefault(0) == 0 ? 1 : detDTO.spec.Value);
            }
            detDTO.sub_amt = detDTO.price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            detDTO.sale_total = detDTO.sale_price.GetValueOrDefault() * detDTO.real_qty.GetValueOrDefault();
            detDTO.tax_amt = detDTO.sub_amt.GetValueOrDefault() * detDTO.tax.GetValueOrDefault() / (1M + detDTO.tax.GetValueOrDefault());

            var avgdivide = detDTO.sale_total.GetValueOrDefault();
            detDTO.avg_rate = (avgdivide - detDTO.sub_amt.GetValueOrDefault()) / (avgdivide == 0 ? 1 : avgdivide);
        }

        #endregion

        #region -- 字段 --

        /// <summary>
        /// Always true for this service.
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }

        #endregion
        /// <summary>
        /// 获取主表DTO集合
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<CHMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            // Null or empty sheetNo throws. The list has one element when GetMaster finds the
            // sheet and none otherwise.
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");

            List<CHMasterDTO> result = new List<CHMasterDTO>();

            CHMasterDTO master = this.GetMaster(sheetNo);
            if (null != master) result.Add(master);

            return result;
        }

        /// <summary>
        /// 通过单号获取
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<CHDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            // The filter stays a query and is passed to GetDetailDTO, which builds the DTOs from
            // it.
            var query = Repository.t_im_sheet_detail
                .Where(t => t.sheet_no.Equals(sheetNo));
            var lstDetails = GetDetailDTO(query);
            return lstDetails;
        }

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            // Returns the raw entity rows, loaded into a list, rather than DTOs.
            var result = this.Repository.t_im_sheet_detail.Where(t => t.sheet_no.Equals(sheetNo)).ToList();
            return result;
        }
    }
}
