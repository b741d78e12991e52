// Stand-in for a phone launching MelneLin: does what Android does at launch (creates MainApplication,
// which builds the app through CreateMauiApp, then MainActivity and its OnCreate) and keeps the UI
// thread running until the app quits. The phone prints each page, popup, alert, dialog and toast as
// it is shown and answers alerts with their accept button. Console input moves the probe:
//   lower <m> | pull <m> [seconds] | turn | quit
using System.Globalization;
using StandIn;

Phone.Launch<MelneLin.MainApplication, MelneLin.MainActivity>();
Console.WriteLine("probe commands: lower <m> | pull <m> [seconds] | turn | quit");

_ = Task.Run(() =>
{
    while (Console.ReadLine() is { } line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) continue;
        double Number(int i) => double.Parse(words[i], CultureInfo.InvariantCulture);
        try
        {
            switch (words[0])
            {
                case "lower": Probe.LowerTo(Number(1)); break;
                case "pull": _ = Probe.Pull(Number(1), words.Length > 2 ? TimeSpan.FromSeconds(Number(2)) : null); break;
                case "turn": Probe.Turn(); break;
                case "quit": Phone.Stop(); return;
                default: Console.WriteLine("probe commands: lower <m> | pull <m> [seconds] | turn | quit"); break;
            }
        }
        catch (Exception ex) when (ex is FormatException or IndexOutOfRangeException) { Console.WriteLine("? " + line); }
    }
});

await Phone.Ended;
