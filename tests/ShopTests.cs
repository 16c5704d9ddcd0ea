using Xunit;
using static Designer;

public class ShopTests
{
    [Fact]
    public void Login_ShowsTheUserForAListedKeyTipsOtherwiseAndLogsOut()
    {
        Servers.Ensure();
        Start();
        UserData.isLogin = false;
        Run("click Canvas/User/Login");
        Run("click Canvas/LoginPanel/Root/Yes");
        Assert.Equal(Language.GetTips("InvalidKey"), Text("Canvas/LoginPanel/Root/Tips"));
        Run("type Canvas/LoginPanel/Root/Key nobody-key-0000");
        Run("click Canvas/LoginPanel/Root/Yes");
        Assert.Contains("key", Text("Canvas/LoginPanel/Root/Tips"));
        Assert.False(UserData.isLogin);

        Run("type Canvas/LoginPanel/Root/Key alice-key-0001");
        Run("click Canvas/LoginPanel/Root/Yes");
        Assert.False(Active("Canvas/LoginPanel/Root"));
        Assert.Equal("Alice", Text("Canvas/User/HeadIcon/Name"));
        Assert.Equal(64, UserData.Instance.headIconTex.width);
        Assert.Contains(UserData.Instance.avatars, a => a.name == "Spring Set");

        Run("click Canvas/User/HeadIcon/LogOut");
        Run("click Canvas/User/LogOutConfirm/Confirm");
        Assert.True(Active("Canvas/User/Login") && !Active("Canvas/User/HeadIcon"));
        Assert.False(UserData.isLogin);
    }
}
