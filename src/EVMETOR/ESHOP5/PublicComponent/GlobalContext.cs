using System;
using System.Web;

namespace EVMETOR.ESHOP5.PublicComponent
{
    /// <summary>
    /// The logged-in context of the current request. The web layer sets <see cref="Gvar"/> from
    /// the request's operator and branch before it calls a service; it is kept in
    /// HttpContext.Current.Items, or per thread when there is no HttpContext (scheduled jobs,
    /// tests). It is null until it is set.
    /// </summary>
    public static class GlobalContext
    {
        private const string ItemKey = "EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar";

        [ThreadStatic]
        private static GlobalVariable _threadGvar;

        public static GlobalVariable Gvar
        {
            get
            {
                var http = HttpContext.Current;
                return http != null ? http.Items[ItemKey] as GlobalVariable : _threadGvar;
            }
            set
            {
                var http = HttpContext.Current;
                if (http != null)
                    http.Items[ItemKey] = value;
                else
                    _threadGvar = value;
            }
        }
    }

    /// <summary>
    /// Who is logged in and where: operator, login branch and its trade type and head branch, and
    /// the operator's item data rights.
    /// </summary>
    public class GlobalVariable
    {
        public string OperId { get; set; }

        public string LoginBranchNo { get; set; }

        /// <summary>Trade type of the login branch (t_bd_branch_info.trade_type; "8" ...).</summary>
        public string TradeType { get; set; }

        /// <summary>Head branch of the login branch (t_bd_branch_info.branch_header).</summary>
        public string BranchHeader { get; set; }

        /// <summary>The operator logged in on an area company.</summary>
        public bool IsAreaOper { get; set; }

        /// <summary>Kind of item data right: "0" by item class, "1" by brand.</summary>
        public string DataGrantType { get; set; }

        /// <summary>The granted class codes, as a quoted comma-separated SQL list ('01','02').</summary>
        public string ItemClsDataGrant { get; set; }

        /// <summary>The granted brand codes, as a quoted comma-separated SQL list.</summary>
        public string ItemBrandDataGrant { get; set; }

        /// <summary>
        /// Demo installation. Nothing in the product sets it, and it cannot be set from outside
        /// this assembly or from a request's JSON: it stays false, so the value-added function
        /// checks that a demo skips stay in force.
        /// </summary>
        public bool IsDemo { get; internal set; }
    }
}
