using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// POS小票预览传输对象：表头、销售明细、付款明细与会员积分
    /// </summary>
    public class PosPreviewDTO
    {
        public PosPreviewDTO()
        {
            sale_items = new List<PosSaleItemDTO>();
            pay_items = new List<PosPayItemDTO>();
        }

        /// <summary>
        /// 小票号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 收银员
        /// </summary>
        public string oper_man { get; set; }

        /// <summary>
        /// 销售日期
        /// </summary>
        public string sale_date { get; set; }

        /// <summary>
        /// 单据来源（item 商品、order 订单、certbag 券包）
        /// </summary>
        public string resFlag { get; set; }

        /// <summary>
        /// 营业员（多个以逗号分隔）
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 销售数量合计
        /// </summary>
        public decimal pos_qty { get; set; }

        /// <summary>
        /// 销售金额合计
        /// </summary>
        public decimal pos_amt { get; set; }

        /// <summary>
        /// 优惠金额合计
        /// </summary>
        public decimal discount_amt { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 本次积分
        /// </summary>
        public decimal vip_acc_num { get; set; }

        /// <summary>
        /// 当前积分
        /// </summary>
        public decimal now_acc_num { get; set; }

        /// <summary>
        /// 销售明细
        /// </summary>
        public List<PosSaleItemDTO> sale_items { get; set; }

        /// <summary>
        /// 付款明细
        /// </summary>
        public List<PosPayItemDTO> pay_items { get; set; }
    }

    /// <summary>
    /// POS小票付款明细传输对象
    /// </summary>
    public class PosPayItemDTO
    {
        /// <summary>
        /// 流水ID
        /// </summary>
        public int flow_id { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 付款卡号
        /// </summary>
        public string pay_card { get; set; }

        /// <summary>
        /// 付款金额
        /// </summary>
        public decimal pay_money { get; set; }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 付款方式编码
        /// </summary>
        public string pay_way1 { get; set; }
    }
}
