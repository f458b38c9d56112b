// The device stand-in's console start: starts the app on a device whose files are under ~/.zalvitra-device,
// then carries out one command a line from standard input and prints the screen after each.
using System;
using System.IO;
using DeviceStandIn;

var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalvitra-device");
var device = new Device(Path.Combine(folder, "files"), Path.Combine(folder, "sdcard"));
Console.Write(device.Start(typeof(Zalvitra.MainActivity).Assembly));
for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
    Console.Write(device.Command(line));
