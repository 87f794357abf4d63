using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// payAmt and the three bool flags are value types, so an omitted value reads as 0 or false
    /// rather than null. isManageByArea, bPayNeedPass and bIsStudy therefore all default to false.
    /// cardId, cardNo and a separate PayCardNum are each carried in their own field.
    /// </summary>
    public class SavCardPlusAmtRequest : ApiRequest
    {
        /// <summary>
        /// 门店代号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 是否是区域管理门店
        /// </summary>
        public bool isManageByArea { get; set; }
        /// <summary>
        /// 卡号ID
        /// </summary>
        public string cardId { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 卡密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal payAmt { get; set;}
        /// <summary>
        /// 支付是否需要密码
        /// </summary>
        public bool bPayNeedPass { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string flowNO { get; set; }
        /// <summary>
        /// 收银员编号
        /// </summary>
        public string cashierNo { get; set; }
        /// <summary>
        /// 是否实习
        /// </summary>
        public bool bIsStudy { get; set; }
        /// <summary>
        /// 支付卡号
        /// </summary>
        public string PayCardNum { get; set; }
        /// <summary>
        /// 单据明细
        /// </summary>
        public List<SavCardConsumPro> dtTendVipInfo { get; set; }

        /// <summary>
        /// 服务端之间的交互参数
        /// </summary>
        public string mess { get; set; }
    }

    /// <summary>
    /// This line type is shared with SVPPayRequest. All four amounts are non-nullable decimals, so
    /// an unset one reads as 0.
    /// </summary>
    public class SavCardConsumPro
    {
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 实际销量
        /// </summary>
        public decimal real_qty { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public decimal sale_price { get; set; }
        /// <summary>
        /// 剩余销量
        /// </summary>
        public decimal remain_qty { get; set; }
        /// <summary>
        /// 剩余售价
        /// </summary>
        public decimal remain_amt { get; set; }
    }
}
