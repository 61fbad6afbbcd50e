<%@ Application Codebehind="Global.asax.cs" Inherits="EInvoice.MvcApplication" Language="C#" %>
