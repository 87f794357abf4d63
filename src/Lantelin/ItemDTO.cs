/*
 * Extends BaseItemDTO with classification, brand, supplier, status, price, unit-conversion and
 * origin attributes, exposed through lower-case underscore-named properties that read and write
 * camel-case private fields with no checks or conversion.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class ItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 車型代碼
        /// </summary>
        private String itemClsno;
        /// <summary>
        /// 品牌代碼
        /// </summary>
        private String itemBrand;
        /// <summary>
        /// 供應商
        /// </summary>
        private String mainSupcust;
        /// <summary>
        /// 狀態
        /// </summary>
        private String itemStatus;
        /// <summary>
        /// 銷售價格
        /// </summary>
        private Decimal? salePrice;
        /// <summary>
        /// 商品換算比例
        /// </summary>
        private Decimal? assChange;
        /// <summary>
        /// 輔助單位
        /// </summary>
        private String assUnit;
        public String item_clsno
        {
            get
            {
                return itemClsno;
            }
            set
            {
                itemClsno = value;
            }
        }
        public string item_brand
        {
            get
            {
                return itemBrand;
            }
            set
            {
                itemBrand = value;
            }
        }
        public string main_supcust
        {
            get
            {
                return mainSupcust;
            }
            set
            {
                mainSupcust = value;
            }
        }
        /// <summary>
        /// The property is named status but is backed by itemStatus; it holds free text, and no set
        /// of allowed values is enforced.
        /// </summary>
        public string status
        {
            get
            {
                return itemStatus;
            }
            set
            {
                itemStatus = value;
            }
        }
        /// <summary>
        /// Nullable, so an unset price stays null rather than zero, and any decimal arithmetic with
        /// a null operand yields null.
        /// </summary>
        public Decimal? sale_price
        {
            get
            {
                return salePrice;
            }
            set
            {
                salePrice = value;
            }
        }
        /// <summary>
        /// Nothing here rejects zero or negative ratios, so dividing by a zero value would throw
        /// DivideByZeroException.
        /// </summary>
        public Decimal? ass_change
        {
            get
            {
                return assChange;
            }
            set
            {
                assChange = value;
            }
        }
        /// <summary>
        /// It is set independently of ass_change, and nothing keeps the two consistent.
        /// </summary>
        public string ass_unit
        {
            get
            {
                return assUnit;
            }
            set
            {
                assUnit = value;
            }
        }
        /// <summary>
        /// 產地
        /// </summary>
        public string product_area { get; set; }
    }
}
