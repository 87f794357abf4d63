namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// Hands out sheet numbers.
    /// </summary>
    public interface ISheetNoService
    {
        /// <summary>
        /// Takes the next number of this sheet type (the two-letter sheet_id, such as "PI") for the
        /// branch. Each sheet type counts on its own for each branch, so no number is handed out
        /// twice; the number starts with the sheet type and the branch number.
        /// </summary>
        string GetSheetNo(string sheetType, string branchNo);
    }
}
