namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// The sheet a caller asks PDeliveryAppService.SheetToNCPBFormatFile to write out.
    /// </summary>
    public class PDeliveryQO
    {
        public string sheet_no { get; set; }
    }
}
