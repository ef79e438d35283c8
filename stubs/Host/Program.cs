// The stand-in host: does the Silverlight plug-in's part for a headless run of ZendeTia. It starts the App as an
// installed out-of-browser application with elevated trust (options change that), runs the dispatcher, prints the
// visible tree once, then reads host input from standard input, one command a line, and closes the main window
// when standard input ends.
//
//   dump                       print the visible tree          messages        print the messages shown so far
//   click <target>             left click                      rightclick <target>, doubleclick <target>
//   type <target> <text>       type text                       key <target|-> <Key> [Ctrl|Shift|Alt]
//   answer OK|Cancel           the next message box's answer   file <path>     the next file picked in a dialog
//   drop <target> <path>...    drop files                      drag <from> <to>
//   down <target> <x,y>        left button down at a point     move <x,y>, up <x,y>   the mouse moved, button up
//   wait <ms>                  let timers and background work run
//   close                      close the main window           closewindow     the close button of the top child window
// A target is an element's x:Name, text:<shown text> (with spaces only where it is the last argument), or
// type:<type name> (the last such element on screen), looked for in the topmost window (popup) first.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StandIn;

static class Program
{
    static int Main(string[] args)
    {
        var options = new HostOptions
        {
            OutOfBrowser = !args.Contains("--in-browser"),
            Installed = !args.Contains("--not-installed"),
            ElevatedTrust = !args.Contains("--no-elevated-trust"),
            UpdateAnswer = args.Contains("--update=downloaded") ? UpdateAnswer.UpdateDownloaded
                : args.Contains("--update=unsupported") ? UpdateAnswer.PlatformNotSupported : UpdateAnswer.NoUpdate,
        };
        Host.Start(() => new ZendeTia.App(), options);
        Console.Write(Host.Dump());
        int shown = PrintNew(0);
        string line;
        while (Host.IsRunning && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(line.Trim()); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            shown = PrintNew(shown);
        }
        if (Host.IsRunning) Application.Current.MainWindow.Close();
        Host.DoEvents();
        PrintNew(shown);
        Console.WriteLine(Host.IsRunning ? "(the main window stays open)" : "(the main window is closed)");
        return Host.UnhandledExceptions.Count == 0 ? 0 : 1;
    }

    static int PrintNew(int shown)
    {
        foreach (var m in Host.Messages.Skip(shown)) Console.WriteLine("[message] " + m);
        foreach (var e in Host.UnhandledExceptions) Console.Error.WriteLine("[unhandled] " + e);
        Host.UnhandledExceptions.Clear();
        return Host.Messages.Count;
    }

    static UIElement Target(string target)
    {
        if (target == "-") return FocusManager.GetFocusedElement() as UIElement ?? throw new InvalidOperationException("Nothing has the focus");
        var onScreen = Host.Roots.Reverse().SelectMany(Host.Descendants).Where(Host.IsVisible).ToList(); // topmost window first
        var found = target.StartsWith("text:")
            ? onScreen.FirstOrDefault(e => Shown(e) == target.Substring(5))
            : target.StartsWith("type:") ? onScreen.LastOrDefault(e => e.GetType().Name == target.Substring(5))
            : onScreen.OfType<FrameworkElement>().FirstOrDefault(e => e.Name == target);
        return found ?? throw new InvalidOperationException("Nothing on screen is " + target);
    }

    static string Shown(UIElement e) => e switch
    {
        TextBlock t => t.Text,
        TextBox t => t.Text,
        ContentControl c => c.Content is string || c.Content is ValueType ? Convert.ToString(c.Content, System.Globalization.CultureInfo.InvariantCulture) : null,
        _ => null,
    };

    static Point At(string xy) => new Point(double.Parse(xy.Split(',')[0], System.Globalization.CultureInfo.InvariantCulture),
        double.Parse(xy.Split(',')[1], System.Globalization.CultureInfo.InvariantCulture));

    static void Run(string line)
    {
        var parts = line.Split(' ', 3);
        string Arg(int i) => parts.Length > i ? parts[i] : throw new InvalidOperationException("Missing argument in: " + line);
        string Rest() => line.Substring(parts[0].Length).Trim();
        switch (parts[0])
        {
            case "dump": Console.Write(Host.Dump()); break;
            case "messages": Host.Messages.ForEach(m => Console.WriteLine("[message] " + m)); break;
            case "click": Input.Click(Target(Rest())); break;
            case "rightclick": Input.RightClick(Target(Rest())); break;
            case "doubleclick": Input.DoubleClick(Target(Rest())); break;
            case "type": Input.Type((Control)Target(Arg(1)), Arg(2)); break;
            case "key":
                var keyParts = Arg(2).Split(' ');
                var modifiers = keyParts.Skip(1).Aggregate(ModifierKeys.None, (m, k) => m | (k == "Ctrl" ? ModifierKeys.Control : Enum.Parse<ModifierKeys>(k)));
                Input.PressKey(Target(Arg(1)), Enum.Parse<Key>(keyParts[0]), modifiers);
                break;
            case "answer": Input.AnswerMessageBox(Enum.Parse<MessageBoxResult>(Arg(1))); break;
            case "file": Input.PickFile(Path.GetFullPath(line.Substring(5).Trim())); break;
            case "drop": Input.DropFiles(Target(Arg(1)), Arg(2).Split(' ').Select(Path.GetFullPath).ToArray()); break;
            case "drag": Input.Drag(Target(Arg(1)), Target(Arg(2))); break;
            case "down": Input.MouseDown(Target(Arg(1)), At(Arg(2))); break;
            case "move": Input.MouseMove(At(Arg(1))); break;
            case "up": Input.MouseUp(At(Arg(1))); break;
            case "wait": Host.Wait(int.Parse(Arg(1))); break;
            case "close": Application.Current.MainWindow.Close(); Host.DoEvents(); break;
            case "closewindow": Input.CloseWindow(Host.OpenWindows.Last()); break;
            default: throw new InvalidOperationException("Unknown command " + parts[0]);
        }
    }
}
