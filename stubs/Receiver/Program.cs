// The receiver stand-in's console: starts a Receiver, writes its port into ComPort.txt in the
// folder given as the argument, prints each frame it receives and takes typed commands.
using System;
using System.IO;
using ReceiverStub;

using (var receiver = new Receiver())
{
    var folder = args.Length > 0 ? args[0] : ".";
    var comPortFile = Path.Combine(folder, "ComPort.txt");
    File.WriteAllText(comPortFile, receiver.PortName + "|230400" + Environment.NewLine);
    receiver.FrameReceived += frame => Console.WriteLine("received " + frame);
    Console.WriteLine("Receiver on " + receiver.PortName + ", written to " + Path.GetFullPath(comPortFile));
    Console.WriteLine("Commands: login <uid> <battery byte>, key <uid> <button>, alive <uid>, off <uid>, quit");
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.Length > 0 ? words[0] : string.Empty)
            {
                case "login":
                    Console.WriteLine("sent " + receiver.Login(uint.Parse(words[1]), byte.Parse(words[2])));
                    break;
                case "key":
                    Console.WriteLine("sent " + receiver.Key(uint.Parse(words[1]), Enum.Parse<HardwareButton>(words[2], true)));
                    break;
                case "alive":
                    Console.WriteLine("sent " + receiver.Alive(uint.Parse(words[1])));
                    break;
                case "off":
                    Console.WriteLine("sent " + receiver.Off(uint.Parse(words[1])));
                    break;
                case "quit":
                    return;
                default:
                    Console.WriteLine("Commands: login <uid> <battery byte>, key <uid> <button>, alive <uid>, off <uid>, quit");
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
        {
            Console.WriteLine("Could not read that: " + e.Message);
        }
    }
}
