// Stand-in for the browser that hosts the Silverlight 1.1 plug-in: it loads the game's page,
// prints its text picture, and after each command read from standard input prints it again.
using System;
using System.Windows.Input;
using Silverlight;

BrowserHost aHost = new BrowserHost();
aHost.Load(new Minefield.Page());
Console.Write(aHost.Draw());
string aLine;
while ((aLine = Console.ReadLine()) != null)
{
    try
    {
        switch (aLine.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            case ["click", string aX, string aY]:
                aHost.Click(double.Parse(aX), double.Parse(aY));
                break;
            case ["right", string aX, string aY]:
                aHost.CallScript("PageReference", "RightMouseButtonDown", aX, aY);
                break;
            case ["down", string aKey]:
                aHost.PressKey(Enum.Parse<Key>(aKey));
                break;
            case ["up", string aKey]:
                aHost.ReleaseKey(Enum.Parse<Key>(aKey));
                break;
            case ["wait", string aSeconds]:
                aHost.Wait(double.Parse(aSeconds));
                break;
            default:
                throw new FormatException();
        }
        Console.Write(aHost.Draw());
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException)
    {
        Console.WriteLine("Commands: click X Y, right X Y, down KEY, up KEY (Ctrl or Shift), wait SECONDS");
    }
}
