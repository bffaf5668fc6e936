// Stand-in for the phone and its renderer: runs the real app (as the Android MainApplication
// starts it) in a text console. Each command acts on the screen's controls as a finger would and
// prints the screen once the app is idle. TORRIVAN_HOST_DATA names the device's storage folder.
using Host;

Console.OutputEncoding = System.Text.Encoding.UTF8;
using var phone = PhoneHost.Start(log: Console.WriteLine);
Console.WriteLine(phone.Run("help"));
Console.WriteLine(phone.Show());
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    if (line.Trim().Length > 0) Console.WriteLine(phone.Run(line));
}
