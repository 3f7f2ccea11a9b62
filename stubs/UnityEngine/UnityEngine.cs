// Stand-in for Unity's engine (UnityEngine): not Unity, only the members uvrloader calls,
// so that the library builds and runs outside the editor.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public static class Debug
    {
        // writes the message to standard output
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Mathf
    {
        public static float Round(float f)
        {
            return (float)Math.Round(f);
        }
    }

    public class WWWForm
    {
        internal Dictionary<string, string> fields = new Dictionary<string, string>();

        public void AddField(string fieldname, string value)
        {
            fields[fieldname] = value;
        }
    }

    public class WWW
    {
        public string text;

        // posts the form to url and holds the answer in text
        public WWW(string url, WWWForm form)
        {
            // Blocks until answered, unlike Unity's WWW, which loads in the background.
            using (HttpClient client = new HttpClient())
            {
                text = client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
