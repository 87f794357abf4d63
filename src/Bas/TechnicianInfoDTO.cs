using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// One technician with their branch, grade, bound user and photo, plus the list of services
    /// they offer.
    /// </summary>
    public class TechnicianInfoDTO: BaseEntityDTO
    {
        /// <summary>
        /// 技师编号
        /// <summary>
        public string technician_no
        { get; set; }
        /// <summary>
        /// 技师姓名
        /// <summary>
        public string technician_name
        { get; set; }
        /// <summary>
        /// 门店编号
        /// <summary>
        public string branch_no
        { get; set; }
        /// <summary>
        /// 门店名称
        /// <summary>
        public string branch_name
        { get; set; }
        /// <summary>
        /// 手机号
        /// <summary>
        public string mobile
        { get; set; }
        /// <summary>
        /// 性别
        /// <summary>
        public string sex
        { get; set; }
        /// <summary>
        /// 技师工种
        /// <summary>
        public string job
        { get; set; }
        /// <summary>
        /// 技师等级
        /// <summary>
        public string grade
        { get; set; }
        /// <summary>
        /// 技师等级名称
        /// <summary>
        public string grade_name
        { get; set; }
        /// <summary>
        /// 扣款金额
        /// <summary>
        public decimal deduct_amt
        { get; set; }
        /// <summary>
        /// 绑定用户
        /// <summary>
        public string bind_user
        { get; set; }
        /// <summary>
        /// 绑定用户名称
        /// <summary>
        public string bind_user_name
        { get; set; }
        /// <summary>
        /// 备注
        /// <summary>
        public string memo
        { get; set; }
        /// <summary>
        /// 技师照片
        /// <summary>
        public string technician_pic
        { get; set; }
        /// <summary>
        /// base64流
        /// <summary>
        public string pic_base64
        { get; set; }

        /// <summary>
        /// 服务
        /// <summary>
        public List<TechnicianServiceInfoDTO> services { get; set; }

        public TechnicianInfoDTO()
            : base() {
            // Starts services as an empty list, so a technician with no services has an empty
            // list, not null.
            services = new List<TechnicianServiceInfoDTO>();
        }
    }


    /// <summary>
    /// One service a technician offers, tied back to its owner through technician_no.
    /// </summary>
    public class TechnicianServiceInfoDTO
    {
        /// <summary>
        /// Nullable, so a service row can exist without a flow_id set.
        /// </summary>
        public decimal? flow_id { get; set; }
        public string technician_no { get; set; }
        /// <summary>
        /// 服务项目ID
        /// </summary>
        public string service_id { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string service_name { get; set; }
    }
}
