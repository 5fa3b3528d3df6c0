/*
 * Base for the end-to-end tests. Its constructor starts the example host on a new temporary
 * folder, and Dispose stops the host and deletes that folder. Since xUnit makes a new instance for
 * each test, every test gets its own game, config file and plug-in load.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using ComfortMagicBubbles.Bootstrap;
using Example;
using UnityEngine;

namespace ComfortMagicBubbles.Tests
{
    /// <summary>
    /// The example host with the plug-in loaded into a fresh game and config folder; unloaded after the test.
    /// </summary>
    public abstract class HostedGame : IDisposable
    {
        protected const string Shield = "Staff of Shield";
        /// <summary>
        /// A GUID-named folder per instance keeps different tests' config files apart. Restart
        /// reuses the same folder, so config written before a restart is read back after it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cmb-" + Guid.NewGuid().ToString("N"));
        private bool _running;

        protected HostedGame() => Boot();

        public void Dispose()
        {
            // A test that called Unload has already stopped the host, so Stop runs only while it
            // is still running.
            if (_running) Program.Stop();
            Directory.Delete(_folder, true);
        }

        private void Boot()
        {
            Program.Start(_folder);
            _running = true;
        }

        protected void Unload()
        {
            Program.Stop();
            _running = false;
        }

        protected void Restart()
        {
            Unload();
            Boot();
        }

        internal static string Run(string line) => Program.Run(line);

        /// <summary>
        /// Writes the boxed value into the first loaded plug-in's config entry, the way an edit
        /// would arrive. The tests take that first plug-in to be this one.
        /// </summary>
        internal static void Set(string section, string key, object value) =>
            Chainloader.Plugins[0].Config[new ConfigDefinition(section, key)].BoxedValue = value;

        protected string Cfg() => File.ReadAllText(Path.Combine(_folder, "BepInEx", "config", Plugin.Guid + ".cfg"));

        internal static Transform Wearer(string who) => GameHost.Find(who);

        internal static Material Sphere(Component on) =>
            on.GetComponentsInChildren<MeshRenderer>(true).First(r => r.name == "Sphere").sharedMaterial;

        protected static Light LightOf(Component on) => on.GetComponentsInChildren<Light>(true).First();

        /// <summary>
        /// Forces alpha to 1 so colour checks ignore the opacity that looks and fades write into
        /// alpha.
        /// </summary>
        protected static Color Rgb(Color c) => new Color(c.r, c.g, c.b, 1f);
    }
}
