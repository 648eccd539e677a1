/*
 * Keeps server-supplied flags as string key/value pairs, parsed from text saved in DB and looked
 * up by key. The first instance built loads the saved text and becomes the shared Instance.
 * LoadServerFlag saves new text and parses it again, replacing every earlier entry.
 */
using System;
using System.Collections.Generic;

public class ServerFlag
{
    public static ServerFlag Instance;
    private Dictionary<string, string> m_serverExtend = new Dictionary<string, string>();

    public ServerFlag()
    {
        // Only the first instance parses and registers itself; later instances keep an empty map.
        if (Instance == null)
        {
            LoadServerExtend();
            Instance = this;
        }
    }

    private void LoadServerExtend()
    {
        m_serverExtend.Clear();
        var serverExtend = DB.GetString("ServerExtend");
        serverExtend.Split(',');
        if (!string.IsNullOrEmpty(serverExtend))
        {
            // Text such as "a,1|b,2" yields a→"1" and b→"2"; empty segments between bars are
            // dropped.
            var serverExtends = serverExtend.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var serverExtendItem in serverExtends)
            {
                // An item with no comma, or a key already added, throws here and is skipped while
                // the rest load.
                try
                {
                    var extendKV = serverExtendItem.Split(',');
                    m_serverExtend.Add(extendKV[0], extendKV[1]);
                }
                catch
                {
                }
            }
        }
    }

    public void LoadServerFlag(string serverdata)
    {
        DB.SetString("ServerExtend", serverdata);
        LoadServerExtend();
    }

    public int GetIntFlag(string key)
    {
        if (m_serverExtend.ContainsKey(key))
        {
            // Throws if the stored text is not an integer; an absent key gives 0.
            return Convert.ToInt32(m_serverExtend[key]);
        }

        return 0;
    }

    public bool ContainsKey(string key)
    {
        return m_serverExtend.ContainsKey(key);
    }

    public string GetStringFlag(string key)
    {
        if (m_serverExtend.ContainsKey(key))
        {
            return m_serverExtend[key];
        }

        return string.Empty;
    }

    /// <summary>The flag's value, or null when the server set none.</summary>
    public object GetConfigByName(string name)
    {
        return ContainsKey(name) ? m_serverExtend[name] : null;
    }

    public void Dump()
    {
    }
}
