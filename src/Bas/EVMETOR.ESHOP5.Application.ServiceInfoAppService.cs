/*
 * Data carriers for a service record and the branches attached to it. ServiceInfoDTO holds the
 * service's code, name, group, status, picture fields, memo, maintaining branch and operation
 * time, along with a list of ServiceInfoBranchDTO entries. Each entry carries a branch code and
 * name and the service code it refers to. Neither class has logic beyond storing and returning
 * values.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 服务编码对象
    /// </summary>
    public class ServiceInfoDTO : BaseEntityDTO
    {
        /// <summary>
        /// Starts branches as an empty list so branches can be added to a new object without a null
        /// check; the setter can still replace it with null, so a DTO received from elsewhere may
        /// not have a list.
        /// </summary>
        public ServiceInfoDTO() {
            this.branches = new List<ServiceInfoBranchDTO>();
        }

        /// <summary>
        /// 服务CODE
        /// </summary>
        private string _service_id;
        public string service_id
        {
            get { return _service_id; }
            set { _service_id = value; }
        }

        /// <summary>
        /// 服务名称
        /// </summary>
        private string _service_name;
        public string service_name
        {
            get { return _service_name; }
            set { _service_name = value; }
        }

        /// <summary>
        /// 分组
        /// </summary>
        private string _group_id;
        public string group_id
        {
            get { return _group_id; }
            set { _group_id = value; }
        }

        /// <summary>
        /// 状态
        /// </summary>
        private string _service_status;
        public string service_status
        {
            get { return _service_status; }
            set { _service_status = value; }
        }

        /// <summary>
        /// 图片url
        /// </summary>
        private string _service_pic;
        public string service_pic
        {
            get { return _service_pic; }
            set { _service_pic = value; }
        }

        /// <summary>
        /// base64
        /// </summary>
        private string _pic_base64;
        /// <summary>
        /// Kept separately from service_pic; nothing in these classes converts between the two or
        /// requires either to be set.
        /// </summary>
        public string pic_base64
        {
            get { return _pic_base64; }
            set { _pic_base64 = value; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        private string _memo;
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        /// <summary>
        /// 维护门店
        /// </summary>
        private string _mk_branch_no;
        public string mk_branch_no
        {
            get { return _mk_branch_no; }
            set { _mk_branch_no = value; }
        }

        /// <summary>
        /// 操作时间
        /// </summary>
        private DateTime? _oper_date;
        /// <summary>
        /// Nullable, so an object built without a time reports null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        /// 门店信息
        /// </summary>
        private List<ServiceInfoBranchDTO> _branches;
        /// <summary>
        /// The getter returns the stored list itself, so adding to or removing from it changes this
        /// object's branches directly.
        /// </summary>
        public List<ServiceInfoBranchDTO> branches
        {
            get { return _branches; }
            set { _branches = value; }
        }
    }

    /// <summary>
    /// 服务编码对象
    /// </summary>
    public class ServiceInfoBranchDTO 
    {

        /// <summary>
        /// 门店编码
        /// </summary>
        private string _branch_no;
        /// <summary>
        /// Unlike ServiceInfoDTO, this class does not derive from BaseEntityDTO.
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        private string _branch_name;
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        /// <summary>
        /// 服务CODE
        /// </summary>
        private string _service_id;
        /// <summary>
        /// Nothing here ties this value to the service_id of the ServiceInfoDTO whose list holds
        /// the entry, so callers must set it themselves.
        /// </summary>
        public string service_id
        {
            get { return _service_id; }
            set { _service_id = value; }
        }
    }

   
}
