namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>A source sheet (voucher) a transfer (MD) can be made from; the same row as the DO's.</summary>
    public class MDVoucherNoDTO : DOVoucherNoDTO
    {
    }
}
