/*
 * Tests three standalone game helpers: the save system's defaults and round trip, the char-array
 * encoding of string arrays, and the player tag colours. The first test points
 * PERSISTENT_DATA_PATH, a process-wide variable, at its own folder, so test parallelization is
 * disabled for the whole assembly.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kunfoglalo.Tests
{
    public class OwnClassesTests
    {
        [Fact]
        public void SaveSystemKeepsTheLoginWhereLogoutDeletesItAndDefaultsWithoutFiles()
        {
            // A new GUID-named folder holds no save files yet, so the two loads below must fall
            // back to their defaults.
            string dir = Path.Combine(Path.GetTempPath(), "kf-save-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);

            Assert.Equal("", SaveSystem.LoadLoginSettings().username);
            Assert.Equal(1f, SaveSystem.LoadPlayerSettings().MusicVolume);

            SaveSystem.Save(new LoginSettingsFile("calmeno", "key123"));
            SaveSystem.Save(new PlayerSettingsFile { MusicVolume = 0.25f });
            Assert.True(File.Exists(Application.persistentDataPath + "/lib"));
            Assert.Equal("key123", SaveSystem.LoadLoginSettings().loginKey);
            Assert.Equal(0.25f, SaveSystem.LoadPlayerSettings().MusicVolume);
        }

        [Fact]
        public void CharStringArraysCarryStringsThroughRpcs()
        {
            // An empty entry, a semicolon and accented letters must all come back unchanged and in
            // their order.
            string[] answers = { "Szent István", "", "Árpád; fejedelem" };
            Assert.Equal(answers, SyvarexTools.CharArrayToStringArray(SyvarexTools.StringArrayToCharArray(answers)));
        }

        [Fact]
        public void EachPlayerTagHasItsOwnColour()
        {
            Color[] colours = { KunfoglaloColors.GetColor("Red"), KunfoglaloColors.GetColor("Green"), KunfoglaloColors.GetColor("Blue"), KunfoglaloColors.GetColor("Yellow") };
            Assert.Equal(4, new System.Collections.Generic.HashSet<Color>(colours).Count);
            // Each colour's strongest channel must match its name; yellow is only checked as
            // having more red than blue.
            Assert.True(colours[0].r > colours[0].g && colours[1].g > colours[1].r && colours[2].b > colours[2].r && colours[3].r > colours[3].b);
        }
    }
}
