using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The reminders of the home page. A reminder's MenuID is the sheet type (trans_no) it counts,
    /// MsgNum the number of sheets, Param the other party of a notice (the sending branch).
    /// The branch scope is: everything at head office ("0000"), the area's branches at an area
    /// login, otherwise the branch and its warehouses.
    /// </summary>
    public interface ITipMessageService
    {
        /// <summary>
        /// The notices and the sheets waiting for approval together.
        /// </summary>
        MailMsgData GetMailMsgs(string operId, string tradeType, string branch, bool isArea, string branchArea);

        /// <summary>
        /// Notices: approved sheets sent to a branch in scope (d_branch_no) that are still open,
        /// counted per sheet type and sending branch. The data grants of the login do not narrow
        /// sheet counts.
        /// </summary>
        List<TipModData> GetNoticeTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv,
            string dataItemBrandv, bool isArea, string branchAreav);

        /// <summary>
        /// The notices of the operator's own branch.
        /// </summary>
        List<TipModData> GetNoticeTip(string operId);

        /// <summary>
        /// The operator's notices of one sheet type (menuId; "MENULIST" for all), narrowed to the
        /// other party param when it is given.
        /// </summary>
        List<TipModData> GetNoticeTip(string operId, string menuId, string param);

        /// <summary>
        /// Sheets of the branches in scope that wait for approval, counted per sheet type.
        /// </summary>
        List<TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant,
            string dataItemClsv, string dataItemBrandv, bool isArea, string branchAreav);

        /// <summary>
        /// The sheets of the operator's own branch that wait for approval.
        /// </summary>
        List<TipModData> GetUnApproveSheetTip(string operId);
    }
}
