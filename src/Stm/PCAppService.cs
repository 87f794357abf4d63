/*
 * Supports a business document whose detail rows track stock quantity and a price difference per
 * item. It builds prefix-match filter expressions, totals detail rows into a single footer row,
 * and maps item records to row DTOs. In those DTOs the average cost serves as both cost price and
 * old price, and the difference starts at zero. The sale price comes from a separate price lookup.
 * Scan, item selection and data import all share one base filter, and import choosing is switched
 * on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Stm {
    public partial class PCAppService : BaseBusinessAppService<PCMasterDTO, PCDetailDTO, PCOrderDTO, PCItemDTO, t_pc_price_flow_master, t_pc_price_flow_detail> {

        private ICRSetting _crSetSrv;
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _grantSrv;
        private ISheetNoService _sheetNoSrv;
        

       
        #region 选择商品


        /// <summary>
        /// Despite its name, builds a filter that is true when the named string property starts
        /// with any of the given values; valueSelector plays no part. TValue must be string, or
        /// Expression.Call throws. An empty values sequence makes Aggregate throw
        /// InvalidOperationException.
        /// </summary>
        public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(
          Expression<Func<TElement, TValue>> valueSelector, string propertyName, IEnumerable<TValue> values)
        {
            var startsWithMethod=typeof(string).GetMethod("StartsWith", new[] { typeof(string) });

            var param = Expression.Parameter(typeof(TElement));
            var equals = values.Select(value => (Expression)Expression.Call(Expression.Property(param, typeof(TElement).GetProperty(propertyName)), startsWithMethod,Expression.Constant(value,typeof(TValue))));
            // Joins the calls with Expression.Or, which is a non-short-circuit OR: for values
            // "01","02" the body is x.Prop.StartsWith("01") | x.Prop.StartsWith("02").
            var body = equals.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));
            return Expression.Lambda<Func<TElement, bool>>(body, param);
        }   

        #endregion



        /// <summary>
        /// 获取表尾合计行，汇总库存数量与差价
        /// </summary>
        public override List<PCDetailDTO> GetFooterDTO(List<PCDetailDTO> details)
        {
            List<PCDetailDTO> footers = new List<PCDetailDTO>();
            // A null or empty list skips the totals and falls through to the empty footer below.
            if (details != null && details.Count > 0)
            {
                // qty sums stock_qty, while qtyStock sums price_diff.
                decimal qty = new decimal(0), qtyStock = new decimal(0);

                foreach (var x in details)
                {
                    // Null values count as zero; stock 5, null and 3 give a total of 8.
                    qty += x.stock_qty??new decimal(0);
                    qtyStock += x.price_diff ?? 0;
                }

                var footer = new PCDetailDTO(); footer.item_no = "合计";
                footer.stock_qty = qty;
                footer.price_diff = qtyStock;
                footers.Add(footer);
            }
            // Guarantees exactly one footer row labelled "合计", even with no details, in which case
            // its totals stay null.
            if (footers.Count == 0)
            {
                var footer = new PCDetailDTO(); footer.item_no = "合计"; footers.Add(footer);
            }
            return footers;
        }




        #region query
        protected override PCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // A null item_price becomes 0. old_price is seeded from avg_cost, matching cost_price,
            // so price_diff starts at 0. purchase_price repeats price.
            var ret = new PCItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = (item.item_price) != null ? item.item_price.Value : 0,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,

                price = item.price,
                cost_price = item.avg_cost,//成本价
                sale_price = item.sale_price,
                old_price = item.avg_cost,
                stock_qty = item.stock_qty,
                price_diff = 0,
                purchase_price = item.price 
            };

            return ret;
        }



        protected override void CompletePriceInfo(Core.DistinctInnerItemInfo item, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
        {
            // Looks up the price of type "2" for this one item in stockNo and takes the first
            // match. If nothing is found, sale_price keeps whatever value it already had.
            var saleItems = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (saleItems.Any())
            {
                item.sale_price = saleItems.First().price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            // Scanning, item selection and import (below) all return the same base filter, so
            // changing it affects all three.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        #endregion

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Always true, which enables choose-style import for this service.
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }
    }

}
