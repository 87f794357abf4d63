<%@ Application Inherits="EVMETOR.ESHOP5.Web.Global" Language="C#" %>
