/*
 * Tests how ClothesStyle.Default picks a style from Common.Instance.Sex and how CommonClothesName
 * strips a bracketed suffix. Each Default check reads the shared singleton's Sex, so the order of
 * the Sex assignments decides what every assertion expects.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ClothesInfoTests
{
    [Fact]
    public void ClothesStyleDefault_FollowsTheUsersSexAndFallsBackToTheOnlyStyle()
    {
        var male = new Style { Name = "Shirt(M)" };
        var female = new Style { Name = "Shirt(F)" };
        var both = new ClothesStyle { maleClothes = male, femaleClothes = female };
        Common.Instance.Sex = Sex.Female;
        Assert.Same(female, both.Default);
        Common.Instance.Sex = Sex.Male;
        Assert.Same(male, both.Default);
        // With one side set, Default returns that side whatever the Sex is: a female-only style
        // under Male, and below, a male-only style under Female.
        Assert.Same(female, new ClothesStyle { femaleClothes = female }.Default);
        Common.Instance.Sex = Sex.Female;
        Assert.Same(male, new ClothesStyle { maleClothes = male }.Default);
    }

    [Fact]
    public void CommonClothesName_DropsTheBracketedSuffix()
    {
        Assert.Equal("Hoodie", new Style { Name = "Hoodie(v2)" }.CommonClothesName);
        // A name without a bracket comes back unchanged.
        Assert.Equal("Hoodie", new ClothesInfo { Name = "Hoodie" }.CommonClothesName);
    }
}
