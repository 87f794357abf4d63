namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// One prize tier of a WeChat-store lottery campaign: a purchase of at least Amount earns Num
    /// draws of award AwardId (LotteryDrawJob keeps the tiers sorted by Amount).
    /// </summary>
    public class DrawCondition
    {
        /// <summary>奖励Id</summary>
        public long AwardId { get; set; }

        /// <summary>最低消费金额</summary>
        public decimal Amount { get; set; }

        /// <summary>抽奖次数</summary>
        public int Num { get; set; }
    }
}
