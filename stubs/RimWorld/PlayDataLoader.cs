// Stand-in for RimWorld's start-up, new game and save file: not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using RimWorld.Planet;

namespace Verse
{
    public static class PlayDataLoader
    {
        internal static readonly List<Type> allTypes = new();
        private static readonly List<Action> crossRefs = new();

        /// Loads the mod folder (src/About/About.xml) above the host's folder as the game does
        public static void LoadAllPlayData()
        {
            string dir = AppContext.BaseDirectory;
            // Climbs parent folders from the host's own folder until one holds
            // src/About/About.xml, where the game loads its active mods from its mod folders.
            while (!File.Exists(Path.Combine(dir, "src", "About", "About.xml")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string root = Path.Combine(dir, "src");
            var content = new ModContentPack { RootDir = root, Name = XDocument.Load(Path.Combine(root, "About", "About.xml")).Root.Element("name").Value };
            Console.WriteLine("Loading mod " + content.Name);

            allTypes.AddRange(typeof(Def).Assembly.GetTypes());
            foreach (string dll in Directory.GetFiles(Path.Combine(root, "Assemblies"), "*.dll"))
                allTypes.AddRange(Assembly.Load(Path.GetFileNameWithoutExtension(dll)).GetTypes());
            foreach (Type type in allTypes.Where(t => t.IsSubclassOf(typeof(Mod))))
                Activator.CreateInstance(type, content);

            LoadDefs(XDocument.Load(typeof(Def).Assembly.GetManifestResourceStream("CoreDefs.xml")));
            foreach (string file in Directory.GetFiles(Path.Combine(root, "Defs"), "*.xml"))
                LoadDefs(XDocument.Load(file));
            crossRefs.ForEach(resolve => resolve());

            foreach (Type type in allTypes.Where(t => t.IsDefined(typeof(DefOf), false)))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    field.SetValue(null, Def.Named(field.FieldType, field.Name));
            foreach (Type type in allTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        public static Type GetType(string name) =>
            allTypes.FirstOrDefault(t => t.FullName == name || t.Name == name && t.Assembly == typeof(Def).Assembly);

        private static void LoadDefs(XDocument doc)
        {
            foreach (XElement element in doc.Root.Elements())
                Read(element, GetType(element.Name.LocalName), def => Def.all.Add((Def)def));
        }

        /// Reads the fields that are modelled; defs named by value are found once all are read
        private static void Read(XElement e, Type type, Action<object> assign)
        {
            type = e.Attribute("Class") is XAttribute cls ? GetType(cls.Value) : type;
            if (type == null)
                return;
            if (typeof(Def).IsAssignableFrom(type) && !e.HasElements)
                crossRefs.Add(() => assign(Def.Named(type, e.Value)));
            else if (type == typeof(Type))
                assign(GetType(e.Value));
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                assign(list);
                foreach (XElement li in e.Elements())
                    Read(li, type.GetGenericArguments()[0], item => list.Add(item));
            }
            else if (type == typeof(string) || type.IsValueType)
                assign(FromString(e.Value, type));
            else
            {
                object obj = Activator.CreateInstance(type);
                foreach (XElement child in e.Elements())
                {
                    // An element with no matching field is skipped silently here, where the game's
                    // XML loader reports an error.
                    FieldInfo field = type.GetField(child.Name.LocalName);
                    if (field != null)
                        Read(child, field.FieldType, value => field.SetValue(obj, value));
                }

                assign(obj);
            }
        }

        public static object FromString(string s, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(IntVec3))
            {
                int[] xyz = s.Trim('(', ')').Split(',').Select(int.Parse).ToArray();
                return new IntVec3(xyz[0], xyz[1], xyz[2]);
            }

            return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        }
    }

    public class Game
    {
        public World World = new();
        public List<Map> Maps = new();
        public ResearchManager researchManager = new();
        public WorldPawns worldPawns = new();
        public List<GameComponent> components = new();

        public static Game StartNewGame()
        {
            Current.Game = new Game();
            Current.Game.Maps.Add(new Map(20));
            Current.Game.FillComponents().ForEach(c => c.StartedNewGame());
            return Current.Game;
        }

        private List<GameComponent> FillComponents() => components = PlayDataLoader.allTypes
            .Where(t => t.IsSubclassOf(typeof(GameComponent)) && !t.IsAbstract).Select(t => (GameComponent)Activator.CreateInstance(t, this)).ToList();

        /// <summary>
        /// Writes only the world components, each in an li element whose Class attribute names its
        /// type; a game save also holds maps, things and research.
        /// </summary>
        public void Save(string path)
        {
            var root = new XElement("savegame");
            Scribe.mode = LoadSaveMode.Saving;
            foreach (WorldComponent component in World.components)
            {
                root.Add(Scribe.curNode = new XElement("li", new XAttribute("Class", component.GetType().FullName)));
                component.ExposeData();
            }

            Scribe.mode = LoadSaveMode.Inactive;
            root.Save(path);
        }

        /// Reads the world components into a new world; maps and pawns stay
        public void Load(string path)
        {
            World = new World();
            Scribe.mode = LoadSaveMode.LoadingVars;
            foreach (XElement li in XDocument.Load(path).Root.Elements())
            {
                var component = (WorldComponent)Activator.CreateInstance(PlayDataLoader.GetType(li.Attribute("Class").Value), World);
                Scribe.curNode = li;
                component.ExposeData();
                World.components.Add(component);
            }

            Scribe.mode = LoadSaveMode.Inactive;
            FillComponents().ForEach(c => c.LoadedGame());
        }
    }

    /// <summary>
    /// Only these three modes exist here, so code that waits for the game's ResolvingCrossRefs or
    /// PostLoadInit passes never runs.
    /// </summary>
    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        public static XElement curNode;
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            // Any non-null value is written, while the game's Scribe_Values skips a value equal to
            // defaultValue.
            if (Scribe.mode == LoadSaveMode.Saving && value != null)
                Scribe.curNode.Add(new XElement(label, value));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
                value = Scribe.curNode.Element(label) is XElement e ? (T)PlayDataLoader.FromString(e.Value, typeof(T)) : defaultValue;
        }
    }
}
