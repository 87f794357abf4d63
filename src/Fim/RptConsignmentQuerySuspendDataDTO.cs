/*
 * Holds one row of a consignment suspend-data report. The row covers branch, item class, voucher,
 * item, out_qty, out_price and out_amt, transaction number, date, item sub-number, unit, size,
 * product area, in_price, main supplier and sale way. Every public property is a lowercase
 * snake_case wrapper around a private field, with no logic in any accessor, so a value that is set
 * is returned unchanged.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Shares property names such as branch_no, item_clsno, trans_no, oper_date, unit_no,
    /// item_size, product_area and supcust_sale_way with RptConsignmentQueryBatchBalanceDTO. It
    /// names its supplier through main_supcust_no and main_supcust_name instead of supcust_no and
    /// supcust_name.
    /// </summary>
    public class RptConsignmentQuerySuspendDataDTO : BaseReportDTO
    {
        /// <summary>
        /// Field names mix two styles: underscore forms such as branch_No and camel-case forms such
        /// as operDate. Only the public property names form the row's interface.
        /// </summary>
        private string branch_No;
        private string branch_Name;
        private string item_ClsNo;
        private string item_ClsName;
        private string voucher_No;
        private string item_No;
        private string item_Name;
        /// <summary>
        /// The out values are decimal?, so a missing column value stays null instead of becoming
        /// zero.
        /// </summary>
        private decimal? out_Qty;
        private decimal? out_Price;
        private decimal? out_Amt;
        private string trans_No;
        private DateTime? operDate;
        private string itemSubNo;
        private string unitNo;
        private string itemSize;
        private string productArea;
        private decimal? inPrice;
        private string mainSupcustNo;
        private string mainSupcustName;
        private string supcustSaleWay;


        public string branch_no
        {
            get
            {
                return branch_No;
            }
            set
            {
                branch_No = value;
            }
        }
        public string branch_name
        {
            get
            {
                return branch_Name;
            }
            set
            {
                branch_Name = value;
            }
        }
        public string item_clsno
        {
            get
            {
                return item_ClsNo;
            }
            set
            {
                item_ClsNo = value;
            }
        }
        public string item_clsname
        {
            get
            {
                return item_ClsName;
            }
            set
            {
                item_ClsName = value;
            }
        }
        public string voucher_no
        {
            get
            {
                return voucher_No;
            }
            set
            {
                voucher_No = value;
            }
        }
        public string item_no
        {
            get
            {
                return item_No;
            }
            set
            {
                item_No = value;
            }
        }
        public string item_name
        {
            get
            {
                return item_Name;
            }
            set
            {
                item_Name = value;
            }
        }
        public decimal? out_qty
        {
            get
            {
                return out_Qty;
            }
            set
            {
                out_Qty = value;
            }
        }
        public decimal? out_price
        {
            get
            {
                return out_Price;
            }
            set
            {
                out_Price = value;
            }
        }
        /// <summary>
        /// out_amt is stored independently of out_qty and out_price; nothing here keeps it equal to
        /// their product.
        /// </summary>
        public decimal? out_amt
        {
            get
            {
                return out_Amt;
            }
            set
            {
                out_Amt = value;
            }
        }
        public string trans_no
        {
            get
            {
                return trans_No;
            }
            set
            {
                trans_No = value;
            }
        }
        public DateTime? oper_date
        {
            get
            {
                return operDate;
            }
            set
            {
                operDate = value;
            }
        }
        public string item_subno
        {
            get
            {
                return itemSubNo;
            }
            set
            {
                itemSubNo = value;
            }
        }
        public string unit_no
        {
            get
            {
                return unitNo;
            }
            set
            {
                unitNo = value;
            }
        }
        public string item_size
        {
            get
            {
                return itemSize;
            }
            set
            {
                itemSize = value;
            }
        }
        public string product_area
        {
            get
            {
                return productArea;
            }
            set
            {
                productArea = value;
            }
        }
        /// <summary>
        /// in_price is a separate decimal? from out_price, so both prices of a row can be carried
        /// side by side.
        /// </summary>
        public decimal? in_price
        {
            get
            {
                return inPrice;
            }
            set
            {
                inPrice = value;
            }
        }
        public string main_supcust_no
        {
            get
            {
                return mainSupcustNo;
            }
            set
            {
                mainSupcustNo = value;
            }
        }
        public string main_supcust_name
        {
            get
            {
                return mainSupcustName;
            }
            set
            {
                mainSupcustName = value;
            }
        }
        /// <summary>
        /// supcust_sale_way uses the same name as the batch row's property, while the supplier it
        /// goes with is given by main_supcust_no.
        /// </summary>
        public string supcust_sale_way
        {
            get
            {
                return supcustSaleWay;
            }
            set
            {
                supcustSaleWay = value;
            }
        }
    }
}
