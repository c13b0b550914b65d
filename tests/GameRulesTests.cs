/*
 * Plays the multiplayer game rules through the game's own manager, quiz, selector and card
 * classes, one hosted private game per test. Each test calls HostGame first, which fills the gm,
 * quiz and red fields that every other helper reads, then adds bots with Bot and usually builds a
 * map with StartGame and a Grid seed. Turns are driven either by calling the manager's turn
 * methods directly or by scripted clicks and waits through Do. Outcomes are read back as
 * row-by-row coordinate strings (Coords, Zone), private lists read by reflection (Get, Cards) and
 * shown UI text. Bots' own scheduled answers are cancelled with QuietBots before the test submits
 * answers for them, so each duel ends as the test dictates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mode = ObjectSelectorController.AttackMode;

namespace Kunfoglalo.Tests
{
    // The rules the multiplayer jobs rest on, each played through the game's own classes in a hosted private game
    // of the host's "Multiplayer" scene. Hex coordinates are written "x,y", row by row.
    public class GameRulesTests : Play
    {
        /// <summary>
        /// The scene's game manager, set by HostGame; Hex, Zone, Click and most assertions read its
        /// Hexagons list.
        /// </summary>
        private GaltedexGameManager gm;
        /// <summary>
        /// The scene's quiz manager, set by HostGame; answers are submitted through its server RPCs
        /// on behalf of the local player and bots alike.
        /// </summary>
        private QuizManager quiz;
        /// <summary>
        /// The local player, the only one in gm.Players right after hosting, so every test that
        /// reads it calls HostGame first.
        /// </summary>
        private NetworkPlayer red;

        [Fact]
        public void CastleTurnOffersPlainHexesNotTouchingACastle()
        {
            HostGame();
            NetworkPlayer green = Bot();
            // Grid(4, 3, "3,2") makes twelve hexes with only 3,2 marked as a magic building, which
            // is why the first zone below lists eleven.
            StartGame(Grid(4, 3, "3,2"));

            // Before any castle every plain hex may be taken (not the magic building at 3,2); red takes 1,1.
            gm.RedPlayerClaimCastle();
            Do("wait 1");
            Assert.Equal("0,0 1,0 2,0 3,0 0,1 1,1 2,1 3,1 0,2 1,2 2,2", Zone());
            Click(Hex(1, 1));
            Assert.Equal(Hex(1, 1), red.Castle);
            Assert.Equal(Hexagon.HexagonType.Castle, Hex(1, 1).HexType);
            // The test expects taking the castle to give red a score of 3.
            Assert.Equal(3, red.Score);

            // Then neither the castle nor the hexes touching it.
            gm.GreenPlayerClaimCastle();
            Do("wait 0.1");
            // Cancels every pending Invoke on green's selector, so the zone offered to green stays
            // as it is while it is read.
            green.GetComponent<ObjectSelectorController>().CancelInvoke();
            // Traced: 1,1 is in an odd row, so its neighbours are 0,0 1,0 0,1 2,1 0,2 1,2;
            // removing those, the castle itself and the magic 3,2 leaves 2,0 3,0 3,1 2,2.
            Assert.Equal("2,0 3,0 3,1 2,2", Zone());
            Assert.Empty(Errors());
        }

        [Fact]
        public void WhitespaceTurnOffersUnclaimedNeighboursOrAllAndStartsTheBattleWhenNoneIsLeft()
        {
            HostGame();
            NetworkPlayer green = Bot();
            StartGame(Grid(4, 3));
            gm.AddAttackTurn("RedPlayerAttack");
            ObjectSelectorController selector = red.GetComponent<ObjectSelectorController>();
            // Castle sets the hex up directly rather than through a claim, so the map state is
            // exactly what the assertions below assume.
            Castle(red, Hex(1, 1));
            Hex(2, 1).Claim(green.gameObject, false);
            // The unclaimed neighbours; with a trebuchet every unclaimed hex; with none adjacent every unclaimed hex; none left: battle.
            Assert.Equal("0,0 1,0 0,1 0,2 1,2", Coords(selector.WhitespaceAttack(red)));

            Hex(0, 0).Claim(red.gameObject, false);
            Hex(0, 0).SetType(Hexagon.HexagonType.Trebuchet);
            // With the trebuchet on red's 0,0, every unclaimed hex is offered: twelve minus red's
            // 0,0 and 1,1 and green's 2,1 gives nine.
            Assert.Equal("1,0 2,0 3,0 0,1 3,1 0,2 1,2 2,2 3,2", Coords(selector.WhitespaceAttack(red)));

            Hex(0, 0).SetType(Hexagon.HexagonType.Default);
            foreach (Hexagon hex in new[] { Hex(1, 0), Hex(0, 1), Hex(0, 2), Hex(1, 2) })
            {
                hex.Claim(green.gameObject, false);
            }
            // All six neighbours of 1,1 are now claimed, so the offer falls back to the five hexes
            // no one owns.
            Assert.Equal("2,0 3,0 3,1 2,2 3,2", Coords(selector.WhitespaceAttack(red)));

            foreach (Hexagon hex in gm.Hexagons.Where(h => h.Owner == null).ToList())
            {
                hex.Claim(green.gameObject, false);
            }
            Assert.False(gm.IsBattle);
            // With nothing unclaimed, the test expects WhitespaceAttack to return null and switch
            // the manager into battle.
            Assert.Null(selector.WhitespaceAttack(red));
            Assert.True(gm.IsBattle);
            Assert.Empty(Errors());
        }

        [Fact]
        public void AttackTurnOffersForeignNeighboursAndTrebuchetTargetsAndShieldOffersOwnUnshieldedHexes()
        {
            HostGame();
            NetworkPlayer green = Bot();
            StartGame(Grid(4, 3));
            Castle(red, Hex(1, 1));
            Hex(1, 2).Claim(red.gameObject, false);
            Castle(green, Hex(3, 0));
            Hex(2, 1).Claim(green.gameObject, false);
            Hex(3, 2).Claim(green.gameObject, false);
            // Neighbours not red's (the unclaimed too); a trebuchet adds every towerless hex (not green's castle at 3,0).
            Assert.Equal("0,0 1,0 0,1 2,1 0,2 2,2", Select(Mode.AttackHexagon));

            Hex(0, 0).Claim(red.gameObject, false);
            Hex(0, 0).SetType(Hexagon.HexagonType.Trebuchet);
            string withTrebuchet = "1,0 2,0 0,1 2,1 3,1 0,2 2,2 3,2";
            // 0,0 now belongs to red and drops out; the trebuchet adds 2,0, 3,1 and 3,2, while
            // green's castle 3,0 stays out.
            Assert.Equal(withTrebuchet, Select(Mode.AttackHexagon));

            // Shield: red's unshielded hexes; when all are shielded it is an attack.
            Assert.Equal("0,0 1,1 1,2", Select(Mode.Shield));
            Hex(1, 2).Shield = true;
            Assert.Equal("0,0 1,1", Select(Mode.Shield));
            Hex(0, 0).Shield = true;
            Hex(1, 1).Shield = true;
            // With all three of red's hexes shielded, the Shield mode is expected to offer the
            // same hexes as the trebuchet attack above.
            Assert.Equal(withTrebuchet, Select(Mode.Shield));
            Assert.Empty(Errors());
        }

        [Fact]
        public void NeighboursOfAnEvenRowLeanRightAndOfAnOddRowLeanLeft()
        {
            HostGame();
            Map(Grid(4, 4));
            // Traced: 2,2 is in an even row, so its upper and lower neighbours sit at x and x+1
            // (2,1 3,1 and 2,3 3,3), beside 1,2 and 3,2.
            Assert.Equal("2,1 3,1 1,2 3,2 2,3 3,3", Coords(Hex(2, 2).Neighbours));
            // 2,1 is in an odd row, so its upper and lower neighbours sit at x-1 and x (1,0 2,0
            // and 1,2 2,2), beside 1,1 and 3,1.
            Assert.Equal("1,0 2,0 1,1 3,1 1,2 2,2", Coords(Hex(2, 1).Neighbours));
            Assert.Empty(Errors());
        }

        [Fact]
        public void MapSeedGivesItsHexesMagicBuildingsAndCameraAndEmptySeedsDependOnThePlayerCount()
        {
            HostGame();
            MapGenerator generator = Obj("MapGenerator").GetComponent<MapGenerator>();
            Vector3 start = Vector3.zero;
            // Thirty hexes on a 6-wide grid: i = 7 gives "1;1;1" and i = 0 gives "1;0;0", the two
            // plain hexes; every other entry is a "2;" magic building.
            string hexes = string.Join("|", Enumerable.Range(0, 30).Select(i => (i == 0 || i == 7 ? "1;" : "2;") + (i % 6) + ";" + (i / 6)));
            // The part after '&' sets, as the assertions read it, the field of view 55, the angle
            // 42.5 and the start position 1.5, 9, -3.
            generator.GenerateMap(hexes + "&55;42.5;1.5;9;-3", ref start, out float fov, out float angle);

            Assert.Equal(30, gm.Hexagons.Count);
            Assert.Equal(Hexagon.HexagonType.Default, Hex(0, 0).HexType);
            Assert.Equal(Hexagon.HexagonType.Default, Hex(1, 1).HexType);
            Hexagon.HexagonType[] magic = { Hexagon.HexagonType.CountryApple, Hexagon.HexagonType.Trebuchet, Hexagon.HexagonType.Well, Hexagon.HexagonType.Church };
            // The 28 magic buildings are expected to use exactly these four types, in the enum
            // order OrderBy produces.
            Assert.Equal(magic, gm.Hexagons.Where(h => h != Hex(0, 0) && h != Hex(1, 1)).Select(h => h.HexType).Distinct().OrderBy(t => t));
            Near(new Vector3(0.9f, 0f, 1.6f), Hex(1, 1).transform.position);
            // 4 × 1.8 = 7.2 and 4 × 1.6 = 6.4 for the even row 4; row 1 is odd and sits at 0.9,
            // half a column left of 1.8.
            Near(new Vector3(7.2f, 0f, 6.4f), Hex(4, 4).transform.position);
            Assert.Equal(55f, fov);
            Assert.Equal(42.5f, angle);
            Near(new Vector3(1.5f, 9f, -3f), start);

            Bot();
            Bot();
            // A new empty list is assigned so the second map's count does not include the first
            // map's thirty hexes.
            gm.Hexagons = new List<Hexagon>();
            generator.GenerateMap("", ref start, out fov, out angle);
            // With an empty seed and three players, the test expects an 18-hex map and a field of
            // view of 70.
            Assert.Equal(18, gm.Hexagons.Count);
            Assert.Equal(70f, fov);
            Near(new Vector3(0f, 7.36f, -1.287955f), start);
            Assert.Empty(Errors());
        }

        [Fact]
        public void StartGameNeedsTwoPlayersAndThenPlacesTheCameraOnTheFirstDefaultMap()
        {
            HostGame();
            gm.StartGame();
            Do("wait 0.1");
            // With the host alone, the game does not start: no hexes, the menu still shown and no
            // cards dealt.
            Assert.Empty(gm.Hexagons);
            Assert.True(Shown("MenuCanvas"));
            Assert.Empty(Cards(red));

            Bot();
            gm.StartGame();
            // With two players and the empty default seed the map has 11 hexes, against the 18 for
            // three players above.
            Assert.Equal(11, gm.Hexagons.Count);
            Assert.Equal(70f, red.GetComponent<Camera>().fieldOfView);
            Near(new Vector3(-0.1953829f, 8.360001f, -2.54512f), red.transform.position);
            Do("wait 0.1");
            Assert.Null(GameObject.FindGameObjectWithTag("MenuCanvas"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void VerifyNameCutsLongNamesKeepsNormalOnesAndNamesGuests()
        {
            HostGame();
            // The host joined without a user name, so it is named "Guest#" and four digits and has
            // an empty CalmenoName.
            Assert.Matches("^Guest#[0-9]{4}$", red.Name);
            Assert.Equal("", red.CalmenoName);

            NetworkPlayer longName = Remote("Szent István kir.");
            // The 17-character user name is cut to its first 16 characters in Name, while
            // CalmenoName keeps it whole.
            Assert.Equal("Szent István kir", longName.Name);
            Assert.Equal("Szent István kir.", longName.CalmenoName);
            Assert.Equal("Szent István kir", Text("MenuCanvas/NameInputs/Player2/Name"));

            NetworkPlayer normal = Remote("Kond");
            Assert.Equal("Kond", normal.Name);
            Assert.Equal("Kond", normal.CalmenoName);
            // The third player to join is tagged BluePlayer.
            Assert.Equal("BluePlayer", normal.tag);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TiebreakerRanksGuessesByDistanceThenTimeAndMultiChoiceByOptionsRightAndTheCastleRoundOrdersTheCastles()
        {
            HostGame();
            NetworkPlayer green = Bot();
            NetworkPlayer blue = Bot();
            // The castle round: guess-the-number (1848), closest first, the earlier of equal distances next.
            StartGame(null, true);
            // The first question is left scheduled here (StartGame was told to keep it), so the
            // wait lets it appear.
            Do("wait 9.6");
            Assert.Equal("Mikor volt a szabadságharc?", Text("QuizCanvas/Simple/Question"));
            QuietBots(green, blue);
            // Traced: green's 1850 and blue's 1846 are both 2 away from 1848, green answered
            // first; red's exact 1848 ranks it first.
            quiz.SubmitAnswerServerRpc(1850, true, green.gameObject);
            Do("wait 0.1");
            quiz.SubmitAnswerServerRpc(1846, true, blue.gameObject);
            Do("wait 0.1");
            quiz.SubmitAnswerServerRpc(1848);
            // The castle turns are queued in ranking order, followed by a global basic question;
            // the attack turns take the same order.
            Assert.Equal(new[] { "RedPlayerClaimCastle", "GreenPlayerClaimCastle", "BluePlayerClaimCastle", "GlobalBasic" }, Get<List<string>>(gm, "events"));
            Assert.Equal(new[] { "RedPlayerAttack", "GreenPlayerAttack", "BluePlayerAttack" }, Get<List<string>>(gm, "attackTurns"));
            Do("wait 5.5");

            // Multi-choice: a point per option chosen when right or left when wrong (red 4, blue 2), none when the time runs out (green).
            quiz.TieBreaker();
            QuietBots(green, blue);
            Assert.Equal("Melyek párosak?", Text("QuizCanvas/Simple/Question"));
            // Finds which of the four shuffled option buttons show "2" or "4", so the test can
            // submit exactly the right ones for red.
            int[] right = Enumerable.Range(0, 4).Where(i => "24".Contains(Text("QuizCanvas/Simple/MultiChoice/4/" + i + "/Text"))).ToArray();
            Assert.Equal(2, right.Length);
            // Blue picks all four: 2 right options chosen and 0 wrong options left out gives 2
            // points; red's two right picks also leave both wrong ones out, 2 + 2 = 4.
            quiz.SubmitAnswersServerRpc(new[] { 0, 1, 2, 3 }, true, blue.gameObject);
            Do("wait 0.1");
            quiz.SubmitAnswersServerRpc(right);
            Do("wait 20");
            // Red's castle claim is no longer in the list; the whitespace turns follow the points,
            // red 4, blue 2, green 0.
            Assert.Equal(new[] { "GreenPlayerClaimCastle", "BluePlayerClaimCastle", "GlobalBasic",
                "RedPlayerClaimWhitespace", "BluePlayerClaimWhitespace", "GreenPlayerClaimWhitespace", "GlobalBasic" }, Get<List<string>>(gm, "events"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void DuelOutcomesClaimGoToTiebreakerOrOfferTheAttackerASecondChanceAndTheChurchACard()
        {
            HostGame();
            NetworkPlayer green = Bot();
            StartGame(Grid(4, 2));
            Castle(red, Hex(0, 0));
            Castle(green, Hex(3, 1));
            // Every hex but the two castles goes to green, so red's attacks below target green and
            // no whitespace turn remains.
            foreach (Hexagon hex in gm.Hexagons.Where(h => h.Owner == null).ToList())
            {
                hex.Claim(green.gameObject, false);
            }
            Hex(2, 0).SetType(Hexagon.HexagonType.Church);
            Cards(red).Add("SecondChance");
            PlayerCardManager redCards = red.GetComponent<PlayerCardManager>();
            gm.AddAttackTurn("RedPlayerAttack");
            gm.Battle();
            // The battle music stopped stays stopped.
            AudioSource music = Obj("MusicManager/Music").GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            // The music manager is a private field of the game manager, read by reflection to stop
            // the music mid-battle.
            Get<MusicManager>(gm, "musicManager").StopMusic();
            Do("wait 0.1");
            Assert.False(music.isPlaying);

            // Only the attacker right: the hex is red's.
            Duel(green, Hex(1, 0), 1, 0);
            // Red answered right and green wrong, so no second chance is scheduled.
            Assert.False(redCards.IsInvoking("ExcecuteSecondChance"));
            Do("wait 7.5");
            Assert.Equal(red.gameObject, Hex(1, 0).Owner);

            // Green lets the time run out: its answer after that reveals nothing again.
            Do("wait 1");
            // Red attacks 2,1; green answers nothing in time, and red's answer 1 is submitted at
            // once.
            Click(Hex(2, 1));
            Do("wait 3.1");
            QuietBots(green);
            quiz.SubmitAnswerServerRpc(1);
            Do("wait 20");
            // Green's answer after the 20-second wait must not change the queued events, which are
            // expected to be the claim and the next attack turns.
            quiz.SubmitAnswerServerRpc(1, true, green.gameObject);
            Assert.Equal(new[] { "ClaimAttackedHexagon", "SetAttackTurns" }, Get<List<string>>(gm, "events"));
            Do("wait 7.5");

            // Both right: a guess-the-number tiebreaker, which red wins.
            Duel(green, Hex(0, 1), 1, 1);
            Do("wait 5.5");
            Assert.True(Shown("QuizCanvas/Simple/GuessTheNumber"));
            // Red answers the tiebreaker with the exact 1848 and green with 1000, so red is closer
            // and takes 0,1.
            Answer(green, 1848, 1000);
            Do("wait 7.5");
            Assert.Equal(red.gameObject, Hex(0, 1).Owner);

            // The defender right: red is offered its second chance, green's church gives green a card.
            Duel(green, Hex(1, 1), 0, 1);
            // Red answered wrong and green right, so red's SecondChance card is offered; green
            // owns the church at 2,0 and gets one card.
            Assert.True(redCards.IsInvoking("ExcecuteSecondChance"));
            Assert.Single(Cards(green));
            Do("wait 10.5");
            // Red never plays the offered card, so after the wait the hex remains green's.
            Assert.Equal(green.gameObject, Hex(1, 1).Owner);

            // Neither: the second chance again, no church card.
            Duel(green, Hex(1, 1), 0, 0);
            Assert.True(redCards.IsInvoking("ExcecuteSecondChance"));
            // With both answers wrong, the church gives no new card; green still holds exactly
            // one.
            Assert.Single(Cards(green));

            // A text question put to both (last answer 1): red's right text wins the duel.
            Do("wait 10.5");
            // Adds one question and its answer to the text-answer list; the test expects red's
            // typed right answer to queue the claim.
            quiz.textanswerQuestions.AddRange(new[] { "Fővárosunk?", "Budapest" });
            quiz.TextAnswer();
            Do("type QuizCanvas/Background/TextAnswer Budapest", "click QuizCanvas/Background/SubmitText");
            Do("wait 20.1");
            Assert.Equal("ClaimAttackedHexagon", Get<List<string>>(gm, "events")[0]);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ClaimsScoreGrowingWellsTopplePlainTowersTakeEmpiresAndEndTheGameAtOneCastle()
        {
            HostGame();
            NetworkPlayer green = Bot();
            NetworkPlayer blue = Bot();
            StartGame(Grid(4, 2));
            gm.AddAttackTurn("RedPlayerAttack");
            gm.Battle();
            Cards(red).Add("SecondTower");
            Castle(red, Hex(0, 0));
            Castle(green, Hex(3, 0));
            Castle(blue, Hex(3, 1));
            Hex(2, 0).Claim(green.gameObject, false);
            Hex(2, 1).Claim(blue.gameObject, false);

            // A well gives 1 + 2, then 1 + 3 (and the loser gives its 1 + 2 back).
            Hex(1, 1).SetType(Hexagon.HexagonType.Well);
            int redScore = red.Score, greenScore = green.Score;
            Hex(1, 1).Claim(red.gameObject, false);
            // The first well claim gives red 3 (1 + 2).
            Assert.Equal(redScore + 3, red.Score);
            Hex(1, 1).Claim(green.gameObject, false);
            Assert.Equal(redScore, red.Score);
            // Green's claim takes red's 3 away and gives green 4 (1 + 3), so the well's bonus
            // grows with each claim.
            Assert.Equal(greenScore + 4, green.Score);

            // Two towers: the queen dies and red is offered its SecondTower; one tower: green's empire becomes red's.
            Hexagon greenCastle = Hex(3, 0);
            // The second argument set to true makes this an attack claim; on a two-tower castle it
            // only costs a tower.
            greenCastle.Claim(red.gameObject, true);
            Assert.Equal(1, greenCastle.Towers);
            Assert.Equal("QueenDie", greenCastle.GetComponent<Animator>().currentState);
            Assert.Equal(green.gameObject, greenCastle.Owner);
            // With SecondTower in hand, red is offered it after the queen falls.
            Assert.True(red.GetComponent<PlayerCardManager>().IsInvoking("ExecuteSecondTower"));
            Do("wait 4.5");
            greenCastle.Claim(red.gameObject, true);
            Assert.Equal("KingDie", greenCastle.GetComponent<Animator>().currentState);
            Do("wait 2.5");
            // The last tower falling hands green's whole empire to red: the castle, 2,0 and the
            // well at 1,1.
            Assert.Empty(green.Empire);
            Assert.All(new[] { Hex(3, 0), Hex(2, 0), Hex(1, 1) }, h => Assert.Equal(red.gameObject, h.Owner));
            // Three castles minus green's leaves 2, which is not yet the end of the game.
            Assert.Equal(2, Get<int>(gm, "numCastles"));
            Do("wait 3.5");
            Assert.False(Shown("EndgameCanvas"));

            // The last but one castle falls: game over, red first.
            Hex(3, 1).Claim(red.gameObject, true);
            Do("wait 4.5");
            // Two attack claims again bring down blue's two-tower castle, leaving one castle and
            // ending the game.
            Hex(3, 1).Claim(red.gameObject, true);
            Do("wait 2.5");
            Assert.Equal(1, Get<int>(gm, "numCastles"));
            Assert.Equal(red.gameObject, Hex(2, 1).Owner);
            Do("wait 3.5");
            Assert.True(Shown("EndgameCanvas"));
            Assert.Equal(red.Name, Text("EndgameCanvas/Place1/Name"));
            Assert.Equal(red.Score.ToString(), Text("EndgameCanvas/Place1/Score"));
            Assert.Empty(Errors());
        }

        [Fact]
        public void ClaimEmpireTakesAShieldedHexWithItsShieldAndQueuesOneNextEvent()
        {
            HostGame();
            NetworkPlayer green = Bot();
            Bot();
            StartGame(Grid(4, 2));
            Castle(red, Hex(0, 0));
            Castle(green, Hex(3, 0));
            // With no towers left, the castle falls to the empire claim at once.
            Hex(3, 0).Towers = 0;
            Hex(2, 0).Claim(green.gameObject, false);
            Hex(2, 0).Shield = true;
            List<string> events = Get<List<string>>(gm, "events");
            events.Clear();
            // The event list is emptied and seeded with two "Wait" entries; the test expects
            // exactly one left after the claim.
            events.AddRange(new[] { "Wait", "Wait" });

            gm.ClaimEmpire(green.gameObject, red.gameObject);
            Do("wait 3.5");
            Assert.Equal(red.gameObject, Hex(3, 0).Owner);
            Assert.Equal(red.gameObject, Hex(2, 0).Owner);
            // The shield moves with the hex to its new owner.
            Assert.True(Hex(2, 0).Shield);
            Assert.Single(events);
            Assert.Empty(Errors());
        }

        [Fact]
        public void SelectionCardsWorkOnlyWhenTheirMomentHasCome()
        {
            HostGame();
            NetworkPlayer green = Bot();
            StartGame(Grid(4, 2));
            Castle(red, Hex(0, 0));
            Castle(green, Hex(3, 1));
            Hex(1, 0).Claim(green.gameObject, false);
            PlayerCardManager cards = red.GetComponent<PlayerCardManager>();
            ObjectSelectorController selector = red.GetComponent<ObjectSelectorController>();
            Cards(red).AddRange(new[] { "Angel", "Lemur", "QueenResurrection", "Shield" });

            // Selecting, no battle: Angel, Lemur and (at two towers) QueenResurrection are kept; Shield offers red's own hexes.
            gm.RedPlayerClaimWhitespace();
            Do("wait 0.1");
            cards.Angel();
            cards.Lemur();
            // Outside a battle, the test expects all three of these calls to leave the cards in
            // hand.
            cards.QueenResurrection();
            Assert.Equal(new[] { "Angel", "Lemur", "QueenResurrection", "Shield" }, Cards(red));
            cards.Shield();
            // Played during a whitespace turn, Shield limits the zone to red's only hex, its
            // castle at 0,0.
            Assert.Equal("0,0", Zone());

            gm.AddAttackTurn("RedPlayerAttack");
            gm.Battle();
            Do("wait 0.1");
            // Battle, one tower, but not selecting: all kept.
            selector.enabled = false;
            red.Castle.Towers = 1;
            Cards(red).Add("Shield");
            cards.Angel();
            cards.Lemur();
            cards.QueenResurrection();
            cards.Shield();
            Assert.Equal(new[] { "Angel", "Lemur", "QueenResurrection", "Shield" }, Cards(red));

            // Selecting: Angel opens every hex not red's, Lemur is played, the queen comes back.
            selector.enabled = true;
            // 0,0 is in an even row, so its neighbours are 1,0 below it and 0,1 1,1, none of them
            // red's.
            Assert.Equal("1,0 0,1 1,1", Zone());
            cards.Angel();
            // Angel opens all seven hexes not red's.
            Assert.Equal("1,0 2,0 3,0 0,1 1,1 2,1 3,1", Zone());
            cards.Lemur();
            int score = red.Score;
            cards.QueenResurrection();
            Assert.Equal(2, red.Castle.Towers);
            // The queen coming back raises the towers from 1 to 2 and the score by 1.
            Assert.Equal(score + 1, red.Score);
            Assert.Equal(new[] { "Shield" }, Cards(red));
            Assert.Empty(Errors());
        }

        [Fact]
        public void TurnCardsLeaveOutCancelOrReaskAndCardsNotHeldDoNothing()
        {
            HostGame();
            NetworkPlayer green = Bot();
            StartGame(Grid(4, 2));
            Castle(red, Hex(0, 0));
            Castle(green, Hex(3, 1));
            PlayerCardManager cards = red.GetComponent<PlayerCardManager>();
            gm.AddAttackTurn("RedPlayerAttack");
            gm.Battle();

            // XQ on green (not held: nothing) skips green's next attack only; X skips one player's next whitespace turn.
            Do("click Player(Clone)/CardCanvas/LeftOut/Green");
            // Red does not hold XQ yet, so clicking green's button leaves green's attack turn as
            // usual.
            Assert.Equal("selects", Turn(green, gm.GreenPlayerAttack));
            Cards(red).Add("XQ");
            Do("click Player(Clone)/CardCanvas/LeftOut/Green");
            Assert.Equal("Cards/X_GreenPlayer", Turn(green, gm.GreenPlayerAttack));
            // XQ skips only green's next attack turn; the one after that selects again.
            Assert.Equal("selects", Turn(green, gm.GreenPlayerAttack));

            Cards(red).Add("X");
            cards.X();
            string redTurn = Turn(red, gm.RedPlayerClaimWhitespace), greenTurn = Turn(green, gm.GreenPlayerClaimWhitespace);
            // X skips one of the two whitespace turns, so either red's is skipped and green
            // selects, or the reverse.
            Assert.True(redTurn + greenTurn == "Cards/X_RedPlayerselects" || redTurn + greenTurn == "selectsCards/X_GreenPlayer", redTurn + greenTurn);
            Assert.Empty(Cards(red));

            // Peace cancels the next duel question only.
            Cards(red).Add("Peace");
            cards.Peace();
            gm.CreateQuestion(green, red);
            Assert.False(Shown("QuizCanvas"));
            // The cancelled question is replaced by the Peace card's animation.
            Assert.Equal("Cards/Peace", Obj("CardAnimation/AnimCard").GetComponent<Image>().sprite.name);
            cards.Peace();
            gm.CreateQuestion(green, red);
            // The second Peace call does nothing, as red no longer holds the card, so the question
            // is asked.
            Assert.True(Shown("QuizCanvas/Simple/TrueOrFalse"));
            Answer(green, 0, 0);
            Do("wait 5.5");

            // A second chance offered but not played asks nothing; played, it asks again; so does SecondTower.
            Cards(red).Add("SecondChance");
            cards.OfferSecondChance(green.gameObject);
            Do("wait 7.1");
            // The second chance is offered but not played, so after the wait no question is shown.
            Assert.False(Shown("QuizCanvas"));
            cards.OfferSecondChance(green.gameObject);
            cards.SecondChance();
            Do("wait 7.1");
            Assert.True(Shown("QuizCanvas/Simple/TrueOrFalse"));
            Answer(green, 0, 0);
            Do("wait 5.5");

            Cards(red).Add("SecondTower");
            cards.OfferSecondTower(green.gameObject);
            cards.SecondTower();
            Do("wait 5.1");
            Assert.True(Shown("QuizCanvas/Simple/TrueOrFalse"));
            // Both cards played leave red's hand empty.
            Assert.Empty(Cards(red));
            Assert.Empty(Errors());
        }

        // The quiz maker saves the ';', '|' and '%' of a question percent-encoded; the game shows them decoded.
        [Fact]
        public void BasicQuestionShowsItsPercentEncodedTextDecoded()
        {
            HostGame();
            Bot();
            StartGame(null);
            // Inserted at the front of the private basics list; the test expects Basic to ask this
            // question.
            Get<List<string>>(quiz, "basics").Insert(0, "TF;Igaz%3B hamis%7C 100%25?;NULL;1");
            quiz.Basic();
            Assert.Equal("Igaz; hamis| 100%?", Text("QuizCanvas/Simple/Question"));
            Assert.Empty(Errors());
        }

        // A private game hosted from the main menu: the local player has joined as RedPlayer.
        private void HostGame()
        {
            // Plays the menu path to hosting; the second it waits lets the Multiplayer scene load.
            Do("click Canvas/Main/Play", "click Canvas/Play/Private", "click Canvas/Private/Host", "wait 1");
            Assert.Equal("Multiplayer", Engine.activeScene);
            gm = Find<GaltedexGameManager>("GameManager");
            quiz = Find<QuizManager>("QuizManager");
            // Single throws unless exactly one player is in the game, so HostGame can only run at
            // the start of a test.
            red = gm.Players.Single();
        }

        // A bot joining as SpawnBots adds it.
        private NetworkPlayer Bot()
        {
            // Instantiates the manager's private bot prefab, read by reflection, and spawns it on
            // the network.
            GameObject bot = UnityEngine.Object.Instantiate(Get<GameObject>(gm, "p_bot"));
            bot.GetComponent<NetworkObject>().Spawn();
            return bot.GetComponent<NetworkPlayer>();
        }

        // Another client's player joining with a user name.
        private NetworkPlayer Remote(string username)
        {
            GameObject player = UnityEngine.Object.Instantiate(NetworkManager.Singleton.NetworkConfig.PlayerPrefab);
            player.GetComponent<NetworkObject>().Spawn();
            // Joins through the same server RPC a remote client uses, passing the user name to
            // check.
            gm.JoinGameServerRpc(player, username);
            return player.GetComponent<NetworkPlayer>();
        }

        // The admin starts the game on the given map (null: the default one) with a pack of one guess-the-number, one
        // multi-choice ("2" and "4" right) and one true (1) question. The first question waits unless asked for; the first
        // cards are put away.
        private void StartGame(string hexes, bool firstQuestion = false)
        {
            // Logs in as the admin account, and the key returned authorises the next two calls
            // that create and fill the "rules" pack.
            string key = Post("/kunfoglalo/gamedata/loginwithpassword.php", "username", "calmeno", "password", "kunfoglalo");
            Post("/kunfoglalo/gamedata/quizmaker/create_question_pack.php", "username", "calmeno", "key", key, "packid", "rules");
            Post("/kunfoglalo/gamedata/quizmaker/save_question_pack.php", "username", "calmeno", "key", key, "packname", "rules",
                "value", "GN;Mikor volt a szabadságharc?;NULL;1848|MU;Melyek párosak?;NULL;2;2;4;3;5|TF;Igaz?;NULL;1");
            MenuCanvas menu = Obj("MenuCanvas").GetComponent<MenuCanvas>();
            // The default pack is swapped for the "rules" pack, so every question asked comes from
            // the three entries above.
            menu.RemoveQuestionPack("calmeno/+*");
            menu.AddQuestionPack("calmeno/rules");
            // Gives the map seed the same view part Map uses; null leaves the seed empty for the
            // player-count default map.
            gm.MapSeed = hexes == null ? "" : hexes + "&60;45;1;9;-2";
            gm.StartGame();
            if (!firstQuestion)
            {
                // Cancels the scheduled SetFirstCardsReady unless the test asked for the first
                // question.
                quiz.CancelInvoke("SetFirstCardsReady");
            }
            foreach (NetworkPlayer player in gm.Players)
            {
                // Clears every player's dealt cards so each test adds exactly the cards it needs.
                Cards(player).Clear();
            }
            Do("wait 1");
        }

        // Hexes 0..w-1 x 0..h-1, magic buildings at the given "x,y".
        private static string Grid(int w, int h, params string[] magic)
        {
            // Example: Grid(4, 3, "3,2") maps i = 6 to "1;2;1" and i = 11 to "2;3;2", the one
            // magic building.
            return string.Join("|", Enumerable.Range(0, w * h).Select(i => (magic.Contains(i % w + "," + i / w) ? "2;" : "1;") + i % w + ";" + i / w));
        }

        private void Map(string hexes)
        {
            Vector3 start = Vector3.zero;
            // Builds a map without starting a game, for tests that only need its hexes.
            Obj("MapGenerator").GetComponent<MapGenerator>().GenerateMap(hexes + "&60;45;1;9;-2", ref start, out float fov, out float angle);
        }

        private Hexagon Hex(int x, int y)
        {
            // Single throws when no hex or more than one has the coordinates.
            return gm.Hexagons.Single(h => h.Coordinates.x == x && h.Coordinates.y == y);
        }

        private static string Coords(IEnumerable<Hexagon> hexes)
        {
            // Orders by row, then column, so expected strings read row by row, as the class
            // comment says.
            return string.Join(" ", hexes.OrderBy(h => h.Coordinates.y).ThenBy(h => h.Coordinates.x).Select(h => h.Coordinates.x + "," + h.Coordinates.y));
        }

        // The hexes the selecting player may pick now.
        private string Zone()
        {
            // Reads the Attackable flag each hex holds when the selector last marked it.
            return Coords(gm.Hexagons.Where(h => h.Attackable));
        }

        private string Select(Mode mode)
        {
            ObjectSelectorController selector = red.GetComponent<ObjectSelectorController>();
            // The mode is set while the selector is disabled, and it is then re-enabled before the
            // zone is read.
            selector.enabled = false;
            selector.SetAttackMode(mode);
            selector.enabled = true;
            return Zone();
        }

        // The local player points at a hex and clicks it.
        private void Click(Hexagon hex)
        {
            // Clicks the Hexagon clone whose index in the scene matches the hex's place in
            // gm.Hexagons.
            Do("click Hexagon(Clone)#" + gm.Hexagons.IndexOf(hex));
        }

        // A castle taken as a castle turn takes it.
        private static void Castle(NetworkPlayer player, Hexagon hex)
        {
            // Sets owner, type, empire and castle directly, without going through Claim.
            hex.Owner = player.gameObject;
            hex.SetType(Hexagon.HexagonType.Castle);
            player.Empire.Add(hex);
            player.Castle = hex;
        }

        // Red attacks the bot's hex; after the 3 s build-up both answer the duel's question (true/false, 1 is right).
        private void Duel(NetworkPlayer bot, Hexagon target, int redGuess, int botGuess)
        {
            // Waits a second before clicking; 3.1 seconds after the click the duel's true/false
            // question is expected on screen.
            Do("wait 1");
            Click(target);
            Do("wait 3.1");
            Assert.True(Shown("QuizCanvas/Simple/TrueOrFalse"));
            Answer(bot, redGuess, botGuess);
        }

        private void Answer(NetworkPlayer bot, int redGuess, int botGuess)
        {
            // The bot's own scheduled answers are cancelled first, so only the answers submitted
            // below count.
            QuietBots(bot);
            // The local player's answer goes through the short overload; the bot's names its
            // object and passes true.
            quiz.SubmitAnswerServerRpc(redGuess);
            quiz.SubmitAnswerServerRpc(botGuess, true, bot.gameObject);
        }

        private static void QuietBots(params NetworkPlayer[] bots)
        {
            foreach (NetworkPlayer bot in bots)
            {
                bot.GetComponent<BotQuiz>().CancelInvoke();
            }
        }

        // A player's turn: "selects" when taken, else the X card the local player is shown.
        private string Turn(NetworkPlayer player, Action turn)
        {
            ObjectSelectorController selector = player.GetComponent<ObjectSelectorController>();
            Animator cardAnimator = Obj("Player(Clone)/CardCanvas").GetComponent<Animator>();
            selector.enabled = false;
            // Resets the card canvas animator so an X state read afterwards comes from this turn.
            cardAnimator.Play("");
            turn();
            Do("wait 0.1");
            bool selects = selector.enabled;
            // Stops anything the turn scheduled on the selector and disables it again, so the next
            // Turn call starts from the same state.
            selector.CancelInvoke();
            selector.enabled = false;
            // In state "X" the skipped player's card sprite name is returned; otherwise "selects"
            // or, if the selector stayed off, "none".
            return cardAnimator.currentState == "X" ? Obj("Player(Clone)/CardCanvas/FirstCards/BigCard0").GetComponent<Image>().sprite.name : selects ? "selects" : "none";
        }

        private static List<string> Cards(NetworkPlayer player)
        {
            // The card manager's private list, so tests can hand out and check cards without
            // playing a draw.
            return Get<List<string>>(player.GetComponent<PlayerCardManager>(), "cards");
        }

        // Private state with no public view.
        private static T Get<T>(object target, string field)
        {
            // Only non-public fields declared on the runtime type are found; a wrong name makes
            // GetField return null and GetValue throw.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            // Passes when the two points are less than 0.001 apart; the message shows both.
            Assert.True(Vector3.Distance(expected, actual) < 0.001f, expected + " != " + actual);
        }
    }
}
