using System;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using System.Collections.Generic;



namespace VelmeBex
{
    /// <summary>
    /// holds the login state of one user (account id, nickname, environment list) and runs the
    /// portal requests and FTP uploads that depend on it.
    /// </summary>
    public class uvrloader
    {

        /// <summary>
        /// text for the user. The upload methods set it to "All Done" when their last file
        /// finishes.
        /// </summary>
        public string statusprogress = "";
        /// <summary>
        /// environmentname and environmentaccountid are parallel: index k in one belongs to index k
        /// in the other.
        /// </summary>
        public string[] environmentname;
        public int[] environmentaccountid;
        public string[] itemkitname;
        public string nickname;
        public bool loggedin = false;
        public int accountid;
        // the FTP server and the portal's base address, a caller points them at its servers
        public static string ftpserver = "203.0.113.10";
        /// <summary>
        /// endpoint names are appended straight after portaladdress, so it must end with "/".
        /// </summary>
        public static string portaladdress = "https://www.uploader-portal.example/";

        // wrapper call to start a upload
        //  the type of upload depends on the parameter called initialPath
        //  single upload if initialPath=1 windows ; if initialPath=2  android
        //  both uploads if initialPath=3 windows and android
        //  filepath is the full path to the files
        public void UVRUpload(string filename, string initialPath, string filepath)
        {
            //we need the account id based on the file name

            int winorand = 0;
            int acountpointer = 0;
            int environmentpointer = 0;
            int acountid = 0;

            // environmentname and environmentaccountid are read at the same index. If the name
            // appears more than once the last match wins. If it never appears, acountid stays 0,
            // which picks the andwinusers folders below.
            foreach (string tempname in environmentname)
            {

                if (tempname == filename)
                {
                    acountpointer = environmentpointer;
                    acountid = environmentaccountid[environmentpointer];

                }
                environmentpointer++;
            }
            // now acountpointer i the pos of the right one and acountid is the right account do to the file naming
            //convention. the file name db table holds the account 
            Debug.Log("uploader test whichaccountid:" + acountpointer);
            Debug.Log("uploader test theaccountidofthisone:" + acountid);
            if (initialPath == "1")
            {
                winorand = 1;
                // account id -1 goes to the shared bundle folders. Every other id, including the 0
                // of an unmatched name, goes under andwinusers.
                if(acountid == -1)
                {
                    initialPath = "/var/www/html/winbundle/";
                }
                else
                {
                    initialPath = "/var/www/html/andwinusers/winbundle/";
                }
                
                // filepath is joined as plain text, so it must end with a separator, e.g.
                // "C:/bundles/" and "level1" give "C:/bundles/win/level1".
                filepath = filepath + "win/" + filename;
                Debug.Log("listoftaskuploader is loading " + "Windows" + " only please wait until " + "Windows" + " is done ");
                this.listoftaskuploader(filename, initialPath, filepath, winorand);
            }
            // initialPath has already been replaced by a remote folder if the "1" branch ran, so
            // at most one of these three branches fires per call. A selector other than "1", "2"
            // or "3" uploads nothing.
            if (initialPath == "2")
            {
                winorand = 2;
                if (acountid == -1)
                {
                    initialPath = "/var/www/html/andbundle/";

                }
                else
                {
                    initialPath = "/var/www/html/andwinusers/andbundle/";
                }
                
                filepath = filepath + "and/" + filename;
                Debug.Log("listoftaskuploader is loading " + "android" + " only please wait until " + "android" + " is done ");
                this.listoftaskuploader(filename, initialPath, filepath, winorand);
            }
            if (initialPath == "3")
            {
                winorand = 3;
                string initialPathplusand = "/var/www/html/andwinusers/andbundle/";
                string initialPathpluswin = "/var/www/html/andwinusers/winbundle/";


                if (acountid == -1)
                {
                    initialPathplusand = "/var/www/html/andbundle/";
                    initialPathpluswin = "/var/www/html/winbundle/";

                }
                else
                {
                    initialPathplusand = "/var/www/html/andwinusers/andbundle/";
                    initialPathpluswin = "/var/www/html/andwinusers/winbundle/";
                }
                
                string filepathplusand = filepath + "and/" + filename;
                string filepathpluswin = filepath + "win/" + filename;
                Debug.Log("listoftaskuploader is loading both files please wait until android and windows is done there are four files ");
                this.listoftaskuploaderall(filename, initialPathplusand, initialPathpluswin, filepathplusand, filepathpluswin, winorand);
            }
        }

