/*
 * Drives the designer's preview screen through the host's commands. It checks three things: what
 * the first start shows, that a style clicked while another is still downloading leaves only the
 * last clicked style's model, and that the clothes name, selection marks and preview model follow
 * each choice of style, category, item, version and sex. Every test calls Start first, so it runs
 * on a freshly built scene. Run waits for the work a command starts before the asserts read the
 * UI.
 */
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Designer;

public class DesignerTests
{
    [Fact]
    public void Start_ShowsTheFirstCartoonTopWithItsVersionsAndModel()
    {
        Start();
        Assert.True(IsOn("Canvas/StyleType/Cartoon") && IsOn("Canvas/MenuOne/Up"));
        Assert.Equal("Hoodie", Text("Canvas/MenuTwo/Grid/#0/Name"));
        Assert.True(Active("Canvas/MenuTwo/Grid/#0/Selected"));
        Assert.True(IsOn("Canvas/MenuSex/Female"));
        Assert.Equal(new[] { "V1", "V2" }, new[] { Text("Canvas/MenuVersion/List/#0/Label"), Text("Canvas/MenuVersion/List/#1/Label") });
        // V2 carries the check and matches the name Hoodie_F_V2 and the _02 model below, so the
        // start loads the second version.
        Assert.True(Active("Canvas/MenuVersion/List/#1/Check") && !Active("Canvas/MenuVersion/List/#0/Check"));
        Assert.True(Active("Canvas/MenuVersion/List/#0/RedPoint"));
        Assert.Equal("Hoodie_F_V2", Text("Canvas/ClothesName"));
        Assert.Equal(new[] { "CT_Hoodie_F_02" }, Children("Models/Root/Preview"));
        Assert.Equal(new[] { "CT_Hoodie_F_02_A" }, Children("Models/Root/Part"));
        // These lines are the program's own console output, which Start redirects into Log.
        Assert.Contains("AnalysePoint=Launch", Log.ToString());
        Assert.Contains("DownLoad CT_Hoodie_F_02's Dependence Completed", Log.ToString());
        // A fresh start leaves no handler of the old menus behind.
        int handlers = EventCenter.MenuTwoItemClick.GetInvocationList().Length;
        // A second Start in the same process; menu handlers left subscribed would raise the count
        // on the static event.
        Start();
        Assert.Equal(handlers, EventCenter.MenuTwoItemClick.GetInvocationList().Length);
    }

    [Fact]
    public void Generate_AStyleClickDuringADownload_BuildsOnlyTheLastClickedStyle()
    {
        Start();
        // Invoking onClick directly and running one frame keeps the #1 style's download in flight
        // when #0 is clicked; Wait then runs until both are done.
        Get<Button>("Canvas/MenuTwo/Grid/#1").onClick.Invoke();
        Player.Frame();
        Get<Button>("Canvas/MenuTwo/Grid/#0").onClick.Invoke();
        Player.Wait();
        Assert.Equal(new[] { "CT_Hoodie_F_02" }, Children("Models/Root/Preview"));
    }

    [Fact]
    public void Browse_TheModelNameAndSelectionFollowEachChoice()
    {
        Start();
        // Western switches the catalogue: its first top, TrenchCoat, opens at V1.
        Run("toggle Canvas/StyleType/Western on");
        Assert.Equal("TrenchCoat_F_V1", Text("Canvas/ClothesName"));
        Assert.Equal(new[] { "WS_TrenchCoat_F_01" }, Children("Models/Root/Preview"));

        Run("toggle Canvas/StyleType/Cartoon on");
        Run("toggle Canvas/MenuOne/Down on");
        Assert.Equal(new[] { "CT_Sneakers_F_01" }, Children("Models/Root/Preview"));
        Run("toggle Canvas/MenuOne/Up on");
        Run("click Canvas/MenuTwo/Grid/#1");
        Assert.Equal("SailorTop_F_V1", Text("Canvas/ClothesName"));
        Assert.True(Active("Canvas/MenuTwo/Grid/#1/Selected") && !Active("Canvas/MenuTwo/Grid/#0/Selected"));
        // Choosing SailorTop hides the sex menu.
        Assert.False(Active("Canvas/MenuSex"));

        Run("click Canvas/MenuTwo/Grid/#0");
        // Version row #0 is V1, so the name and the model both switch to _01.
        Run("click Canvas/MenuVersion/List/#0");
        Assert.Equal("Hoodie_F_V1", Text("Canvas/ClothesName"));
        Assert.True(Active("Canvas/MenuVersion/List/#0/Check") && !Active("Canvas/MenuVersion/List/#1/Check"));
        var model = Find("Models/Root/Preview/CT_Hoodie_F_01");
        // Clicking the already chosen version keeps the same model object, with no second copy
        // beside it.
        Run("click Canvas/MenuVersion/List/#0");
        Assert.Same(model, Find("Models/Root/Preview/CT_Hoodie_F_01"));
        Assert.Single(Children("Models/Root/Preview"));

        Run("toggle Canvas/MenuSex/Male on");
        Assert.Equal(new[] { "CT_Hoodie_M_01" }, Children("Models/Root/Preview"));
        Assert.False(IsOn("Canvas/MenuSex/Female"));
        // Back to Female, the name still reads V1, so the chosen version survives the sex round
        // trip.
        Run("toggle Canvas/MenuSex/Female on");
        Assert.Equal("Hoodie_F_V1", Text("Canvas/ClothesName"));
    }
}
