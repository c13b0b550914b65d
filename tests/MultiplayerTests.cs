/*
 * These are end-to-end tests of the multiplayer scene. Each test drives the game through scripted
 * commands passed to Do (click, type, key, scroll, hover, wait) and checks what the scene then
 * shows. A test logs in and hosts a game. Full-game tests then call StartPublicGame and loop in
 * PlayUntil, which hands each question to Answer and Ranking and clicks hexes on the user's turns.
 * Along the way the loop fills instance sets and lists that the test checks once play stops. Every
 * error the game logs is gathered in a static list, and most tests end by requiring it to be empty
 * apart from one filtered case. Private game state is read and changed through reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using CalmenoServer;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

namespace Kunfoglalo.Tests
{
    // The multiplayer jobs played through the host's "Multiplayer" scene against two bots, and the parts of the game
    // they rest on (camera, turn banner, Ruler/Split offers, question images).
    public class MultiplayerTests : Play
    {
        /// <summary>
        /// Name of the user's own player object. It roots the card-canvas paths, and its transform
        /// is the camera that YourTurn moves.
        /// </summary>
        private const string Me = "Player(Clone)";
        /// <summary>
        /// Binding flags for reading the non-public instance fields "cards", "backend" and
        /// "gameQuestions" through reflection.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Colour prefixes of the two bots' vote icons, as in "GreenPlayerVote". Answer records
        /// which ones appear, and the whole-game test requires both.
        /// </summary>
        private static readonly string[] BotColors = { "Green", "Blue" };
        /// <summary>
        /// Static because the log handler is attached once, in the static constructor. Each
        /// instance's constructor empties it, so a test only sees errors logged after the test
        /// began.
        /// </summary>
        private static readonly List<string> faults = new List<string>();

        // The questions the user knows the answers of (their own packs), one "TYPE;question;image;..." line each.
        private readonly List<string> known = new List<string>();
        /// <summary>
        /// Question types the user has answered. Answer also reads it to send the first
        /// guess-the-number answer by Return and every later one by OK.
        /// </summary>
        private readonly HashSet<string> answered = new HashSet<string>();
        /// <summary>
        /// Bot colours whose vote icon was seen next to a choice on a true/false or many-answers
        /// question.
        /// </summary>
        private readonly HashSet<string> botVotes = new HashSet<string>();
        /// <summary>
        /// Every name seen in any ranking panel, across all rankings of the game.
        /// </summary>
        private readonly HashSet<string> ranked = new HashSet<string>();
        /// <summary>
        /// Bot names seen holding the turn, with their name in the banner and their vignette shown.
        /// </summary>
        private readonly HashSet<string> botTurns = new HashSet<string>();
        /// <summary>
        /// Owners of castle hexes, each added once, in the order PlayUntil first sees them. The
        /// whole-game test compares this list to firstRanking.
        /// </summary>
        private readonly List<string> castles = new List<string>();
        /// <summary>
        /// Names in the first ranking shown, in panel order. It is set once and never replaced.
        /// </summary>
        private List<string> firstRanking;
        /// <summary>
        /// Number of the user's turns seen so far. Only the first one runs the YourTurn checks.
        /// </summary>
        private int turns;
        /// <summary>
        /// Last timer reading. It starts at -1, so the first question shown always counts as new.
        /// After that, a reading higher than the previous one is taken as a new question and passed
        /// to the question callback.
        /// </summary>
        private double lastTimer = -1;

        static MultiplayerTests()
        {
            // Only Error and Exception messages are kept, each with its stack trace. Warnings and
            // plain logs are ignored.
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                {
                    faults.Add(text + " " + stack);
                }
            };
        }

        public MultiplayerTests()
        {
            // xUnit builds a new instance for each test, so this clears errors left over from
            // earlier tests.
            faults.Clear();
        }

        private GaltedexGameManager Manager
        {
            get { return Find<GaltedexGameManager>("GameManager"); }
        }

        private NetworkPlayer Player
        {
            get { return Obj(Me).GetComponent<NetworkPlayer>(); }
        }

        private List<string> Cards
        {
            // Returns the hand list itself, not a copy, so AddRange and Clear on it change the
            // cards the game holds.
            get { return (List<string>)typeof(PlayerCardManager).GetField("cards", Private).GetValue(Obj(Me).GetComponent<PlayerCardManager>()); }
        }

        // Logged errors with their stack, leaving out a fault of the game's own: a bot whose whitespace turn finds no
        // whitespace left starts the battle, yet its BotAttack still runs on no hexes (NullReferenceException, play goes on).
        private string[] Faults()
        {
            // Filters out only the BotAttack error described above. Any other logged error makes
            // Assert.Empty(Faults()) fail.
            return faults.Where(f => !f.Contains("BotObjectSelectorController.BotAttack")).ToArray();
        }

        private bool WaitFor(Func<bool> condition, float seconds)
        {
            // Checks the condition, then lets the game run 0.1 s, until the time budget is used
            // up. For example, seconds = 1 allows at most 10 waits. The final check means a
            // condition that becomes true on the last wait still counts.
            for (float t = 0f; t < seconds && !condition(); t += 0.1f)
            {
                Do("wait 0.1");
            }
            return condition();
        }

        private bool Clickable(string path)
        {
            Button button = Obj(path).GetComponent<Button>();
            // A button counts as clickable only when it is shown, interactable and enabled. A
            // greyed-out but visible choice does not count.
            return Shown(path) && button.interactable && button.enabled;
        }

        private string Sprite(string path)
        {
            Sprite sprite = Obj(path).GetComponent<Image>().sprite;
            // Returns null when the Image has no sprite, so comparisons with a card or image name
            // simply fail instead of throwing.
            return sprite == null ? null : sprite.name;
        }

        private float Vignette(string color)
        {
            Vignette vignette;
            // Reads the Vignette override from this colour's Volume profile. The turn checks
            // expect its intensity to reach 0.3.
            Obj("ObjectSelectorCanvas/" + color + "Vignette").GetComponent<Volume>().profile.TryGet(out vignette);
            return vignette.intensity.value;
        }

        private string[] Listed(string content)
        {
            // Children marked as destroyed are skipped, so a row just removed no longer counts.
            // Each row's "Name" text gives the pack name.
            return Obj(content).transform.children.Where(t => !t.destroyed).Select(t => t.Find("Name").GetComponent<TMP_Text>().text).ToArray();
        }

        private string HexPath(Hexagon hex)
        {
            // Hexes share object names, so the path adds the hex's index among root objects with
            // the same name. For example, the third root named "Hexagon(Clone)" becomes
            // "Hexagon(Clone)#2", which click and hover commands can target.
            return hex.name + "#" + Engine.roots.Where(r => r.name == hex.name).ToList().IndexOf(hex.gameObject);
        }

        private void Host(bool publicQueue)
        {
            // Public goes straight into the queue. Private needs the extra Host click. Both then
            // wait half a second, and the scene must have switched to Multiplayer.
            Do("click Canvas/Main/Play", publicQueue ? "click Canvas/Play/Public" : "click Canvas/Play/Private");
            Do(publicQueue ? "wait 0.5" : "click Canvas/Private/Host", "wait 0.5");
            Assert.Equal("Multiplayer", Engine.activeScene);
        }

        private string Key
        {
            get { return Find<Login>("Login").loginKey; }
        }

        // The default pack's questions with the types taking turns, so that every type comes up early in a game.
        private string[] Mixed()
        {
            // Loads the default pack "+*". Its questions come back as one string with '|' between
            // them.
            string[] lines = Post("/kunfoglalo/gamedata/quizmaker/load_question_pack.php", "username", "calmeno", "key", Key, "packname", "+*").Split('|');
            // Each line is sorted by how many earlier lines share its two-letter type. OrderBy is
            // stable, so ties keep pack order. For example, TF,TF,MA,GN,MA get keys 0,1,0,0,1 and
            // end up as TF,MA,GN,TF,MA.
            return Enumerable.Range(0, lines.Length).OrderBy(i => lines.Take(i).Count(l => l[..2] == lines[i][..2])).Select(i => lines[i]).ToArray();
        }

        // Saves the user's own pack of these questions (logged in), hosts a public game on the small map with that pack alone,
        // and waits for the bots and the map.
        private void StartPublicGame(string[] questions)
        {
            // PlayUntil looks up the answer line of each shown question in known. A question text
            // missing from it makes First throw.
            known.AddRange(questions);
            // Creating the pack returns the owner and pack id joined by '/'.
            Assert.Equal("calmeno/sajat", Post("/kunfoglalo/gamedata/quizmaker/create_question_pack.php", "username", "calmeno", "key", Key, "packid", "sajat"));
            // Saves the questions as one '|'-joined value, the same shape the load endpoint
            // returns.
            Assert.Equal("SUCCESS", Post("/kunfoglalo/gamedata/quizmaker/save_question_pack.php", "username", "calmeno", "key", Key, "packname", "sajat",
                "value", string.Join("|", questions)));
            Host(true);
            MenuCanvas menu = Find<MenuCanvas>("MenuCanvas");
            // Swaps the default pack for the new one, so only these questions can come up.
            menu.RemoveQuestionPack("calmeno/+*");
            menu.AddQuestionPack("calmeno/sajat");
            // The map is set by its owner and id. The hexes only exist once generation finishes,
            // which is why it waits up to 15 s.
            Do("type MenuCanvas/Map calmeno/Alfold", "click MenuCanvas/SetMap");
            Assert.True(WaitFor(() => Manager.Hexagons.Count > 0, 15));
        }

        // Plays as the user until `until` holds or the game is over: answers every question put to them (and checks that the
        // answer registers), clicks an attackable hex on their turns (a castle first) unless `turn` takes the turn itself;
        // `question` sees every new question before it is answered.
        private void PlayUntil(Func<bool> until, Func<bool> turn = null, Action<string, string[]> question = null)
        {
            // Capped at 4000 steps so a stuck game ends the loop instead of hanging. The test then
            // fails on its own checks.
            for (int step = 0; step < 4000 && !until() && !Shown("EndgameCanvas"); step++)
            {
                // The Where stops adding owners once there is one per player. Until then, each
                // castle owner not yet listed is appended in the order it is first seen.
                foreach (Hexagon castle in Manager.Hexagons.Where(h => h.HexType == Hexagon.HexagonType.Castle && castles.Count < Manager.Players.Count))
                {
                    string owner = castle.Owner.GetComponent<NetworkPlayer>().Name;
                    if (!castles.Contains(owner))
                    {
                        castles.Add(owner);
                    }
                }
                // A bot's turn (its selector alone on; one whose whitespace ran out may stay on a moment): its name and colour show.
                NetworkPlayer[] selecting = Manager.Players.Where(p => p.GetComponent<ObjectSelectorController>().enabled).ToArray();
                // Recorded only when exactly one player's selector is on, that player is a bot,
                // and the banner text contains its name.
                if (selecting.Length == 1 && selecting[0].IsBot && Text("TurnInfo/Text").Contains(selecting[0].Name))
                {
                    // A tag such as "GreenPlayer" becomes "Green", which names that bot's vignette
                    // object.
                    Assert.True(Shown("ObjectSelectorCanvas/" + selecting[0].tag.Replace("Player", "") + "Vignette"));
                    botTurns.Add(selecting[0].Name);
                }
                // The Visual layout is preferred when both are shown. If neither is shown, root is
                // null and no question is handled this step.
                string root = Shown("QuizCanvas/Visual") ? "QuizCanvas/Visual" : Shown("QuizCanvas/Simple") ? "QuizCanvas/Simple" : null;
                double timer;
                // double.TryParse uses the current culture. A timer text that does not parse skips
                // answering for this step.
                if (Shown("QuizCanvas") && root != null && double.TryParse(Text("QuizCanvas/Background/Timer"), out timer))
                {
                    // Field 1 of a known line is the question text. The whole line is split into
                    // fields for Answer.
                    string[] q = known.First(l => l.Split(';')[1] == Text(root + "/Question")).Split(';');
                    if (timer > lastTimer && question != null)
                    {
                        question(root, q);
                    }
                    lastTimer = timer;
                    // After answering, the loop starts its next step at once, without the 0.25 s
                    // wait, so the next question or turn is caught quickly.
                    if (Answer(root, q))
                    {
                        continue;
                    }
                }
                ObjectSelectorController selector = Obj(Me).GetComponent<ObjectSelectorController>();
                // The user plays red. It is their turn only when their own selector is on and the
                // tag is still RedPlayer.
                if (selector.enabled && Player.tag == "RedPlayer")
                {
                    Assert.True(WaitFor(() => Vignette("Red") >= 0.3f, 1), "The turn banner's vignette grows.");
                    // Post-increment, so YourTurn runs only on the first turn (turns was 0).
                    if (turns++ == 0)
                    {
                        YourTurn();
                    }
                    if (turn == null || !turn())
                    {
                        // Clicks the attackable hex with the most Towers; ties go to the first in
                        // hex order. If no hex is attackable, First throws.
                        Do("click " + HexPath(Manager.Hexagons.Where(h => h.Attackable).OrderByDescending(h => h.Towers).First()));
                    }
                    continue;
                }
                Do("wait 0.25");
            }
        }

        // Answers the question shown if it is put to the user and not answered yet; true when it answered.
        private bool Answer(string root, string[] q)
        {
            // Fields: [0] type, [1] question, [2] image, [3] answer. For TF the answer is the
            // right button's index, for MA the right text, for MU the number of right answers, for
            // GN the number. MU choices follow from [4].
            string type = q[0];
            // Four-choice groups sit under a child named "4". True/false and guess-the-number have
            // their own groups.
            string group = root + (type == "TF" ? "/TrueOrFalse" : type == "MA" ? "/ManyAnswers/4" : type == "MU" ? "/MultiChoice/4" : "/GuessTheNumber");
            // The ternary binds loosest. GN needs its numpad shown. Any other type needs its first
            // choice clickable, and MU also needs Submit shown. Otherwise the question is not put
            // to the user.
            if (type == "GN" ? !Shown(group + "/Numpad") : !Clickable(group + "/0") || (type == "MU" && !Shown(group + "/Submit")))
            {
                return false;
            }
            // True/false has two buttons, every other type four. For GN these paths go unused.
            string[] choices = Enumerable.Range(0, type == "TF" ? 2 : 4).Select(i => group + "/" + i).ToArray();
            if (type == "TF" || type == "MA")
            {
                // TF picks the button by the index in q[3]. MA finds the button whose text equals
                // q[3].
                string right = type == "TF" ? group + "/" + q[3] : choices.First(c => Text(c + "/Text") == q[3]);
                Do("click " + right);
                Assert.True(Shown(right + "/RedPlayerVote"));
                // Once the user has voted, no choice may still be clickable.
                Assert.DoesNotContain(choices, Clickable);
                // Waits up to 12 s for the right choice to turn the correct-answer colour, then
                // records which bot vote icons are on any choice.
                Assert.True(WaitFor(() => Obj(right).GetComponent<Image>().color.Equals(KunfoglaloColors.CorrectAnswer), 12));
                botVotes.UnionWith(BotColors.Where(color => choices.Any(c => Shown(c + "/" + color + "PlayerVote"))));
            }
            else if (type == "MU")
            {
                // q[3] gives how many of the texts from q[4] on are right. For example,
                // "1;Ez;Az;Amaz;Emez" marks only "Ez".
                string[] right = choices.Where(c => q.Skip(4).Take(int.Parse(q[3])).Contains(Text(c + "/Text"))).ToArray();
                foreach (string choice in right)
                {
                    // The vote icon toggles (the game leaves the last multi-choice question's icons up).
                    bool voted = Shown(choice + "/RedPlayerVote");
                    Do("click " + choice);
                    // Each click must flip the icon, whether it started on or off.
                    Assert.NotEqual(voted, Shown(choice + "/RedPlayerVote"));
                }
                Do("click " + group + "/Submit");
                Assert.False(Shown(group + "/Submit"));
                Assert.DoesNotContain(choices, Clickable);
                // A fully right multi-choice answer is expected to show a score of "4" in the
                // user's ranking row.
                Ranking(group, "Score", "4");
            }
            else
            {
                // Backspace and Return on an empty guess do nothing. Half the digits by keys, half by the numpad, a slip
                // taken back each way; sent by Return, then by OK.
                string guess = group + "/Guess", pad = "click " + group + "/Numpad/";
                Do("key Backspace", "key Return");
                Assert.True(Shown(group + "/Numpad"));
                Assert.Equal("", Text(guess));
                // The answer is split by character count. For example, "1848" has half = 2, so
                // "18" is typed by Alpha keys and "48" on the numpad. Then a stray 5 and a stray 7
                // are entered and removed, one by Backspace and one by the numpad's Delete.
                int half = q[3].Length / 2;
                Do(q[3].Take(half).Select(c => "key Alpha" + c).Concat(q[3].Skip(half).Select(c => pad + c))
                    .Concat(new[] { "key Alpha5", "key Backspace", pad + "7", pad + "Delete" }).ToArray());
                Assert.Equal(q[3], Text(guess));
                // answered gains "GN" only after this block, so the first guess goes by Return and
                // later ones by OK.
                Do(answered.Contains("GN") ? pad + "OK" : "key Return");
                Assert.False(Shown(group + "/Numpad"));
                Ranking(group, "Guess", q[3]);
                // After the ranking, the panel also shows the right number, which equals the
                // user's guess.
                Assert.Equal(q[3], Text(group + "/CorrectAnswer/Text"));
            }
            answered.Add(type);
            return true;
        }

        // The ranking shown once all have answered: the user with their guess/score, and the others put to the question.
        private void Ranking(string group, string value, string mine)
        {
            // Waits up to 12 s for the first place to appear, then keeps every Rank1 to Rank4
            // panel that is shown.
            Assert.True(WaitFor(() => Shown(group + "/Rank1"), 12));
            string[] panels = Enumerable.Range(1, 4).Select(i => group + "/Rank" + i).Where(Shown).ToArray();
            // The user's row is found by the account name used in every request. Its value field
            // must equal the expected guess or score.
            Assert.Equal(mine, Text(panels.First(p => Text(p + "/Name") == "calmeno") + "/" + value));
            ranked.UnionWith(panels.Select(p => Text(p + "/Name")));
            if (firstRanking == null)
            {
                // Only the first ranking of the game is stored. The whole-game test expects
                // castles to fall in this order.
                firstRanking = panels.Select(p => Text(p + "/Name")).ToList();
            }
        }

        // The user's first turn: the turn banner and their colour's vignette, and the camera moves by keys and wheel within its clamps.
        private void YourTurn()
        {
            // The banner text is matched exactly, including its double space.
            Assert.Equal("Rajtad  a sor!", Text("TurnInfo/Text"));
            Assert.True(Shown("ObjectSelectorCanvas/RedVignette") && !Shown("ObjectSelectorCanvas/GlobalVignette"));
            // The player object's transform serves as the camera, so its position is what the keys
            // and wheel move.
            Transform camera = Obj(Me).transform;
            Vector3 start = camera.position;
            Do("key RightArrow", "scroll 1");
            // One RightArrow press moves x by 0.2, and one wheel step up lowers y by 2, checked to
            // three decimals.
            Assert.Equal(start.x + 0.2f, camera.position.x, 3);
            Assert.Equal(start.y - 2f, camera.position.y, 3);
            Do(Enumerable.Repeat("key LeftArrow", 10).Concat(new[] { "scroll -50", "key DownArrow" }).ToArray());
            // Ten left presses, a 50-step scroll and DownArrow all go past the limits, so the
            // position lands exactly on the asserted clamp values.
            Assert.Equal(new Vector3(-1f, 20f, -1f), camera.position);
        }

        [Fact]
        public void LobbyHostsJoinsQueuesCopiesTheCodeSetsTheMapAndPicksQuestionPacks()
        {
            LogIn();
            Host(false);
            string code = Text("MenuCanvas/JoinCode");
            // A join code is six upper-case letters or digits. The host of a private game gets the
            // admin panel.
            Assert.Matches("^[A-Z0-9]{6}$", code);
            Assert.True(Shown("NetworkManager/AdminPanel"));
            // The clipboard is emptied first, so the equality below proves the Copy button wrote
            // the code.
            UniClipboard.SetText("");
            Do("click MenuCanvas/Copy");
            Assert.Equal(code, UniClipboard.GetText());

            const string packs = "MenuCanvas/PacksMenu/Display/Content", add = "MenuCanvas/PacksMenu/AddPacks";
            Do("click MenuCanvas/Packs", "wait 0.1");
            Assert.Equal(new[] { "calmeno/+*" }, Listed(packs));
            // A pack already in the game is listed with Remove and without an Add button.
            Assert.False(Shown(packs + "/Pack(Clone)/Add"));
            Do("click " + packs + "/Pack(Clone)/Remove", "wait 0.1");
            Assert.Empty(Listed(packs));
            // A search with no matches shows NoResult and an empty list, and searching "calm"
            // finds the default pack again. Each search waits a second for results.
            Do("click MenuCanvas/PacksMenu/Display/Add", "type " + add + "/Search nincsilyen", "wait 1");
            Assert.True(Shown(add + "/NoResult"));
            Assert.Empty(Listed(add + "/Results"));
            Do("type " + add + "/Search calm", "wait 1");
            Assert.False(Shown(add + "/NoResult"));
            Assert.Equal(new[] { "calmeno/+*" }, Listed(add + "/Results"));
            Do("click " + add + "/Results/Pack(Clone)/Add", "click " + add + "/Back", "wait 0.1");
            Assert.Equal(new[] { "calmeno/+*" }, Listed(packs));
            // After adding it back, both the menu list and GetQuestionPacks hold the single
            // default pack.
            Assert.Equal(new[] { "calmeno/+*" }, Find<MenuCanvas>("MenuCanvas").GetQuestionPacks());

            Game.Start();
            // A restarted game joins by the code. It reaches the same lobby and code but gets no
            // admin panel.
            Do("wait 1", "click Canvas/Main/Play", "click Canvas/Play/Private", "type Canvas/Private/JoinCode " + code, "click Canvas/Private/Join", "wait 0.5");
            Assert.Equal("Multiplayer", Engine.activeScene);
            Assert.Equal(code, Text("MenuCanvas/JoinCode"));
            Assert.False(Shown("NetworkManager/AdminPanel"));

            Game.Start();
            Do("wait 1");
            Host(true);
            code = Text("MenuCanvas/JoinCode");
            Assert.Equal(code, Post("/kunfoglalo/gamedata/joinqueue.php"));
            Assert.False(Shown("NetworkManager/AdminPanel"));
            Assert.Matches("^Starting in [1-9]$", Text("MenuCanvas/AutoStart"));
            Do("type MenuCanvas/Map calmeno/Alfold", "click MenuCanvas/SetMap");
            string seed = Post("/kunfoglalo/gamedata/getseed.php", "owner", "calmeno", "mapid", "Alfold");
            // The manager's seed must equal what the server returns for the owner and map id.
            Assert.Equal(seed, Manager.MapSeed);
            Assert.True(WaitFor(() => Manager.Players.Count == 3, 12));
            // With three players joined, the countdown shows 0.
            Assert.Equal("Starting in 0", Text("MenuCanvas/AutoStart"));
            Assert.Equal(Manager.Players.Select(p => p.Name), Enumerable.Range(1, 3).Select(i => Text("MenuCanvas/NameInputs/Player" + i + "/Name")));
            Assert.Equal("calmeno", Manager.Players[0].Name);
            // The first slot is the user. The two bots must be flagged as bots and named "Guest#"
            // with four digits.
            Assert.All(Manager.Players.Skip(1), bot => Assert.True(bot.IsBot && Regex.IsMatch(bot.Name, @"^Guest#\d{4}$")));

            Assert.True(WaitFor(() => Manager.Hexagons.Count > 0, 4));
            // Before '&', the seed holds '|'-separated hex entries whose fields 1 and 2 are the
            // coordinates. The manager's hexes must match them in order.
            Assert.Equal(seed.Split('&')[0].Split('|').Select(h => h.Split(';')[1] + "," + h.Split(';')[2]),
                Manager.Hexagons.Select(h => h.Coordinates.x + "," + h.Coordinates.y));
            Assert.Equal(11, Manager.Hexagons.Count);
            Assert.Equal("NONE", Post("/kunfoglalo/gamedata/joinqueue.php"));
            Assert.Empty(Faults());
        }

        [Fact]
        public void PlayAWholePublicGameAnsweringEveryTypeAgainstBotsToTheRankingAndXp()
        {
            LogIn();
            StartPublicGame(Mixed());
            // The condition never holds, so play runs until the endgame canvas shows.
            PlayUntil(() => false);
            Assert.True(Shown("EndgameCanvas"));

            // Every question type answered; the bots voted, were ranked and took turns.
            Assert.Superset(new HashSet<string> { "TF", "MA", "MU", "GN" }, answered);
            string[] bots = Manager.Players.Where(p => p.IsBot).Select(p => p.Name).ToArray();
            Assert.Superset(new HashSet<string>(BotColors), botVotes);
            Assert.Superset(new HashSet<string>(bots), ranked);
            Assert.Superset(new HashSet<string>(bots), botTurns);

            // Castles were taken in the first (tiebreaker) ranking's order; one empire is left standing.
            Assert.Equal(firstRanking, castles);
            // Only one player still has a player tag at the end.
            Assert.Single(Manager.Players, p => p.tag != "Untagged");

            // Places 1 and on must list the players by score, highest first.
            NetworkPlayer[] order = Manager.Players.OrderByDescending(p => p.Score).ToArray();
            for (int i = 0; i < order.Length; i++)
            {
                Assert.Equal(order[i].Name, Text("EndgameCanvas/Place" + (i + 1) + "/Name"));
                Assert.Equal(order[i].Score.ToString(), Text("EndgameCanvas/Place" + (i + 1) + "/Score"));
            }
            Assert.True(WaitFor(() => Text("EndgameCanvas/Xp/Level") != "", 1));
            // Before the XP animation, the bar shows level 3 and 40/100, so the account starts
            // with 340 XP.
            Assert.Equal("3", Text("EndgameCanvas/Xp/Level"));
            Assert.Equal("40/100", Text("EndgameCanvas/Xp/XP"));
            // Each point of score adds 10 XP. For example, a score of 12 gives 460, so level 4 and
            // "60/100", and the profile endpoint returns "4;60".
            int total = 340 + Player.Score * 10;
            Do("wait 15");
            Assert.True(Shown("EndgameCanvas/Xp"));
            Assert.Equal((total / 100).ToString(), Text("EndgameCanvas/Xp/Level"));
            Assert.Equal(total % 100 + "/100", Text("EndgameCanvas/Xp/XP"));
            Assert.Equal(total / 100 + ";" + total % 100, Post("/kunfoglalo/gamedata/loadprofile.php", "username", "calmeno", "loginkey", Key));
            Assert.Empty(Faults());
        }

        [Fact]
        public void TheMapSeedsCameraReadsAlikeOnADecimalCommaSystem()
        {
            // Switches the system to decimal commas before anything loads. The camera must still
            // land on the same position read from the seed.
            CommaDecimals();
            LogIn();
            StartPublicGame(Mixed());
            Assert.Equal(new Vector3(0f, 7.36f, -1.29f), Obj(Me).transform.position);
        }

        [Fact]
        public void MoneyShowsInGroupsOfThree()
        {
            LogIn();
            Host(false);
            Player.Money = 150;
            Assert.Equal("150", Text(Me + "/CardCanvas/Money"));
            Player.Money = 1234567;
            // Digits are grouped in threes with spaces. Three digits or fewer stay as they are.
            Assert.Equal("1 234 567", Text(Me + "/CardCanvas/Money"));
        }

        [Fact]
        public void PointingOffAnAttackableHexLetsItGo()
        {
            // From an attackable hex onto one that is not: a click there attacks nothing, and the first rises again.
            LogIn();
            StartPublicGame(Mixed());
            bool done = false;
            PlayUntil(() => done, () =>
            {
                // Picks the first attackable hex and the first non-attackable one in hex order.
                Hexagon from = Manager.Hexagons.First(h => h.Attackable), to = Manager.Hexagons.First(h => !h.Attackable);
                Do("hover " + HexPath(from), "wait 0.3", "click " + HexPath(to), "hover " + HexPath(from), "wait 0.3");
                Assert.True(Obj(Me).GetComponent<ObjectSelectorController>().enabled);
                // Once the pointer is back on it, the attackable hex must sit at height 1 again.
                Assert.Equal(1f, from.transform.position.y, 3);
                // Returns true so PlayUntil does not click a hex of its own this turn. Setting
                // done ends the loop.
                return done = true;
            });
            Assert.True(done);
        }

        [Fact]
        public void ClickingTheCastleAgainOnTheNextTurnAttacksNothing()
        {
            LogIn();
            StartPublicGame(Mixed());
            Hexagon castle = null;
            bool again = false;
            PlayUntil(() => again, () =>
            {
                if (castle == null)
                {
                    // The first turn clicks the first attackable hex and remembers it. Returning
                    // true keeps PlayUntil from clicking again.
                    Do("click " + HexPath(castle = Manager.Hexagons.First(h => h.Attackable)));
                    return true;
                }
                // The pointer has stayed on the castle, the user's own hex now: a click on it leaves the turn on.
                Do("click " + HexPath(castle));
                // The click must not end the turn: the user's selector stays on.
                Assert.True(Obj(Me).GetComponent<ObjectSelectorController>().enabled);
                return again = true;
            });
            Assert.True(again);
        }

        // A private game's four-answer question put to the user holding these cards, and the Split card offered.
        private void OfferSplit(params string[] cards)
        {
            LogIn();
            Host(false);
            // Cards go straight into the live hand through reflection.
            Cards.AddRange(cards);
            QuizManager quiz = Find<QuizManager>("QuizManager");
            // A four-answer entry is the question followed by four answers. The test expects the
            // first answer to be the right one.
            quiz.fouranswersQuestions.AddRange(new[] { "Ki alapította Budát?", "IV. Béla", "Attila", "Árpád", "Mátyás" });
            quiz.FourAnswers();
            // Waits up to 2 s for the Split offer to show in BigCard1.
            Assert.True(WaitFor(() => Sprite(Me + "/CardCanvas/BigCard1") == "Cards/Split", 2));
        }

        [Fact]
        public void AnIgnoredSplitOfferIsNotPlayedWithTheNextRuler()
        {
            OfferSplit("Split", "Ruler");
            // A Ruler offer arrives while the Split offer is still up. The click plays the Ruler,
            // so only Split stays in the hand and the 10 - 20 range shows.
            Obj(Me).GetComponent<PlayerCardManager>().OfferRuler(10, 20);
            Do("click " + Me + "/CardCanvas/BigCard1");
            Assert.Equal(new[] { "Split" }, Cards);
            Assert.Equal("10 - 20", Text("QuizCanvas/Background/Hint/Text"));
        }

        [Fact]
        public void FirstCardsCardMenuShieldRulerAndSplit()
        {
            // Split, offered during a four-answer question: playing it leaves two answers, the right one among them.
            OfferSplit("Split");
            Do("click " + Me + "/CardCanvas/BigCard1");
            // After Split, only two of the four answer buttons stay clickable, and the right
            // answer must be one of them.
            string[] left = Enumerable.Range(0, 4).Select(i => "QuizCanvas/Background/F_Answer" + i).Where(Clickable).ToArray();
            Assert.Equal(2, left.Length);
            Assert.Contains("IV. Béla", left.Select(a => Text(a + "/Text")));
            Assert.Empty(Cards);

            Game.Start();
            Do("wait 1");
            // A fresh public game deals three first cards. Each is shown with the sprite named
            // after it, and the card menu stays hidden.
            StartPublicGame(Mixed());
            Assert.Equal(3, Cards.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.True(Shown(Me + "/CardCanvas/FirstCards/BigCard" + i));
                Assert.Equal("Cards/" + Cards[i], Sprite(Me + "/CardCanvas/FirstCards/BigCard" + i));
            }
            Assert.False(Shown(Me + "/CardCanvas/CardMenu"));
            Cards.Clear();
            // The hand is replaced so the menu checks below know exactly which cards are held.
            Cards.AddRange(new[] { "Shield", "Angel", "Ruler" });

            // On a whitespace turn only Shield is usable; played, it shields the hex the user picks, which ends the turn.
            Hexagon shielded = null;
            bool ruled = false;
            PlayUntil(() => ruled, () =>
            {
                // Returning false lets PlayUntil click a hex instead. That happens in battle, with
                // no empire yet, or once the shield has been played.
                if (Manager.IsBattle || Player.Empire.Count == 0 || shielded != null)
                {
                    return false;
                }
                Do("click " + Me + "/CardCanvas/CardMenu");
                // Up to eight card slots; only the shown ones count.
                string[] menu = Enumerable.Range(0, 8).Select(i => Me + "/CardCanvas/Cards/Card" + i).Where(Shown).ToArray();
                Assert.Equal(new[] { "Cards/Shield", "Cards/Angel", "Cards/Ruler" }, menu.Select(Sprite));
                // On this turn only the Shield card is clickable.
                Assert.Equal(new[] { true, false, false }, menu.Select(Clickable));
                Do("click " + menu[0]);
                Assert.True(WaitFor(() => Vignette("Red") >= 0.3f, 1));
                // With Shield active, the attackable hexes are exactly the user's own empire,
                // compared as sorted paths.
                Assert.Equal(Player.Empire.Select(HexPath).OrderBy(p => p), Manager.Hexagons.Where(h => h.Attackable).Select(HexPath).OrderBy(p => p));
                shielded = Player.Empire[0];
                Do("click " + HexPath(shielded), "wait 0.1");
                Assert.True(shielded.Shield);
                Assert.Equal("EnableShield", shielded.GetComponent<Animator>().currentState);
                Assert.DoesNotContain("Shield", Cards);
                return true;
            }, (root, q) =>
            {
                // Ruler, offered during a guess-the-number question put to the user: playing it shows a range round the answer.
                if (q[0] != "GN" || !Shown(root + "/GuessTheNumber"))
                {
                    return;
                }
                // Waits up to 1.5 s for the Ruler offer, then plays it.
                Assert.True(WaitFor(() => Sprite(Me + "/CardCanvas/BigCard1") == "Cards/Ruler", 1.5f));
                Do("click " + Me + "/CardCanvas/BigCard1");
                Assert.True(Shown("QuizCanvas/Background/Hint"));
                // The hint reads as two integers joined by " - ", and the right number must fall
                // between them.
                int[] range = Text("QuizCanvas/Background/Hint/Text").Split(" - ").Select(int.Parse).ToArray();
                Assert.InRange(int.Parse(q[3]), range[0], range[1]);
                Assert.DoesNotContain("Ruler", Cards);
                ruled = true;
            });
            Assert.True(ruled && shielded != null);
            Assert.Empty(Faults());
        }

        [Fact]
        public void DisconnectAndAdminEndGoBackToTheMainMenu()
        {
            LogIn();
            Host(false);
            // Disconnecting from the options menu returns to the main menu, hides the button and
            // removes the NetworkManager root.
            Do("click Options/OptionsButton", "click Options/OptionsObject/DisconnectButton", "wait 1");
            Assert.Equal("Main Menu", Engine.activeScene);
            Assert.False(Shown("Options/OptionsObject/DisconnectButton"));
            Assert.DoesNotContain(Engine.roots, r => r.name == "NetworkManager");

            Host(false);
            Assert.True(Shown("NetworkManager/AdminPanel"));
            // The admin panel's End button also returns to the main menu and shows its Main panel.
            Do("click NetworkManager/AdminPanel/End", "wait 1");
            Assert.Equal("Main Menu", Engine.activeScene);
            Assert.True(Shown("Canvas/Main"));
            Assert.Empty(Faults());
        }

        [Fact]
        public void AdminAddsAndRemovesQuestionIds()
        {
            LogIn();
            Host(false);
            string code = Text("MenuCanvas/JoinCode");
            const string questions = "NetworkManager/AdminPanel/Questions";
            // Each Add takes the typed id and clears the input, so two adds list both ids in
            // order.
            Do("type NetworkManager/AdminPanel/QuestionId 42", "click NetworkManager/AdminPanel/Add", "type NetworkManager/AdminPanel/QuestionId 57",
                "click NetworkManager/AdminPanel/Add");
            Func<string[]> listed = () => Obj(questions).transform.children.Where(t => !t.destroyed && t.name == "Question(Clone)")
                .Select(t => t.Find("Text").GetComponent<TMP_Text>().text).ToArray();
            Assert.Equal(new[] { "42", "57" }, listed());
            Assert.Equal("", Text("NetworkManager/AdminPanel/QuestionId"));
            Assert.Equal(new[] { "42", "57" }, ServerQuestions(code));

            // The click hits the first matching row, which is 42, leaving only 57 both on screen
            // and on the server.
            Do("click " + questions + "/Question(Clone)/Remove", "wait 0.1");
            Assert.Equal(new[] { "57" }, listed());
            Assert.Equal(new[] { "57" }, ServerQuestions(code));
            Assert.Empty(Faults());
        }

        // The question ids the stand-in server holds for a game (it has no path that lists them).
        private string[] ServerQuestions(string game)
        {
            // Reads the server object's private backend and its map of question ids, keyed by game
            // code.
            object backend = typeof(StandInServer).GetField("backend", Private).GetValue(server);
            var games = (Dictionary<string, HashSet<string>>)backend.GetType().GetField("gameQuestions", Private).GetValue(backend);
            // The ids are returned sorted, so the order they were added does not matter. An
            // unknown game code makes the indexer throw.
            return games[game].OrderBy(id => id).ToArray();
        }

        [Fact]
        public void QuestionImagesShowInPlayForEveryQuestionType()
        {
            // A pack whose multi-choice, many-answers and true/false questions each have an uploaded image of its own size.
            LogIn();
            string[] images = new string[4];
            // Uploads a blank PNG of each size from 1 to 3. The reply is stored at the index equal
            // to the size, so IndexOf recovers the size from a question's image field.
            for (int size = 1; size <= 3; size++)
            {
                using (HttpClient client = new HttpClient())
                {
                    MultipartFormDataContent form = new MultipartFormDataContent
                    {
                        { new StringContent("calmeno"), "username" }, { new StringContent(Key), "loginkey" },
                        { new ByteArrayContent(new Texture2D(size, size).EncodeToPNG()), "image", "kep.png" }
                    };
                    // The upload is blocked on with Result and its reply body kept as the image
                    // field of the questions below.
                    images[size] = client.PostAsync(server.Url + "/kunfoglalo/gamedata/quizmaker/uploadimage.php", form).Result.Content.ReadAsStringAsync().Result;
                }
            }
            // One question per type: MU with one right answer, MA, and TF with answer 1. Each type
            // uses a different image size.
            StartPublicGame(new[]
            {
                "MU;Melyik kép kicsi?;" + images[1] + ";1;Ez;Az;Amaz;Emez",
                "MA;Mekkora a kép?;" + images[2] + ";Kétszer kettő;Egy;Három;Négy",
                "TF;A kép háromszor három.;" + images[3] + ";1"
            });

            HashSet<string> shown = new HashSet<string>();
            // Stops once all three types have shown an image. Each new question must use the
            // Visual layout.
            PlayUntil(() => shown.Count == 3, null, (root, q) =>
            {
                Assert.Equal("QuizCanvas/Visual", root);
                int size = Array.IndexOf(images, q[2]);
                // The image must show within half a second, with the sprite named after the pixel
                // size of its upload.
                Assert.True(WaitFor(() => Sprite("QuizCanvas/Visual/Image") == "Sprite " + size + "x" + size, 0.5f), q[0] + " shows its image");
                shown.Add(q[0]);
            });
            Assert.Equal(3, shown.Count);
            Assert.Empty(Faults());
        }
    }
}