        //  gets fired when you click on android and windows
        //  starts 4 uploads android asset bundle android manifest file windows asset bundle and windows manifest file
        private async void listoftaskuploaderall(string filename, string initialPathand, string initialPathwin, string filepathand, string filepathwin, int winorand)
        {
            // uploads run one after another, android before windows and each bundle before its
            // manifest. Because the method is async void, an exception ends the chain without
            // reaching the caller and statusprogress is left as it was. winorand is not read; each
            // call passes its own platform.
            Debug.Log("UVRUpload first android file: " + " filename " + filename + " PLEASE WAIT!");
            await UploadFileAsync(filename, initialPathand + filename, filepathand, 2);
            Debug.Log("UVRUpload 2nd android file: " + " filename " + filename + " PLEASE WAIT!");
            await UploadFileAsync(filename + ".manifest", initialPathand + filename + ".manifest", filepathand + ".manifest", 2);
            Debug.Log("UVRUpload first Window file: " + " filename " + filename + " PLEASE WAIT!");
            await UploadFileAsync(filename, initialPathwin + filename, filepathwin, 1);
            Debug.Log("UVRUpload 2nd Window file: " + " filename " + filename + " PLEASE WAIT!");
            await UploadFileAsync(filename + ".manifest", initialPathwin + filename + ".manifest", filepathwin + ".manifest", 1);
            Debug.Log("UVRUpload is finished ");
            statusprogress = "All Done";
        }

        // fires only when just windows or just android
        private async void listoftaskuploader(string filename, string initialPath, string filepath, int winorand)
        {
            // the manifest starts only after the bundle upload finishes, and statusprogress
            // becomes "All Done" only if both succeed.
            Debug.Log("UVRUpload first file: " + " filename " + filename);
            await UploadFileAsync(filename, initialPath + filename, filepath, winorand);
            Debug.Log("UVRUpload 2nd file: " + " filename " + filename);
            await UploadFileAsync(filename + ".manifest", initialPath + filename + ".manifest", filepath + ".manifest", winorand);

            Debug.Log("UVRUpload is finished ");
            statusprogress = "All Done";
        }
        //  here is where the upload actually is done, initialPath is the full remote path of the file
        public async static Task UploadFileAsync(string filename, string initialPath, string filepath, int winorand)
        {
            string username = "uploader";
            string password = "<ftp-password>";
            string whichonearewedoing = "none";

            // any value other than 1 is reported as Android. This only changes the log text; the
            // target comes from initialPath.
            if (winorand == 1)
            {
                Debug.Log("UVRUpload starting the Windows upload file " + filename);
                whichonearewedoing = " Windows ";
            }
            else
            {
                Debug.Log("UVRUpload starting the Android upload file " + filename);
                whichonearewedoing = " Andriods ";
            }
            CancellationToken token = default(CancellationToken);
            Debug.Log("UVRUpload BEFORE THE FTP file ");
            // a new connection is opened and closed for every file.
            using (AsyncFtpClient ftp = new AsyncFtpClient(ftpserver, username, password))
            {
                Debug.Log("UVRUpload BEFORE THE CRET file ");
                await ftp.Connect(token);
                // create a Progress<FtpProgress> callback handler
                Progress<FtpProgress> progress = new Progress<FtpProgress>(p =>
                {
                    // test if the transfer has completed
                    if (p.Progress == 1.0)
                    {
                        Debug.Log("UVRUpload" + whichonearewedoing + "file " + filename + " compeleted");
                    }
                    else
                    {
                        Debug.Log("UVRUpload" + whichonearewedoing + "file we are uploading: " + filename + " Percentage uploaded: " + Mathf.Round((float)p.Progress) + "%");
                    }
                });
                // createRemoteDir is false, so the remote folder must already exist. An existing
                // remote file is overwritten and nothing is verified after the transfer. The
                // default token never cancels.
                await ftp.UploadFile(filepath, initialPath, FtpRemoteExists.Overwrite, false, FtpVerify.None, progress, token);
            }
        }

