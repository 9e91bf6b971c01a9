<%@ Application Codebehind="Global.asax.cs" Inherits="Electroid.MvcApplication" Language="C#" %>
