using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads the game's text data files (src/Resources/NAME.txt): tables of separated values, lists of lines, and
/// "Key&lt;tab&gt;Value" settings. Lines starting with // and empty lines are skipped.
/// </summary>
public class ConfigOperator
{
    private string m_name;
    private Dictionary<string, string> m_values;

    public ConfigOperator()
    {
    }

    public ConfigOperator(string name)
    {
        m_name = name;
    }

    public List<string[]> ReadTextTable(string text, string[] separators)
    {
        var table = new List<string[]>();
        foreach (var line in ReadLines(text))
        {
            table.Add(line.Split(separators, StringSplitOptions.RemoveEmptyEntries));
        }
        return table;
    }

    /// <summary>
    /// Gives the file's lines to the callback, or null when the file does not exist.
    /// </summary>
    public void ReadToList(Action<List<string>> callback)
    {
        var text = ResourceManager.Singleton.LoadTextFile(m_name);
        callback(text == string.Empty ? null : ReadLines(text));
    }

    public string GetStringValue(string key)
    {
        if (m_values == null)
        {
            m_values = new Dictionary<string, string>();
            foreach (var row in ReadTextTable(ResourceManager.Singleton.LoadTextFile(m_name), new[] { "\t" }))
            {
                m_values[row[0].Trim()] = row.Length > 1 ? row[1].Trim() : string.Empty;
            }
        }
        string value;
        return m_values.TryGetValue(key, out value) ? value : string.Empty;
    }

    public int GetIntValue(string key)
    {
        var value = GetStringValue(key);
        return value == string.Empty ? 0 : Convert.ToInt32(value);
    }

    private static List<string> ReadLines(string text)
    {
        var lines = new List<string>();
        using (var reader = new StringReader(text ?? string.Empty))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length > 0 && !line.StartsWith("//"))
                {
                    lines.Add(line);
                }
            }
        }
        return lines;
    }
}
