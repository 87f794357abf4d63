namespace EVMETOR.ESHOP5.Application.Bas {
    /// <summary>
    /// Store result row; Completion is a plain decimal, so any range or scale passes.
    /// </summary>
    public class StoreAssessmentDTO {
        /// <summary>
        /// 门店
        /// </summary>
        public string StoreName { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        public decimal Completion { get; set; }
    }
}
