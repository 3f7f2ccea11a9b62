// The caller's part, as the editor window does it: logs in, then runs one job.
//  dotnet run --project example -- <username> <password> [kits | upload ... | kit ...]
using System;
using System.Linq;
using System.Threading;
using VelmeBex;

// the stand-ins on this machine
uvrloader.ftpserver = "127.0.0.1";
uvrloader.portaladdress = "http://127.0.0.1:8088/";

uvrloader loader = new uvrloader();
loader.UVRlogin(args[0], args[1]);
if (!loader.loggedin)
{
    return 1;
}
// A missing third argument gives the empty command, which only prints the account and its
// environments.
string command = args.Length > 2 ? args[2] : "";
if (command == "")
{
    Console.WriteLine("nickname: " + loader.nickname + " account id: " + loader.accountid);
    for (int k = 0; k < loader.environmentname.Length; k++)
    {
        Console.WriteLine("environment: " + loader.environmentname[k] + " account id: " + loader.environmentaccountid[k]);
    }
}
if (command == "kits")
{
    loader.UVRitemkitslist(loader.accountid);
    foreach (string kitname in loader.itemkitname)
    {
        Console.WriteLine("item kit: " + kitname);
    }
}
if (command == "upload")
{
    // upload <bundle name> <1|2|3> <bundle folder>
    loader.UVRUpload(args[3], args[4], args[5]);
}
// The call takes the items from the ninth argument on, then texture folder, kit name, bundle name,
// bundle folder and the 1|2|3 choice, unlike the command-line order.
if (command == "kit")
{
    // kit <kit name> <texture folder> <bundle name> <1|2|3> <bundle folder> <item>...
    loader.UVRtexturebuildkupload(args.Skip(8).ToArray(), args[4], args[3], args[5], args[7], args[6]);
}
if (command == "upload" || command == "kit")
{
    // Waits without a time limit until the status reads exactly "All Done"; 0 is returned only
    // after that.
    while (loader.statusprogress != "All Done")
    {
        Thread.Sleep(100);
    }
}
return 0;
