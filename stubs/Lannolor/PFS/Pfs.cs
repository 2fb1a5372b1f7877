// Stand-in for the maker's PFS library (LANNOLOR.PFS): a real reader/writer of the plain sectioned text format
//   [Target]
//      keyword = value, 'text', ...
//      [SubSection] ... EndSect  // SubSection
//   EndSect  // Target
// with an object API (PFSBuilder, PFSFile) and a handle-based API (PFSDllWrapper) over the same reader.
namespace LANNOLOR.PFS
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>One value of a keyword.</summary>
    public class PFSParameter
    {
        public PFSParameter(string text, bool isString)
        {
            Text = text;
            IsString = isString;
        }

        /// <summary>The value as written, without quotes.</summary>
        public string Text { get; }

        /// <summary>True when the value was a quoted text.</summary>
        public bool IsString { get; }

        public int ToInt() => int.Parse(Text, NumberStyles.Integer, CultureInfo.InvariantCulture);

        public double ToDouble() => double.Parse(Text, NumberStyles.Float, CultureInfo.InvariantCulture);

        public override string ToString() => Text;
    }

    /// <summary>A keyword and its values.</summary>
    public class PFSKeyword
    {
        public PFSKeyword(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<PFSParameter> Parameters { get; } = new List<PFSParameter>();

        /// <summary>The index-th value (1-based), or null.</summary>
        public PFSParameter GetParameter(int index) =>
            index >= 1 && index <= Parameters.Count ? Parameters[index - 1] : null;
    }

    /// <summary>A section (a top-level section is a target) with its keywords and sub-sections, in file order.</summary>
    public class PFSSection
    {
        public PFSSection(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<PFSKeyword> Keywords { get; } = new List<PFSKeyword>();

        public List<PFSSection> Sections { get; } = new List<PFSSection>();

        /// <summary>The index-th keyword (1-based) of that name, or null.</summary>
        public PFSKeyword GetKeyword(string name, int index = 1) =>
            Keywords.Where(k => k.Name == name).Skip(index - 1).FirstOrDefault();

        /// <summary>The index-th sub-section (1-based) of that name, or null.</summary>
        public PFSSection GetSection(string name, int index = 1) =>
            Sections.Where(s => s.Name == name).Skip(index - 1).FirstOrDefault();
    }

    /// <summary>A PFS file read from disk.</summary>
    public class PFSFile
    {
        private readonly PFSSection _root = new PFSSection(string.Empty);

        /// <summary>Reads the file; throws if it is missing or malformed.</summary>
        public PFSFile(string fileName)
        {
            var stack = new Stack<PFSSection>();
            stack.Push(_root);
            var lineNumber = 0;
            foreach (var rawLine in File.ReadAllLines(fileName))
            {
                lineNumber++;
                var line = StripComment(rawLine).Trim();
                if (line.Length == 0)
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var section = new PFSSection(line.Substring(1, line.Length - 2).Trim());
                    stack.Peek().Sections.Add(section);
                    stack.Push(section);
                }
                else if (line == "EndSect")
                {
                    if (stack.Count == 1)
                        throw new FormatException(fileName + "(" + lineNumber + "): EndSect without a section");
                    stack.Pop();
                }
                else
                {
                    var eq = line.IndexOf('=');
                    if (eq <= 0 || stack.Count == 1)
                        throw new FormatException(fileName + "(" + lineNumber + "): expected 'keyword = values' inside a section");
                    var keyword = new PFSKeyword(line.Substring(0, eq).Trim());
                    keyword.Parameters.AddRange(SplitValues(line.Substring(eq + 1)));
                    stack.Peek().Keywords.Add(keyword);
                }
            }
            if (stack.Count != 1)
                throw new FormatException(fileName + ": section '" + stack.Peek().Name + "' has no EndSect");
        }

        /// <summary>The index-th target (top-level section, 1-based) of that name, or null.</summary>
        public PFSSection GetTarget(string name, int index = 1) => _root.GetSection(name, index);

        private static string StripComment(string line)
        {
            char quote = '\0';
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '/' && i + 1 < line.Length && line[i + 1] == '/')
                    return line.Substring(0, i);
            }
            return line;
        }

        private static IEnumerable<PFSParameter> SplitValues(string text)
        {
            var i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i]))
                    i++;
                if (i >= text.Length)
                    yield break;
                if (text[i] == '\'' || text[i] == '"')
                {
                    var quote = text[i];
                    var end = text.IndexOf(quote, i + 1);
                    if (end < 0)
                        throw new FormatException("unterminated text value: " + text);
                    yield return new PFSParameter(text.Substring(i + 1, end - i - 1), true);
                    i = text.IndexOf(',', end);
                }
                else
                {
                    var end = text.IndexOf(',', i);
                    yield return new PFSParameter((end < 0 ? text.Substring(i) : text.Substring(i, end - i)).Trim(), false);
                    i = end;
                }
                if (i < 0)
                    yield break;
                i++;
            }
        }
    }

    /// <summary>Builds a PFS file section by section and writes it.</summary>
    public class PFSBuilder
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly Stack<string> _open = new Stack<string>();

        /// <summary>Opens a target (or, inside one, a sub-section).</summary>
        public void AddTarget(string name)
        {
            _text.Append(Indent).Append('[').Append(name).Append(']').AppendLine();
            _open.Push(name);
        }

        /// <summary>Adds a keyword; strings are written quoted, numbers as they are.</summary>
        public void AddKeywordValues(string keyword, params object[] values)
        {
            _text.Append(Indent).Append(keyword).Append(" = ").Append(string.Join(", ", values.Select(Format))).AppendLine();
        }

        /// <summary>Closes the innermost open section.</summary>
        public void EndSection()
        {
            var name = _open.Pop();
            _text.Append(Indent).Append("EndSect  // ").Append(name).AppendLine().AppendLine();
        }

        public void Write(string fileName)
        {
            if (_open.Count != 0)
                throw new InvalidOperationException("section '" + _open.Peek() + "' is not ended");
            File.WriteAllText(fileName, _text.ToString());
        }

        private string Indent => new string(' ', 3 * _open.Count);

        private static string Format(object value)
        {
            switch (value)
            {
                case null: return "''";
                case string s: return "'" + s + "'";
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(value is double || value is float ? "R" : null, CultureInfo.InvariantCulture);
                default: return "'" + value + "'";
            }
        }
    }

    /// <summary>Handle-based access to PFS files (IntPtr handles to files, sections, keywords and parameters).</summary>
    public static class PFSDllWrapper
    {
        private static readonly Dictionary<long, Tuple<object, long>> Handles = new Dictionary<long, Tuple<object, long>>();
        private static long _next;
        private static string _lastError = string.Empty;

        /// <summary>Loads a file; zero if it cannot be read (see pfsGetErrorGlb).</summary>
        public static IntPtr pfsLoadFile(string fileName, bool readOnly)
        {
            try
            {
                var file = new PFSFile(fileName);
                lock (Handles)
                {
                    var id = ++_next;
                    Handles[id] = Tuple.Create((object)file, id);
                    return new IntPtr(id);
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return IntPtr.Zero;
            }
        }

        public static IntPtr pfsTargetByNameNum(IntPtr file, string name, int num) =>
            Child(file, o => (o as PFSFile)?.GetTarget(name, num), "target " + name);

        public static IntPtr pfsSectionByNameNum(IntPtr section, string name, int num) =>
            Child(section, o => (o as PFSSection)?.GetSection(name, num), "section " + name);

        public static IntPtr pfsKeywordByNameNum(IntPtr section, string name, int num) =>
            Child(section, o => (o as PFSSection)?.GetKeyword(name, num), "keyword " + name);

        public static IntPtr pfsParamByNum(IntPtr keyword, int num) =>
            Child(keyword, o => (o as PFSKeyword)?.GetParameter(num), "parameter " + num);

        public static double pfsGetDouble(IntPtr parameter) => ((PFSParameter)Get(parameter).Item1).ToDouble();

        public static string pfsGetString(IntPtr parameter) => ((PFSParameter)Get(parameter).Item1).ToString();

        /// <summary>The message of the last failure.</summary>
        public static string pfsGetErrorGlb() => _lastError;

        /// <summary>Releases a file handle and every handle obtained through it; sets the handle to zero.</summary>
        public static void pfsClose(ref IntPtr file)
        {
            var owner = file.ToInt64();
            lock (Handles)
            {
                foreach (var id in Handles.Where(h => h.Value.Item2 == owner).Select(h => h.Key).ToList())
                    Handles.Remove(id);
            }
            file = IntPtr.Zero;
        }

        private static Tuple<object, long> Get(IntPtr handle)
        {
            lock (Handles)
            {
                Tuple<object, long> entry;
                if (!Handles.TryGetValue(handle.ToInt64(), out entry))
                    throw new ArgumentException("invalid PFS handle");
                return entry;
            }
        }

        private static IntPtr Child(IntPtr parent, Func<object, object> find, string what)
        {
            var entry = Get(parent);
            var child = find(entry.Item1);
            if (child == null)
            {
                _lastError = what + " not found";
                return IntPtr.Zero;
            }
            lock (Handles)
            {
                var id = ++_next;
                Handles[id] = Tuple.Create(child, entry.Item2);
                return new IntPtr(id);
            }
        }
    }
}
