/*
 * Holds one detail line of a sheet, with quantities, prices, amounts, stock numbers and a
 * production date. All values are nullable, so an unset quantity or price stays null rather than
 * zero, and the base type is BaseBusinessDetailDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Fields in the OrderDTO region are virtual and can be overridden, while not_tax_amt and
    /// sale_total below are not.
    /// </summary>
    public class MBDetailDTO: BaseBusinessDetailDTO
    {
        #region OrderDTO
        /// <summary>
        /// 订货数量
        /// </summary>
        public virtual decimal? order_qty { get; set; }
        /// <summary>
        /// 原价
        /// </summary>
        public virtual decimal? orgi_price { get; set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public virtual decimal? valid_price { get; set; }


        /// <summary>
        /// 审批数量
        /// </summary>
        public virtual decimal? send_qty { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public virtual decimal? sale_price { get; set; }
        /// <summary>
        /// 已订未到
        /// </summary>
        public virtual decimal? come_num { get; set; }


        public virtual string bom_no { get; set; }
        public virtual string branch_no { get; set; }

        /// <summary>
        /// A nullable date, so a line without a production date carries null.
        /// </summary>
        public virtual DateTime? produce_date { get; set; }

        #endregion


        /// <summary>
        /// 未税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sale_total { get; set; }


    }
}
