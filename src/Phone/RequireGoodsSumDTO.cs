/*
 * Holds one row of the requirement summary built by RequireGoodsSumAppService as plain get/set
 * properties named like the query's columns. real_qty and real_amt are per-item totals across all
 * visible branches and both sheet kinds. They are non-nullable decimals, and the query keeps only
 * rows whose per-branch quantity is non-zero.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Phone
{
    [Serializable()]
    public class RequireGoodsSumDTO :BasePhoneReportDTO
    {
        string _item_no;
        string _item_name;
        decimal _real_qty;
        /// <summary>
        /// The sum of real_qty times valid_price over the sheet lines behind the item.
        /// </summary>
        decimal _real_amt;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get
            {
                return _item_no;
            }
            set
            {
                _item_no = value;
            }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get
            {
                return _item_name;
            }
            set
            {
                _item_name = value;
            }
        }
        /// <summary>
        /// 采购数量（实际采购数量）
        /// </summary>
        public decimal real_qty
        {
            get
            {
                return _real_qty;
            }
            set
            {
                _real_qty = value;
            }
        }
        /// <summary>
        /// 采购金额（实际采购金额）
        /// </summary>
        public decimal real_amt
        {
            get
            {
                return _real_amt;
            }
            set
            {
                _real_amt = value;
            }
        }
    }
}
