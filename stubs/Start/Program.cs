// Stand-in for a phone launching MelneLin: does what Android does at launch (creates MainApplication,
// which builds the app through CreateMauiApp, then MainActivity and its OnCreate) and keeps the UI
// thread running until the app quits. The phone prints each page, popup, alert, dialog and toast as
// it is shown and answers alerts with their accept button. Console input is the phone's user: touches
// on its screen (TouchScreen), a QR code held to its camera, and the probe moved on its cable:
//   show | tap <text> | hold <text> | type <n> <text> | check <text> | step <value> | back | scan <text> | wait <text>
//   lower <m> | pull <m> [seconds] | turn | quit
using System.Globalization;
using StandIn;

const string Commands = "commands: show | tap <text> | hold <text> | type <n> <text> | check <text> | step <value> | back | scan <text> | wait <text>\n" +
    "          lower <m> | pull <m> [seconds] | turn | quit";

Phone.Launch<MelneLin.MainApplication, MelneLin.MainActivity>();
Console.WriteLine(Commands);

_ = Task.Run(async () =>
{
    while (Console.ReadLine() is { } line)
    {
        var parts = line.Trim().Split(' ', 2);
        var text = parts.Length > 1 ? parts[1].Trim() : "";
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        double Number(int i) => double.Parse(words[i], CultureInfo.InvariantCulture);
        try
        {
            switch (parts[0])
            {
                case "": break;
                case "show": Console.WriteLine(TouchScreen.Show()); break;
                case "tap": TouchScreen.Tap(text); break;
                case "hold": await TouchScreen.HoldAsync(text); break;
                case "type": TouchScreen.Type(int.Parse(words[0], CultureInfo.InvariantCulture), text.Split(' ', 2) is [_, var typed] ? typed : ""); break;
                case "check": TouchScreen.Check(text); break;
                case "step": TouchScreen.Step(Number(0)); break;
                case "back": TouchScreen.Back(); break;
                case "scan": if (!await TouchScreen.ScanAsync(text)) Console.WriteLine("the camera read no code"); break;
                case "wait":
                    if (!await TouchScreen.WaitForAsync(text, TimeSpan.FromSeconds(20)))
                        throw new InvalidOperationException($"\"{text}\" not shown after 20 s");
                    break;
                case "lower": Probe.LowerTo(Number(0)); break;
                case "pull": _ = Probe.Pull(Number(0), words.Length > 1 ? TimeSpan.FromSeconds(Number(1)) : null); break;
                case "turn": Probe.Turn(); break;
                case "quit": Phone.Stop(); return;
                default: Console.WriteLine(Commands); break;
            }
        }
        catch (Exception ex) when (ex is FormatException or IndexOutOfRangeException) { Console.WriteLine("? " + line); }
        catch (Exception ex) { Console.WriteLine(ex.Message); Console.WriteLine(TouchScreen.Show()); }
    }
});

await Phone.Ended;
