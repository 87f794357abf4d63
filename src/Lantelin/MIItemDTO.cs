/*
 * Describes an item as listed with order details: sale price, origin, supplier, category,
 * packaging, brand, untaxed amount and a day-clean code. Most members are stored values.
 * day_clean_text is the one computed member, and it turns the day_clean code into a display label.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIItemDTO : BaseItemDTO
    {

        private decimal? _sale_price;
        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price
        {
            get
            {
                return _sale_price;
            }
            set
            {
                _sale_price = value;
            }
        }

        private String _product_area;
        /// <summary>
        /// 产地
        /// </summary>
        public String product_area
        {
            get
            {
                return _product_area;
            }
            set
            {
                _product_area = value;
            }
        }
        /// <summary>
        /// 供应商
        /// </summary>
        public String sup_name { get; set; }
        public String supcust_no { get; set; }

        /// <summary>
        /// 商品分类
        /// </summary>
        public String item_clsname { get; set; }

        /// <summary>
        /// item_clsno and supcust_no hold codes next to the matching names; nothing here keeps a
        /// code and its name in step.
        /// </summary>
        public String item_clsno { get; set; }

        /// <summary>
        /// 包装形式
        /// </summary>
        public String box_conn_qty { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public String item_brandname { get; set; }


        /// <summary>
        /// 不含税总金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 是否日清商品(1是，0否)
        /// </summary>
        public String day_clean { get; set; }

        /// <summary>
        /// 日清商品类型说明
        /// </summary>
        public String day_clean_text
        {
            // Read-only and never stored; the label is recomputed from day_clean on every read, so
            // it changes as soon as day_clean is reassigned.
            get
            {
                // Exact, case-sensitive string match: "1" gives 日清商品, "2" gives 再加工商品, and "0",
                // null, an empty string or " 1" all fall to 非日清商品, so the code "2", which the
                // field's own summary does not list, still gets its own label.
                if (day_clean == "1")
                {
                    return "日清商品";
                }
                else if (day_clean == "2")
                {
                    return "再加工商品";
                }
                else
                {
                    return "非日清商品";
                }
            }            
        }

    }
}
