/*
 * Row shape of the net stored-value spending report: a card's ids, holder, card type name, issuing
 * branch name and net amount.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 答应或导出的实体模型
    /// </summary>
    public class RptSaveComsumPaySumDTO : BaseReportDTO
    {
        public string card_no { get; set; }

        public string vip_name { get; set; }

        public decimal? cons_amt { get; set; }

        public string type_name { get; set; }

        public string card_id { get; set; }

        public string fakabranch_no { get; set; }
    }
}
