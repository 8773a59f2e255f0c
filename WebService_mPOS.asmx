<%@ WebService Language="C#" CodeBehind="src/WebService_mPOS.asmx.cs" Class="WebService_mPOS.WebService_mPOS" %>
