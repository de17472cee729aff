// Each argument ID/Path is a machine, each input line a frame.
var scene = new Scene();
// Each argument is split at '/' into two parts for AddMachine; an argument without '/' throws, and
// a repeated argument makes ToDictionary throw.
var values = args.ToDictionary(arg => arg, arg => scene.AddMachine(arg.Split('/')[0], arg.Split('/')[1]));
var service = scene.Start(Console.WriteLine);
while (Console.ReadLine() is { } line)
{
    // "Update" is sent once per input line, before that line's command runs.
    scene.Host.SendMessage("Update");
    if (line == "start") service.StartPlayback();
    else if (line == "stop") service.StopPlayback();
    else if (line.StartsWith("play ")) service.SetPlayback(line[5..]);
    else service.ApplyJson(line);
    // Each machine's current value is printed after the line's command runs.
    foreach (var (name, value) in values) Console.WriteLine($"{name} = {value.Value}");
}
