<%@ Application Codebehind="Global.asax.cs" Inherits="Telrelor.Web.WebHMI.MvcApplication" Language="C#" %>
