/*
 * Defines printer connection kinds and POS operator permissions. Each PosOperatorGrant value is a
 * distinct power of two, so one integer can hold many grants and a single grant is tested with
 * bitwise AND.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public enum PrinterType
    {
        NONE = 0,
        TCP = 1,
        BLUETOOTH = 2,
        COM = 3,
        LPT = 4,
        WIN = 5,
        USB = 6
    }

    public enum PosOperatorGrant
    {
        ChangePrice = 1,
        DiscountOne = 2,
        DiscountBill = 4,
        QueryBill = 8,
        ReturnByBill = 16,
        ReturnItem = 32,
        PrintBillAgain = 64,
        OpenCashBox = 128,
        MemberRegister = 256,
        /// <summary>
        /// Declared out of numeric order; each grant is identified by its bit value, not by its
        /// position.
        /// </summary>
        MemberSaving = 4096,
        CashierReport = 512,
        ItemStockQuery = 1024,
        PosSetting =2048,
        Giving =8192,
        ScoreAddOrSub=16384,
        OtherBranchStockQuery=32768
    }
}
