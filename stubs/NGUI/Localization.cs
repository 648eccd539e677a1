// Stand-in for NGUI's Localization (Tasharen NGUI): key -> text for the current language, read from the CSV text asset
// "Localization" (first line `KEY,English,Chinese,...`, then one key a line; values may be quoted, "" is a quote).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    // language -> key -> text
    static Dictionary<string, Dictionary<string, string>> s_tables;
    static string s_language;

    public static string language
    {
        get
        {
            Load();
            return s_language;
        }
        set
        {
            Load();
            s_language = value;
        }
    }

    // The text of key in the current language, else the key itself.
    public static string Get(string key)
    {
        Load();
        Dictionary<string, string> table;
        string text;
        if (key != null && s_language != null && s_tables.TryGetValue(s_language, out table) && table.TryGetValue(key, out text))
            return text;
        return key;
    }

    // Loads another table of the same CSV form (e.g. sent by the server) over the loaded one and selects languageName.
    public static void Set(string languageName, byte[] bytes)
    {
        Load();
        Read(Encoding.UTF8.GetString(bytes));
        s_language = languageName;
    }

    static void Load()
    {
        if (s_tables != null) return;
        s_tables = new Dictionary<string, Dictionary<string, string>>();
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        string first = asset != null ? Read(asset.text) : null;
        if (s_language == null) s_language = first;
    }

    // Adds the rows of one CSV text; returns its first language.
    static string Read(string csv)
    {
        List<List<string>> rows = ReadCsv(csv);
        if (rows.Count == 0) return null;
        List<string> header = rows[0];
        for (int r = 1; r < rows.Count; ++r)
        {
            List<string> row = rows[r];
            if (row.Count == 0 || row[0].Length == 0) continue;
            for (int c = 1; c < header.Count && c < row.Count; ++c)
            {
                Dictionary<string, string> table;
                if (!s_tables.TryGetValue(header[c], out table)) s_tables[header[c]] = table = new Dictionary<string, string>();
                table[row[0]] = row[c].Replace("\\n", "\n");
            }
        }
        return header.Count > 1 ? header[1] : null;
    }

    static List<List<string>> ReadCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;
        int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
        for (; i < text.Length; ++i)
        {
            char ch = text[i];
            if (quoted)
            {
                if (ch != '"') cell.Append(ch);
                else if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); ++i; }
                else quoted = false;
            }
            else if (ch == '"') quoted = true;
            else if (ch == ',') { row.Add(cell.ToString()); cell.Length = 0; }
            else if (ch == '\n' || ch == '\r')
            {
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                row.Add(cell.ToString()); cell.Length = 0;
                rows.Add(row);
                row = new List<string>();
            }
            else cell.Append(ch);
        }
        if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString()); rows.Add(row); }
        return rows;
    }
}
