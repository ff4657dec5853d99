/*
 * A short host that does the game's part for the mod: it loads the mod from its folder, holds the
 * recipes and workbenches, opens the bills tab and the settings page and delivers clicks. The game
 * stand-in prints what each frame draws. Commands come from standard input, one a line; the
 * README lists them. At the end of input the mod's settings are written for the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;
using Verse;

public static class Host
{
    private static readonly Dictionary<string, RecipeDef> Recipes = new Dictionary<string, RecipeDef>();
    private static readonly Dictionary<string, ThingDef> ThingDefs = new Dictionary<string, ThingDef>();
    private static readonly Dictionary<string, Building_WorkTable> Benches = new Dictionary<string, Building_WorkTable>();
    private static readonly List<Assembly> ModAssemblies = new List<Assembly>();
    private static ITab_Bills tab;

    public static Mod Mod { get; private set; }

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : FindModFolder());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }

        Mod.WriteSettings();
    }

    /// <summary>
    /// The nearest folder above this program that holds About/About.xml.
    /// </summary>
    public static string FindModFolder()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "About", "About.xml")))
        {
            folder = Path.GetDirectoryName(folder.TrimEnd('/')) ?? throw new DirectoryNotFoundException("No About/About.xml above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        return folder;
    }

    /// <summary>
    /// Loads the mod as the game does: its assemblies, the NiceBillTab stand-in's first (once per
    /// process), then each Mod subclass with its content pack, which loads the saved settings, then
    /// every [StaticConstructorOnStartup] class. A second call constructs the mod again, as a new
    /// start of the game would, so the settings are read back from their file.
    /// </summary>
    public static Mod Start(string modFolder)
    {
        XElement about = XDocument.Load(Path.Combine(modFolder, "About", "About.xml")).Root;
        var content = new ModContentPack(modFolder, (string)about.Element("packageId"), (string)about.Element("name"));
        LoadedModManager.RunningMods.Add(content);
        if (ModAssemblies.Count == 0)
        {
            ModAssemblies.AddRange(Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll")
                .Where(file => !file.EndsWith("0Harmony.dll"))
                .OrderBy(file => !file.EndsWith("NiceBillTab.dll"))
                .Select(Assembly.LoadFrom));
        }

        List<Type> types = ModAssemblies.SelectMany(assembly => assembly.GetTypes()).ToList();
        foreach (Type modType in types.Where(type => type.IsSubclassOf(typeof(Mod))))
        {
            Mod = (Mod)Activator.CreateInstance(modType, content);
        }

        foreach (Type type in types.Where(type => type.IsDefined(typeof(StaticConstructorOnStartup))))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        return Mod;
    }

    public static void Run(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "recipe":
                    Recipes[words[1]] = new RecipeDef { defName = words[1], label = words[1], ingredients = words.Skip(2).Select(Ingredient).ToList() };
                    break;
                case "bench":
                    ThingDef benchDef = ThingDefNamed(words[2]);
                    benchDef.AllRecipes = words.Skip(3).Select(name => Recipes[name]).ToList();
                    Benches[words[1]] = new Building_WorkTable { def = benchDef, ThingID = words[1] };
                    break;
                case "open":
                    // Without an id, the tab opens with no bench selected.
                    ITab.Selected = words.Length > 1 ? Benches[words[1]] : null;
                    tab = new ITab_Bills();
                    Console.WriteLine($"tab {tab.Size.x} x {tab.Size.y}");
                    break;
                case "draw":
                case "click":
                    // "click <x> <y> <n>" clicks n frames in a row.
                    for (int frame = words.Length > 3 ? int.Parse(words[3]) : 1; frame > 0; frame--)
                    {
                        Frame(words, () => (tab ?? throw new KeyNotFoundException()).DoTabGUI());
                    }

                    break;
                case "bills":
                    List<Bill> bills = ((Building_WorkTable)ITab.Selected).billStack.Bills;
                    Console.WriteLine($"{bills.Count} bills: " + string.Join(", ", bills.Select(bill => bill.LabelCap)));
                    break;
                case "settings":
                    Console.WriteLine("settings page: " + Mod.SettingsCategory());
                    Frame(words, () => Mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f)));
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception ex) when (ex is KeyNotFoundException || ex is IndexOutOfRangeException || ex is FormatException || ex is InvalidCastException)
        {
            Console.WriteLine("bad line (unknown id, no open tab or bench, or a missing number): " + line);
        }
    }

    /// <summary>
    /// Draws one frame; with a point after the command word, the frame carries a left click there.
    /// </summary>
    private static void Frame(string[] words, Action draw)
    {
        Event.current = new Event();
        if (words.Length > 1)
        {
            Event.current.type = EventType.MouseDown;
            Event.current.mousePosition = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
        }

        draw();
        Event.current = new Event();
    }

    private static IngredientCount Ingredient(string word)
    {
        int split = word.LastIndexOf('x');
        return new IngredientCount { FixedIngredient = ThingDefNamed(word.Substring(0, split)), count = int.Parse(word.Substring(split + 1)) };
    }

    private static ThingDef ThingDefNamed(string defName)
    {
        if (!ThingDefs.TryGetValue(defName, out ThingDef def))
        {
            ThingDefs[defName] = def = new ThingDef { defName = defName, label = defName, uiIcon = new Texture2D { name = defName } };
        }

        return def;
    }
}
