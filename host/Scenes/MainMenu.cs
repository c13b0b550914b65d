// Host: the "Main Menu" scene, built in code, with the objects kept across scenes
// (Login, Options, MapBuilderData, QuizMakerData, NetworkJoinData, GaltedexLogger, MyLog, DiscordRichPresence).
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Host
{
    internal static partial class Scenes
    {
        // The project's audio mixer asset: its "Music" group's volume (0 dB at first) is exposed as "Music" for the settings.
        internal static readonly AudioMixer menuMixer = new AudioMixer { name = "Mixer", values = { { "Music", 0f } } };

        /// <summary>
        /// MainMenu builds the menu scene in code. A single "Canvas" root carries the MainMenu,
        /// Bible and GuideCanvas components, and each screen is a child panel; Main is the only one
        /// left active at first. Other roots, such as Login, the data holders, the loggers, Discord
        /// presence and Options, stand beside it. Buttons are bound to component methods as they
        /// are made, and the Fill calls at the end hand the finished panels to those components, so
        /// every object must exist before them.
        /// </summary>
        private static void MainMenu()
        {
            GameObject canvasGo = MenuRoot("Canvas", null);
            global::MainMenu menu = canvasGo.AddComponent<global::MainMenu>();
            Bible bible = canvasGo.AddComponent<Bible>();
            GuideCanvas guide = canvasGo.AddComponent<GuideCanvas>();
            // The third argument to Kit.Go matches the tag argument MenuRoot passes to Kit.Ui.
            Login login = Kit.Go("Login", null, "Login").AddComponent<Login>();
            // Each data holder gets its field name and value as a pair, starting empty: map name,
            // pack name and join code.
            MapBuilderData mapBuilderData = Kit.Add<MapBuilderData>(Kit.Go("MapBuilderData", null, "MapBuilderData"), "mapName", "");
            QuizMakerData quizMakerData = Kit.Add<QuizMakerData>(Kit.Go("QuizMakerData", null, "QuizMakerData"), "packName", "");
            NetworkJoinData joinData = Kit.Add<NetworkJoinData>(Kit.Go("NetworkJoinData", null, "NetworkJoinData"), "code", "");
            Transform c = canvasGo.transform;

            // The header shows "Guest" until Login, which receives this text at the end, changes
            // it.
            TMP_Text usernameText = Kit.Text("Username", Kit.Ui("Header", c).transform, "Guest");

            Transform main = Kit.Ui("Main", c).transform;
            Kit.Text("Title", main, "Kunfoglaló");
            Kit.Button("Play", main, menu.Play, "Játék");
            Kit.Button("Create", main, menu.Create, "Alkotás");
            Kit.Button("Singleplayer", main, menu.Singleplayer, "Egyjátékos");
            Kit.Button("Profile", main, menu.Profile, "Profil");
            Kit.Button("Bible", main, bible.ToggleBible, "Napi ige");
            Kit.Button("Guide", main, guide.ToggleGuideCanvas, "Útmutató");
            Kit.Button("Exit", main, menu.ExitGame, "Kilépés");

            // Panels made with false start hidden. MainMenu shows and hides them through the
            // references handed over at the end.
            Transform play = Kit.Ui("Play", c, null, false).transform;
            Kit.Button("Public", play, menu.PublicGame, "Nyilvános játék");
            Kit.Button("Private", play, menu.PrivateGame, "Privát játék");
            Kit.Button("Back", play, menu.BackToMenu, "Vissza");

            Transform publicGame = Kit.Ui("Public", c, null, false).transform;
            Kit.Text("Text", publicGame, "Játék keresése...");
            Kit.Button("Back", publicGame, menu.BackToPlay, "Vissza");

            Transform privateGame = Kit.Ui("Private", c, null, false).transform;
            Kit.Button("Host", privateGame, menu.HostMultiplayer, "Játék létrehozása");
            TMP_InputField joinCode = Kit.Input("JoinCode", privateGame);
            Kit.Button("Join", privateGame, menu.JoinMultiplayer, "Csatlakozás");
            Kit.Button("Back", privateGame, menu.BackToPlay, "Vissza");

            // Singleplayer: subjects, each opening its own panel of maps.
            GameObject singleplayer = Kit.Ui("Singleplayer", c, null, false);
            GameObject history = Kit.Ui("History", c, null, false);
            // The lambda passes this subject's own panel, so one GoToSubject method serves every
            // subject.
            Kit.Button("History", singleplayer.transform, () => menu.GoToSubject(history), "Történelem");
            Kit.Button("Back", singleplayer.transform, menu.BackToMenu, "Vissza");
            // The same SingleplayerMap value names the button and is passed to GoToMap, so that
            // value is also the button's screen path segment under History.
            Kit.Button(SingleplayerMap, history.transform, () => menu.GoToMap(SingleplayerMap), "Magyarország");
            Kit.Button("Back", history.transform, () => menu.BackToSingleplayer(history), "Vissza");

            Transform create = Kit.Ui("Create", c, null, false).transform;
            // The MapBuilder button is kept so Login can get it in the Fill at the end.
            Button mapBuilderButton = Kit.Button("MapBuilder", create, menu.MapBuilder, "Pályaszerkesztő");
            Kit.Button("QuizMaker", create, menu.QuizMaker, "Kérdéscsomagok");
            Kit.Button("Back", create, menu.BackToMenu, "Vissza");

            // My maps: the list, and the popup that creates a new map.
            GameObject mapBuilder = Kit.Ui("MapBuilder", c, null, false);
            // New MapSave copies go under this Content, which the menu gets as mapSaveContent
            // together with the MapSave prefab.
            Transform mapContent = Kit.Ui("Content", mapBuilder.transform).transform;
            GameObject newMap = Kit.Ui("NewMap", mapBuilder.transform, null, false);
            // The popup component sits on the MapBuilder panel, and its target is the hidden
            // NewMap child, which holds the name input made inline here.
            CreateMapSavePopUp createMap = Kit.Add<CreateMapSavePopUp>(mapBuilder, "target", newMap, "login", login, "mapBuilderData", mapBuilderData,
                "newMapNameInput", Kit.Input("Name", newMap.transform));
            Kit.Button("Create", newMap.transform, createMap.CreateMap, "Létrehozás");
            Kit.Button("Cancel", newMap.transform, createMap.Close, "Mégse");
            Kit.Button("New", mapBuilder.transform, createMap.Open, "Új pálya");
            Kit.Button("Back", mapBuilder.transform, menu.BackToCreate, "Vissza");

            // My question packs: the list (loaded when shown), create and delete popups.
            GameObject quizMaker = Kit.Ui("QuizMaker", c, null, false);
            GameObject packContent = Kit.Ui("Content", quizMaker.transform);
            // The pack list places copies of the QuestionPack prefab under its own object, since
            // packParent is this Content.
            QuizMakerMenu quizMakerMenu = Kit.Add<QuizMakerMenu>(packContent, "login", login, "packParent", packContent.transform, "p_questionPack", QuizMakerPackPrefab());
            GameObject newPack = Kit.Ui("NewPack", quizMaker.transform, null, false);
            QuestionPackPopup packPopup = Kit.Add<QuestionPackPopup>(quizMaker, "target", newPack, "login", login, "quizMakerData", quizMakerData,
                "packNameInput", Kit.Input("Name", newPack.transform));
            Kit.Button("Create", newPack.transform, packPopup.CreateQuestionPack, "Létrehozás");
            Kit.Button("Cancel", newPack.transform, packPopup.Close, "Mégse");
            GameObject deletePack = Kit.Ui("DeletePack", quizMaker.transform, null, false);
            // The delete popup needs the menu and the menu needs the popup, so the popup is made
            // after the menu and then set on it.
            DeleteQuestionPackPopup deletePackPopup = Kit.Add<DeleteQuestionPackPopup>(quizMaker, "target", deletePack, "login", login, "quizMakerMenu", quizMakerMenu);
            Kit.Set(quizMakerMenu, "deleteQuestionPackPopup", deletePackPopup);
            Kit.Text("Text", deletePack.transform, "Biztosan törlöd a kérdéscsomagot?");
            Kit.Button("Confirm", deletePack.transform, deletePackPopup.ConfirmDelete, "Törlés");
            Kit.Button("Cancel", deletePack.transform, deletePackPopup.Close, "Mégse");
            Kit.Button("New", quizMaker.transform, packPopup.Open, "Új csomag");
            Kit.Button("Back", quizMaker.transform, menu.BackToCreate, "Vissza");

            Transform loginPanel = Kit.Ui("Login", c, null, false).transform;
            TMP_InputField usernameInput = Kit.Input("Username", loginPanel);
            TMP_InputField passwordInput = Kit.Input("Password", loginPanel);
            Kit.Button("Login", loginPanel, menu.RequestLogin, "Bejelentkezés");
            Kit.Button("Back", loginPanel, menu.BackToMenu, "Vissza");
            // Error stays active while its Message child starts hidden. The OK button hides only
            // Message, and Login gets Error as its loginErrorPopup.
            GameObject loginError = Kit.Ui("Error", loginPanel);
            GameObject errorMessage = Kit.Ui("Message", loginError.transform, null, false);
            Kit.Text("Text", errorMessage.transform, "Hibás felhasználónév vagy jelszó!");
            Kit.Button("Close", errorMessage.transform, () => errorMessage.SetActive(false), "OK");

            Transform profile = Kit.Ui("Profile", c, null, false).transform;
            TMP_Text profileUsername = Kit.Text("Username", profile);
            TMP_Text levelText = Kit.Text("Level", profile, "0");
            TMP_Text xpText = Kit.Text("Xp", profile, "0/100");
            // The XP bar runs from 0 to 100, matching the "0/100" text.
            Slider xpSlider = Kit.Slider("XpBar", profile, 0f, 100f);
            Kit.Button("Logout", profile, login.Logout, "Kijelentkezés");
            Kit.Button("Back", profile, menu.BackToMenu, "Vissza");

            GameObject verse = Kit.Ui("Verse", c, null, false);
            // The Bible component gets its Verse panel and that panel's three texts, which are
            // made inside the same call.
            Kit.Fill(bible, "messageDisplay", verse, "title", Kit.Text("Title", verse.transform), "body", Kit.Text("Body", verse.transform),
                "footer", Kit.Text("Footer", verse.transform), "login", login);
            Kit.Button("Close", verse.transform, bible.ToggleBible, "Bezárás");

            // Guide window with its two tabs.
            GameObject guidePanel = Kit.Ui("Guide", c, null, false);
            // The Cards tab starts as the active tab, so only it gets this colour. Screen shows it
            // as "[colour 0.55,0.80,1.00]", while the white MagicBuildings tab shows no colour.
            Color activeTab = new Color(0.55f, 0.8f, 1f);
            Button cardsTab = Kit.Button("Cards", guidePanel.transform, guide.ShowCards, "Kártyák");
            cardsTab.GetComponent<Image>().color = activeTab;
            Button magicTab = Kit.Button("MagicBuildings", guidePanel.transform, guide.ShowMagicBuildings, "Mágikus épületek");
            GameObject cardsPage = Kit.Ui("CardsPage", guidePanel.transform);
            Kit.Text("Text", cardsPage.transform, "Angyal, Pajzs, Lemur, Királynő feltámadása, X, XQ, Béke, Második torony, Második esély, Vonalzó, Felező, Templom");
            GameObject magicPage = Kit.Ui("MagicBuildingsPage", guidePanel.transform, null, false);
            Kit.Text("Text", magicPage.transform, "Országalma, Ostromgép, Kút, Templom");
            Kit.Button("Close", guidePanel.transform, guide.ToggleGuideCanvas, "Bezárás");
            Kit.Fill(guide, "guideCanvas", guidePanel, "cardsObject", cardsPage, "magicBuildingsObject", magicPage, "activeButtonColor", activeTab,
                "cardsButton", cardsTab.gameObject, "magicBuildingsButton", magicTab.gameObject);

            // Always active, so MapSave.Start finds it by tag; its target is the delete popup.
            GameObject popups = Kit.Ui("Popups", c, "TryDeletePopup");
            // The confirmation panel starts hidden under the always-active Popups root.
            GameObject deleteMap = Kit.Ui("DeleteMap", popups.transform, null, false);
            DeleteMapSavePopUp deleteMapPopup = Kit.Add<DeleteMapSavePopUp>(popups, "target", deleteMap, "login", login, "menu", menu);
            Kit.Text("Text", deleteMap.transform, "Biztosan törlöd a pályát?");
            Kit.Button("Delete", deleteMap.transform, deleteMapPopup.DeleteQuestionPack, "Törlés");
            Kit.Button("Cancel", deleteMap.transform, deleteMapPopup.Close, "Mégse");

            // Debug loggers.
            GameObject loggerGo = MenuRoot("GaltedexLogger", "GaltedexLogger");
            // Log messages are copies of the Message prefab, each with a close button.
            GaltedexLogger logger = Kit.Add<GaltedexLogger>(loggerGo, "p_message", LoggerMessagePrefab());
            GameObject myLogGo = MenuRoot("MyLog", null);
            // MyLog gets a hidden Background image and starts disabled.
            MyLog myLog = Kit.Add<MyLog>(myLogGo, "background", Kit.Image("Background", myLogGo.transform, false).gameObject);
            myLog.enabled = false;

            // Discord presence starts with fixed details, empty state and a logo image. Screen
            // prints the last activity that was set.
            Kit.Add<DiscordRichPresence>(Kit.Go("DiscordRichPresence"), "applicationID", 1066372451893538846L, "details", "Kunfoglaló", "state", "",
                "largeImage", "logo", "largeText", "Kunfoglaló");

            // Options: kept across scenes, with the settings panel.
            GameObject options = MenuRoot("Options", "Options");
            // Options is a separate tagged root, so its button and settings panels sit outside the
            // main Canvas.
            SettingsScript settings = options.AddComponent<SettingsScript>();
            Kit.Button("OptionsButton", options.transform, settings.ToggleOptions, "Opciók");
            GameObject optionsObject = Kit.Ui("OptionsObject", options.transform, null, false);
            Kit.Button("SettingsButton", optionsObject.transform, settings.ToggleSettings, "Beállítások");
            // The MyLog that is live now (the first one is gone after a scene change unless it was switched on).
            Kit.Button("LogButton", optionsObject.transform, () => GameObject.Find("MyLog").GetComponent<MyLog>().Toggle(), "Napló");
            // The Disconnect button gets no handler and false, like the panels that start hidden.
            Kit.Button("DisconnectButton", optionsObject.transform, null, "Lecsatlakozás", false);
            Kit.Button("ExitButton", optionsObject.transform, () => Application.Quit(), "Kilépés");
            GameObject settingsObject = Kit.Ui("SettingsObject", options.transform, null, false);
            Kit.Text("Music", settingsObject.transform, "Zene hangereje");
            // The slider spans 0.001 to 1. Both the slider and the input field ignore the value
            // passed to them and call the settings handlers, which read the controls themselves.
            Slider musicSlider = Kit.Slider("MusicSlider", settingsObject.transform, 0.001f, 1f, v => settings.OnMusicSliderVolumeChange());
            TMP_InputField musicInput = Kit.Input("MusicInput", settingsObject.transform, s => settings.OnMusicInputEditEnd());
            Kit.Button("Apply", settingsObject.transform, settings.Apply, "Alkalmaz");
            // The same menuMixer object goes to the settings here and to the menu below, and its
            // values are what Screen prints as "[mixer]" lines.
            Kit.Fill(settings, "optionsObject", optionsObject, "settingsObject", settingsObject, "galtedexLogger", logger, "mixer", menuMixer,
                "musicSlider", musicSlider, "musicInputField", musicInput);

            // Login starts with an empty username and key, and gets the header text, error holder,
            // menu and MapBuilder button.
            Kit.Fill(login, "username", "", "loginKey", "", "usernameText", usernameText, "loginErrorPopup", loginError, "menu", menu,
                "mapBuilderButton", mapBuilderButton);
            // The menu gets every panel and control by field name, as the MainMenu component
            // spells them. That includes the MapSave prefab and the join data holder.
            Kit.Fill(menu, "canvas", canvasGo, "main", main.gameObject, "play", play.gameObject, "publicgame", publicGame.gameObject,
                "privategame", privateGame.gameObject, "singleplayer", singleplayer, "create", create.gameObject, "mapbuilder", mapBuilder,
                "quizmaker", quizMaker, "login", loginPanel.gameObject, "profile", profile.gameObject, "joinCodeInput", joinCode,
                "mapSaveContent", mapContent, "p_mapSave", MapSavePrefab(), "usernameinput", usernameInput, "passwordinput", passwordInput,
                "levelText", levelText, "xpText", xpText, "xpSlider", xpSlider, "profileUsername", profileUsername, "mixer", menuMixer,
                "musicSlider", musicSlider, "musicInputField", musicInput, "networkJoinData", joinData, "loginScript", login);
        }

        // A UI root with its own canvas.
        private static GameObject MenuRoot(string name, string tag)
        {
            // MenuRoot gives a root object of its own a Canvas. The tag may be null.
            GameObject go = Kit.Ui(name, null, tag);
            go.AddComponent<Canvas>();
            return go;
        }

        private static GameObject MapSavePrefab()
        {
            // The builder lambda makes one saved-map row. Its Edit and Delete buttons call the
            // MapSave made in the same call.
            return Engine.Prefab(() =>
            {
                GameObject root = Kit.Ui("MapSave");
                MapSave save = Kit.Add<MapSave>(root, "nameText", Kit.Text("Name", root.transform));
                Kit.Button("Edit", root.transform, save.Edit, "Szerkesztés");
                Kit.Button("Delete", root.transform, save.TryDelete, "Törlés");
                return root;
            });
        }

        private static GameObject QuizMakerPackPrefab()
        {
            // A question-pack row with an Id text, plus Open and Delete buttons bound to the row's
            // own QuizMakerQuestionPack.
            return Engine.Prefab(() =>
            {
                GameObject root = Kit.Ui("QuestionPack");
                QuizMakerQuestionPack pack = Kit.Add<QuizMakerQuestionPack>(root, "idText", Kit.Text("Id", root.transform));
                Kit.Button("Open", root.transform, pack.LoadQuesitonPack, "Megnyitás");
                Kit.Button("Delete", root.transform, pack.DeleteQuestionPack, "Törlés");
                return root;
            });
        }

        private static GameObject LoggerMessagePrefab()
        {
            return Engine.Prefab(() =>
            {
                GameObject root = Kit.Ui("Message");
                // The message tints its root Image with the exception or warning colour given
                // here. Its X button calls RemoveMessage.
                GaltedexLoggerMessage message = Kit.Add<GaltedexLoggerMessage>(root, "msgText", Kit.Text("Text", root.transform),
                    "image", root.AddComponent<Image>(), "ExeptionColor", new Color(1f, 0.45f, 0.45f), "WarningColor", new Color(1f, 0.9f, 0.35f));
                Kit.Button("Close", root.transform, message.RemoveMessage, "X");
                return root;
            });
        }
    }
}
