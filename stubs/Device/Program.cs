// Stand-in for the phone: `dotnet run --project stubs/Device [-- --api URL]`, then one command a line.
using RaltaBex.Device;

var api = args.SkipWhile(a => a != "--api").Skip(1).FirstOrDefault();
var phone = new Phone(api);
phone.Start();
Console.WriteLine(phone.Execute("screen"));

string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == "quit")
    {
        break;
    }
    Console.WriteLine(phone.Execute(line));
}
phone.Stop();
