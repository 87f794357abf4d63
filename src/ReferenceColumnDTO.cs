namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// One column setting per operator and reference; isShow decides whether the column is
    /// displayed.
    /// </summary>
    public class ReferenceColumnDTO
    {
        /// <summary>
        /// 参考名称
        /// </summary>
        public string refer_name { get; set; }
        /// <summary>
        /// 操作员编号
        /// </summary>
        public string oper_id { get; set; }
        
        /// <summary>
        /// 参考编号
        /// </summary>
        public string refer_no { get; set; }
        /// <summary>
        /// 参考类型
        /// </summary>
        public string refer_type { get; set; }

        /// <summary>
        /// 显示
        /// </summary>
        public bool isShow { get; set; }

        /// <summary>
        /// 表字段
        /// </summary>
        public string field { get; set; }
        /// <summary>
        /// 显示的值
        /// </summary>
        public string show_val { get; set; }

    }
}
