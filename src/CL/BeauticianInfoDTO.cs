namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// 促銷美容師資訊DTO
    /// </summary>
    public class BeauticianInfoDTO
    {
        /// <summary>
        /// 促銷人員編號 
        /// </summary>
        public string beautician_no { get; set; }

        /// <summary>
        /// 促銷人員姓名
        /// </summary>
        public string beautician_name { get; set; }

        /// <summary>
        /// 促銷人員組別編號
        /// </summary>
        public string type_no { get; set; }

        /// <summary>
        /// 促銷人員組別名稱
        /// </summary>
        public string type_name { get; set; }

        /// <summary>
        /// 分支代號
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 啟用狀態
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// 備註
        /// </summary>
        public string memo { get; set; }
    }
}
