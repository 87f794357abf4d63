using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One line of a prepaid-card top-up document; the base class supplies the shared sheet-line
    /// fields. Amounts here are non-nullable decimals and default to 0 when unset, so a missing
    /// value cannot be told apart from a real zero, unlike the nullable amounts such as
    /// already_amt, sub_amt and sheet_amt_native. Unlike CXOrderDTO, no custom JSON converters are
    /// attached, so any serializer settings apply to these values unchanged. person_num is a string
    /// although it holds a count, while pos_qty and temp_qty are nullable ints; keep the types as
    /// they are, since stored or serialized data may rely on them.
    /// </summary>
    public class CXDetailDTO : BaseSheetDetailDTO
    {
        /// <summary>
        /// 序号
        /// </summary>
        public string record_no { get; set; }

        /// <summary>
        /// 点卡单据编号
        /// </summary>
        public string reception_no { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal sheet_amt { get; set; }
        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal extract_amt { get; set; }
        /// <summary>
        /// 不开票金额
        /// </summary>
        public decimal not_amt { get; set; }
        /// <summary>
        /// 已开票金额
        /// </summary>
        public decimal? already_amt { get; set; }
        /// <summary>
        /// 已开票编号
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 其他费用
        /// </summary>
        public decimal other_fee { get; set; }
        /// <summary>
        /// 提成单价
        /// </summary>
        public decimal person_amt { get; set; }
        /// <summary>
        /// 需要开票
        /// </summary>
        public string chr_selected { get; set; }
        /// <summary>
        /// 其他金额
        /// </summary>
        public decimal other_amt { get; set; }
        /// <summary>
        /// 支票号
        /// </summary>
        public string coin_no { get; set; }
        /// <summary>
        /// 备用1
        /// </summary>
        public string other1 { get; set; }
        /// <summary>
        /// 备用2
        /// </summary>
        public string other2 { get; set; }
        /// <summary>
        /// 备用3
        /// </summary>
        public string other3 { get; set; }
        /// <summary>
        /// 数量1
        /// </summary>
        public decimal num1 { get; set; }

        /// <summary>
        /// 数量2
        /// </summary>
        public decimal num2 { get; set; }

        /// <summary>
        /// Branch code for the line, kept apart from agency_no and agency_name. It has no summary
        /// like its neighbours, and nothing in this class ties it to the other fields.
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 应付金额
        /// </summary>
        public decimal should_amt { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        public decimal discount { get; set; }

        /// <summary>
        /// 本币充值金额
        /// </summary>
        public decimal? sheet_amt_native { get; set; }

        /// <summary>
        /// 入账时间
        /// </summary>
        public DateTime? acc_date { get; set; }
        /// <summary>
        /// 税金金额
        /// </summary>
        public decimal tax_amt { get; set; }
        /// <summary>
        /// 费用科目代码
        /// </summary>
        public string charge_no { get; set; }
        /// <summary>
        /// 费用科目名称
        /// </summary>
        public string charge_name { get; set; }
        /// <summary>
        /// 净金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public string review_date { get; set; }
        /// <summary>
        /// 领取人
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 领取人身份证
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 销售品数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 付款方式代码
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// 开户银行
        /// </summary>
        public string bank_name { get; set; }

        /// <summary>
        /// 开户银行地址
        /// </summary>
        public string bank_address { get; set; }
        /// <summary>
        /// 银行账号
        /// </summary>
        public string bank_no { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string phone { get; set; }

        #region 新加充值卡进销存单据
        /// <summary>
        /// 分社编号
        /// </summary>
        public string agency_no { get; set; }
        /// <summary>
        /// 分社名称
        /// </summary>
        public string agency_name { get; set; }
        /// <summary>
        /// 充值卡应含人数
        /// </summary>
        public string person_num { get; set; }
        /// <summary>
        /// 车辆号码
        /// </summary>
        public string car_number { get; set; }
        /// <summary>
        /// 柜台收卡工本费
        /// </summary>
        public decimal? lostcard_price { get; set; }
        /// <summary>
        /// 柜台收卡工本费合计
        /// </summary>
        public decimal? lostcard_amt { get; set; }
        /// <summary>
        /// 柜台售卡数量
        /// </summary>
        public int? pos_qty { get; set; }
        /// <summary>
        /// 柜台售卡合计
        /// </summary>
        public int? temp_qty { get; set; }
        #endregion
    }
}
