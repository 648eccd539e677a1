using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

// The built host driven one command at a time through its stdin, for tests that pick their next move from what the
// screen shows (which two blocks to swap); Output keeps all it printed.
public sealed class HostSession : IDisposable
{
    public const string Area = "NGUIRootGameArea/CenterAnchor/GameArea/";
    readonly Process m_host;
    public readonly StringBuilder Output = new StringBuilder();

    /// <summary>
    /// Stdin is redirected here, and stdout by HostRun.Start. Stderr stays on the console.
    /// </summary>
    public HostSession(int seed, string dataDir = null, string cloudUrl = null)
    {
        var psi = HostRun.Start(dataDir ?? HostRun.NewDataDir(), cloudUrl, seed);
        psi.RedirectStandardInput = true;
        m_host = Process.Start(psi);
    }

    // Runs the commands (one a line), then `screen`; returns all they printed.
    public string Run(string commands)
    {
        // The trailing `screen` gives the read loop its end mark: the host prints "[screen end]"
        // after a screen. If the host exits first, ReadLine returns null and the loop stops.
        foreach (var line in (commands + "\nscreen").Split('\n'))
            m_host.StandardInput.WriteLine(line);
        var sb = new StringBuilder();
        string l;
        while ((l = m_host.StandardOutput.ReadLine()) != null && l != "[screen end]")
            sb.AppendLine(l);
        Output.Append(sb);
        return sb.ToString();
    }

    // The text of the label at path on a screen.
    public static string Label(string screen, string path) => Regex.Match(screen, Regex.Escape(path) + " label=\"([^\"]*)\"").Groups[1].Value;

    // The board on a screen: colour of each block by (x, y).
    public static Dictionary<(int x, int y), string> Board(string screen)
    {
        var board = new Dictionary<(int x, int y), string>();
        // A block seen twice keeps its last sprite.
        foreach (Match m in Regex.Matches(screen, @"GameArea/Block_(\d+)_(\d+) sprite=(\w+)"))
            board[(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))] = m.Groups[3].Value;
        return board;
    }

    // Each swap of two neighbours on the board with the colours of the lines of three or more it would make.
    public static IEnumerable<((int x, int y) a, (int x, int y) b, List<string> line)> Swaps(Dictionary<(int x, int y), string> board)
    {
        // Keys are taken in a fixed order, and OrderBy is stable, so ties in Play's sort pick the
        // same move on every run.
        foreach (var a in board.Keys.OrderBy(k => k))
            foreach (var b in new[] { (a.x + 1, a.y), (a.x, a.y + 1) })
            {
                if (!board.ContainsKey(b))
                    continue;
                // The swap is made on a copy; the board passed in stays as it was.
                var s = new Dictionary<(int x, int y), string>(board) { [a] = board[b], [b] = board[a] };
                var line = new HashSet<(int x, int y)>();
                // The whole swapped board is scanned, so lines already on it are counted too. A
                // run of four is found as two overlapping runs of three; the set keeps each cell
                // once, giving 4 cells.
                foreach (var p in s.Keys)
                    foreach (var d in new[] { (1, 0), (0, 1) })
                    {
                        var run = Enumerable.Range(0, 3).Select(i => (p.x + d.Item1 * i, p.y + d.Item2 * i)).ToList();
                        if (run.All(q => s.TryGetValue(q, out var c) && c == s[p]))
                            line.UnionWith(run);
                    }
                // One colour per cell of the lines; the list is empty when the swap makes no line.
                yield return (a, b, line.Select(q => s[q]).ToList());
            }
    }

    public static string Drag((int x, int y) a, (int x, int y) b) => $"drag {Area}Block_{a.x}_{a.y} {Area}Block_{b.x}_{b.y}";

    // The collect targets still open on the game head: colour -> count.
    public static Dictionary<string, int> Targets(string screen)
    {
        // Maps the slot digit to its colour. Counts for slots with no sprite are dropped, and two
        // slots of the same colour would throw.
        var colours = Regex.Matches(screen, @"Head/Collect(\d) sprite=(\w+)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        return Regex.Matches(screen, @"Head/Collect(\d)Num label=""(\d+)""").Where(m => colours.ContainsKey(m.Groups[1].Value))
            .ToDictionary(m => colours[m.Groups[1].Value], m => int.Parse(m.Groups[2].Value));
    }

    // Plays the stage on screen swap by swap, each making a line: to win, lines of the colours still to collect
    // first; else lines that collect as little as can be (steps run out). Stops when the board is gone, the game-end
    // window is up, or (win) the targets are met; returns the last screen.
    public string Play(bool win, int maxMoves = 40)
    {
        string screen = Run("");
        // Stops when the move counter is gone (no board) or the game-end window is up.
        for (int i = 0; i < maxMoves && screen.Contains("Head/MoveStep") && !screen.Contains("/UIGameEnd/"); i++)
        {
            var need = Targets(screen).Where(t => t.Value > 0).Select(t => t.Key).ToList();
            if (win && need.Count == 0)
                break;
            var moves = Swaps(Board(screen)).Where(m => m.line.Count > 0)
                .OrderBy(m => (win ? -1 : 1) * (10 * m.line.Count(need.Contains) + m.line.Count + m.a.y)).ToList();
            if (moves.Count == 0)
                break;
            // The wait lets the board settle before the next screen is read.
            screen = Run(Drag(moves[0].a, moves[0].b) + "\nwait 3");
        }
        return screen;
    }

    public void Dispose()
    {
        try
        {
            // The host may already have exited, so writing or closing can throw; those errors are
            // caught and ignored.
            m_host.StandardInput.WriteLine("quit");
            m_host.StandardInput.Close();
            if (!m_host.WaitForExit(30000))
                m_host.Kill();
        }
        catch (Exception e) when (e is InvalidOperationException || e is IOException)
        {
        }
        m_host.Dispose();
    }
}
