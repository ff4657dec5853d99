/*
 * Starts the mod through the host example and drives it as a user would, each test on its own
 * benches and recipes, reading what the frames draw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests drive the mod only through text commands sent to Host and assert on the console text those
/// commands print. Every test shares one started host and one static settings object.
/// </summary>
public class HostTests
{
    /// <summary>
    /// Console text printed while the host started, captured once by the static constructor and
    /// checked by the first test.
    /// </summary>
    private static readonly string StartOutput;

    /// <summary>
    /// Runs once before the first test. ConfigFolder is pointed at a folder named by a new GUID
    /// under the temp directory, so settings written by WriteSettings go to a location no earlier
    /// run used.
    /// </summary>
    static HostTests()
    {
        Mod.ConfigFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        StartOutput = Capture(() => Host.Start(Host.FindModFolder()));
    }

    /// <summary>
    /// xUnit builds a new instance for every test, so this resets the shared static settings before
    /// each one. Test parallelization is disabled for the assembly, so one test's Set calls cannot
    /// leak into another test while it runs.
    /// </summary>
    public HostTests()
    {
        Set("SideBySideRecipes", true);
        Set("ShowQuickAddBillButton", false);
        Set("ShowHideRecipeButton", true);
        Set("ShowCompactIngredientIcons", true);
        Set("HideScope", "Everywhere");
    }

    /// <summary>
    /// Read and written with a null target, so Settings is a static public field on the mod's type.
    /// </summary>
    private static FieldInfo SettingsField => Host.Mod.GetType().GetField("Settings");

    [Fact]
    public void StartupAppliesEveryPatchAndFindsTextures()
    {
        Assert.DoesNotContain("error:", StartOutput);
        // Expects exactly five patched methods owned by this mod's Harmony id.
        Assert.Equal(5, Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains("Telletix.NiceBillTabExpansion")));
        Assert.Contains("texture HideRecipe (248, 33, 18, 18)", Run("recipe S1", "bench s1 T S1", "open s1", "draw"));
    }

    [Fact]
    public void SettingsPageFlipsTogglesStoresScopeAndLoadsItBack()
    {
        // The label reads [x] even though the constructor turned quick-add off, so the command
        // toggled it.
        Assert.Contains("label \"[x] Show a quick-add bill button on each recipe\" (0, 24, 600, 24)", Run("settings 5 30"));
        Assert.Contains("label \"* P2\"", Run("recipe P1", "recipe P2", "bench p1 T P1 P2", "open p1", "click 100 70", "draw"));
        Run("settings 5 140");
        Assert.Contains("label \"P2\"", Run("draw"));
        // Writes the settings, then overwrites HideScope in memory and restarts the host. The page
        // showing the workbench-only scope proves the stored value was loaded back, not the
        // in-memory Everywhere.
        Host.Mod.WriteSettings();
        Set("HideScope", "Everywhere");
        Host.Start(Host.FindModFolder());
        string page = Run("settings");
        Assert.Contains("[x] Show a quick-add", page);
        Assert.Contains("(*) This workbench only", page);
    }

    [Fact]
    public void SideBySideLayoutReplacesNiceBillTabsLayout()
    {
        Set("ShowQuickAddBillButton", true);
        string frame = Run("recipe L1", "bench l1 T L1", "open l1", "click 6 40", "draw");
        Assert.Contains("tab 570 x 560", frame);
        Assert.Contains("label \"L1\" (290, 28, 280, 28)", frame);
        // With side-by-side off, the same recipe is drawn at two different spots inside a 480-wide
        // column instead of the 280-wide right-hand pane.
        Set("SideBySideRecipes", false);
        frame = Run("open l1", "draw");
        Assert.Contains("label \"L1\" (36, 10, 454, 28)", frame);
        Assert.Contains("label \"L1\" (10, 48, 480, 28)", frame);
    }

    [Fact]
    public void HideAndUnhideRecipe()
    {
        Assert.Contains("tooltip \"Hide this recipe\" (248, 33, 18, 18)", Run("recipe H1", "recipe H2", "bench h1 T H1 H2", "open h1", "click 100 70"));
        Assert.Contains("sound Tick_Low", Run("click 252 37"));
        string frame = Run("draw");
        Assert.DoesNotContain("\"H1\"", frame);
        Assert.Contains("label \"H2\" (0, 28, 280, 28)", frame);
        Assert.Contains("tooltip \"Show the hidden recipes again\" (0, 0, 24, 24)", frame);
        Run("click 5 5");
        frame = Run("draw");
        Assert.Contains("label \"H1\" (0, 28, 280, 28)", frame);
        Assert.DoesNotContain("UnhideRecipes", frame);
    }

    [Fact]
    public void QuickAddAddsBillKeepsSelectionAndStopsAtFullStack()
    {
        Set("ShowQuickAddBillButton", true);
        string frames = Run("recipe Q1", "recipe Q2", "bench q1 T Q1 Q2", "open q1", "click 100 70", "click 6 40", "draw", "bills");
        Assert.Contains("tooltip \"Add a bill for this recipe\" (4, 37, 18, 18)", frames);
        Assert.Contains("label \"* Q2\" (26, 56, 254, 28)", frames);
        Assert.Contains("sound Tick_High", frames);
        Assert.Contains("1 bills: Q1", frames);
        // After these clicks the bench holds 15 bills, and the next click must neither play a
        // sound nor add a bill.
        Run("click 6 40 14");
        frames = Run("click 6 40", "bills");
        Assert.DoesNotContain("sound", frames);
        Assert.Contains("15 bills", frames);
    }

    [Fact]
    public void CompactIconsRightToLeftStopAtLeftEdgeAndEndEightFromEdgeWithoutHideIcon()
    {
        // Builds one recipe with twelve ingredients, E0x1 through E11x1. Icons are 20 wide and
        // step 22 leftward from 224: E0 at 224, E1 at 202, E10 at 224 - 220 = 4. E11 would land at
        // -18, past the left edge, so it is not drawn. Without the hide icon, E0 starts at 252,
        // and 252 + 20 = 272 ends eight short of the 280-wide row.
        string frame = Run("recipe E " + string.Join(" ", Enumerable.Range(0, 12).Select(i => $"E{i}x1")), "bench e1 T E", "open e1", "draw");
        Assert.Contains("texture E0 (224, 32, 20, 20)\ntexture E1 (202, 32, 20, 20)", frame);
        Assert.Contains("texture E10 (4, 32, 20, 20)", frame);
        Assert.DoesNotContain("E11", frame);
        Set("ShowHideRecipeButton", false);
        Assert.Contains("texture E0 (252, 32, 20, 20)", Run("draw"));
    }

    [Fact]
    public void HideScopesAcrossBenchesOfOneTypeAndAnother()
    {
        Set("HideScope", "SpecificWorkbench");
        // Hides R1 once, on a1, and then only the scope setting changes, so each check re-reads
        // that one stored hide under a different scope.
        Run("recipe R1", "recipe R2", "bench a1 TA R1 R2", "bench a2 TA R1 R2", "bench b1 TB R1 R2", "open a1", "click 252 37");
        Assert.Equal("a2 b1", BenchesShowingR1());
        Set("HideScope", "WorkbenchType");
        Assert.Equal("b1", BenchesShowingR1());
        Set("HideScope", "Everywhere");
        Assert.Equal("", BenchesShowingR1());
        // Unhiding from b1, a bench of another type, brings R1 back on all three benches.
        Run("open b1", "click 5 5");
        Assert.Equal("a1 a2 b1", BenchesShowingR1());
    }

    [Fact]
    public void FilterKeepsOrderAndCallersListAndNarrowRowsGetNoQuickAdd()
    {
        // Hides O3, so O4 moves up to row 84 while O2 keeps row 56.
        Run("recipe O1", "recipe O2", "recipe O3", "recipe O4", "bench o1 T O1 O2 O3 O4", "open o1", "click 252 93");
        string frame = Run("draw");
        Assert.Contains("label \"O2\" (0, 56, 280, 28)", frame);
        Assert.Contains("label \"O4\" (0, 84, 280, 28)", frame);
        Set("ShowQuickAddBillButton", true);
        // Calls the drawer directly with a list the test owns, built by reflection from the
        // selected bench's recipes. The row width is 106.
        Type drawer = AppDomain.CurrentDomain.GetAssemblies().First(assembly => assembly.GetName().Name == "NiceBillTab").GetType("NiceBillTab.TabBillsDrawer");
        Type holder = drawer.Assembly.GetType("NiceBillTab.RecipeHolder");
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(holder));
        foreach (RecipeDef recipe in ((Building_WorkTable)ITab.Selected).def.AllRecipes)
        {
            list.Add(Activator.CreateInstance(holder));
            holder.GetField("recipe").SetValue(list[list.Count - 1], recipe);
        }

        string rows = Capture(() => drawer.GetMethod("DrawRecipeList").Invoke(null, new object[] { list, 0f, 0f, 106f }));
        // The hidden recipe is skipped when drawn but stays in the caller's list. O1's label
        // starting at x 0, rather than 26 as in the quick-add test, shows no quick-add button was
        // drawn on the narrow row.
        Assert.Equal(4, list.Count);
        Assert.DoesNotContain("O3", rows);
        Assert.Contains("label \"O1\" (0, 0, 106, 28)", rows);
    }

    [Fact]
    public void TryDrawDeclinesOrThrowsAndNiceBillTabDraws()
    {
        // Opening with no bench named draws only the tab size line.
        Assert.Equal("tab 570 x 560", Run("open", "draw").Trim());
        Set("SideBySideRecipes", false);
        // The bench is opened while side-by-side is off, then the option is turned on. The draw
        // still uses the single-column layout.
        Run("recipe D1", "bench d1 T D1", "open d1");
        Set("SideBySideRecipes", true);
        Assert.Contains("label \"D1\" (10, 10, 480, 28)", Run("draw"));
        Run("open d1");
        var harmony = new Harmony("tests");
        // Patches TryDraw with a prefix that always throws. It is removed before the assertions
        // run, so later tests draw without it.
        harmony.Patch(Host.Mod.GetType().Assembly.GetType("NiceBillTabExpansion.SideBySideBillsTabDrawer").GetMethod("TryDraw"), new HarmonyMethod(typeof(HostTests).GetMethod(nameof(Throw))));
        string frames = Run("draw", "draw", "draw");
        harmony.UnpatchAll("tests");
        // All three frames still draw D1 at width 550, but only one error line is printed.
        Assert.Equal(3, Count(frames, "label \"D1\" (10, 10, 550, 28)"));
        Assert.Equal(1, Count(frames, "error:"));
    }

    [Fact]
    public void NullSettingsCountAsOn()
    {
        object settings = SettingsField.GetValue(null);
        // Settings is restored before asserting, so a failed assertion cannot leave it null for
        // later tests.
        SettingsField.SetValue(null, null);
        string frame = Run("recipe N1 NAx1", "bench n1 T N1", "open n1", "draw");
        SettingsField.SetValue(null, settings);
        Assert.Contains("tab 570 x 560", frame);
        Assert.Contains("label \"+\" (4, 37, 18, 18)", frame);
        Assert.Contains("texture HideRecipe (248, 33, 18, 18)", frame);
        Assert.Contains("texture NA (224, 32, 20, 20)", frame);
    }

    /// <summary>
    /// Public and static so HarmonyMethod can find it by name. It throws every time it is invoked.
    /// </summary>
    public static bool Throw() => throw new InvalidOperationException("test fault");

    /// <summary>
    /// Returns the benches showing R1 in a1, a2, b1 order, separated by spaces. Returns an empty
    /// string when none show it.
    /// </summary>
    private static string BenchesShowingR1() => string.Join(" ", new[] { "a1", "a2", "b1" }.Where(bench => Run("open " + bench, "draw").Contains("label \"R1\"")));

    /// <summary>
    /// Counts lines containing the part, not total occurrences.
    /// </summary>
    private static int Count(string text, string part) => text.Split('\n').Count(line => line.Contains(part));

    private static void Set(string name, object value)
    {
        object settings = SettingsField.GetValue(null);
        FieldInfo field = settings.GetType().GetField(name);
        // Strings are parsed into the field's enum type, so "Everywhere" becomes that enum value.
        // Other values, such as bools, are assigned unchanged.
        field.SetValue(settings, value is string scope ? Enum.Parse(field.FieldType, scope) : value);
    }

    /// <summary>
    /// Commands run in order, and their output is returned as one string.
    /// </summary>
    private static string Run(params string[] lines) => Capture(() => Array.ForEach(lines, Host.Run));

    /// <summary>
    /// Returns everything the action wrote to Console after output was redirected to a fresh
    /// StringWriter.
    /// </summary>
    private static string Capture(Action action)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        action();
        return output.ToString();
    }
}
