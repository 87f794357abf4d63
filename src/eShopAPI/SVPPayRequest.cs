using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Unlike SavCardPlusAmtRequest, this type has no payAmt, password or mess field. The only
    /// amounts it carries are in the dtTendVipInfo lines.
    /// </summary>
    public class SVPPayRequest:ApiRequest
    {
        /// <summary>
        /// 门店代号
        /// </summary>
        public string branchNo { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string flowNo { get; set; }

        /// <summary>
        /// 收银员编号
        /// </summary>
        public string cashierNo { get; set; }

        /// <summary>
        /// 营业员编号
        /// </summary>
        public string saleMan { get; set; }

        /// <summary>
        /// 卡号ID
        /// </summary>
        public string cardId { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string cardNo { get; set; }

        /// <summary>
        /// 单据明细
        /// </summary>
        public List<SavCardConsumPro> dtTendVipInfo { get; set; }
    }
}
