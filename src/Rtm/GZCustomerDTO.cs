using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Input shape for creating a temporary customer record. GZCustomerAppService.CreateEntity
    /// copies branch_no, cust_name, cust_man, cust_tel and temp_cust_no from it into the entity,
    /// while branch_name is carried here but not copied.
    /// </summary>
    public class GZCustomerDTO : BaseEntityDTO
    {
        /// <summary>
        /// Plain backing fields behind the properties below. The setters do no trimming or
        /// validation, so null and empty values pass through unchanged.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _cust_name;
        private string _cust_man;
        private string _cust_tel;
        private string _temp_cust_no;

        /// <summary>
        /// 网点代码
        /// </summary>
        public string branch_no { get => _branch_no; set => _branch_no = value; }

        /// <summary>
        /// 网点名称
        /// </summary>
        public string branch_name { get => _branch_name; set => _branch_name = value; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string cust_name { get => _cust_name; set => _cust_name = value; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string cust_man { get => _cust_man; set => _cust_man = value; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string cust_tel { get => _cust_tel; set => _cust_tel = value; }

        /// <summary>
        /// 临时客户编号
        /// </summary>
        public string temp_cust_no { get => _temp_cust_no; set => _temp_cust_no = value; }
    }
}
