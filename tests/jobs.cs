// Each job of uvrloader, run as the example runs it, against the stand-ins that stubs/start starts.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VelmeBex;
using Xunit;

public class jobs
{
    static string ftproot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/ftproot/var/www/html/"));
    /// <summary>
    /// Created once for the whole class, and ends in "/" because paths below are joined by plain
    /// concatenation.
    /// </summary>
    static string localfolder = Directory.CreateTempSubdirectory("uvrloader").FullName + "/";
    /// <summary>
    /// Eight hex characters mark kit and item names from this run, so checks against the shared
    /// seeded database can't pass on rows from an earlier run.
    /// </summary>
    static string runid = Guid.NewGuid().ToString("N").Substring(0, 8);

    // logs in a seeded account, the settings pointed at the stand-ins, as the example does
    static uvrloader login(string username, string password)
    {
        uvrloader.ftpserver = "127.0.0.1";
        uvrloader.portaladdress = "http://127.0.0.1:8088/";
        uvrloader loader = new uvrloader();
        loader.UVRlogin(username, password);
        return loader;
    }

    // makes a bundle and its manifest in win/ and and/ of the local folder, new on each run
    static void makebundle(string name)
    {
        foreach (string file in new[] { "win/" + name, "win/" + name + ".manifest", "and/" + name, "and/" + name + ".manifest" })
        {
            // Each path starts with "win/" or "and/", so its first four characters are the folder
            // to create.
            Directory.CreateDirectory(localfolder + file.Substring(0, 4));
            // The GUID makes the bytes new on every run, so a stale remote copy fails the byte
            // comparison.
            File.WriteAllText(localfolder + file, file + " " + Guid.NewGuid());
        }
    }

    // waits a bounded time for the upload to say it is done
    static void waitalldone(uvrloader loader)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Polls every 50 ms for at most 30 seconds, so a stalled upload fails the assert below
        // instead of hanging like the example's unbounded loop.
        while (loader.statusprogress != "All Done" && watch.Elapsed.TotalSeconds < 30)
        {
            Thread.Sleep(50);
        }
        Assert.Equal("All Done", loader.statusprogress);
    }

    // the remote folder of the FTP root holds the same bytes as the local files
    static void assertuploaded(string remotefolder, params string[] localfiles)
    {
        foreach (string localfile in localfiles)
        {
            // Only the file name is kept on the remote side, so "win/uvrplaza" is expected at
            // remotefolder + "uvrplaza".
            Assert.Equal(File.ReadAllBytes(localfolder + localfile), File.ReadAllBytes(ftproot + remotefolder + Path.GetFileName(localfile)));
        }
    }

    [Fact]
    public void loginfillstheaccountanditsenvironments()
    {
        uvrloader loader = login("velme", "velmepass");
        Assert.True(loader.loggedin);
        Assert.Equal(1, loader.accountid);
        Assert.Equal("Velme", loader.nickname);
        Assert.Equal(new[] { "uvrplaza", "velmeloft" }, loader.environmentname);
        Assert.Equal(new[] { -1, 1 }, loader.environmentaccountid);
    }

    [Fact]
    public void loginwithawrongpasswordfails()
    {
        Assert.False(login("velme", "wrong").loggedin);
    }

    [Fact]
    public async Task itemsaddedtoakitshowupinitemkits()
    {
        uvrloader loader = login("velme", "velmepass");
        // Awaited so the kit rows exist before the list is read.
        await uvrloader.UVRitemstokitdbadd(new[] { "chair", "lamp" }, "kit " + runid, loader.accountid);
        loader.UVRitemkitslist(loader.accountid);
        Assert.Contains("kit " + runid, loader.itemkitname);

        // A second seeded account with no kits shows that the list is filtered by the account id
        // passed in.
        uvrloader nokits = login("bex", "bexpass");
        nokits.UVRitemkitslist(nokits.accountid);
        Assert.Empty(nokits.itemkitname);
    }

    [Fact]
    public void uploadbothputsthebundleintothepublicfolders()
    {
        uvrloader loader = login("velme", "velmepass");
        makebundle("uvrplaza");
        // Option "3" is expected to send both platforms into the public winbundle/ and andbundle/
        // folders.
        loader.UVRUpload("uvrplaza", "3", localfolder);
        waitalldone(loader);
        assertuploaded("winbundle/", "win/uvrplaza", "win/uvrplaza.manifest");
        assertuploaded("andbundle/", "and/uvrplaza", "and/uvrplaza.manifest");
    }

    [Fact]
    public void uploadwindowsorandroidalonegoesintotheaccountsfolder()
    {
        // Removed first so the check after option "1" shows no Android copy was written;
        // File.Delete doesn't throw when the file is missing.
        File.Delete(ftproot + "andwinusers/andbundle/velmeloft");
        makebundle("velmeloft");
        uvrloader loader = login("velme", "velmepass");
        loader.UVRUpload("velmeloft", "1", localfolder);
        waitalldone(loader);
        assertuploaded("andwinusers/winbundle/", "win/velmeloft", "win/velmeloft.manifest");
        Assert.False(File.Exists(ftproot + "andwinusers/andbundle/velmeloft"));

        // A new login for the second upload: the old loader's statusprogress already reads All
        // Done, which would end the wait at once.
        loader = login("velme", "velmepass");
        loader.UVRUpload("velmeloft", "2", localfolder);
        waitalldone(loader);
        assertuploaded("andwinusers/andbundle/", "and/velmeloft", "and/velmeloft.manifest");
    }

    [Fact]
    public void itemkituploadputstexturesthekitandthebundle()
    {
        uvrloader loader = login("velme", "velmepass");
        string[] items = { "chair" + runid, "lamp" + runid };
        foreach (string item in items)
        {
            File.WriteAllText(localfolder + item + ".png", item + " " + Guid.NewGuid());
        }
        makebundle("velmeloft");
        // Arguments follow the example's mapping: items, texture folder, kit name, bundle name,
        // bundle folder, option.
        loader.UVRtexturebuildkupload(items, localfolder, "garden " + runid, "velmeloft", localfolder, "1");
        waitalldone(loader);
        assertuploaded("utopiantexture/1/", items[0] + ".png", items[1] + ".png");
        loader.UVRitemkitslist(loader.accountid);
        Assert.Contains("garden " + runid, loader.itemkitname);
        assertuploaded("andwinusers/winbundle/", "win/velmeloft", "win/velmeloft.manifest");
    }
}
