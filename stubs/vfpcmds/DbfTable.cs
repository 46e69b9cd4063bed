// Part of the stand-in for the VFPCMDS add-in (see vfpcmdsClass.cs): a dBase/FoxPro table, read
// whole when opened, each REPLACE written back in place. A cursor is a table with no file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace vfpcmds
{
    /// <summary>
    /// Keeps the field layout and each record as bytes; Open lays fields out one after another
    /// behind the deletion-flag byte, Get and Set convert field text to and from expression values,
    /// and Project copies chosen fields and records into a file-less table.
    /// </summary>
    class DbfTable
    {
        public class Field { public string Name; public char Type; public int Offset, Length, Decimals; }

        static readonly Encoding Text = Encoding.GetEncoding(28591);
        public readonly List<Field> Fields = new List<Field>();
        public readonly List<byte[]> Records = new List<byte[]>();
        int recordLength = 1, headerLength;
        string path;

        public static DbfTable Open(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            DbfTable table = new DbfTable { path = path, headerLength = BitConverter.ToUInt16(data, 8) };
            for (int p = 32; data[p] != 0x0D; p += 32)
                table.Add(Text.GetString(data, p, 11).Split('\0')[0], (char)data[p + 11], data[p + 16], data[p + 17]);
            for (int i = 0; i < BitConverter.ToInt32(data, 4); i++)
            {
                byte[] record = new byte[table.recordLength];
                Buffer.BlockCopy(data, table.headerLength + i * table.recordLength, record, 0, table.recordLength);
                table.Records.Add(record);
            }
            return table;
        }

        void Add(string name, char type, int length, int decimals)
        {
            Fields.Add(new Field { Name = name, Type = type, Offset = recordLength, Length = length, Decimals = decimals });
            recordLength += length;
        }

        public Field Find(string name)
        {
            Field field = Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (field == null) throw new Exception("Variable '" + name.ToUpper() + "' is not found.");
            return field;
        }

        public bool Deleted(int recno)
        {
            return Records[recno][0] == '*';
        }

        // Past the last record a field reads as blank, as FoxPro gives it at end of file.
        public object Get(int recno, Field field)
        {
            string raw = recno < Records.Count ? Text.GetString(Records[recno], field.Offset, field.Length) : new string(' ', field.Length);
            switch (field.Type)
            {
                case 'D': return raw.Trim() == "" ? null : (object)DateTime.ParseExact(raw, "yyyyMMdd", CultureInfo.InvariantCulture);
                case 'N': return raw.Trim() == "" ? 0m : decimal.Parse(raw, NumberStyles.Number, CultureInfo.InvariantCulture);
                case 'L': return "TtYy".IndexOf(raw[0]) >= 0;
                default: return raw;
            }
        }

        public void Set(int recno, Field field, object value)
        {
            string text;
            if (field.Type == 'C' && value is string) text = ((string)value).PadRight(field.Length).Substring(0, field.Length);
            else if (field.Type == 'D' && (value == null || value is DateTime)) text = value == null ? "" : ((DateTime)value).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            else if (field.Type == 'N' && value is decimal) text = ((decimal)value).ToString("F" + field.Decimals, CultureInfo.InvariantCulture).PadLeft(field.Length);
            else if (field.Type == 'L' && value is bool) text = (bool)value ? "T" : "F";
            else throw new Exception("Data type mismatch.");
            if (text.Length > field.Length) throw new Exception("Numeric overflow. Data was lost.");
            Text.GetBytes(text.PadRight(field.Length), 0, field.Length, Records[recno], field.Offset);
            if (path == null) return;
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                file.Seek(headerLength + (long)recno * recordLength, SeekOrigin.Begin);
                file.Write(Records[recno], 0, recordLength);
            }
        }

        // A cursor of the given fields, one record for each of the given records of this table.
        public DbfTable Project(List<Field> fields, IEnumerable<int> recnos)
        {
            DbfTable cursor = new DbfTable();
            fields.ForEach(f => cursor.Add(f.Name, f.Type, f.Length, f.Decimals));
            foreach (int recno in recnos)
            {
                byte[] record = new byte[cursor.recordLength];
                record[0] = (byte)' ';
                for (int i = 0; i < fields.Count; i++)
                    Buffer.BlockCopy(Records[recno], fields[i].Offset, record, cursor.Fields[i].Offset, fields[i].Length);
                cursor.Records.Add(record);
            }
            return cursor;
        }
    }
}
