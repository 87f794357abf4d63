using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The home page's message box: the reminders waiting for the login, in one list.
    /// </summary>
    public class MailMsgData
    {
        /// <summary>Sheets of the login's branches that wait for approval.</summary>
        public int UnApproveNum { get; set; }

        /// <summary>Sheets sent to the login's branches that wait for them.</summary>
        public int NoticeNum { get; set; }

        /// <summary>The reminders behind the two numbers.</summary>
        public List<TipModData> Msgs { get; set; }
    }
}
