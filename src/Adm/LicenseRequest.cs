namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// 软加密2.0 request kinds.
    /// </summary>
    public enum LicenseRequestId
    {
        iRequestLoginV2,
        iRequestOnLineV2,
        iRequestLogout,
        iRequestPrint,
        iRequestGrantInfoV2,
        iRequestForciblyOut,
        iRequestVersion,
        iRequestRegistered,
        iRequestDelay,
        iRequestCheckFunValueV2,
        iRequestCheckFaceRecognitionV2,
        iRequestEncryptStr2020,
        iRequestDecryptStr2020,
        iRequestDecryptBatchAmt
    }

    /// <summary>
    /// One request to the licence server; sent as JSON, AES-encrypted, inside Request&lt;Default&gt;.
    /// </summary>
    public class LicenseRequest
    {
        public LicenseRequestId RequId { get; set; }
        public int ProductId { get; set; }
        public string BranchNo { get; set; }
        public string OperId { get; set; }
        public string DbName { get; set; }
        /// <summary>
        /// 请求模式 0-3 (see LogInAppService.LoginSoftV2).
        /// </summary>
        public int Flag { get; set; }
        public string SysGuid { get; set; }
        public string Data { get; set; }
    }
}
