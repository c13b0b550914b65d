using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CalmenoServer;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

namespace Kunfoglalo.Tests
{
    // Plays the game as a user does through the host: the host's scenes, the stand-in server on a free loopback port,
    // a fresh save folder, and the host's commands.
    public abstract class Play : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the server's URL is known when it is
        /// put into the environment below.
        /// </summary>
        protected StandInServer server = StandInServer.Start();
        protected readonly List<string> log = new List<string>();
        protected readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Captured so Dispose can undo CommaDecimals.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        protected Play()
        {
            // These variables are set before Game.Start.
            Environment.SetEnvironmentVariable("WEB_SERVER_URL", server.Url);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "kf-" + Guid.NewGuid().ToString("N")));
            // Lines are stored as "[type] text" so Errors can match on the prefix.
            Application.console = (text, type) => log.Add("[" + type + "] " + text);
            // Anything the host reports goes here, and Do requires it to stay empty.
            Commands.Out = output;
            // A fixed seed so random choices repeat from run to run.
            UnityEngine.Random.InitState(7);
            Game.Start();
        }

        // The host's commands, failing on what the host reports (no such object, a button that can't be clicked).
        protected void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Commands.Execute(command);
            }
            // Output is never cleared, so after one report every later Do fails too.
            Assert.Equal("", output.ToString());
        }

        protected void LogIn()
        {
            Do("click Canvas/Main/Profile", "type Canvas/Login/Username calmeno", "type Canvas/Login/Password kunfoglalo", "click Canvas/Login/Login", "wait 1");
        }

        protected string Screen(string path = "")
        {
            return Commands.Screen(path);
        }

        protected GameObject Obj(string path)
        {
            return Commands.Resolve(path);
        }

        protected bool Shown(string path)
        {
            return Obj(path).activeInHierarchy;
        }

        protected string Text(string path)
        {
            GameObject go = Obj(path);
            // Uses the input field's text if there is one; otherwise the object needs a TMP_Text.
            return go.GetComponent<TMP_InputField>() != null ? go.GetComponent<TMP_InputField>().text : go.GetComponent<TMP_Text>().text;
        }

        protected T Find<T>(string tag) where T : Component
        {
            return GameObject.FindGameObjectWithTag(tag).GetComponent<T>();
        }

        protected string[] Errors()
        {
            // Only exceptions and errors count; warnings and plain logs do not.
            return log.Where(l => l.StartsWith("[Exception]") || l.StartsWith("[Error]")).ToArray();
        }

        // The same HTTP form post the game makes, to see what the server holds.
        protected string Post(string path, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Fields come as name, value pairs, e.g. ("user", "calmeno"). An odd last name is
            // dropped, and a repeated name keeps its last value.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                form[fields[i]] = fields[i + 1];
            }
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                return client.PostAsync(server.Url + path, new System.Net.Http.FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
            }
        }

        // A system whose numbers have the decimal comma and the grouping dot (until the test ends).
        protected static void CommaDecimals()
        {
            // Cloned because InvariantCulture is read-only. With this culture, 1234.5 is written
            // "1.234,5".
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
            Engine.Reset();
            // Kestrel's shutdown must not wait on the engine's main-thread context, which nothing runs any more.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            server.Stop();
        }
    }
}
