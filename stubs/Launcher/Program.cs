// The phone: a stand-in for an Android device that runs Peldaria's Android head here. It shows
// the current page as text and takes the user's commands from standard input (see README).
using System;
using System.IO;
using Peldaria.Droid;
using Peldaria.Launcher;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

string data = Environment.GetEnvironmentVariable("PELDARIA_DATA");
if (string.IsNullOrEmpty(data))
    data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".peldaria");
data = Directory.CreateDirectory(data).FullName;
// The device's folders: LocalApplicationData holds the databases, MyDocuments the crash log.
Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
Environment.SetEnvironmentVariable("HOME", data);
Directory.CreateDirectory(Path.Combine(data, "Documents"));

var looper = MainLooper.Instance;
looper.Post(_ => new MainActivity().PerformCreate(null), null);
looper.WaitIdle();
looper.Send(_ => Screen.Show(), null);

string line;
while ((line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line))
        continue;
    Console.WriteLine("> " + line.Trim());
    looper.Send(_ => Screen.Run(line.Trim()), null);
    looper.WaitIdle();
    looper.Send(_ => Screen.Show(), null);
}

looper.Send(_ => Application.Current.SendSleep(), null);
looper.WaitIdle();
return 0;
