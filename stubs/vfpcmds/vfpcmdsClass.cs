// Stand-in for the VFPCMDS COM add-in and Visual FoxPro, which cannot be had here. It runs the
// FoxPro commands and expressions that dataRequestModule sends, on real .dbf files: USE, SELECT,
// SET DELETED, SET EXACT (for SEEK), SET ORDER TO (a tag is named for the field it indexes), SEEK,
// GOTO TOP, SKIP, LOCATE FOR, REPLACE and SQL SELECT ... INTO CURSOR. A path with a drive letter
// opens under the folder that the environment variable VFPCMDS_ROOT names: c:\a\b.dbf is
// $VFPCMDS_ROOT/c/a/b.dbf.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace vfpcmds
{
    /// <summary>
    /// An Area is one work area: a table, its alias, record pointer, index field and found flag;
    /// vfpcmdsClass keeps them in a list by work-area number, null where free, tries each command's
    /// pattern in turn and moves pointers through Next, which passes deleted records under SET
    /// DELETED ON.
    /// </summary>
    class Area
    {
        public string Alias;
        public DbfTable Table;
        public DbfTable.Field Order;
        public int Recno;
        public bool Found;

        public bool Eof { get { return Recno >= Table.Records.Count; } }
        public bool Deleted { get { return !Eof && Table.Deleted(Recno); } }

        public object Get(string field)
        {
            return Table.Get(Recno, Table.Find(field));
        }
    }

    public class vfpcmdsClass
    {
        const RegexOptions Options = RegexOptions.IgnoreCase;
        readonly List<Area> areas = new List<Area>();
        int selected;
        bool deletedOn, exactOn;

        public void doVFPCmd(string command)
        {
            string cmd = command.Trim();
            Match m;
            // SET DELETED, EXACT and ORDER TO are acted on; any other SET command is accepted and
            // does nothing, whereas FoxPro applies it.
            if ((m = Regex.Match(cmd, @"^SET\s+DELETED\s+(ON|OFF)$", Options)).Success)
                deletedOn = m.Groups[1].Value.ToUpper() == "ON";
            else if ((m = Regex.Match(cmd, @"^SET\s+EXACT\s+(ON|OFF)$", Options)).Success)
                exactOn = m.Groups[1].Value.ToUpper() == "ON";
            else if ((m = Regex.Match(cmd, @"^SET\s+ORDER\s+TO\s+(\w+)$", Options)).Success)
                Selected.Order = Selected.Table.Find(m.Groups[1].Value);
            else if (Regex.IsMatch(cmd, @"^SET\s", Options)) { }
            else if ((m = Regex.Match(cmd, @"^USE\s*(.+?)(\s+SHARED)?(\s+AGAIN)?(\s+IN\s+0)?$", Options)).Success)
            {
                string path = Resolve(Convert.ToString(Eval(m.Groups[1].Value)));
                Open(new Area { Alias = Path.GetFileNameWithoutExtension(path), Table = DbfTable.Open(path) }, m.Groups[4].Success ? FreeArea() : selected);
            }
            else if ((m = Regex.Match(cmd, @"^SELECT\s+(.+?)\s+FROM\s+(\S+)(?:\s+WHERE\s+(.+?))?(?:\s+ORDER\s+BY\s+([\d\s,]+?))?\s+INTO\s+CURSOR\s+(\w+)$", Options)).Success)
                Sql(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[5].Value);
            else if ((m = Regex.Match(cmd, @"^SELECT\s+(\w+)$", Options)).Success)
                selected = areas.IndexOf(Find(m.Groups[1].Value));
            else if ((m = Regex.Match(cmd, @"^SEEK\s*(.+)$", Options)).Success)
                Seek(Selected, Convert.ToString(Eval(m.Groups[1].Value)));
            else if (Regex.IsMatch(cmd, @"^GO(TO)?\s+TOP$", Options))
                Selected.Recno = Next(Selected, 0);
            else if ((m = Regex.Match(cmd, @"^SKIP(\s+\d+)?(?:\s+IN\s+(\w+))?$", Options)).Success)
                Skip(m.Groups[2].Success ? Find(m.Groups[2].Value) : Selected, m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 1);
            else if ((m = Regex.Match(cmd, @"^LOCATE\s+FOR\s+(.+)$", Options)).Success)
            {
                Area area = Selected;
                for (area.Recno = Next(area, 0); !area.Eof && !Expression.As<bool>(Eval(m.Groups[1].Value)); area.Recno = Next(area, area.Recno + 1)) { }
                area.Found = !area.Eof;
            }
            else if ((m = Regex.Match(cmd, @"^REPLACE\s+(\w+)\s+WITH\s+(.+)$", Options)).Success)
            {
                // One field per REPLACE: FoxPro's comma-separated field WITH value pairs would be
                // read here as one value expression.
                DbfTable.Field field = Selected.Table.Find(m.Groups[1].Value);
                object value = Eval(m.Groups[2].Value);
                if (!Selected.Eof) Selected.Table.Set(Selected.Recno, field, value);
            }
            else throw new Exception("Unrecognized command verb.");
        }

        public object VFPEval(string expression)
        {
            return Eval(expression);
        }

        object Eval(string expression, Area row = null)
        {
            return new Expression(this, row ?? Current).Evaluate(expression);
        }

        Area Current
        {
            get { return selected < areas.Count ? areas[selected] : null; }
        }

        Area Selected
        {
            get { return Current ?? throw new Exception("No table is open in the current work area."); }
        }

        static bool Named(Area area, string alias)
        {
            return area != null && string.Equals(area.Alias, alias, StringComparison.OrdinalIgnoreCase);
        }

        internal Area Find(string alias)
        {
            return areas.FirstOrDefault(a => Named(a, alias)) ?? throw new Exception("Alias '" + alias.ToUpper() + "' is not found.");
        }

        static string Resolve(string path)
        {
            path = path.Trim().Replace('\\', '/');
            if (Regex.IsMatch(path, "^[A-Za-z]:/"))
                path = Path.Combine(Environment.GetEnvironmentVariable("VFPCMDS_ROOT") ?? ".", char.ToLower(path[0]) + path.Substring(2));
            if (!File.Exists(path)) throw new Exception("File '" + path + "' does not exist.");
            return path;
        }

        int FreeArea()
        {
            int free = areas.IndexOf(null);
            return free < 0 ? areas.Count : free;
        }

        // Puts the table in the work area, closing what was there; an alias that another area holds
        // gives way to the area's letter, as FoxPro does for a table opened AGAIN.
        void Open(Area area, int index)
        {
            while (areas.Count <= index) areas.Add(null);
            areas[index] = null;
            if (areas.Any(a => Named(a, area.Alias)))
                area.Alias = index < 10 ? ((char)('A' + index)).ToString() : "W" + (index + 1);
            area.Recno = Next(area, 0);
            areas[index] = area;
        }

        int Next(Area area, int recno)
        {
            while (recno < area.Table.Records.Count && deletedOn && area.Table.Deleted(recno)) recno++;
            return recno;
        }

        /// <summary>
        /// The SKIP pattern takes only an unsigned count, so SKIP -1, which FoxPro allows, is an
        /// unrecognized verb here.
        /// </summary>
        void Skip(Area area, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (area.Eof) throw new Exception("End of file encountered.");
                area.Recno = Next(area, area.Recno + 1);
            }
        }

        // Finds the first record, in the order of the tag, whose key begins with the given key, or
        // under SET EXACT ON equals it but for trailing blanks.
        void Seek(Area area, string key)
        {
            DbfTable.Field order = area.Order ?? throw new Exception("Table has no index order set.");
            area.Recno = Enumerable.Range(0, area.Table.Records.Count)
                .Where(i => Next(area, i) == i && Matches(Convert.ToString(area.Table.Get(i, order)), key))
                .OrderBy(i => Convert.ToString(area.Table.Get(i, order)), StringComparer.Ordinal)
                .DefaultIfEmpty(area.Table.Records.Count).First();
            area.Found = !area.Eof;
        }

        bool Matches(string value, string key)
        {
            return exactOn ? value.TrimEnd() == key.TrimEnd() : value.StartsWith(key, StringComparison.Ordinal);
        }

        void Sql(string fieldList, string from, string where, string orderBy, string cursor)
        {
            Area source = new Area { Table = DbfTable.Open(Resolve(from)) };
            List<DbfTable.Field> fields = fieldList.Split(',').Select(f => source.Table.Find(f.Trim())).ToList();
            List<int> rows = new List<int>();
            for (source.Recno = Next(source, 0); !source.Eof; source.Recno = Next(source, source.Recno + 1))
                if (where == "" || Expression.As<bool>(Eval(where, source))) rows.Add(source.Recno);
            IOrderedEnumerable<int> sorted = rows.OrderBy(r => 0);
            foreach (string column in orderBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // ORDER BY takes column positions only; FoxPro also accepts field names there.
                DbfTable.Field field = fields[int.Parse(column) - 1];
                sorted = sorted.ThenBy(r => source.Table.Get(r, field), Comparer<object>.Create(Expression.Compare));
            }
            int index = areas.FindIndex(a => Named(a, cursor));
            selected = index < 0 ? FreeArea() : index;
            Open(new Area { Alias = cursor, Table = source.Table.Project(fields, sorted) }, selected);
        }
    }
}
