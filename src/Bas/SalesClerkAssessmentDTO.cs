namespace EVMETOR.ESHOP5.Application.Bas {
    /// <summary>
    /// Sales clerk row, same shape as the guide row; no field is validated.
    /// </summary>
    public class SalesClerkAssessmentDTO {
        /// <summary>
        /// 营业员名称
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