        //Check if the login infomation is valid. 
        public void UVRlogin(string username, string password)
        {
            // UVRlogin_Routine blocks the calling thread until the portal answers.
            UVRlogin_Routine(username, password);
            Login(username, password);
        }

        //routine in charge of logging in and getting environments.
        private string UVRlogin_Routine(string username, string password)
        {
            // Create a request using a URL that can receive a post.
            WebRequest request = WebRequest.Create(portaladdress + "loginuload.php");

            // Create POST data and convert it to a byte array.
            string postData = "username=" + Uri.EscapeDataString(username);
            postData = postData + "&password=" + Uri.EscapeDataString(password);

            // EscapeDataString leaves only ASCII characters in postData, so ASCII encoding loses
            // nothing and the byte count matches ContentLength.
            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            // Set the Method property of the request to POST.
            request.Method = "POST";
            // Set the ContentType property of the WebRequest.
            request.ContentType = "application/x-www-form-urlencoded";
            // Set the ContentLength property of the WebRequest.
            request.ContentLength = byteArray.Length;

            // Get the request stream and write the data to it.
            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Read the content returned by the server.
            string responseFromServer = new StreamReader(request.GetResponse().GetResponseStream()).ReadToEnd();

            // the reply is tab separated. Field 0 is "0" on success, followed by the account id,
            // the nickname and the environment count, then three fields per environment: a number
            // that is not kept, the file name and the account id. With a count of 2 the
            // environments sit at fields 4-6 and 7-9. An empty reply throws at [0].
            if (responseFromServer[0] == '0')
            {
                accountid = int.Parse(responseFromServer.Split('\t')[1]);
                nickname = responseFromServer.Split('\t')[2];
                int loopcount = int.Parse(responseFromServer.Split('\t')[3]);
                int seperatepos = 4;
                int fileNameposname = 5;
                int acccountposid = 6;

                // both arrays are replaced on each successful login and always share one length,
                // which keeps the index pairing UVRUpload relies on. A count of 0 leaves them
                // empty and a negative count throws.
                environmentname = new string[loopcount];
                environmentaccountid = new int[loopcount];
                if (loopcount < 1)
                {
                    Debug.Log("UVRlogin " + "No evironments found go to web site and add a environment ");
                }
                else
                {
                    Debug.Log("UVRlogin " + "found " + loopcount + " evironments");
                }
                    

                for (int k = 0; k < loopcount; k++)
                {
                    int seperate = int.Parse(responseFromServer.Split('\t')[seperatepos]);

                    environmentname[k] = responseFromServer.Split('\t')[fileNameposname];


                    environmentaccountid[k] = int.Parse(responseFromServer.Split('\t')[acccountposid]);

                    seperatepos += 3;
                    fileNameposname += 3;
                    acccountposid += 3;



                }

                loggedin = true;

            }
            else
            {
                Debug.Log("User login Failed. Error #" + responseFromServer);
                loggedin = false;

            }

            return responseFromServer;
        }

        public IEnumerator Login2()
        {
            yield return "test";
        }


