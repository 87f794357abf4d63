using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// Mono's System.Web takes over configuration reads once an HttpContext or an application host exists; marked as a
    /// hosted application it then reads web.config beside the test assembly (a copy of App.config), as the program does.
    /// </summary>
    internal static class WebHostSetup
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            var domain = AppDomain.CurrentDomain;
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            domain.SetData(".appVPath", "/");
            domain.SetData(".appPath", domain.BaseDirectory);
        }
    }
}
