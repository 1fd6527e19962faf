// Stand-in for the INI library (namespace System.Ini) that the program was written against; no
// registry serves that library. It holds only what Env.cs calls, over plain "[SECTION]" and
// "Name=Value" lines; values are written with ToString().
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace System.Ini
{
    public class IniDocument
    {
        public IniSectionCollection Sections { get; } = new IniSectionCollection();

        public void Load(string path)
        {
            Sections.Clear();
            IniSection section = null;
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new IniSection(line.Substring(1, line.Length - 2));
                    Sections.Add(section);
                }
                else if (section != null && line.IndexOf('=') > 0)
                {
                    int eq = line.IndexOf('=');
                    section.Parameters.Add(new IniParameter(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
                }
            }
        }

        public void Save(string path)
        {
            File.WriteAllLines(path, Sections.SelectMany(
                s => new[] { "[" + s.Name + "]" }.Concat(s.Select(p => p.Name + "=" + p.Value))));
        }
    }

    public class IniSectionCollection : KeyedCollection<string, IniSection>
    {
        protected override string GetKeyForItem(IniSection item) { return item.Name; }
    }

    public class IniSection : Collections.Generic.IEnumerable<IniParameter>
    {
        public IniSection(string name) { Name = name; }

        public string Name { get; }

        public IniParameterCollection Parameters { get; } = new IniParameterCollection();

        public Collections.Generic.IEnumerator<IniParameter> GetEnumerator() { return Parameters.GetEnumerator(); }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class IniParameterCollection : KeyedCollection<string, IniParameter>
    {
        protected override string GetKeyForItem(IniParameter item) { return item.Name; }
    }

    public class IniParameter
    {
        public IniParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; set; }
    }
}