        private IEnumerator Login(string username, string password)
        {

            Debug.Log("UVRlogin inside Login: " + username);
            WWWForm form = new WWWForm();
            form.AddField("username", username);
            form.AddField("password", password);
            WWW www = new WWW(portaladdress + "loginuload.php", form);
            
            yield return www;

            if (www.text[0] == '0')
            {
                int accountid = int.Parse(www.text.Split('\t')[1]);
                int loopcount = int.Parse(www.text.Split('\t')[2]);
                int seperatepos = 3;
                int fileNameposname = 4;

                environmentname = new string[loopcount];
                for (int k = 0; k > loopcount; k++)
                {
                    int seperate = int.Parse(www.text.Split('\t')[seperatepos]);
                    environmentname[k] = www.text.Split('\t')[fileNameposname];
                    seperatepos += 2;
                    fileNameposname += 2;



                }

                loggedin = true;
            }
            else
            {
                Debug.Log("User login Failed. Error #" + www.text);
                //This can happen because of a bad password, a user name that doesn't exists, or the user already exists. The error code from PHP is given.
            }
        }
        public void UVRbuild(int numberofcount)
        {

        }
        // requests the list of item kits of an owner
        public void UVRitemkitslist(int ownerid)
        {
            Debug.Log("UVRlogin ownerid: " + ownerid);
            UVRitemkitslist_Routine(ownerid);
        }
        //routine in charge of getting the item kits.
        private string UVRitemkitslist_Routine(int ownerid)
        {
            // Create a request using a URL that can receive a post.
            WebRequest request = WebRequest.Create(portaladdress + "uvrgetutopianitemkits.php");

            // Create POST data and convert it to a byte array.
            string postData = "ownerid=" + ownerid;

            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            // Set the Method property of the request to POST.
            request.Method = "POST";
            // Set the ContentType property of the WebRequest.
            request.ContentType = "application/x-www-form-urlencoded";
            // Set the ContentLength property of the WebRequest.
            request.ContentLength = byteArray.Length;

            // Get the request stream and write the data to it.
            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Read the content returned by the server.
            string responseFromServer = new StreamReader(request.GetResponse().GetResponseStream()).ReadToEnd();

            // Display the content.
            Debug.Log("myRoutine after login responseText: " + responseFromServer);
            // the reply is "0", the kit count, then two fields per kit: a number that is not kept
            // and the kit name. A count of 3 puts the names at fields 3, 5 and 7.
            if (responseFromServer[0] == '0')
            {
                Debug.Log("UVRitemkitslist_Routine countofenv: " + responseFromServer.Split('\t')[1]);
                int loopcount = int.Parse(responseFromServer.Split('\t')[1]);
                int seperatepos = 2;
                int fileNameposname = 3;

            
                itemkitname = new string[loopcount];
                Debug.Log("UVRitemkitslist_Routine countofenv: " + responseFromServer.Split('\t')[1]);
                if (loopcount < 1)
                {
                    Debug.Log("UVRitemkitslist_Routine " + "No evironments found go to web site and add a environment ");
                }
                else
                {
                    Debug.Log("UVRitemkitslist_Routine " + "found " + loopcount + " evironments");
                }

                for (int k = 0; k < loopcount; k++)
                {
                    int seperate = int.Parse(responseFromServer.Split('\t')[seperatepos]);

                    itemkitname[k] = responseFromServer.Split('\t')[fileNameposname];

                    seperatepos += 2;
                    fileNameposname += 2;
                



                }

              

            }
            else
            {
                Debug.Log("listing of item kits Failed. Error #" + responseFromServer);
                

            }

            return responseFromServer;
        }

