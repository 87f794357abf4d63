namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// The micro-store API's answer to UpdateAwardVipNum: ErrorNo 0 when the draws were credited,
    /// otherwise ErrorInfo says why not.
    /// </summary>
    public class DrawResult
    {
        public int ErrorNo { get; set; }

        public string ErrorInfo { get; set; }
    }
}
