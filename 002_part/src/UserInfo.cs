/*
 * Shows the login state. Init swaps the login button for the head icon and user name, and LogOut
 * only opens the log-out confirmation. OnLogOut clears UserData.isLogin and the shown details,
 * then brings back the login button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserInfo : MonoBehaviour
{
    //userStatus
    public GameObject loginBtnRoot;
    public Text loginState;
    public Text userName;

    public GameObject HeadIconRoot;
    public RawImage headIcon;

    public GameObject logOutRoot;

    public Text userID;

    public void Init(string userName, Texture icon)
    {
        loginState.text = "";
        loginBtnRoot.SetActive(false);
        HeadIconRoot.SetActive(true);
        // The same name is written to both the user ID text and the user name text.
        userID.text = this.userName.text = userName;

        headIcon.texture = icon;
    }

    public void LogOut()
    {
        logOutRoot.SetActive(true);
    }

    public void OnLogOut()
    {
        loginState.text = Language.GetTips("Login");
        UserData.isLogin = false;
        userID.text = userName.text = "";
        headIcon.texture = null;
        logOutRoot.SetActive(false);
        HeadIconRoot.SetActive(false);
        loginBtnRoot.SetActive(true);
    }
}
