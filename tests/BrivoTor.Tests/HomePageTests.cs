using System.Reflection;
using BrivoTor.Localization;
using BrivoTor.Models;
using BrivoTor.Services;

namespace BrivoTor.Tests;

public class HomePageTests
{
    /// <summary>
    /// A front member whose key has no entry shows its raw key ("Home.…") in the page.
    /// </summary>
    [Fact]
    public void EveryHomePageTextFrontReadsAnExistingText()
    {
        Type[] fronts =
        [
            typeof(AppText), typeof(Text), typeof(SR), typeof(AppResources.HomePage), typeof(AppResources.Common),
            typeof(LocalizationCatalog), typeof(EnvironmentVariables), typeof(BrivoTor.Pages.Strings)
        ];
        var missing = fronts
            .SelectMany(front => front.GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(property => property.PropertyType == typeof(string))
                .Select(property => (Name: $"{front.Name}.{property.Name}", Value: (string)property.GetValue(null)!)))
            .Where(text => text.Value.StartsWith("Home.", StringComparison.Ordinal))
            .Select(text => text.Name)
            .Concat(typeof(AppStringKeys).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field => (string)field.GetValue(null)!)
                .Where(key => AppLocalization.Instance.Get(key) == key))
            .ToArray();

        Assert.Empty(missing);
        Assert.NotEqual("Home.Active", Loc.Get("Active"));
    }

    /// <summary>
    /// The Java status popup and the PATH card mark an entry broken unless its folder exists and
    /// a Java home was resolved for it.
    /// </summary>
    [Theory]
    [InlineData(true, @"C:\Java\jdk-21", true)]
    [InlineData(false, @"C:\Java\jdk-21", false)]
    [InlineData(true, null, false)]
    public void PathEntryIsValidOnlyWhenItExistsAndHasAJavaHome(bool exists, string? javaHome, bool valid)
    {
        var candidate = new JavaPathEntryCandidate(EnvironmentScope.User, @"C:\Java\jdk-21\bin", @"C:\Java\jdk-21\bin", javaHome, exists, "reason");

        Assert.Equal(valid, candidate.Valid);
        Assert.Equal(javaHome, candidate.HomePath);
        Assert.NotEqual(AppLocalization.Instance.Get("Home.PathEntryValid"), AppLocalization.Instance.Get("Home.PathEntryBroken"));
        Assert.Equal(AppLocalization.Instance.Get(valid ? "Home.PathEntryValid" : "Home.PathEntryBroken"), candidate.StatusText);
    }
}
