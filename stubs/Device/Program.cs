// Stand-in for the phone's screen and fingers: starts the app, reads one command a line and prints the screen after each; "quit" ends.
// As on Xamarin.Android, what the app writes to the console goes to the log (standard error).
var screen = System.Console.Out;
System.Console.SetOut(System.Console.Error);
var phone = new Device.Phone();
screen.WriteLine(phone.Run("screen"));
string line;
while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
{
	screen.WriteLine(phone.Run(line));
}
