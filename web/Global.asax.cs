using System;
using System.Web;

namespace EVMETOR.ESHOP5.Web
{
    /// <summary>
    /// The ASP.NET application: sets up what the app services need at start.
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("~/ExportFiles"));
        }
    }
}
