<%@ Page Language="C#" Src="_Default.cs" Inherits="_Default" %>
