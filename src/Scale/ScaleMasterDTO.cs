namespace EVMETOR.ESHOP5.Application.Scale
{
    /// <summary>
    /// Header of a scale document. The header uses department_no, while detail and item rows use
    /// depart_no.
    /// </summary>
    public class ScaleMasterDTO : Core.BaseBusinessMasterDTO 
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string scale_code { get; set; }
        /// <summary>
        /// 机构号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string scale_name { get; set; }

        /// <summary>
        /// 部门编号
        /// </summary>
        public string department_no { get; set; }
    }
}
