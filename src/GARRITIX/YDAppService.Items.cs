namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        /// <summary>停购: the item's purchase is stopped (sale_flag "3") at the supplying branch, as the requisition (DY) reads it.</summary>
        private bool IsNoBuyOfGoods(string itemNo, string branchNo)
        {
            return new DYAppService().IsNoBuyOfGoods(itemNo, branchNo);
        }
    }
}
