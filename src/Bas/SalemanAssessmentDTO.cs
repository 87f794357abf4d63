namespace EVMETOR.ESHOP5.Application.Bas {
    /// <summary>
    /// Shopping guide row; branch_name and Completion accept any value, with no validation.
    /// </summary>
    public class SalemanAssessmentDTO {
        /// <summary>
        /// 导购名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        public decimal Completion { get; set; }
    }
}
