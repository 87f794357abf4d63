/*
 * Shapes one lottery activity for two uses. The listing SQL fills flow_id, the raw columns and the
 * str* display texts. The downloaded JSON fills the nullable codes, amounts, times and the product
 * list. Because these fields are nullable, absent JSON values stay null until the entity copy
 * replaces them with 0, today's date or "0" for useflag. The numbered fields 2 to 6 repeat the
 * first tier's count, threshold amount and award id for each later tier.
 */
using System;
using System.Collections.Generic;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 抽奖活动查询DTO
    /// </summary>
    public class RptLotteryDrawQueryDTO : BaseReportDTO
    {
        //主键
        public decimal flow_id { get; set; }
        //活动id
        public long? id { get; set; }
        //微商店id
        public string shopid { get; set; }
        //抽奖名称
        public string award_name { get; set; }
        //奖励类型 1：订单满金额 2：指定商品
        public int? typeflag { get; set; }
        //奖励类型文字解释
        public string strTypeFlag { get; set; }
        //满足条件金额
        public decimal? fullmoney { get; set; }
        //开始时间
        public DateTime? starttime { get; set; }
        //结束时间
        public DateTime? endtime { get; set; }
        //生成个数
        public decimal? num { get; set; }
        //全部场景0 线下消费1 线上消费2
        public int? onlineoroffline { get; set; }
        //全部场景0 线下消费1 线上消费2
        public string strOnlineOrOffline { get; set; }
        //奖品id
        public long? award_id { get; set; }
        //使用标记：1 上架；0 下架
        public bool? useflag { get; set; }
        //使用标记
        public string strUseFlag { get; set; }
        //第二次抽奖个数
        public decimal? num2 { get; set; }
        //第三次抽奖个数
        public decimal? num3 { get; set; }
        //第四次抽奖个数
        public decimal? num4 { get; set; }
        //第五次抽奖个数
        public decimal? num5 { get; set; }
        //第六次抽奖个数
        public decimal? num6 { get; set; }
        //第二次抽奖满足条件金额
        public decimal? fullmoney2 { get; set; }
        //第三次抽奖满足条件金额
        public decimal? fullmoney3 { get; set; }
        //第四次抽奖满足条件金额
        public decimal? fullmoney4 { get; set; }
        //第五次抽奖满足条件金额
        public decimal? fullmoney5 { get; set; }
        //第六次抽奖满足条件金额
        public decimal? fullmoney6 { get; set; }
        //第二等奖
        public long? award_id2 { get; set; }
        //第三等奖
        public long? award_id3 { get; set; }
        //第四等奖
        public long? award_id4 { get; set; }
        //第五等奖
        public long? award_id5 { get; set; }
        //第六等奖
        public long? award_id6 { get; set; }

        /// <summary>
        /// Products tied to the activity; when this is null or empty, no relevance records are
        /// written.
        /// </summary>
        public List<RptLotteryDrawProductDataDTO> lstProductDataDetail { get; set; }

    }
}
