// Stand-in for the calmeno.net PHP backend (and the two fixed hosts www.quizhost.example /
// www.boardgame-host.example): answers the paths the game's scripts post to, in memory.
// This file holds the state, its seed data and one handler per path. Handlers run under one lock
// and answer a string (text/plain), a byte[] (an image) or null (404).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CalmenoServer
{
    internal class Backend
    {
        private class User
        {
            public string Password;
            public int Level;
            public int Xp;
        }

        private const string SeedPack = "calmeno/+*";

        private readonly object gate = new object();
        private readonly Dictionary<string, Func<Fields, object>> routes = new Dictionary<string, Func<Fields, object>>();
        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly Dictionary<string, SortedDictionary<string, string>> maps = new Dictionary<string, SortedDictionary<string, string>>();
        private readonly SortedDictionary<string, List<string>> packs = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
        private readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string[]> games = new Dictionary<string, string[]>();
        private readonly List<string> queue = new List<string>();
        private readonly Dictionary<string, string[]> singleplayer = new Dictionary<string, string[]>();
        private readonly Dictionary<string, HashSet<string>> gameQuestions = new Dictionary<string, HashSet<string>>();
        private int imageCount = 0;

        public Backend()
        {
            users["calmeno"] = new User { Password = "kunfoglalo", Level = 3, Xp = 40 };
            MapsOf("calmeno")["Alfold"] = "1;0;0|1;1;0|1;0;1|1;1;1|2;2;1|1;-1;1|1;0;2|1;1;2|1;2;0|1;0;-1|1;1;-1&70;70;0;7.36;-1.29";
            packs[SeedPack] = new List<string>
            {
                "MA;Ki volt az első magyar király?;NULL;I. István;Szent László;Könyves Kálmán;II. András",
                "MA;Melyik évben volt a mohácsi csata?;NULL;1526;1241;1456;1686",
                "MA;Ki vezette a honfoglaló magyarokat?;NULL;Árpád;Attila;Lehel;Géza",
                "MA;Melyik király adta ki az Aranybullát?;NULL;II. András;IV. Béla;I. Lajos;Mátyás",
                "MA;Hol koronázták a magyar királyokat a középkorban?;NULL;Székesfehérvár;Buda;Esztergom;Visegrád",
                "TF;A honfoglalás 895 körül történt.;NULL;1",
                "TF;Hunyadi Mátyás Habsburg uralkodó volt.;NULL;0",
                "TF;A tatárjárás IV. Béla idején volt.;NULL;1",
                "TF;Az 1848-as forradalom március 15-én kezdődött.;NULL;1",
                "TF;A nándorfehérvári diadal 1526-ban volt.;NULL;0",
                "MU;Kik voltak Árpád-házi királyok?;NULL;2;Szent László;Könyves Kálmán;Hunyadi Mátyás;Károly Róbert",
                "MU;Melyek voltak a hét vezér közül valók?;NULL;2;Előd;Tas;Botond;Zrínyi",
                "MU;Kik voltak az 1848-as forradalom alakjai?;NULL;3;Petőfi Sándor;Kossuth Lajos;Széchenyi István;Rákóczi Ferenc",
                "MU;Mely városok voltak királyi székhelyek?;NULL;2;Buda;Visegrád;Debrecen;Szeged",
                "MU;Kik harcoltak a török ellen?;NULL;1;Dobó István;Werbőczy István;Báthory Erzsébet;Kölcsey Ferenc",
                "GN;Melyik évben volt a forradalom és szabadságharc?;NULL;1848",
                "GN;Melyik évben volt a mohácsi vész?;NULL;1526",
                "GN;Melyik évben koronázták meg I. Istvánt?;NULL;1000",
                "GN;Melyik évben volt a nándorfehérvári diadal?;NULL;1456",
                "GN;Melyik évben volt a kiegyezés?;NULL;1867"
            };
            singleplayer["Magyarorszag/Alfold"] = new string[]
            {
                "Melyik folyó szeli ketté az Alföldet?",
                "Melyik város az Alföld legnagyobb városa?",
                "Hol van a Hortobágyi Nemzeti Park?",
                "Mi a neve a Duna és a Tisza közötti tájnak?"
            };
            singleplayer["Magyarorszag/Dunantul"] = new string[]
            {
                "Melyik Közép-Európa legnagyobb tava?",
                "Melyik dunántúli városban volt az első magyar egyetem?",
                "Melyik hegységben van a Dunántúl legmagasabb pontja?",
                "Melyik dunántúli város volt a római Savaria?"
            };

            Route("/kunfoglalo/gamedata/loginwithpassword.php", LoginWithPassword);
            Route("/kunfoglalo/gamedata/loginwithkey.php", f => KeyOk(f["username"], f["key"]) ? "SUCCESS" : "ERROR");
            Route("/kunfoglalo/gamedata/loadprofile.php", LoadProfile);
            Route("/kunfoglalo/gamedata/joinqueue.php", f => queue.Count > 0 ? queue[0] : "NONE");
            Route("/kunfoglalo/gamedata/registerqueue.php", RegisterQueue);
            Route("/kunfoglalo/gamedata/deletequeue.php", f => { queue.Remove(f["code"]); return "SUCCESS"; });
            Route("/kunfoglalo/gamedata/getmaps.php", GetMaps);
            Route("/kunfoglalo/gamedata/createmap.php", CreateMap);
            Route("/kunfoglalo/gamedata/deletemap.php", DeleteMap);
            Route("/kunfoglalo/gamedata/getseed.php", GetSeed);
            Route("/kunfoglalo/gamedata/updatemap.php", UpdateMap);
            Route("/kunfoglalo/gamedata/quizmaker/get_question_packs", GetQuestionPacks);
            Route("/kunfoglalo/gamedata/quizmaker/create_question_pack.php", CreateQuestionPack);
            Route("/kunfoglalo/gamedata/quizmaker/delete_question_pack.php", DeleteQuestionPack);
            Route("/kunfoglalo/gamedata/quizmaker/save_question_pack.php", SaveQuestionPack);
            Route("/kunfoglalo/gamedata/quizmaker/load_question_pack.php", LoadQuestionPack);
            Route("/kunfoglalo/gamedata/quizmaker/uploadimage.php", UploadImage);
            Route("/kunfoglalo/gamedata/quizmaker/download_image.php", DownloadImage);
            Route("/kunfoglalo/gamedata/quizmaker/get_public_img.php", f => images.TryGetValue(f["url"], out byte[] image) ? image : null);
            Route("/kunfoglalo/quizbase/php/search_request.php", Search);
            Route("/kunfoglalo/gamedata/registergame.php", RegisterGame);
            Route("/kunfoglalo/gamedata/pullpool.php", PullPool);
            Route("/kunfoglalo/gamedata/addxp.php", AddXp);
            Route("/bible/requestbible.php", f => "János 3:16|Mert úgy szerette Isten a világot, hogy egyszülött Fiát adta, hogy aki hisz őbenne, el ne vesszen, hanem örök élete legyen.");
            Route("/singleplayer/php/load.php", f => singleplayer.TryGetValue(f["map"] + "/" + f["region"], out string[] questions) ? string.Join("|", questions) : "");
            Route("/gamedata/changequestion", ChangeQuestion);
        }

        // The answer for a path (host ignored), or null for an unknown path.
        public object Answer(string path, Fields fields)
        {
            if (!routes.TryGetValue(path, out Func<Fields, object> handler))
            {
                return null;
            }
            lock (gate)
            {
                return handler(fields);
            }
        }

        private void Route(string path, Func<Fields, object> handler)
        {
            routes[path] = handler;
        }

        private bool KeyOk(string username, string key)
        {
            return users.TryGetValue(username, out User user) && KeyOf(username, user) == key;
        }

        // The login key is a hash of the name and password, so a restarted server still accepts the key it gave.
        private static string KeyOf(string username, User user)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(username + "\n" + user.Password))).Substring(0, 32);
        }

        // A map, pack or game name must not break the ; | / separators of the answers.
        private static bool NameOk(string name)
        {
            return name != "" && name.IndexOfAny(new char[] { ';', '|', '/' }) < 0;
        }

        private SortedDictionary<string, string> MapsOf(string owner)
        {
            if (!maps.TryGetValue(owner, out SortedDictionary<string, string> own))
            {
                own = new SortedDictionary<string, string>(StringComparer.Ordinal);
                maps[owner] = own;
            }
            return own;
        }

        private object LoginWithPassword(Fields f)
        {
            if (!users.TryGetValue(f["username"], out User user) || user.Password != f["password"])
            {
                return "ERROR";
            }
            return KeyOf(f["username"], user);
        }

        private object LoadProfile(Fields f)
        {
            if (!KeyOk(f["username"], f["loginkey"]))
            {
                return "ERROR";
            }
            User user = users[f["username"]];
            return user.Level + ";" + user.Xp;
        }

        private object RegisterQueue(Fields f)
        {
            if (f["code"] != "" && !queue.Contains(f["code"]))
            {
                queue.Add(f["code"]);
            }
            return "SUCCESS";
        }

        private object GetMaps(Fields f)
        {
            if (!KeyOk(f["username"], f["key"]))
            {
                return "ERROR";
            }
            return string.Join("||", MapsOf(f["username"]).Select(m => m.Key + ";" + m.Value));
        }

        private object CreateMap(Fields f)
        {
            string name = f["mapid"];
            if (!KeyOk(f["username"], f["key"]) || !NameOk(name) || MapsOf(f["username"]).ContainsKey(name))
            {
                return "ERROR";
            }
            MapsOf(f["username"])[name] = f["value"];
            return "SUCCESS";
        }

        private object DeleteMap(Fields f)
        {
            if (!KeyOk(f["username"], f["key"]) || !MapsOf(f["username"]).Remove(f["mapid"]))
            {
                return "ERROR";
            }
            return "SUCCESS";
        }

        private object GetSeed(Fields f)
        {
            return MapsOf(f["owner"]).TryGetValue(f["mapid"], out string seed) ? seed : "";
        }

        private object UpdateMap(Fields f)
        {
            if (!KeyOk(f["username"], f["key"]) || !MapsOf(f["username"]).ContainsKey(f["mapid"]))
            {
                return "ERROR";
            }
            MapsOf(f["username"])[f["mapid"]] = f["value"];
            return "SUCCESS";
        }

        private object GetQuestionPacks(Fields f)
        {
            if (!KeyOk(f["username"], f["key"]))
            {
                return "ERROR";
            }
            return string.Join("|", packs.Keys.Where(name => name.StartsWith(f["username"] + "/", StringComparison.Ordinal)));
        }

        private object CreateQuestionPack(Fields f)
        {
            string name = f["username"] + "/" + f["packid"];
            if (!KeyOk(f["username"], f["key"]) || !NameOk(f["packid"]) || packs.ContainsKey(name))
            {
                return "ERROR";
            }
            packs[name] = new List<string> { "MA;;NULL;;;;" };
            return name;
        }

        private object DeleteQuestionPack(Fields f)
        {
            if (!KeyOk(f["username"], f["key"]) || !packs.Remove(f["username"] + "/" + f["mapname"]))
            {
                return "ERROR";
            }
            return "SUCCESS";
        }

        private object SaveQuestionPack(Fields f)
        {
            string name = f["username"] + "/" + f["packname"];
            if (!KeyOk(f["username"], f["key"]) || !packs.ContainsKey(name))
            {
                return "ERROR";
            }
            packs[name] = f["value"].Split('|').ToList();
            return "SUCCESS";
        }

        private object LoadQuestionPack(Fields f)
        {
            if (!KeyOk(f["username"], f["key"]) || !packs.TryGetValue(f["username"] + "/" + f["packname"], out List<string> questions))
            {
                return "ERROR";
            }
            return string.Join("|", questions);
        }

        private object UploadImage(Fields f)
        {
            if (!KeyOk(f["username"], f["loginkey"]) || f.Image == null)
            {
                return "ERROR";
            }
            imageCount++;
            string path = "img/" + imageCount + ".png";
            images[path] = f.Image;
            return path;
        }

        private object DownloadImage(Fields f)
        {
            if (!KeyOk(f["username"], f["key"]) || !images.TryGetValue(f["url"], out byte[] image))
            {
                return "ERROR";
            }
            return image;
        }

        private object Search(Fields f)
        {
            string expression = f["expression"];
            if (expression == "")
            {
                return "";
            }
            return string.Join(";", packs.Keys.Where(name => name.Contains(expression, StringComparison.OrdinalIgnoreCase)));
        }

        private object RegisterGame(Fields f)
        {
            games[f["Code"]] = f["QuestionPacks"].Split(';', StringSplitOptions.RemoveEmptyEntries);
            return "SUCCESS";
        }

        private object PullPool(Fields f)
        {
            string[] types;
            if (f["Category"] == "basic")
            {
                types = new string[] { "MA", "TF" };
            }
            else if (f["Category"] == "tiebreaker")
            {
                types = new string[] { "MU", "GN" };
            }
            else
            {
                return "ERROR";
            }

            string[] sources = games.TryGetValue(f["Code"], out string[] registered) ? registered : new string[0];
            List<string> pool = Fitting(sources, types);
            if (pool.Count == 0)
            {
                pool = Fitting(new string[] { SeedPack }, types);
            }
            int.TryParse(f["Pool"], out int offset);
            int start = ((offset % pool.Count) + pool.Count) % pool.Count;
            List<string> answer = new List<string>();
            for (int i = 0; i < Math.Min(5, pool.Count); i++)
            {
                answer.Add(pool[(start + i) % pool.Count]);
            }
            return string.Join("|", answer);
        }

        private List<string> Fitting(string[] packNames, string[] types)
        {
            List<string> fitting = new List<string>();
            foreach (string packName in packNames)
            {
                if (packs.TryGetValue(packName, out List<string> questions))
                {
                    fitting.AddRange(questions.Where(q => types.Contains(q.Split(';')[0])));
                }
            }
            return fitting;
        }

        private object AddXp(Fields f)
        {
            if (!users.TryGetValue(f["username"], out User user))
            {
                return "NULL";
            }
            string before = user.Level + ";" + user.Xp;
            int.TryParse(f["xp"], out int xp);
            user.Xp += Math.Max(0, xp);
            user.Level += user.Xp / 100;
            user.Xp %= 100;
            return before;
        }

        private object ChangeQuestion(Fields f)
        {
            if (!gameQuestions.TryGetValue(f["GameID"], out HashSet<string> ids))
            {
                ids = new HashSet<string>();
                gameQuestions[f["GameID"]] = ids;
            }
            if (f["Mode"] == "Add")
            {
                ids.Add(f["QuestionID"]);
            }
            else if (f["Mode"] == "Remove")
            {
                ids.Remove(f["QuestionID"]);
            }
            else
            {
                return "ERROR";
            }
            return "Success";
        }
    }
}