        // requests the list of item kits of an owner
        public void UVRitemkitslistdbadd(int ownerid)
        {
            Debug.Log("UVRlogin ownerid: " + ownerid);
            UVRitemkitslistdbadd_Routine(ownerid);
        }
        //routine in charge of getting the item kits.
        private string UVRitemkitslistdbadd_Routine(int ownerid)
        {
            // Create a request using a URL that can receive a post.
            WebRequest request = WebRequest.Create(portaladdress + "uvrgetutopianitemkits.php");

            // Create POST data and convert it to a byte array.
            string postData = "ownerid=" + ownerid;

            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            // Set the Method property of the request to POST.
            request.Method = "POST";
            // Set the ContentType property of the WebRequest.
            request.ContentType = "application/x-www-form-urlencoded";
            // Set the ContentLength property of the WebRequest.
            request.ContentLength = byteArray.Length;

            // Get the request stream and write the data to it.
            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Read the content returned by the server.
            string responseFromServer = new StreamReader(request.GetResponse().GetResponseStream()).ReadToEnd();

            // Display the content.
            Debug.Log("myRoutine after login responseText: " + responseFromServer);
            // same endpoint and parsing as UVRitemkitslist_Routine, so this also replaces
            // itemkitname.
            if (responseFromServer[0] == '0')
            {
                Debug.Log("UVRitemkitslist_Routine countofenv: " + responseFromServer.Split('\t')[1]);
                int loopcount = int.Parse(responseFromServer.Split('\t')[1]);
                int seperatepos = 2;
                int fileNameposname = 3;


                itemkitname = new string[loopcount];
                Debug.Log("UVRitemkitslist_Routine countofenv: " + responseFromServer.Split('\t')[1]);
                if (loopcount < 1)
                {
                    Debug.Log("UVRitemkitslist_Routine " + "No evironments found go to web site and add a environment ");
                }
                else
                {
                    Debug.Log("UVRitemkitslist_Routine " + "found " + loopcount + " evironments");
                }

                for (int k = 0; k < loopcount; k++)
                {
                    int seperate = int.Parse(responseFromServer.Split('\t')[seperatepos]);

                    itemkitname[k] = responseFromServer.Split('\t')[fileNameposname];

                    seperatepos += 2;
                    fileNameposname += 2;




                }



            }
            else
            {
                Debug.Log("listing of item kits Failed. Error #" + responseFromServer);


            }

            return responseFromServer;
        }

        // wrapper call to start a upload of a texture this has to run first then the build this uploads the and connects them to the account

        public async void UVRtexturebuildkupload(string[] itemlist, string filepath, string kitname,

             string filename_bundle, string filepath_bundle, string initialPath_bundle)

        {
            // textures go into one folder per account id, so a successful login must set accountid
            // first; before that it is 0. With accountid 42 the folder is
            // "/var/www/html/utopiantexture/42/".
            string initialPath = "/var/www/html/utopiantexture/" + accountid + "/";
            statusprogress = "textures are uploading please wait";
            // textures first, then the kit rows, then the bundles. A step that throws stops the
            // later ones from starting.
            await UploadtextureFileAsync(itemlist, initialPath, filepath);
            statusprogress = "textures are uploaded please wait connecting to account";
            await UVRitemstokitdbadd(itemlist, kitname, accountid);
            statusprogress = "item connected to account please wait for item(s) upload";

            // UVRUpload is not awaited; it starts the bundle uploads and returns, and
            // statusprogress changes to "All Done" later, when they finish. initialPath_bundle is
            // the "1", "2" or "3" selector, not a remote path.
            UVRUpload(filename_bundle, initialPath_bundle, filepath_bundle);

        }

