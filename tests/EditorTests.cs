using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Kunfoglalo.Tests
{
    // The map editor, the quiz maker and a singleplayer map, played through the host's scenes.
    public class EditorTests : Play
    {
        /// <summary>
        /// The eleven hexes of the map as stored before any edit, each "state;x;y" joined by '|'; a
        /// save that only adds hexes keeps this prefix and appends the new ones.
        /// </summary>
        private const string Seed = "1;0;0|1;1;0|1;0;1|1;1;1|2;2;1|1;-1;1|1;0;2|1;1;2|1;2;0|1;0;-1|1;1;-1";

        /// <summary>
        /// Logs in and opens the listed map in the Map Builder; the final wait lets the scene load
        /// so the hexes exist before any assertion.
        /// </summary>
        private void OpenAlfold()
        {
            LogIn();
            Do("click Canvas/Main/Create", "click Canvas/Create/MapBuilder", "wait 0.5", "click Canvas/MapBuilder/Content/MapSave(Clone)/Edit", "wait 1");
        }

        private void OpenPack()
        {
            LogIn();
            Do("click Canvas/Main/Create", "click Canvas/Create/QuizMaker", "wait 0.5", "click Canvas/QuizMaker/Content/QuestionPack(Clone)/Open", "wait 1");
        }

        /// <summary>
        /// Reads the map string the server now holds, so a test checks what was really saved, not
        /// the scene's state.
        /// </summary>
        private string SavedMap()
        {
            return Post("/kunfoglalo/gamedata/getseed.php", "owner", "calmeno", "mapid", "Alfold");
        }

        /// <summary>
        /// Posts with the session key taken from the Login object and splits the stored pack into
        /// one string per question.
        /// </summary>
        private string[] SavedPack()
        {
            return Post("/kunfoglalo/gamedata/quizmaker/load_question_pack.php", "username", "calmeno",
                "key", Find<Login>("Login").loginKey, "packname", "+*").Split('|');
        }

        private BuilderHexagon Hex(string path)
        {
            return Obj(path).GetComponent<BuilderHexagon>();
        }

        /// <summary>
        /// Counts only root objects named Hexagon(Clone), so the expand buttons inside each hex are
        /// not counted.
        /// </summary>
        private int HexCount()
        {
            return Engine.roots.Count(r => r.name == "Hexagon(Clone)");
        }

        /// <summary>
        /// Each click moves one question forward, so Next(5) from question 5 reaches question 10,
        /// the index the saved pack is checked at.
        /// </summary>
        private void Next(int times)
        {
            for (int i = 0; i < times; i++)
            {
                Do("click QuizMaker/Next");
            }
        }

        [Fact]
        public void EditsAlfoldHexesAndCameraThenSavesAndGoesBack()
        {
            OpenAlfold();
            Assert.Equal("Map Builder", Engine.activeScene);
            Assert.Equal(11, HexCount());

            // Hovering raises the hex to y 0.5 and shows only the expand buttons that are offered
            // for it.
            Do("hover Hexagon(Clone)#8/MAIN", "wait 0.3");
            Assert.Equal(0.5f, Obj("Hexagon(Clone)#8/MAIN").transform.position.y, 3);
            Assert.True(Shown("Hexagon(Clone)#8/Expand3"));
            Assert.False(Shown("Hexagon(Clone)#8/Expand0"));
            Do("click Hexagon(Clone)#8/Expand3");
            // Expand3 on the hex at (2,0) adds a twelfth hex at (3,0); it is saved last, as
            // "1;3;0".
            Assert.Equal(12, HexCount());
            Assert.Equal(new Vector2(3, 0), Hex("Hexagon(Clone)#11/MAIN").coordinates);

            Do("click Hexagon(Clone)#0/MAIN");
            // Hex #0 was state 1 in the seed and is saved as "2;0;0" after this click; hex #4,
            // state 2 in the seed, is saved as "1;2;1".
            Assert.Equal(BuilderHexagon.State.Magic, Hex("Hexagon(Clone)#0/MAIN").state);
            Assert.True(Shown("Hexagon(Clone)#0/MAIN/QuestionMark"));
            Do("click Hexagon(Clone)#4/MAIN");
            Assert.Equal(BuilderHexagon.State.White, Hex("Hexagon(Clone)#4/MAIN").state);
            // A right click removes hex #1, the "1;1;0" entry, so the count goes from 12 back to
            // 11 and that entry is missing from the save.
            Do("rclick Hexagon(Clone)#1/MAIN");
            Assert.Equal(11, HexCount());

            Camera camera = Obj("Camera").GetComponent<Camera>();
            // Text that is not a number leaves the field of view at the last valid value, 55.
            Do("type Camera/UI/Fov 55", "type Camera/UI/Fov wide");
            Assert.Equal(55f, camera.fieldOfView);
            Assert.Equal("55", Text("Camera/UI/Fov"));
            Do("type Camera/UI/Rotation 40");
            Assert.Equal(40f, camera.transform.eulerAngles.x, 3);
            // Unlike the field of view, text that is not a number sets the rotation to 70 and
            // writes 70 back into the field.
            Do("type Camera/UI/Rotation steep");
            Assert.Equal(70f, camera.transform.eulerAngles.x, 3);
            Assert.Equal("70", Text("Camera/UI/Rotation"));
            Do("key RightArrow", "scroll 2");
            Assert.True(camera.transform.position.x > 0f);
            // The map loads with the camera at y 7.36, so a scroll of 2 lowers it by 2 to 5.36.
            Assert.Equal(5.36f, camera.transform.position.y, 3);
            Do("click Camera/UI/Switch");
            Assert.True(Shown("TopCamera") && !Shown("Camera"));
            Do("click TopCamera/UI/Switch");
            Assert.True(Shown("Camera") && !Shown("TopCamera"));

            Do("key Escape");
            Assert.True(Shown("Menu/Panel"));
            // While the pause menu is open the builder's controller is disabled, so clicks and
            // keys do not edit the map.
            Assert.False(Obj("MapBuilderController").GetComponent<MapBuilderController>().enabled);
            Do("click Menu/Panel/Resume");
            Assert.False(Shown("Menu/Panel"));
            Do("key Escape", "click Menu/Panel/Save", "wait 0.5");
            string[] saved = SavedMap().Split('&');
            // Hex #1 is gone, #0 and #4 changed state and the new hex is appended; the rest keep
            // their seed order.
            Assert.Equal(new[] { "2;0;0", "1;0;1", "1;1;1", "1;2;1", "1;-1;1", "1;0;2", "1;1;2", "1;2;0", "1;0;-1", "1;1;-1", "1;3;0" }, saved[0].Split('|'));
            Assert.StartsWith("55;70;", saved[1]);

            // Right clicks remove hexes down to the last one, which stays.
            Do("click Menu/Panel/Resume");
            // Twelve right clicks on eleven hexes prove the last hex cannot be removed: the extra
            // clicks leave one.
            for (int i = 0; i < 12; i++)
            {
                Do("rclick Hexagon(Clone)/MAIN");
            }
            Assert.Equal(1, HexCount());
            Do("key Escape", "click Menu/Panel/Back", "wait 0.5");
            Assert.Equal("Main Menu", Engine.activeScene);
            Assert.Empty(Errors());
        }

        [Fact]
        public void TheEditorReadsAndSavesTheCameraAlikeOnADecimalCommaSystem()
        {
            CommaDecimals();
            OpenAlfold();
            // The loaded position must read as 7.36, not be misparsed, after CommaDecimals runs.
            Assert.Equal(7.36f, Obj("Camera").transform.position.y);
            Do("key Escape", "click Menu/Panel/Save", "wait 0.5");
            // The save must still use '.' for decimals: fov 70, rotation 70, then x 0, y 7.36 and
            // z -1.29.
            Assert.EndsWith("&70;70;0;7.36;-1.29", SavedMap());
        }

        [Fact]
        public void EditsEachQuestionTypeAddsAnImageSavesAndGoesBackSaving()
        {
            OpenPack();
            Assert.Equal("Ki volt az első magyar király?", Text("QuizMaker/SimpleQuestion/Question"));
            Do("type QuizMaker/SimpleQuestion/Question Ki volt az első király?", "type QuizMaker/SimpleQuestion/ManyAnswers/4/Answer1/Text Szent Imre");
            Next(1);
            Assert.Equal("Melyik évben volt a mohácsi csata?", Text("QuizMaker/SimpleQuestion/Question"));
            Do("click QuizMaker/Previous");
            // Answer1 is the second answer in the saved string: it replaces "Szent László" in
            // question 0.
            Assert.Equal("Szent Imre", Text("QuizMaker/SimpleQuestion/ManyAnswers/4/Answer1/Text"));

            Next(5);
            // Question 5 is true-or-false; choosing False saves its last field as 0.
            Do("click QuizMaker/SimpleQuestion/TrueOrFalse/False");
            Next(5);
            Assert.Equal("2", Text("QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Value"));
            Do("click QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Plus", "click QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Plus",
                "click QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Plus");
            // Three clicks on Plus from 2 stop at 4, the number of answers.
            Assert.Equal("4", Text("QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Value"));
            Do("click QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Minus", "click QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Minus",
                "click QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Minus", "click QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Minus");
            // Four clicks on Minus from 4 stop at 1, so at least one answer stays correct.
            Assert.Equal("1", Text("QuizMaker/SimpleQuestion/MultiChoice/CorrectAnswersNum/Value"));
            Next(5);
            Do("type QuizMaker/SimpleQuestion/GuessTheNumber/Answer 1849");
            Next(1);
            Do("click QuizMaker/ChangeType");
            Assert.True(Shown("QuizMaker/ChangeTypeMenu"));
            Do("click QuizMaker/ChangeTypeMenu/TF");
            Assert.False(Shown("QuizMaker/ChangeTypeMenu"));
            // Question 16 becomes true-or-false, and it saves as 1 because a new TF question
            // starts true.
            Assert.True(Shown("QuizMaker/SimpleQuestion/TrueOrFalse"));

            string png = Path.Combine(Path.GetTempPath(), "kf-" + Guid.NewGuid().ToString("N") + ".png");
            using (FileStream file = File.Create(png))
            {
                // A 4 by 4 image of 48 bytes, three colour bytes per pixel, all 200; the width is
                // checked after loading.
                new StbImageWriteSharp.ImageWriter().WritePng(Enumerable.Repeat((byte)200, 4 * 4 * 3).ToArray(), 4, 4,
                    StbImageWriteSharp.ColorComponents.RedGreenBlue, file);
            }
            Do("click QuizMaker/SimpleQuestion/AddImage", "pick " + png, "wait 0.5");
            File.Delete(png);
            Assert.True(Shown("QuizMaker/VisualQuestion") && !Shown("QuizMaker/SimpleQuestion"));
            Assert.Equal(4, Obj("QuizMaker/VisualQuestion/Image").GetComponent<Image>().sprite.texture.width);
            Assert.Contains("PNG", Post("/kunfoglalo/gamedata/quizmaker/get_public_img.php", "url", "img/1.png"));

            Do("key Escape", "click QuizMaker/Menu/Save", "wait 0.5");
            string[] pack = SavedPack();
            Assert.Equal("MA;Ki volt az első király?;NULL;I. István;Szent Imre;Könyves Kálmán;II. András", pack[0]);
            Assert.Equal("TF;A honfoglalás 895 körül történt.;NULL;0", pack[5]);
            Assert.Equal("MU;Kik voltak Árpád-házi királyok?;NULL;1;Szent László;Könyves Kálmán;Hunyadi Mátyás;Károly Róbert", pack[10]);
            Assert.Equal("GN;Melyik évben volt a forradalom és szabadságharc?;NULL;1849", pack[15]);
            // An added image is stored as img/1.png in the third field, where questions without
            // one have NULL.
            Assert.Equal("TF;Melyik évben volt a mohácsi vész?;img/1.png;1", pack[16]);

            Do("click QuizMaker/VisualQuestion/RemoveImage");
            Assert.True(Shown("QuizMaker/SimpleQuestion") && !Shown("QuizMaker/VisualQuestion"));
            Do("click QuizMaker/Menu/Back", "wait 0.5");
            Assert.Equal("Main Menu", Engine.activeScene);
            // Back saves before leaving, so the removed image turns the third field back into
            // NULL.
            Assert.Equal("TF;Melyik évben volt a mohácsi vész?;NULL;1", SavedPack()[16]);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ChoosesTheMapSeesFieldsBlinkAndAttacksOneForItsQuestion()
        {
            Do("wait 1", "click Canvas/Main/Singleplayer", "click Canvas/Singleplayer/History", "click Canvas/History/Magyarorszag", "wait 0.5");
            Assert.Equal("Magyarorszag", Engine.activeScene);
            // The region's colour changes on its own within 0.3 seconds, so the test compares it
            // before and after.
            Renderer alfold = Obj("Map/Alfold").GetComponent<Renderer>();
            Color before = alfold.material.color;
            Do("wait 0.3");
            Assert.NotEqual(before, alfold.material.color);

            Do("click Map/Alfold", "wait 0.4");
            // An attacked region turns blue while the other regions keep the plain green they
            // hold, 0.3, 0.6, 0.3.
            Assert.True(alfold.material.color.b > 0.8f && alfold.material.color.r < 0.45f);
            Assert.Equal(new Color(0.3f, 0.6f, 0.3f), Obj("Map/Dunantul").GetComponent<Renderer>().material.color);
            // The question shown must be one of the entries the server lists for this map and
            // region.
            Assert.Contains(Text("Canvas/Question"), Post("/singleplayer/php/load.php", "map", "Magyarorszag", "region", "Alfold").Split('|'));
            Assert.Empty(Errors());
        }

        [Fact]
        public void AFieldWhoseQuestionsFailedToLoadShowsNoQuestionWhenAttacked()
        {
            Do("wait 1", "click Canvas/Main/Singleplayer", "click Canvas/Singleplayer/History");
            // The address is changed after the menu clicks and before the map loads, so only the
            // map's question requests fail.
            Environment.SetEnvironmentVariable("WEB_SERVER_URL", "http://127.0.0.1:1");
            Do("click Canvas/History/Magyarorszag", "wait 0.5", "click Map/Alfold", "wait 0.4");
            Assert.Equal("", Text("Canvas/Question"));
            Assert.DoesNotContain(Errors(), e => e.Contains("NullReference"));
        }

        // MapBuilderManager.Save: "state;x;y" of each hex joined by '|', then '&' and "fov;rotation;x;y;z" of the camera.
        // Grey neighbours of loaded hexes get their grid place from SetNeighbours (odd rows are shifted half a hex left).
        [Fact]
        public void MapBuilderSaveListsEachHexThenTheCameraAndAddsNeighboursOfLoadedHexesAtTheirGridPlace()
        {
            OpenAlfold();
            Do("hover Hexagon(Clone)#8/MAIN", "wait 0.3");
            // The hex at (2,0) lies on an even row, and its Expand1 neighbour is (3,1).
            Assert.Equal(new Vector2(3, 1), Hex("Hexagon(Clone)#8/Expand1").coordinates);
            Do("click Hexagon(Clone)#8/Expand1", "hover Hexagon(Clone)#5/MAIN", "wait 0.3");
            // The hex at (-1,1) lies on an odd row, and its Expand0 neighbour is (-2,2).
            Assert.Equal(new Vector2(-2, 2), Hex("Hexagon(Clone)#5/Expand0").coordinates);
            Do("click Hexagon(Clone)#5/Expand0", "key Escape", "click Menu/Panel/Save", "wait 0.5");
            // The new hexes follow the seed in the order they were added, and the unchanged camera
            // of the loaded map follows the '&'.
            Assert.Equal(Seed + "|1;3;1|1;-2;2&70;70;0;7.36;-1.29", SavedMap());
        }

        // Each question type loads from and saves to its string; a type change keeps the question,
        // MA <-> MU keep the answers (MU then needs 1 correct), TF starts true and GN at 0.
        [Fact]
        public void QuizMakerSavesEachTypeAsLoadedAndTypeChangesKeepOnlyManyAnswerAndMultiChoiceAnswers()
        {
            OpenPack();
            // The expected strings start as the pack loaded, so only the questions whose type
            // changes need new values.
            string[] expected = SavedPack();
            Do("click QuizMaker/ChangeType", "click QuizMaker/ChangeTypeMenu/MU");
            // MA to MU keeps all four answers and adds a correct count of 1.
            expected[0] = "MU;Ki volt az első magyar király?;NULL;1;I. István;Szent László;Könyves Kálmán;II. András";
            Next(1);
            Do("click QuizMaker/ChangeType", "click QuizMaker/ChangeTypeMenu/TF");
            expected[1] = "TF;Melyik évben volt a mohácsi csata?;NULL;1";
            Next(4);
            Do("click QuizMaker/ChangeType", "click QuizMaker/ChangeTypeMenu/GN");
            expected[5] = "GN;A honfoglalás 895 körül történt.;NULL;0";
            Next(5);
            Do("click QuizMaker/ChangeType", "click QuizMaker/ChangeTypeMenu/MA");
            expected[10] = "MA;Kik voltak Árpád-házi királyok?;NULL;Szent László;Könyves Kálmán;Hunyadi Mátyás;Károly Róbert";
            Next(5);
            Do("click QuizMaker/ChangeType", "click QuizMaker/ChangeTypeMenu/MA");
            // GN to MA has no answers to keep, so all four are saved empty.
            expected[15] = "MA;Melyik évben volt a forradalom és szabadságharc?;NULL;;;;";
            // Four more steps reach question 19, the last of the twenty, before saving.
            Next(4);
            Do("key Escape", "click QuizMaker/Menu/Save", "wait 0.5");
            Assert.Equal(expected, SavedPack());
            Assert.Empty(Errors());
        }

        // The user's ';', '|', '%' and "ERROR" come back as typed when the pack is opened again.
        [Fact]
        public void QuizMakerLoadsTheUsersTextBackAsTyped()
        {
            OpenPack();
            Do("type QuizMaker/SimpleQuestion/Question Mi a ; és a | jele?", "type QuizMaker/SimpleQuestion/ManyAnswers/4/Answer1/Text 100% ERROR",
                "key Escape", "click QuizMaker/Menu/Back", "wait 0.5", "click Canvas/Main/Create", "click Canvas/Create/QuizMaker", "wait 0.5",
                "click Canvas/QuizMaker/Content/QuestionPack(Clone)/Open", "wait 1");
            Assert.Equal("Mi a ; és a | jele?", Text("QuizMaker/SimpleQuestion/Question"));
            Assert.Equal("100% ERROR", Text("QuizMaker/SimpleQuestion/ManyAnswers/4/Answer1/Text"));
            // Twenty entries prove that the typed ';' and '|' did not split the question into
            // extra fields or questions.
            Assert.Equal(20, SavedPack().Length);
            Assert.Empty(Errors());
        }

        // An image whose upload answers after the user moved on goes to the question it was added to.
        [Fact]
        public void QuizMakerGivesAnImageUploadedAfterMovingOnToItsQuestion()
        {
            OpenPack();
            string png = Path.Combine(Path.GetTempPath(), "kf-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(png, new Texture2D(2, 2).EncodeToPNG());
            Do("click QuizMaker/SimpleQuestion/AddImage");
            // The browser's answer is supplied here, and one engine step starts the upload; the
            // next click moves on before the upload answers.
            SimpleFileBrowser.FileBrowser.Answer(png);
            Engine.Step();
            Do("click QuizMaker/Next", "key Escape", "click QuizMaker/Menu/Save", "wait 0.5");
            File.Delete(png);
            // The image belongs to question 0, where it was added, and question 1 keeps NULL.
            Assert.Equal(new[] { "MA;Ki volt az első magyar király?;img/1.png;I. István;Szent László;Könyves Kálmán;II. András",
                "MA;Melyik évben volt a mohácsi csata?;NULL;1526;1241;1456;1686" }, SavedPack().Take(2));
            Assert.Empty(Errors());
        }

        // Back saves first; when that fails the editor stays with the edits.
        [Fact]
        public void QuizMakerStaysWithTheEditsWhenSavingOnTheWayBackFails()
        {
            OpenPack();
            // A failing address makes the save that Back starts fail, so the scene must stay
            // QuizMaker with the edit kept.
            Environment.SetEnvironmentVariable("WEB_SERVER_URL", "http://127.0.0.1:9");
            Do("type QuizMaker/SimpleQuestion/Question Ki?", "key Escape", "click QuizMaker/Menu/Back", "wait 0.5");
            Assert.Equal("QuizMaker", Engine.activeScene);
            // With the server's address back, the same Back saves the kept edit "Ki?" and reaches
            // the main menu.
            Environment.SetEnvironmentVariable("WEB_SERVER_URL", server.Url);
            Do("click QuizMaker/Menu/Back", "wait 0.5");
            Assert.Equal("Main Menu", Engine.activeScene);
            Assert.StartsWith("MA;Ki?;", SavedPack()[0]);
        }
    }
}
