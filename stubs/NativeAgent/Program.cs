// A plain stand-in for the native agent, the host program that starts the dashboard and drives it
// over XDMessaging channels. It prints what the dashboard sends, answers its heartbeats, and sends
// each line typed on its standard input to the dashboard. It plays no session of its own.
using System;
using XDMessaging;

if (args.Length == 0)
{
    Console.WriteLine("usage: NativeAgent <session key> [ProcessOwner value] [apptype value]");
    return 1;
}

// The same suffix that MainWindow builds: the session key, then the owner and the app type.
string suffix = string.Concat(args);
string receiveChannel = "Agent.Native.ReceiveChannel.FromUI" + suffix; //No I18N
string sendChannel = "Agent.Native.SendChannel.ToUI" + suffix; //No I18N

XDBroadcast broadcaster = new XDBroadcast();
XDListener listener = new XDListener();
listener.MessageReceived += (sender, e) =>
{
    string message = e.DataGram.Message.TrimEnd('\0');
    Console.WriteLine("<< " + message);
    if (message == "AGENTUI 2 0 HB") //No I18N
    {
        broadcaster.SendToChannel(sendChannel, "NATIVEAGENT 2 0 HB"); //No I18N
    }
};
listener.RegisterChannel(receiveChannel);
Console.WriteLine("Listening on " + receiveChannel + ", sending to " + sendChannel);

string line;
while ((line = Console.ReadLine()) != null)
{
    int result = broadcaster.SendToChannel(sendChannel, line.Replace("\\n", "\n"));
    Console.WriteLine(">> " + result);
}
return 0;
