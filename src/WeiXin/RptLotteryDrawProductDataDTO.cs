/*
 * Holds one product row of a downloaded lottery activity; the download service copies all three
 * fields into a relevance record.
 */
using System.Web;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 抽奖活动明细查询DTO
    /// </summary>
    public class RptLotteryDrawProductDataDTO : BaseReportDTO
    {
        public string shopid { get; set; }
        public string item_no { get; set; }
        public long awardorder_id { get; set; }
    }
}
