<%@ Application Language="C#" Inherits="TestEzAPI.Global" %>
