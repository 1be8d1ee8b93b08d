<%@ Application Inherits="CaldaBex.Global" Language="C#" %>
