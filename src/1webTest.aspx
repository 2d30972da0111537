<%@ Page Language="C#" Inherits="TestEzAPI._1webTest" %>
<!DOCTYPE html>
<html>
<head><title>Order API test</title></head>
<body>
    <form id="form1" runat="server">
        <input type="submit" value="Send sample order" />
    </form>
</body>
</html>
