// The merchant program's part: registers an IMPOS that prints every response, then calls the SDK.
//   dotnet run --project example -- <data> <mid> <tid> <amount> <requestType> <ENVIRONMENT> <otherURL>
//   dotnet run --project example -- dongle
using System;
using TelveLix;

class Program : IMPOS
{
    public void onResponse(String response)
    {
        Console.WriteLine("IMPOS:: " + response);
    }

    static void Main(string[] args)
    {
        PlugNPlay sdk = PlugNPlay.getInstance();
        sdk.onResponse(new Program());
        if (args.Length == 1 && args[0] == "dongle")
        {
            sdk.getDongleId();
        }
        else if (args.Length == 7)
        {
            Console.WriteLine("doTransaction returned: " + sdk.doTransaction(args[0], args[1], args[2], args[3], args[4], args[5], args[6]));
        }
        else
        {
            Console.WriteLine("usage: example <data> <mid> <tid> <amount> <requestType> <ENVIRONMENT> <otherURL> | example dongle");
        }
    }
}
