namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The answer to a login check.
    /// </summary>
    public class AuthResult
    {
        public bool Success { get; set; }

        /// <summary>
        /// Only the failed results built by LoginService carry a message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Trimmed by LoginService; BranchNo and AreaNo are passed as stored.
        /// </summary>
        public string OperId { get; set; }

        public string OperName { get; set; }

        public string BranchNo { get; set; }

        public string AreaNo { get; set; }

        public bool IsSuper { get; set; }
    }
}
