/*
 * Holds a set of banned words read from the BadWords config and checks strings against it. Both
 * stored words and candidate text go through ToDBC, which turns full-width ASCII into half-width
 * and lowercases it. Each substring is then matched both as-is and with only its CJK ideographs
 * kept. IsLegal rejects a string if any substring matches. ReplaceBadWord masks every matching
 * span, checking spans only up to the longest stored word. isInitFinished becomes true when the
 * config callback runs, even if the list is null.
 */
using System.Text;
using UnityEngine;
using System.Collections.Generic;
public class FilterWord
{
    private ConfigOperator m_config = new ConfigOperator("BadWords");

    private HashSet<string> m_wordSet = new HashSet<string>();
    private int m_maxLength = 0;
    /// <summary>
    /// Holds the first instance created; later instances still load their own word set.
    /// </summary>
    public static FilterWord Instance = null;
    public static bool isInitFinished = false;
    public FilterWord()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        m_config.ReadToList((badwords) =>
        {
            if (badwords != null)
            {
                LoadDictionary(badwords);
            }
            isInitFinished = true;
        });
    }

    bool isCHS(char character)
    {
        return (int)(character) >= 0x4E00 && (int)(character) <= 0x9FA5;
    }

    bool isNum(char character)
    {
        return (int)(character) >= 48 && (int)(character) <= 57;
    }

    bool isAlphabet(char character)
    {
        return ((int)(character) >= 97 && (int)(character) <= 122) || ((int)(character) >= 65 && (int)(character) <= 90);
    }

    /// <summary>
    /// 12288 is the full-width space and maps to a normal space. Codes 65281–65374 shift down by
    /// 65248 to ASCII, so full-width 'Ａ' (65313) becomes 'A' (65) and then 'a'.
    /// </summary>
    string ToDBC(string input)
    {
        char[] c = input.ToCharArray();
        for (int i = 0; i < c.Length; ++i)
        {
            if (c[i] == 12288)
            {
                c[i] = (char)32;
            }
            else if (c[i] > 65280 && c[i] < 65375)
            {
                c[i] = (char)(c[i] - 65248);
            }
        }
        return new string(c).ToLower();
    }

    void LoadDictionary(List<string> badwords)
    {
        for (int i = 0; i < badwords.Count; ++i)
        {
            string word = badwords[i];
            if (string.IsNullOrEmpty(word))
                continue;
            string dbcWord = ToDBC(word);
            if (!m_wordSet.Contains(dbcWord))
            {
                m_wordSet.Add(dbcWord);
            }
            if (word.Length > m_maxLength)
                m_maxLength = word.Length;
        }
    }

    /// <summary>
    /// Tests all substrings with no length cap, so the cost grows with the square of the source
    /// length.
    /// </summary>
    public bool IsLegal(string source)
    {

        for (int i = 0; i < source.Length; ++i)
        {
            for (int j = i + 1; j <= source.Length; ++j)
            {
                if (!IsLegal(source, i, j - i))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// The second lookup drops every non-ideograph character, so two banned ideographs split by a
    /// digit or letter still match.
    /// </summary>
    bool IsLegal(string source, int index, int length)
    {
        string word = ToDBC(source.Substring(index, length));
        if (m_wordSet.Contains(word))
        {
            return false;
        }
        StringBuilder newWord = new StringBuilder();
        for (int i = 0; i < word.Length; ++i)
        {
            if (isCHS(word[i]))
            {
                newWord.Append(word[i]);
            }
        }
        word = newWord.ToString ();
        if (m_wordSet.Contains(word))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Works on a copy of the source; every character of each illegal span is replaced. Spans
    /// longer than m_maxLength are skipped.
    /// </summary>
    public string ReplaceBadWord(string source, char replaceChar)
    {
        char[] s = new char[source.Length];
        for (int i = 0; i < source.Length; ++i)
        {
            s[i] = source[i];
        }
        for (int i = 0; i < source.Length; ++i)
        {
            for (int j = i + 1; j <= source.Length; ++j)
            {
                if (j - i > m_maxLength)
                    break;
                if (!IsLegal(source, i, j - i))
                {
                    for (int k = i; k < j; ++k)
                    {
                        s[k] = replaceChar;
                    }
                }
            }
        }
        return new string(s);
    }
}