        // upload method just for textures this is different then uploading asset bundles because its the uploading of images
        //  this happens first thing before everything else.
        public async static Task UploadtextureFileAsync(string[] filename, string initialPath, string filepath)
        {


            string username = "uploader";
            string password = "<ftp-password>";
            string whichonearewedoing = "none";

            CancellationToken token = default(CancellationToken);
            
           

             using (AsyncFtpClient ftp = new AsyncFtpClient(ftpserver, username, password))
            {
                await ftp.Connect(token);
                // create a Progress<FtpProgress> callback handler
                Progress<FtpProgress> progress = new Progress<FtpProgress>(p =>
                {
                    // test if the transfer has completed
                    if (p.Progress == 1.0)
                    {
                        Debug.Log("UVRUpload" + whichonearewedoing + "file " + filename + " compeleted");
                    }
                    else
                    {
                        Debug.Log("UVRUpload" + whichonearewedoing + "file we are uploading: " + filename + " Percentage uploaded: " + Mathf.Round((float)p.Progress) + "%");
                    }
                });

                string newinitalpath = initialPath;
                string savedfilepath = filepath;
                
                foreach (string tempfile in filename)
                {
                    // ".png" is added on both sides, e.g. initialPath
                    // "/var/www/html/utopiantexture/42/" and item "rock" give
                    // "/var/www/html/utopiantexture/42/rock.png". savedfilepath keeps the local
                    // folder so each name is added to it fresh.
                    filepath = savedfilepath + tempfile + ".png";
                    newinitalpath = "";
                    Debug.Log("textures before adding the file newinitalpath:" + newinitalpath);
                    newinitalpath = initialPath + tempfile + ".png";

                    Debug.Log("textures tempfile:" + tempfile);
                    Debug.Log("textures filepath:" + filepath);
                    Debug.Log("textures newinitalpath:" + newinitalpath);
                    Debug.Log("textures initialPath:" + initialPath);
                    // the folder may be missing for a new account and UploadFile below does not
                    // create it. The check repeats for every file but only the first one creates
                    // it. An empty list connects and uploads nothing.
                    if (!await ftp.DirectoryExists(initialPath))
                    {
                        await ftp.CreateDirectory(initialPath);
                    }

                    await ftp.UploadFile(filepath, newinitalpath, FtpRemoteExists.Overwrite, false, FtpVerify.None, progress, token);
                }
                Debug.Log("textures have been uploaded");
            }

        }


        // this function puts the data in the db for the kit that holds all info for the item kit
        // ownerid is what account this belongs to the kit name is the name of the group of items all the item must have a uniqut name
        // listofitemsling is all the item name of the items in this kit

        public static async Task UVRitemstokitdbadd(string[] listofitems, string kitsname, int accountid)
        {

            // one POST per item, sent one after another. An empty list sends nothing.
            foreach (string item in listofitems)
            {
                await UVRitemstokitdbadd_Routine(item, kitsname, accountid);
            }
        }

   
        //routine in charge of connecting an item to a kit.
        public static async Task UVRitemstokitdbadd_Routine(string itemname, string kitsname, int accountid)
        {
            // Create a request using a URL that can receive a post.
            WebRequest request = WebRequest.Create(portaladdress + "uvraddutopianitemkits.php");

            // Create POST data and convert it to a byte array.
            string postData = "itemname=" + itemname;
            postData = postData + "&kitsname=" + Uri.EscapeDataString(kitsname);
            postData = postData + "&accountid=" + accountid;

            // the method contains no await, so the whole request runs synchronously on the calling
            // thread and a completed task is returned.
            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            // Set the ContentLength property of the WebRequest.
            request.ContentLength = byteArray.Length;
            // Set the Method property of the request to POST.
            request.Method = "POST";
            // Set the ContentType property of the WebRequest.
            request.ContentType = "application/x-www-form-urlencoded";

            // Get the request stream and write the data to it.
            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Read the content returned by the server.
            string responseFromServer = new StreamReader(request.GetResponse().GetResponseStream()).ReadToEnd();

            // Display the content.
            Debug.Log("myRoutine after login responseText: " + responseFromServer);
            // a reply not starting with "0" is only logged, so UVRitemstokitdbadd goes on with the
            // next item. An empty reply throws at [0].
            if (responseFromServer[0] == '0')
            {
                Debug.Log("UVRitemkitslist_Routine : " + responseFromServer.Split('\t')[1]);
                

            }
            else
            {
                Debug.Log("listing of item kits Failed. Error #" + responseFromServer);


            }

        }


    }
}
