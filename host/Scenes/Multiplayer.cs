// Host: the "Multiplayer" scene, built in code: the network manager with the admin panel, the lobby (MenuCanvas, despawned
// when the game starts), the game managers, the quiz, score, card, turn and game-over canvases, and the prefabs of the
// player, the bot, the game hexagon, the question-pack list entry and the admin's question entry.
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// Colour order used for score rows, vignettes, vote images and card buttons; it matches
        /// the playerTags order (RedPlayer, GreenPlayer, BluePlayer, YellowPlayer) given to the
        /// game manager. KunfoglaloColors.GetColor gives white for any name it does not know, so
        /// these spellings must match it exactly.
        /// </summary>
        private static readonly string[] PlayerColors = { "Red", "Green", "Blue", "Yellow" };

        /// <summary>
        /// Card names for the registeredCards field of both the player's and the bot's
        /// PlayerCardManager; both prefabs receive this one array instance.
        /// </summary>
        private static readonly string[] CardNames =
        {
            "Angel", "Shield", "Lemur", "QueenResurrection", "X", "XQ", "Peace", "SecondTower", "SecondChance", "Ruler", "Split"
        };

        /// <summary>
        /// Builds the multiplayer scene in dependency order. The managers are created first so that
        /// lobby and admin buttons can bind to their methods. The Kit.Fill calls that wire
        /// references come after every object they name exists, which is why the game manager and
        /// map generator are filled last.
        /// </summary>
        private static void Multiplayer()
        {
            GameObject network = Kit.Go("NetworkManager");
            // The transport component sits on the same object as the manager. The player prefab is
            // set further down through the manager's NetworkConfig.
            KunfoglaloNetworkManager networkManager = network.AddComponent<KunfoglaloNetworkManager>();
            network.AddComponent<UnityTransport>();
            GaltedexGameManager gameManager = Net(Kit.Go("GameManager", null, "GameManager")).AddComponent<GaltedexGameManager>();
            MapGenerator mapGenerator = Net(Kit.Go("MapGenerator")).AddComponent<MapGenerator>();
            GameObject quizManagerGo = Net(Kit.Go("QuizManager", null, "QuizManager"));
            // The object is kept in its own variable because the QuestionImageLoader handed to the
            // quiz manager is added to it later.
            QuizManager quizManager = quizManagerGo.AddComponent<QuizManager>();

            // Lobby: join code, map, question packs, the players' names and the public queue's countdown (the game manager's
            // menuEnvironment, despawned when the game starts).
            GameObject menu = Net(Kit.Ui("MenuCanvas", null, "MenuCanvas"));
            MenuCanvas menuCanvas = menu.AddComponent<MenuCanvas>();
            TMP_Text joinCode = Kit.Text("JoinCode", menu.transform);
            Kit.Button("Copy", menu.transform, menuCanvas.CopyJoinCode, "Másolás");
            TMP_InputField map = Kit.Input("Map", menu.transform);
            Kit.Button("SetMap", menu.transform, menuCanvas.SetMap, "Pálya beállítása");
            Kit.Button("Packs", menu.transform, menuCanvas.ToggleQuestionpacksMenu, "Kérdéscsomagok");
            // Starts hidden. It holds two panels: Display (the chosen packs plus an Add button)
            // and AddPacks (the search). The buttons bound to GoToAddQuestionPack and
            // BackToQuestionsDisplay lead between them.
            GameObject packsMenu = Kit.Ui("PacksMenu", menu.transform, null, false);
            GameObject display = Kit.Ui("Display", packsMenu.transform);
            Transform packContent = Kit.Ui("Content", display.transform).transform;
            Kit.Button("Add", display.transform, menuCanvas.GoToAddQuestionPack, "Hozzáadás");
            GameObject addPacks = Kit.Ui("AddPacks", packsMenu.transform, null, false);
            TMP_InputField search = Kit.Input("Search", addPacks.transform);
            Transform results = Kit.Ui("Results", addPacks.transform).transform;
            TMP_Text noResult = Kit.Text("NoResult", addPacks.transform, "Nincs találat", false);
            Kit.Button("Back", addPacks.transform, menuCanvas.BackToQuestionsDisplay, "Vissza");
            // One prefab serves two fields: the search results' p_packObject and the lobby's
            // p_questionPack.
            GameObject packPrefab = QuestionPackPrefab();
            SearchForQuestionPacks searcher = Kit.Add<SearchForQuestionPacks>(search.gameObject,
                "packsContent", results, "p_packObject", packPrefab, "noResultObject", noResult);
            // Every change to the search text calls LetterTyped. The new text itself is ignored;
            // the searcher reads the field on its own.
            search.onValueChanged.AddListener(text => searcher.LetterTyped());
            GameObject names = Kit.Ui("NameInputs", menu.transform, "NameInputs");
            // Four name slots, Player1 to Player4. Only Player1 starts active (i == 1). The inputs
            // are not interactable, so names are only displayed, never typed here.
            for (int i = 1; i <= 4; i++)
            {
                Kit.Input("Name", Kit.Ui("Player" + i, names.transform, null, i == 1).transform).interactable = false;
            }
            // Starts empty and hidden. It becomes the game manager's autoStartText, which is
            // paired with an autoStartTime of 10.
            TMP_Text autoStart = Kit.Text("AutoStart", menu.transform, "", false);
            // The same joinCode text is also given to the admin panel (as gameId_text) and to the
            // network manager, so all three scripts write to one label.
            Kit.Fill(menuCanvas, "joinCodeText", joinCode, "questionPacksMenu", packsMenu, "questionsDisplay", display, "questionsAdd", addPacks,
                "p_questionPack", packPrefab, "questionPackContent", packContent, "mapinput", map, "gameManager", gameManager);

            // Admin panel of a private game's host; its game id is the join code.
            GameObject adminPanel = Net(Kit.Ui("AdminPanel", network.transform, null, false));
            AdminCanvasController admin = adminPanel.AddComponent<AdminCanvasController>();
            TMP_InputField questionId = Kit.Input("QuestionId", adminPanel.transform);
            Kit.Button("Add", adminPanel.transform, admin.AddQuestion, "Kérdés hozzáadása");
            Transform questions = Kit.Ui("Questions", adminPanel.transform).transform;
            Kit.Text("Title", questions, "Hozzáadott kérdések");
            // The admin panel's Start button calls the lobby's StartGame, so a private game's host
            // starts the game from here rather than from the lobby.
            Kit.Button("Start", adminPanel.transform, menuCanvas.StartGame, "Indítás");
            Kit.Button("End", adminPanel.transform, admin.EndServer, "Szerver leállítása");
            Kit.Fill(admin, "mapGenerator", mapGenerator, "questionid_if", questionId, "gameId_text", joinCode,
                "p_questionPack", AdminQuestionPrefab(admin), "questionsContent", questions);
            Kit.Fill(networkManager, "gameManager", gameManager, "adminObjects", adminPanel, "joinCodeText", joinCode);
            // Built once here. Netcode instantiates it for each client that connects.
            networkManager.NetworkConfig.PlayerPrefab = PlayerPrefab();

            GameObject music = Net(Kit.Go("MusicManager"));
            AudioClip questionClip = new AudioClip { name = "Kerdes" };
            AudioSource questionSource = Kit.Go("QuestionMusic", music.transform).AddComponent<AudioSource>();
            questionSource.clip = questionClip;
            // Each AudioClip here is created by name only. The battle (csata) and conquest
            // (hoditas) fields take two clips each, and the question clip is shared with
            // questionSource.
            MusicManager musicManager = Kit.Add<MusicManager>(music, "audioSource", Kit.Go("Music", music.transform).AddComponent<AudioSource>(),
                "questionSource", questionSource, "question", questionClip,
                "csata", new object[] { new AudioClip { name = "Csata1" }, new AudioClip { name = "Csata2" } },
                "hoditas", new object[] { new AudioClip { name = "Hoditas1" }, new AudioClip { name = "Hoditas2" } });

            GameObject scores = Kit.Ui("ScoreCanvas", null, "ScoreCanvas");
            Kit.Text("Header", scores.transform, "Pontszámok");
            // One hidden score row per colour, tinted with that colour. NameAndValue adds the
            // panel's Image, which is why GetComponent<Image> finds it here.
            foreach (string color in PlayerColors)
            {
                NameAndValue(Kit.Ui(color, scores.transform, null, false), "Score", "0").GetComponent<Image>().color = KunfoglaloColors.GetColor(color);
            }
            // Placed at (0, 8, -3).
            Kit.Go("StartLocation", null, "StartLocation").At(0f, 8f, -3f);

            GameObject cardAnimationGo = Net(Kit.Ui("CardAnimation", null, "CardAnimation"));
            Image animCard = Kit.Image("AnimCard", cardAnimationGo.transform);
            // The animated card image also gets a Button, so it can take clicks.
            animCard.gameObject.AddComponent<Button>();
            CardAnimation cardAnimation = Kit.Add<CardAnimation>(cardAnimationGo, "animCard", animCard, "animator", cardAnimationGo.AddComponent<Animator>());

            // Turn banner: the player's colour vignette and whose turn it is. The text is not under ObjectSelectorCanvas, whose
            // ShrinkIntensity deactivates all its children.
            GameObject selector = Net(Kit.Go("ObjectSelectorCanvas", null, "ObjectSelectorCanvas"));
            // The global vignette starts active; the four per-colour vignettes start inactive.
            GameObject globalVignette = Vignette("GlobalVignette", selector.transform, true);
            foreach (string color in PlayerColors)
            {
                Vignette(color + "Vignette", selector.transform, false);
            }
            GameObject turnInfo = Kit.Ui("TurnInfo");
            // The three messages are composite format strings whose {0} slot is filled in by
            // ObjectSelectorCanvas.
            Kit.Add<ObjectSelectorCanvas>(selector, "globalVignette", globalVignette, "turninfoText", Kit.Text("Text", turnInfo.transform),
                "animator", turnInfo.AddComponent<Animator>(), "messages", new object[] { "{0} támad!", "{0} következik!", "{0} hódít!" });

            // Quiz canvas: shown while loading (until the local player is set up) and for every question.
            GameObject quizCanvas = Kit.Ui("QuizCanvas", null, "QuizCanvas");
            Animator quizAnimator = quizCanvas.AddComponent<Animator>();
            QuizCanvasController controller = quizCanvas.AddComponent<QuizCanvasController>();
            GameObject background = Kit.Ui("Background", quizCanvas.transform);
            background.AddComponent<Image>();
            TMP_Text questionText = Kit.Text("Question", background.transform);
            TMP_Text timer = Kit.Text("Timer", background.transform);
            // Four answer buttons, F_Answer0 to F_Answer3. Each one submits its own index through
            // controller.SubmitAnswer.
            object[] fourAnswers = new object[4];
            for (int i = 0; i < 4; i++)
            {
                fourAnswers[i] = FourAnswer(i, background.transform, controller);
            }
            Kit.Text("Text", Kit.Ui("Hint", background.transform, null, false).transform);
            TMP_InputField textGuess = Kit.Input("TextAnswer", background.transform, null, "", false);
            // Text answers need two objects, the input and its submit button, and both start
            // hidden.
            object[] textAnswer = { textGuess.gameObject, Kit.Button("SubmitText", background.transform, controller.SubmitTextAnswer, "Beküldés", false).gameObject };
            Transform simple = QuestionRoot("Simple", quizCanvas.transform, controller, false);
            Transform visual = QuestionRoot("Visual", quizCanvas.transform, controller, true);
            // multichoiceObjects is the MultiChoice panel found under the simple root, looked up
            // by name after QuestionRoot has built it.
            Kit.Fill(controller, "quizManager", quizManager, "multichoiceObjects", simple.Find("MultiChoice"), "textAnswerInputField", textGuess);
            // fixTimer is passed as 10.0. The quiz manager also gets both question roots, the
            // four-answer and text-answer object groups, and the music manager.
            Kit.Fill(quizManager, "animator", quizAnimator, "quizCanvas", quizCanvas, "simpleQuestionRoot", simple, "visualQuestionRoot", visual,
                "questionImageLoader", quizManagerGo.AddComponent<QuestionImageLoader>(), "fourAnswersObjects", fourAnswers,
                "questionText", questionText, "timerText", timer, "galtedexGameManager", gameManager, "musicManager", musicManager, "fixTimer", 10.0, "textAnswerObjects", textAnswer);

            // The game-over canvas starts hidden. It has four hidden placement rows (Place1 to
            // Place4) and an Xp panel whose slider runs from 0 to 100.
            GameObject endgame = Kit.Ui("EndgameCanvas", null, null, false);
            Kit.Text("Title", endgame.transform, "Vége a játéknak!");
            object[] places = new object[4];
            for (int i = 0; i < 4; i++)
            {
                places[i] = NameAndValue(Kit.Ui("Place" + (i + 1), endgame.transform, null, false), "Score", "");
            }
            GameObject xp = Kit.Ui("Xp", endgame.transform, null, false);
            // The game manager gets its references here. playerTags follows the same order as
            // PlayerColors, randomNames supplies seven names, and p_bot is the bot prefab.
            Kit.Fill(gameManager, "networkManager", networkManager, "mapGenerator", mapGenerator, "quizManager", quizManager, "menuCanvas", menuCanvas,
                "musicManager", musicManager, "cardAnimation", cardAnimation, "playerTags", new object[] { "RedPlayer", "GreenPlayer", "BluePlayer", "YellowPlayer" },
                "randomNames", new object[] { "Álmos", "Előd", "Ond", "Kond", "Tas", "Huba", "Töhötöm" },
                "questionPacksContent", packContent, "menuEnvironment", menu, "endgameCanvas", endgame, "endgamePlayers", places, "xpCanvas", xp,
                "endGameLevel", Kit.Text("Level", xp.transform), "endGameXP", Kit.Text("XP", xp.transform),
                "endGameXPSlider", Kit.Slider("XPSlider", xp.transform, 0f, 100f), "autoStartText", autoStart, "autoStartTime", 10, "p_bot", BotPrefab());
            // The map generator and the game manager refer to each other, so this wiring waits
            // until both exist.
            Kit.Fill(mapGenerator, "p_hexagon", HexagonPrefab(), "gameManager", gameManager);
        }

        /// <summary>
        /// Adds a NetworkObject to the given object and returns that same object, so the call can
        /// wrap a creation expression inline. It is used for scene objects and prefab roots alike.
        /// </summary>
        private static GameObject Net(GameObject go)
        {
            go.AddComponent<NetworkObject>();
            return go;
        }

        // A panel with a Name text and a second text (Score, Guess...), coloured by the scripts.
        private static GameObject NameAndValue(GameObject panel, string valueName, string text)
        {
            // The Image goes on the panel itself, ahead of the two texts: Name first, then the
            // value text named by valueName.
            panel.AddComponent<Image>();
            Kit.Text("Name", panel.transform);
            Kit.Text(valueName, panel.transform, text);
            return panel;
        }

        /// <summary>
        /// Creates a URP Volume whose profile gets a Vignette override. The active flag decides
        /// whether it shows at start.
        /// </summary>
        private static GameObject Vignette(string name, Transform parent, bool active)
        {
            GameObject go = Kit.Go(name, parent, null, active);
            go.AddComponent<Volume>().profile.components.Add(new Vignette());
            return go;
        }

        // F_Answer0..3: a four-answer button whose Text holds Text Area/Text (DoButton colours it).
        private static GameObject FourAnswer(int i, Transform parent, QuizCanvasController controller)
        {
            GameObject go = Kit.Ui("F_Answer" + i, parent, null, false);
            go.AddComponent<Image>();
            go.AddComponent<DoButton>().onClick.AddListener(() => controller.SubmitAnswer(i));
            // Gives the nesting F_AnswerN/Text/Text Area/Text.
            Kit.Text("Text", Kit.Ui("Text Area", Kit.Text("Text", go.transform).transform).transform);
            return go;
        }

        // The simple (text) or visual (with image) question: Question, ManyAnswers/4, MultiChoice/4, TrueOrFalse, GuessTheNumber.
        private static Transform QuestionRoot(string name, Transform parent, QuizCanvasController quiz, bool visual)
        {
            Transform root = Kit.Ui(name, parent, null, false).transform;
            Kit.Input("Question", root).interactable = false;
            if (visual)
            {
                Kit.Image("Image", root);
            }
            Transform many = Kit.Ui("4", Kit.Ui("ManyAnswers", root).transform, null, false).transform;
            Transform multi = Kit.Ui("4", Kit.Ui("MultiChoice", root).transform, null, false).transform;
            for (int i = 0; i < 4; i++)
            {
                AnswerButton(i.ToString(), many, quiz.SubmitAnswerManyAnswers, null);
                AnswerButton(i.ToString(), multi, quiz.MultiGuess, null);
            }
            Kit.Button("Submit", multi, quiz.SubmitAnswerMultiChoice, "Beküldés");
            for (int i = 1; i <= 4; i++)
            {
                Kit.Text("Time", NameAndValue(Kit.Ui("Rank" + i, multi, null, false), "Score", "").transform);
            }
            Transform trueOrFalse = Kit.Ui("TrueOrFalse", root, null, false).transform;
            AnswerButton("0", trueOrFalse, quiz.SubmitAnswerTrueOrFalse, "Hamis");
            AnswerButton("1", trueOrFalse, quiz.SubmitAnswerTrueOrFalse, "Igaz");
            Transform guess = Kit.Ui("GuessTheNumber", root, null, false).transform;
            Kit.Input("Guess", guess);
            Transform numpad = Kit.Ui("Numpad", guess).transform;
            for (int d = 0; d <= 9; d++)
            {
                // A fresh copy of the digit is made in each iteration. The lambda captures it, not
                // d, so each button sends its own digit; capturing d would send 10 from every
                // button.
                string digit = d.ToString();
                Kit.Button(digit, numpad, () => quiz.TypeNumber(digit), digit);
            }
            Kit.Button("Delete", numpad, quiz.RemoveNumber, "Törlés");
            Kit.Button("OK", numpad, quiz.SubmitAnswer, "OK");
            Kit.Text("Text", Kit.Ui("CorrectAnswer", guess, null, false).transform);
            for (int i = 1; i <= 4; i++)
            {
                Kit.Text("Time", NameAndValue(Kit.Ui("Rank" + i, guess, null, false), "Guess", "").transform);
            }
            return root;
        }

        // An answer button: child 0 its Text (a label, or a locked input the quiz fills), children 1..4 the players' votes.
        private static void AnswerButton(string name, Transform parent, UnityAction<Transform> onClick, string label)
        {
            Button button = Kit.Button(name, parent, null, label);
            button.onClick.AddListener(() => onClick(button.transform));
            // A null label means no label text was made, so a locked input becomes child 0 for the
            // quiz to fill. True/false buttons pass a label and get no input.
            if (label == null)
            {
                Kit.Input("Text", button.transform).interactable = false;
            }
            // Four hidden vote images in PlayerColors order, which makes RedPlayerVote child 1
            // when child 0 is the text.
            foreach (string color in PlayerColors)
            {
                Kit.Image(color + "PlayerVote", button.transform, false);
            }
        }

        /// <summary>
        /// Each pack entry binds its Add and Remove buttons to its own QuestionPackObject. Add
        /// starts visible and Remove hidden.
        /// </summary>
        private static GameObject QuestionPackPrefab()
        {
            return Engine.Prefab(() =>
            {
                GameObject pack = Kit.Ui("Pack");
                QuestionPackObject packObject = pack.AddComponent<QuestionPackObject>();
                Kit.Text("Name", pack.transform);
                Kit.Button("Add", pack.transform, packObject.Add, "+");
                Kit.Button("Remove", pack.transform, packObject.Remove, "-", false);
                return pack;
            });
        }

        private static GameObject AdminQuestionPrefab(AdminCanvasController admin)
        {
            return Engine.Prefab(() =>
            {
                GameObject entry = Kit.Ui("Question");
                TMP_Text text = Kit.Text("Text", entry.transform);
                // The lambda captures this entry's text, so RemoveQuestion receives the entry's
                // own label.
                Kit.Button("Remove", entry.transform, () => admin.RemoveQuestion(text), "-");
                return entry;
            });
        }

        /// <summary>
        /// The player root is a NetworkObject. Its ObjectSelectorController and Camera start
        /// disabled, while the AudioListener stays on. The CardCanvas holds the Money text, three
        /// hidden first-pick cards, the clickable BigCard1, eight hidden card buttons with no
        /// action, a hidden card-menu toggle, and one LeftOut button per colour.
        /// </summary>
        private static GameObject PlayerPrefab()
        {
            return Engine.Prefab(() =>
            {
                GameObject player = Net(Kit.Go("Player"));
                player.AddComponent<NetworkPlayer>();
                PlayerCardManager cards = player.AddComponent<PlayerCardManager>();
                player.AddComponent<ObjectSelectorController>().enabled = false;
                player.AddComponent<CameraController>();
                player.AddComponent<Camera>().enabled = false;
                player.AddComponent<AudioListener>();
                player.AddComponent<PlayerMenu>();

                GameObject canvas = Kit.Ui("CardCanvas", player.transform);
                Animator animator = canvas.AddComponent<Animator>();
                Kit.Image("Background", canvas.transform);
                // The Money text is written into NetworkPlayer's moneyText field.
                Kit.Set(player.GetComponent<NetworkPlayer>(), "moneyText", Kit.Text("Money", canvas.transform, "0"));
                GameObject firstCards = Kit.Ui("FirstCards", canvas.transform);
                object[] bigCards = new object[3];
                for (int i = 0; i < 3; i++)
                {
                    bigCards[i] = Kit.Image("BigCard" + i, firstCards.transform, false);
                }
                // The card offered during a question (Split, Ruler): click it to play the card.
                Kit.Image("BigCard1", canvas.transform).gameObject.AddComponent<Button>();
                GameObject displays = Kit.Ui("Cards", canvas.transform);
                object[] cardDisplays = new object[8];
                for (int i = 0; i < cardDisplays.Length; i++)
                {
                    cardDisplays[i] = Kit.Button("Card" + i, displays.transform, null, null, false);
                }
                GameObject toggle = Kit.Button("CardMenu", canvas.transform, cards.ToggleCardMenu, "Kártyák", false).gameObject;
                GameObject leftOut = Kit.Ui("LeftOut", canvas.transform);
                foreach (string color in PlayerColors)
                {
                    string lower = color.ToLowerInvariant();
                    // The colour is lowercased before the call, so the Red button calls
                    // XQServerRpc("red"). The lower variable is captured fresh for each colour.
                    Kit.Button(color, leftOut.transform, () => cards.XQServerRpc(lower), color);
                }
                Kit.Fill(cards, "cardCanvas", canvas, "cardMenuToggle", toggle, "cardDisplays", cardDisplays, "bigcards", bigCards,
                    "animator", animator, "registeredCards", CardNames);
                return player;
            });
        }

        /// <summary>
        /// A bot marked with isBot. It waits a value between 1 and 3 seconds (the Vector2 range)
        /// both to answer and to attack, and its attack controller starts disabled. Its
        /// PlayerCardManager gets only the hidden canvas, an Animator and the card names: there are
        /// no card displays, big cards or menu toggle.
        /// </summary>
        private static GameObject BotPrefab()
        {
            return Engine.Prefab(() =>
            {
                GameObject bot = Net(Kit.Go("Bot"));
                Kit.Add<NetworkBot>(bot, "isBot", true);
                Kit.Add<BotQuiz>(bot, "timeToAnswer", new Vector2(1f, 3f));
                Kit.Add<BotObjectSelectorController>(bot, "timeToAttack", new Vector2(1f, 3f)).enabled = false;
                GameObject canvas = Kit.Ui("CardCanvas", bot.transform, null, false);
                Kit.Image("BigCard1", canvas.transform);
                Kit.Set(bot.GetComponent<NetworkBot>(), "moneyText", Kit.Text("Money", canvas.transform, "0"));
                Kit.Add<PlayerCardManager>(bot, "cardCanvas", canvas, "animator", canvas.AddComponent<Animator>(), "registeredCards", CardNames);
                bot.AddComponent<CameraController>();
                bot.AddComponent<Camera>().enabled = false;
                return bot;
            });
        }

        /// <summary>
        /// The Hexagon script gets the solid object itself as its renderer, with maxY 1, minY 0 and
        /// a price of 100. King and Queen sit under a hidden Castle. Four building models and a
        /// CinematicCam camera start hidden.
        /// </summary>
        private static GameObject HexagonPrefab()
        {
            return Engine.Prefab(() =>
            {
                GameObject hex = Net(Kit.Solid("Hexagon"));
                Transform castle = Kit.Go("Castle", hex.transform, null, false).transform;
                Kit.Add<Hexagon>(hex, "animator", hex.AddComponent<Animator>(), "renderer", hex, "maxY", 1, "minY", 0, "price", 100f,
                    "king", Kit.Go("King", castle), "queen", Kit.Go("Queen", castle));
                foreach (string model in new[] { "Orszagalma", "Katapult", "Church", "Well" })
                {
                    Kit.Go(model, hex.transform, null, false);
                }
                Kit.Go("CinematicCam", hex.transform, null, false).AddComponent<Camera>();
                return hex;
            });
        }
    }
}
