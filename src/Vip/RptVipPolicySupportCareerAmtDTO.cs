/*
 * Holds one report row as six properties on top of whatever BaseReportDTO supplies; each property
 * just reads or writes its private backing field, with no validation or links between properties,
 * so they can be set in any order.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 母婴职业促销表
    /// </summary>
    public class RptVipPolicySupportCareerAmtDTO : BaseReportDTO
    {
        private string _career;
        /// <summary>
        /// Stored exactly as assigned, so null and empty strings pass through unchanged.
        /// </summary>
        public string career
        {
            get
            {
                return this._career;
            }
            set
            {
                this._career = value;
            }
        }
        /// <summary>
        /// item_brand
        /// </summary>
        private string _item_brandname;
        public string item_brandname
        {
            get
            {
                return this._item_brandname;
            }
            set
            {
                this._item_brandname = value;
            }
        }
        /// <summary>
        /// unit_no
        /// </summary>
        private string _unit_no;
        public string unit_no
        {
            get
            {
                return this._unit_no;
            }
            set
            {
                this._unit_no = value;
            }
        }
        /// <summary>
        /// 销售数量
        /// </summary>
        private Nullable<decimal> _sale_qnty;
        /// <summary>
        /// Nullable, so a row can lack a quantity; null stays distinct from 0, and any summing over
        /// rows must handle it.
        /// </summary>
        public Nullable<decimal> sale_qnty
        {
            get
            {
                return this._sale_qnty;
            }
            set
            {
                this._sale_qnty = value;
            }
        }
        /// <summary>
        /// 销售金额
        /// </summary>
        private Nullable<decimal> _sale_money;
        /// <summary>
        /// As with sale_qnty, null means no amount was set; the decimal keeps the caller's scale,
        /// since nothing here rounds it.
        /// </summary>
        public Nullable<decimal> sale_money
        {
            get
            {
                return this._sale_money;
            }
            set
            {
                this._sale_money = value;
            }
        }
        /// <summary>
        /// 供货商
        /// </summary>
        private string _main_supcust;
        /// <summary>
        /// Kept as given; nothing in this class ties it to the other fields.
        /// </summary>
        public string main_supcust
        {
            get
            {
                return this._main_supcust;
            }
            set
            {
                this._main_supcust = value;
            }
        }
    }
}
