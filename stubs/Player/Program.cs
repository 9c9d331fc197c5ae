// The engine player's stand-in: loads the game, calls its start methods and runs frames at a
// fixed 1/30 s, fed by console commands read one a line from standard input:
//   wait S | press KEY | hold KEY S | type TEXT | click TEXT | click X Y | drag X1 Y1 X2 Y2 | screen | quit
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

static class Player
{
    static int Frames(string s) => Math.Max(1, (int)Math.Round(double.Parse(s, CultureInfo.InvariantCulture) / EngineLoop.Step));

    static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
    static double nextAt;

    // Frames keep real time, as a player's do, so the game's threads and the network keep pace.
    static void Run(int frames)
    {
        for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
        {
            double wait = nextAt - clock.Elapsed.TotalSeconds;
            if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            nextAt = Math.Max(nextAt, clock.Elapsed.TotalSeconds - EngineLoop.Step) + EngineLoop.Step;
            EngineLoop.Frame();
        }
    }

    static int Main()
    {
        EngineLoop.Start(Assembly.Load("SelvaNex"));
        EngineLoop.Frame();
        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                switch (cmd)
                {
                    case "wait": Run(Frames(arg)); break;
                    case "press": Device.Hold(Enum.Parse<KeyCode>(arg, true), 1); Run(1); break;
                    case "hold":
                        var parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        int n = Frames(parts[1]);
                        Device.Hold(Enum.Parse<KeyCode>(parts[0], true), n); Run(n); break;
                    case "type": Device.Type(arg); Run(1); break;
                    case "click": Click(arg); break;
                    case "drag":
                        var d = Array.ConvertAll(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries), v => float.Parse(v, CultureInfo.InvariantCulture));
                        Device.Drag(new Vector2(d[0], d[1]), new Vector2(d[2], d[3])); Run(1); break;
                    case "screen": PrintScreen(); break;
                    case "quit": Application.Quit(); break;
                    default: Console.WriteLine($"? unknown command: {cmd}"); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"? {line}: {e.Message}");
            }
        }
        if (!EngineLoop.QuitRequested) Application.Quit();
        EngineLoop.Quit();
        return 0;
    }

    static void Click(string arg)
    {
        var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
        {
            Device.Click(new Vector2(x, y));
            Run(1);
            return;
        }
        // The control last drawn with that text.
        Rect? found = null;
        foreach (var (text, rect) in Device.Texts) if (text == arg) found = rect;
        if (found == null) { Console.WriteLine($"? nothing drawn with the text: {arg}"); return; }
        Device.Click(found.Value.center);
        Run(1);
    }

    static void PrintScreen()
    {
        Console.WriteLine($"--- frame {Time.frameCount}, {Time.time:F1} s ---");
        var texts = new System.Collections.Generic.List<(string text, Rect rect)>(Device.Texts);
        texts.Sort((a, b) => a.rect.y != b.rect.y ? a.rect.y.CompareTo(b.rect.y) : a.rect.x.CompareTo(b.rect.x));
        foreach (var (text, r) in texts)
            Console.WriteLine($"[{r.x:F0},{r.y:F0} {r.width:F0}x{r.height:F0}] {text.Replace("\n", " / ")}");
    }
}
