<%@ Page Language="C#" Inherits="XpExample.DefaultPage" EnableViewState="false" %>
<html>
<head><title>Brivivio.Xp example</title>
<link rel="stylesheet" type="text/css" href="themes/default/styles.css"></head>
<body>
<form id="form1" runat="server">
<div id="divUser" runat="server"></div>
<div id="tabMenu" runat="server"><div id="divMenu" runat="server"></div></div>
<div id="divToolBar" runat="server"></div>
</form>
</body>
</html>
