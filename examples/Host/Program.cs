// The POS host's part: call a library's entry point with the input string, print its JSON reply.
//   Host.exe Epay "1#12.50"
//   Host.exe S1Opos "Scale#StandInScale#readweight"
using System;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        StringBuilder reply;
        bool done = args[0] == "Epay" ? VelraNia.Epay.DoEpayTransaction(0, args[1], out reply)
            : S1OposConnector.Main.S1OposCall(0, args[1], out reply);
        Console.WriteLine(reply);
        return done ? 0 : 1;
    }
}
