using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// One line of a production order. The amount fields not_tax_amt and sale_total are carried as
    /// given and are not computed from price and quantity in this class.
    /// </summary>
    public class MKDetailDTO : BaseBusinessDetailDTO
    {
        ///<summary>
        ///订单数量
        ///</summary>
        public virtual decimal? order_qty { get; set; }
        ///<summary>
        ///原进价
        ///</summary>
        public virtual decimal? orgi_price { get; set; }
        ///<summary>
        ///有效进价
        ///</summary>
        public virtual decimal? valid_price { get; set; }
        ///<summary>
        ///发货数量
        ///</summary>
        public virtual decimal? send_qty { get; set; }
        ///<summary>
        ///零售价
        ///</summary>
        public virtual decimal? sale_price { get; set; }
        ///<summary>
        ///备货数量
        ///</summary>
        public virtual decimal? come_num { get; set; }
        ///<summary>
        ///BOM单
        ///</summary>
        public virtual string bom_no { get; set; }
        ///<summary>
        ///所在仓位
        ///</summary>
        public virtual string branch_no { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public virtual DateTime? produce_date { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_total { get; set; }
    }
}
