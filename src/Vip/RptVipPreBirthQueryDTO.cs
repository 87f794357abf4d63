using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP孕妈预产期查询
    /// </summary>
    public class RptVipPreBirthQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// VIP类型
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// VIP卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// VIP姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 开卡门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 开卡门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 孕妈姓名
        /// </summary>
        public string mother_name { get; set; }
        /// <summary>
        /// 预产期
        /// </summary>
        public string pre_birthdate { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string mobile { get; set; }
    }
}
