/*
 * Plays the main menu through the "Main Menu" scene: logging in and out, the saved login, the
 * profile, panel navigation, music volume, the verse, guide, logger and activity status, map and
 * question-pack lists, joining by code and the objects kept across scenes. Tests drive the menu
 * with Do commands and read shown text, then compare against the server's own answers from
 * ServerMaps and ServerPacks, which post with the key the Login object holds. Several tests log in
 * first with LogIn, and Game.Start restarts the game so what was saved must be loaded again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalmenoServer;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Kunfoglalo.Tests
{
    // The main menu's jobs played through the host's "Main Menu" scene, then the menu's rules.
    public class MenuTests : Play
    {
        private string Key()
        {
            // The login key the menu's Login object currently holds; empty for a guest is assumed
            // by nothing here.
            return Find<Login>("Login").loginKey;
        }

        private string ServerMaps()
        {
            return Post("/kunfoglalo/gamedata/getmaps.php", "username", "calmeno", "key", Key());
        }

        private string ServerPacks()
        {
            return Post("/kunfoglalo/gamedata/quizmaker/get_question_packs", "username", "calmeno", "key", Key());
        }

        private string[] Listed(string content, string label)
        {
            // Reads the label text of each listed entry under the content object, skipping
            // children already marked destroyed.
            return Obj(content).transform.children.Where(t => !t.destroyed).Select(t => t.Find(label).GetComponent<TMP_Text>().text).ToArray();
        }

        // The project's mixer asset, as the settings hold it.
        private AudioMixer Mixer()
        {
            // Reads the settings' private mixer field by reflection, the same mixer the Apply
            // button writes to.
            return (AudioMixer)typeof(SettingsScript).GetField("mixer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Find<SettingsScript>("Options"));
        }

        private float MixerMusic()
        {
            float value;
            // GetFloat returns false when the mixer exposes no "Music" parameter, so the assertion
            // guards the value returned.
            Assert.True(Mixer().GetFloat("Music", out value));
            return value;
        }

        private Slider MusicSlider()
        {
            return Obj("Options/SettingsObject/MusicSlider").GetComponent<Slider>();
        }

        [Fact]
        public void LoadingScreenOpensTheMainMenu()
        {
            Assert.Equal("Main Menu", Engine.activeScene);
            // The loading screen has already gone by the time the test runs.
            Assert.DoesNotContain(Engine.roots, r => r.name == "LoadingCanvas");
            Assert.True(Shown("Canvas/Main/Play"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void LoginWithNameAndPasswordShowsTheNameAndIsSaved()
        {
            Do("click Canvas/Main/Profile");
            Assert.True(Shown("Canvas/Login"));
            Do("type Canvas/Login/Username calmeno", "type Canvas/Login/Password rossz", "click Canvas/Login/Login", "wait 1");
            Assert.True(Shown("Canvas/Login/Error/Message"));
            Assert.Equal("Guest", Text("Canvas/Header/Username"));
            // A failed login shows the error, keeps the Guest name and writes no saved login file.
            Assert.False(File.Exists(Application.persistentDataPath + "/lib"));

            Do("click Canvas/Login/Error/Message/Close", "type Canvas/Login/Password kunfoglalo", "click Canvas/Login/Login", "wait 1");
            Assert.Equal("calmeno", Text("Canvas/Header/Username"));
            Assert.True(Shown("Canvas/Main") && !Shown("Canvas/Login"));
            // The saved file holds two lines: the user name and the key the server issued.
            Assert.Equal(new[] { "calmeno", Key() }, File.ReadAllLines(Application.persistentDataPath + "/lib"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void TheSavedLoginLogsInAtStart()
        {
            LogIn();
            string key = Key();
            // A new ./run starts a fresh stand-in server.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            server.Stop();
            server = StandInServer.Start();
            Environment.SetEnvironmentVariable("WEB_SERVER_URL", server.Url);
            Game.Start();
            Do("wait 1");
            Assert.Equal("calmeno", Text("Canvas/Header/Username"));
            // After the restart the saved login logs in again and keeps the same key.
            Assert.Equal(key, Key());
            Do("click Canvas/Main/Profile", "wait 1");
            Assert.Equal("3", Text("Canvas/Profile/Level"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void LogoutDeletesTheSavedLoginAndShowsGuest()
        {
            LogIn();
            Do("click Canvas/Main/Profile", "wait 1", "click Canvas/Profile/Logout");
            Assert.Equal("Guest", Text("Canvas/Header/Username"));
            Assert.Equal("", Find<Login>("Login").username);
            Assert.True(Shown("Canvas/Main") && !Shown("Canvas/Profile"));
            // Logged out, the map builder button is not interactable.
            Assert.False(Obj("Canvas/Create/MapBuilder").GetComponent<Button>().interactable);
            Assert.False(File.Exists(Application.persistentDataPath + "/lib"));

            // Restarting with the file deleted stays a guest.
            Game.Start();
            Do("wait 1");
            Assert.Equal("Guest", Text("Canvas/Header/Username"));
        }

        [Fact]
        public void ProfileShowsLevelAndXpFromTheServer()
        {
            LogIn();
            Do("click Canvas/Main/Profile", "wait 1");
            Assert.True(Shown("Canvas/Profile"));
            Assert.Equal("calmeno", Text("Canvas/Profile/Username"));
            Assert.Equal("3", Text("Canvas/Profile/Level"));
            Assert.Equal("40/100", Text("Canvas/Profile/Xp"));
            // The bar holds the raw 40, matching "40/100".
            Assert.Equal(40f, Obj("Canvas/Profile/XpBar").GetComponent<Slider>().value);
            Do("click Canvas/Profile/Back");
            Assert.True(Shown("Canvas/Main") && !Shown("Canvas/Profile"));
        }

        [Fact]
        public void MenuButtonsSwitchPanelsAndExitEndsTheGame()
        {
            Do("click Canvas/Main/Play");
            Assert.True(Shown("Canvas/Play") && !Shown("Canvas/Main"));
            Do("click Canvas/Play/Private");
            Assert.True(Shown("Canvas/Private") && !Shown("Canvas/Play"));
            Do("click Canvas/Private/Back");
            Assert.True(Shown("Canvas/Play") && !Shown("Canvas/Private"));
            Do("click Canvas/Play/Back", "click Canvas/Main/Create");
            Assert.True(Shown("Canvas/Create") && !Shown("Canvas/Main") && !Shown("Canvas/Play"));
            Do("click Canvas/Create/QuizMaker");
            Assert.True(Shown("Canvas/QuizMaker") && !Shown("Canvas/Create"));
            Do("click Canvas/QuizMaker/Back", "click Canvas/Create/Back", "click Canvas/Main/Singleplayer");
            Assert.True(Shown("Canvas/Singleplayer") && !Shown("Canvas/Main") && !Shown("Canvas/Create"));
            Do("click Canvas/Singleplayer/History");
            Assert.True(Shown("Canvas/History") && !Shown("Canvas/Singleplayer"));
            Do("click Canvas/History/Back");
            Assert.True(Shown("Canvas/Singleplayer") && !Shown("Canvas/History"));
            Do("click Canvas/Singleplayer/Back");
            Assert.True(Shown("Canvas/Main") && !Shown("Canvas/Singleplayer"));

            // Clicking Exit makes Execute return false, and the engine records the quit request.
            Assert.False(Commands.Execute("click Canvas/Main/Exit"));
            Assert.True(Engine.quitRequested);
        }

        [Fact]
        public void MusicVolumeIsClampedAppliedToTheMixerSavedAndLoadedAtStart()
        {
            Do("click Options/OptionsButton");
            Assert.True(Shown("Options/OptionsObject"));
            Do("click Options/OptionsObject/SettingsButton");
            Assert.True(Shown("Options/SettingsObject"));

            Do("type Options/SettingsObject/MusicInput 150");
            // 150 is clamped to 100, which sets the slider to 1.
            Assert.Equal("100", Text("Options/SettingsObject/MusicInput"));
            Assert.Equal(1f, MusicSlider().value);
            Do("type Options/SettingsObject/MusicInput hangos");
            Assert.Equal("0", Text("Options/SettingsObject/MusicInput"));
            // Text that is not a number reads as 0, but the slider stops at 0.001.
            Assert.Equal(0.001f, MusicSlider().value);
            Do("type Options/SettingsObject/MusicInput 50");
            Assert.Equal(0.5f, MusicSlider().value);

            MusicSlider().value = 0.25f;
            // Moving the slider writes the percentage back to the input, 0.25 showing as "25".
            Assert.Equal("25", Text("Options/SettingsObject/MusicInput"));
            Do("click Options/SettingsObject/Apply");
            // Mathf.Log is the natural log: 20 × ln 0.25 ≈ -27.73, checked to three decimal
            // places.
            Assert.Equal(Mathf.Log(0.25f) * 20, MixerMusic(), 3);
            Assert.Equal(0.25f, SaveSystem.LoadPlayerSettings().MusicVolume);

            Do("click Options/OptionsObject/SettingsButton", "click Options/OptionsButton");
            Assert.False(Shown("Options/OptionsObject") || Shown("Options/SettingsObject"));

            // The mixer is reset to 0 first, so the value after Game.Start can only come from the
            // saved settings.
            Mixer().SetFloat("Music", 0f);
            Game.Start();
            Assert.Equal(0.25f, MusicSlider().value);
            Assert.Equal(Mathf.Log(0.25f) * 20, MixerMusic(), 3);
            Assert.Empty(Errors());
        }

        [Fact]
        public void BibleVerseShowsTheServersTitleAndBody()
        {
            Do("click Canvas/Main/Bible", "wait 1");
            Assert.True(Shown("Canvas/Verse"));
            Assert.Equal("János 3:16", Text("Canvas/Verse/Title"));
            Assert.StartsWith("Mert úgy szerette Isten a világot", Text("Canvas/Verse/Body"));
            // The footer includes today's date in "yyyy. MM. dd." form.
            Assert.Contains(DateTime.Today.ToString("yyyy. MM. dd."), Text("Canvas/Verse/Footer"));
            Do("click Canvas/Verse/Close");
            Assert.False(Shown("Canvas/Verse"));
        }

        [Fact]
        public void GuideTabsSwitchPagesAndHighlightTheActiveTab()
        {
            Do("click Canvas/Main/Guide");
            Assert.True(Shown("Canvas/Guide/CardsPage") && !Shown("Canvas/Guide/MagicBuildingsPage"));
            // The active tab's colour is recorded, and inactive tabs are expected to be white.
            Color active = Obj("Canvas/Guide/Cards").GetComponent<Image>().color;

            Do("click Canvas/Guide/MagicBuildings");
            Assert.True(Shown("Canvas/Guide/MagicBuildingsPage") && !Shown("Canvas/Guide/CardsPage"));
            Assert.Equal(active, Obj("Canvas/Guide/MagicBuildings").GetComponent<Image>().color);
            Assert.Equal(Color.white, Obj("Canvas/Guide/Cards").GetComponent<Image>().color);

            Do("click Canvas/Guide/Cards");
            Assert.True(Shown("Canvas/Guide/CardsPage") && !Shown("Canvas/Guide/MagicBuildingsPage"));
            Assert.Equal(active, Obj("Canvas/Guide/Cards").GetComponent<Image>().color);
            Assert.Equal(Color.white, Obj("Canvas/Guide/MagicBuildings").GetComponent<Image>().color);
            Do("click Canvas/Guide/Close");
            Assert.False(Shown("Canvas/Guide"));
        }

        [Fact]
        public void LoggerPanelShowsMessagesFor25SecondsAndMyLogOverlayToggles()
        {
            Transform logger = Obj("GaltedexLogger").transform;
            // Ctrl+Shift+D starts the logger, which shows its start message as the first child.
            Do("key LeftControl LeftShift D");
            Assert.Equal("Started Galtedex Logger. Disable with CTRL + SHIFT + D", Text("GaltedexLogger/Message(Clone)/Text"));
            Do("wait 5");
            Debug.LogWarning("figyelem");
            Do("wait 0.1");
            Assert.Equal(2, logger.childCount);
            Assert.Equal("figyelem", Text("GaltedexLogger/Message(Clone)#1/Text"));
            // A warning is shown in a colour other than white.
            Assert.NotEqual(Color.white, Obj("GaltedexLogger/Message(Clone)#1").GetComponent<Image>().color);
            Do("wait 20");
            // 25 seconds after the start message it is removed, leaving only the warning.
            Assert.Equal(1, logger.childCount);
            Do("wait 5.5");
            // The warning, logged five seconds later, is removed 25 seconds after it appeared.
            Assert.Equal(0, logger.childCount);
            Do("key LeftControl LeftShift D");
            Debug.Log("csend");
            Do("wait 0.1");
            // Toggling off leaves only the disabled notice; the "csend" log is not listed.
            Assert.Equal(new[] { "Galtedex Logger disabled." }, Listed("GaltedexLogger", "Text"));

            Do("click Options/OptionsButton", "click Options/OptionsObject/LogButton");
            Debug.Log("naplóba");
            Do("wait 0.1");
            // After the first Log button click the log line is on screen while the background is
            // still hidden.
            Assert.Contains("[gui] [Log] : naplóba", Screen());
            Assert.False(Shown("MyLog/Background"));
            Do("click Options/OptionsObject/LogButton");
            Assert.True(Shown("MyLog/Background"));
            Do("click Options/OptionsObject/LogButton");
            Assert.False(Shown("MyLog/Background"));
            // The third click hides both the background and the log lines.
            Assert.DoesNotContain("[gui]", Screen());
        }

        [Fact]
        public void DiscordShowsTheMenuStatus()
        {
            // Clears the last recorded activity so the assertions below read one set after this
            // point.
            global::Discord.ActivityManager.last = null;
            Do("wait 0.1");
            Assert.Equal("Élvezi az életet a fömenüben ;)", global::Discord.ActivityManager.last.Value.State);
            Assert.Equal("Kunfoglaló", global::Discord.ActivityManager.last.Value.Details);
            Assert.Equal("logo", global::Discord.ActivityManager.last.Value.Assets.LargeImage);
        }

        [Fact]
        public void MyMapsAreListedCreatedAndDeleted()
        {
            LogIn();
            Do("click Canvas/Main/Create", "click Canvas/Create/MapBuilder", "wait 1");
            Assert.Equal(new[] { "Alfold" }, Listed("Canvas/MapBuilder/Content", "Name"));

            Do("click Canvas/MapBuilder/New", "type Canvas/MapBuilder/NewMap/Name Alfold", "click Canvas/MapBuilder/NewMap/Create", "wait 1");
            Assert.Equal("Main Menu", Engine.activeScene);
            // A second map with an existing name keeps the menu open and logs an error.
            Assert.Contains("[Log] ERROR", log);

            Do("type Canvas/MapBuilder/NewMap/Name Tisza", "click Canvas/MapBuilder/NewMap/Create", "wait 1");
            Assert.Equal("Map Builder", Engine.activeScene);
            Assert.Equal("Tisza", Find<MapBuilderData>("MapBuilderData").mapName);
            // The server's map list is expected to contain "Tisza;".
            Assert.Contains("Tisza;", ServerMaps());

            Do("key Escape", "click Menu/Panel/Back", "wait 1", "click Canvas/Main/Create", "click Canvas/Create/MapBuilder", "wait 1");
            Assert.Equal(new[] { "Alfold", "Tisza" }, Listed("Canvas/MapBuilder/Content", "Name"));
            // Deletes the second listed map, "Tisza", which first opens the confirmation popup.
            Do("click Canvas/MapBuilder/Content/MapSave(Clone)#1/Delete");
            Assert.True(Shown("Canvas/Popups/DeleteMap"));
            Do("click Canvas/Popups/DeleteMap/Delete", "wait 1");
            Assert.False(Shown("Canvas/Popups/DeleteMap"));
            Assert.Equal(new[] { "Alfold" }, Listed("Canvas/MapBuilder/Content", "Name"));
            Assert.DoesNotContain("Tisza", ServerMaps());
            Assert.Empty(Errors());
        }

        [Fact]
        public void MyQuestionPacksAreListedCreatedDeletedAndOpened()
        {
            LogIn();
            Do("click Canvas/Main/Create", "click Canvas/Create/QuizMaker", "wait 1");
            // The logged-in user starts with one pack, named with the user name and "/+*".
            Assert.Equal(new[] { "calmeno/+*" }, Listed("Canvas/QuizMaker/Content", "Id"));

            Do("click Canvas/QuizMaker/New", "type Canvas/QuizMaker/NewPack/Name Honfoglalas", "click Canvas/QuizMaker/NewPack/Create", "wait 1");
            Assert.Equal("QuizMaker", Engine.activeScene);
            Assert.Equal("calmeno/Honfoglalas", Find<QuizMakerData>("QuizMakerData").packName);
            // The server returns the pack ids joined with '|'.
            Assert.Equal("calmeno/+*|calmeno/Honfoglalas", ServerPacks());

            // Restarts the game so the list is built again from the server.
            Game.Start();
            Do("wait 1", "click Canvas/Main/Create", "click Canvas/Create/QuizMaker", "wait 1");
            Assert.Equal(new[] { "calmeno/+*", "calmeno/Honfoglalas" }, Listed("Canvas/QuizMaker/Content", "Id"));
            Do("click Canvas/QuizMaker/Content/QuestionPack(Clone)#1/Delete");
            Assert.True(Shown("Canvas/QuizMaker/DeletePack"));
            Do("click Canvas/QuizMaker/DeletePack/Confirm", "wait 1");
            Assert.False(Shown("Canvas/QuizMaker/DeletePack"));
            Assert.Equal(new[] { "calmeno/+*" }, Listed("Canvas/QuizMaker/Content", "Id"));
            Assert.Equal("calmeno/+*", ServerPacks());

            // Opening the remaining pack loads the QuizMaker scene with its id.
            Do("click Canvas/QuizMaker/Content/QuestionPack(Clone)#0/Open", "wait 1");
            Assert.Equal("QuizMaker", Engine.activeScene);
            Assert.Equal("calmeno/+*", Find<QuizMakerData>("QuizMakerData").packName);
            Assert.Empty(Errors());
        }

        [Fact]
        public void JoinCodeIsNeededToJoin()
        {
            // With no code typed, Join keeps the Private panel and the main menu scene.
            Do("click Canvas/Main/Play", "click Canvas/Play/Private", "click Canvas/Private/Join", "wait 0.5");
            Assert.Equal("Main Menu", Engine.activeScene);
            Assert.True(Shown("Canvas/Private"));

            Do("type Canvas/Private/JoinCode ABCDEF", "click Canvas/Private/Join");
            Assert.Equal("Multiplayer", Engine.activeScene);
            // The typed code is kept on the object that goes with the player into the Multiplayer
            // scene.
            Assert.Equal("ABCDEF", Find<NetworkJoinData>("NetworkJoinData").code);
        }

        [Fact]
        public void AutoLoginRefusesAHandEditedKey()
        {
            LogIn();
            // Writes a key by hand in place of the one the server issued; at start the auto login
            // is expected to fall back to Guest.
            File.WriteAllLines(Application.persistentDataPath + "/lib", new[] { "calmeno", "0123456789abcdef0123456789abcdef" });
            Game.Start();
            Do("wait 1");
            Assert.Equal("Guest", Text("Canvas/Header/Username"));
            Assert.Equal("", Find<Login>("Login").username);
        }

        [Fact]
        public void ObjectsKeptAcrossScenesStayOneEachWhenTheMenuLoadsAgain()
        {
            LogIn();
            // Opens the options panel, then edits the first listed map in the Map Builder scene.
            Do("click Options/OptionsButton", "click Canvas/Main/Create", "click Canvas/Create/MapBuilder", "wait 1", "click Canvas/MapBuilder/Content/MapSave(Clone)/Edit", "wait 1");
            Assert.Equal("Map Builder", Engine.activeScene);
            Assert.Equal("Alfold", Find<MapBuilderData>("MapBuilderData").mapName);

            Do("key Escape", "click Menu/Panel/Back", "wait 1");
            Assert.Equal("Main Menu", Engine.activeScene);
            foreach (string tag in new[] { "Login", "Options", "GaltedexLogger", "MapBuilderData", "QuizMakerData", "NetworkJoinData" })
            {
                // Each tagged object must exist exactly once after the menu loads again.
                Assert.Single(GameObject.FindGameObjectsWithTag(tag));
            }
            // The options panel stays open as it was before leaving the menu, and the login and
            // profile still work.
            Assert.True(Shown("Options/OptionsObject"));
            Assert.Equal("calmeno", Text("Canvas/Header/Username"));
            Do("click Canvas/Main/Profile", "wait 1");
            Assert.Equal("3", Text("Canvas/Profile/Level"));
            Assert.Empty(Errors());
        }
    }
}
