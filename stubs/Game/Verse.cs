/*
 * Stand-in for the game (namespaces Verse, Verse.Sound and RimWorld): only the members that the
 * mod, the NiceBillTab stand-in and the host example call. Nothing is rendered: each label, box,
 * tooltip, sound and logged error prints one line, so a run shows what a frame draws. Keyed
 * translations and textures are read from the folders of the loaded mods, and mod settings are
 * kept in one XML file per mod under Mod.ConfigFolder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public static class Log
    {
        private static readonly HashSet<int> usedKeys = new HashSet<int>();

        public static void Error(string text) => Console.WriteLine("error: " + text);

        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key))
            {
                Error(text);
            }
        }
    }

    public class ModContentPack
    {
        public readonly string RootDir, PackageId, Name;

        public ModContentPack(string rootDir, string packageId, string name)
        {
            RootDir = rootDir;
            PackageId = packageId;
            Name = name;
            string keyedFolder = Path.Combine(rootDir, "Languages", "English", "Keyed");
            foreach (string file in Directory.Exists(keyedFolder) ? Directory.GetFiles(keyedFolder, "*.xml") : new string[0])
            {
                foreach (XElement entry in XDocument.Load(file).Root.Elements())
                {
                    Translator.Keyed[entry.Name.LocalName] = entry.Value;
                }
            }
        }
    }

    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new List<ModContentPack>();
    }

    public static class ContentFinder<T> where T : class
    {
        public static T Get(string itemPath, bool reportFailure = true)
        {
            foreach (ModContentPack mod in LoadedModManager.RunningMods)
            {
                string file = Path.Combine(mod.RootDir, "Textures", itemPath + ".png");
                if (File.Exists(file))
                {
                    return new Texture2D { name = Path.GetFileNameWithoutExtension(file) } as T;
                }
            }

            if (reportFailure)
            {
                Log.Error($"Could not load {typeof(T).Name} at {itemPath}");
            }

            return null;
        }
    }

    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text) => this.text = text;

        public static implicit operator string(TaggedString taggedString) => taggedString.text;

        public override string ToString() => text;
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> Keyed = new Dictionary<string, string>();

        public static TaggedString Translate(this string key)
        {
            if (Keyed.TryGetValue(key, out string text))
            {
                return new TaggedString(text);
            }

            Log.ErrorOnce("Missing translation key: " + key, key.GetHashCode());
            return new TaggedString(key);
        }
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement node;
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                // Every value is written here, whether or not it equals defaultValue and whatever
                // forceSave says. The game's Scribe_Values skips a value equal to its default
                // unless forceSave is set, so the game's settings files leave such entries out.
                Scribe.node.Add(new XElement(label, value));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement element = Scribe.node.Element(label);
                value = element == null
                    ? defaultValue
                    : (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), element.Value) : Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture));
            }
        }
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public abstract class Mod
    {
        public static string ConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RimWorldStandIn", "Config");
        private ModSettings modSettings;

        protected Mod(ModContentPack content) => Content = content;

        public ModContentPack Content { get; }

        private string SettingsFile => Path.Combine(ConfigFolder, $"Mod_{Content.PackageId}_{GetType().Name}.xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                if (File.Exists(SettingsFile))
                {
                    Expose(LoadSaveMode.LoadingVars, XDocument.Load(SettingsFile).Root);
                }
            }

            return (T)modSettings;
        }

        public void WriteSettings()
        {
            var root = new XElement("ModSettings");
            Expose(LoadSaveMode.Saving, root);
            Directory.CreateDirectory(ConfigFolder);
            root.Save(SettingsFile);
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }

        private void Expose(LoadSaveMode mode, XElement node)
        {
            Scribe.mode = mode;
            Scribe.node = node;
            modSettings?.ExposeData();
            Scribe.mode = LoadSaveMode.Inactive;
        }
    }

    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => rect.Contains(Event.current.mousePosition);
    }

    public static class Widgets
    {
        /// <summary>
        /// True when the current event is a mouse-down inside the rectangle; the event is then used,
        /// so nothing drawn later in the frame takes the same click.
        /// </summary>
        public static bool ButtonInvisible(Rect butRect, bool doMouseoverSound = true)
        {
            if (Event.current.type != EventType.MouseDown || !butRect.Contains(Event.current.mousePosition))
            {
                return false;
            }

            Event.current.Use();
            return true;
        }

        public static bool ButtonImage(Rect butRect, Texture2D tex)
        {
            GUI.DrawTexture(butRect, tex);
            return ButtonInvisible(butRect);
        }

        public static void Label(Rect rect, string label) => Console.WriteLine($"label \"{label}\" {rect}");

        public static void DrawBox(Rect rect, int thickness = 1) => Console.WriteLine($"box {rect}");

        public static void DrawBoxSolid(Rect rect, Color color) => Console.WriteLine($"solid box {rect}");
    }

    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string tip) => Console.WriteLine($"tooltip \"{tip}\" {rect}");
    }

    /// <summary>
    /// Lays out labels, checkboxes and radio buttons top to bottom, one line each.
    /// </summary>
    public class Listing_Standard
    {
        private const float LineHeight = 24f;
        private Rect listingRect;
        private float curY;

        /// <summary>
        /// Lines are placed at the rectangle's own coordinates and no GUI group is begun, so End
        /// has nothing to close. The game's Listing_Standard begins a group at the rectangle in
        /// Begin, lays lines out from the group's corner and ends the group in End.
        /// </summary>
        public void Begin(Rect rect)
        {
            listingRect = rect;
            curY = rect.y;
        }

        public void End()
        {
        }

        public void GapLine() => curY += 12f;

        public void Label(string label) => Widgets.Label(NextLine(), label);

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            Rect rect = NextLine();
            if (Widgets.ButtonInvisible(rect))
            {
                checkOn = !checkOn;
            }

            Widgets.Label(rect, (checkOn ? "[x] " : "[ ] ") + label);
        }

        public bool RadioButton(string label, bool active)
        {
            Rect rect = NextLine();
            Widgets.Label(rect, (active ? "(*) " : "( ) ") + label);
            return Widgets.ButtonInvisible(rect);
        }

        private Rect NextLine()
        {
            curY += LineHeight;
            return new Rect(listingRect.x, curY - LineHeight, listingRect.width, LineHeight);
        }
    }

    public class Def
    {
        public string defName, label;
    }

    public class ThingDef : Def
    {
        public Texture2D uiIcon;
        public Color uiIconColor = Color.white;
        public List<RecipeDef> AllRecipes = new List<RecipeDef>();
    }

    public class IngredientCount
    {
        public ThingDef FixedIngredient;
        public int count;
    }

    public class RecipeDef : Def
    {
        public List<IngredientCount> ingredients = new List<IngredientCount>();
    }

    public class SoundDef : Def
    {
    }

    public class Thing
    {
        public ThingDef def;
        public string ThingID;
    }

    /// <summary>
    /// The game's inspect tab. Selected stands for the game's selector; DoTabGUI is the draw call.
    /// </summary>
    public abstract class ITab
    {
        public static Thing Selected;
        protected Vector2 size;

        public Vector2 Size => size;

        protected Thing SelThing => Selected;

        public void DoTabGUI() => FillTab();

        protected abstract void FillTab();
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static void PlayOneShotOnCamera(this SoundDef soundDef) => System.Console.WriteLine("sound " + soundDef.defName);
    }
}

namespace RimWorld
{
    using Verse;

    public static class SoundDefOf
    {
        public static readonly SoundDef Tick_Low = new SoundDef { defName = "Tick_Low" };
        public static readonly SoundDef Tick_High = new SoundDef { defName = "Tick_High" };
    }

    public class Bill
    {
        public readonly RecipeDef recipe;

        public Bill(RecipeDef recipe) => this.recipe = recipe;

        /// <summary>
        /// The recipe's label is given as it stands, while the game's Bill.LabelCap capitalizes its
        /// first letter.
        /// </summary>
        public string LabelCap => recipe.label;
    }

    public class BillStack
    {
        public const int MaxCount = 15;
        public readonly List<Bill> Bills = new List<Bill>();

        public int Count => Bills.Count;

        public void AddBill(Bill bill) => Bills.Add(bill);
    }

    public class Building_WorkTable : Thing
    {
        public BillStack billStack = new BillStack();
    }

    public class ITab_Bills : ITab
    {
        private const float RowHeight = 28f;

        public ITab_Bills()
        {
            // A patch on this constructor may already have given the tab its size.
            if (size.x == 0f)
            {
                // The guard belongs to this stub only. The game's ITab_Bills constructor sets this
                // size unconditionally, so a size set by a constructor prefix is replaced there.
                size = new Vector2(420f, 480f);
            }
        }

        protected Building_WorkTable SelTable => SelThing as Building_WorkTable;

        /// <summary>
        /// The game's own plain layout: the selected bench's bills, one label a line.
        /// </summary>
        protected override void FillTab()
        {
            List<Bill> bills = SelTable?.billStack.Bills ?? new List<Bill>();
            for (int i = 0; i < bills.Count; i++)
            {
                Widgets.Label(new Rect(10f, 10f + (i * RowHeight), size.x - 20f, RowHeight), bills[i].LabelCap);
            }
        }
    }
}
