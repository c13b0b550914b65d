/*
 * Runs timed quiz rounds for a networked board game, with the server in charge. The server takes a
 * question from a queue filled by web requests or from the public flat lists, shuffles the
 * answers, and shows the question on every client through ClientRpcs. Players and bots send
 * answers through ServerRpcs, and those answers collect in playerAnswers until every target player
 * has answered or the countdown reaches zero. RevealAnswer then ranks or grades the players,
 * queues game events on the game manager, and schedules EndQuiz, which clears the round state and
 * advances the game. Awake keeps polling until the first cards and the question queues are ready,
 * and questions become ready only once RegisterGame has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;


/// <summary>
/// Most state is meaningful only on the server: questionType, answer, answers, timer, playerAnswers
/// and targetPlayers. Clients keep their own questionRoot and category, which the question
/// ClientRpcs set, and the later reveal and end RPCs read them. So a client must have received the
/// question RPC before any of those.
/// </summary>
public class QuizManager : NetworkBehaviour
{
    // VARIABLES

    [Header("Categories")]
    [SerializeField] private Animator animator;
    
    /// <summary>
    /// Shown by each question RPC and hidden again by EndQuizClientRpc.
    /// </summary>
    [SerializeField] private GameObject quizCanvas;
    /// <summary>
    /// Picked when the image data is the literal "NULL"; visualQuestionRoot is picked otherwise.
    /// </summary>
    [SerializeField] private Transform simpleQuestionRoot;
    [SerializeField] private Transform visualQuestionRoot;
    [SerializeField] private QuestionImageLoader questionImageLoader;
    /// <summary>
    /// Set on the server when a question starts; SubmitAnswerServerRpc, RevealAnswer and EndQuiz
    /// all branch on it.
    /// </summary>
    private QuestionType questionType;
    /// <summary>
    /// Assigned on each client by the question RPC, then reused by every later client RPC of the
    /// same question.
    /// </summary>
    private Transform questionRoot;

    /// <summary>
    /// Shuffled indices of the correct options for a multi-choice question; EndQuiz empties it.
    /// </summary>
    private List<int> answers = new List<int>();
    /// <summary>
    /// On clients, the number of answer options; it names the child panel ("2", "3" or "4") under
    /// ManyAnswers or MultiChoice.
    /// </summary>
    private int category;

    [SerializeField] private GameObject trueOrFalseButtons;
    
    [Header("Canvas Objects")]
    [SerializeField] private GameObject[] guessTheNumberObjects;
    [SerializeField] private GameObject[] guessTheNumberEndscreenObjects;
    [SerializeField] private GameObject[] fourAnswersObjects;
    
    [SerializeField] private GameObject[] trueOrFalseObjects;
    
    [SerializeField] private GameObject[] multiChoiceObjects;
    [SerializeField] private GameObject[] multiChoiceEndscreenObjects;
    
    [SerializeField] private GameObject[] textAnswerObjects;
    
    

    /// <summary>
    /// At most one entry per player for each question, because SubmitAnswer drops repeat
    /// submissions.
    /// </summary>
    private List<PlayerAnswer> playerAnswers = new List<PlayerAnswer>();
    /// <summary>
    /// Player order from the last non-battle tiebreaker; RevealAnswerBasic walks it so whitespace
    /// claims follow that ranking.
    /// </summary>
    private List<GameObject> generalTopList = new List<GameObject>();

    [Space]
    [SerializeField] private TMP_Text questionText;
    [SerializeField] private TMP_Text timerText;
    
    /// <summary>
    /// Raw questions used front-first; each entry holds semicolon-separated, URI-escaped fields
    /// whose first field is a type code.
    /// </summary>
    private List<string> tiebreakers = new List<string>();
    private List<string> basics = new List<string>();
    
    
    /// <summary>
    /// Flat lists where consecutive entries form one question; CreateQuestion removes a fixed-size
    /// block from the front of each.
    /// </summary>
    public List<string> fouranswersQuestions = new();
    public List<string> trueorfalseQuestions = new();
    public List<string> multichoiceQuestions = new();
    public List<string> guessthenumberQuestions = new();
    public List<string> textanswerQuestions = new();


    [Space]
    [Header("Other")]
    [SerializeField] private GaltedexGameManager galtedexGameManager;
    [SerializeField] private MusicManager musicManager;
    
    
    [Space]
    [SerializeField] private double fixTimer;
    private double timer;

    /// <summary>
    /// Correct option index, or the correct number for guess-the-number.
    /// </summary>
    private int answer;
    private string textanswer;
    /// <summary>
    /// Dotted question key such as ".textanswer"; CreateQuestion sets it on the server and copies
    /// it to clients.
    /// </summary>
    private string mode;


    /// <summary>
    /// The players allowed to answer; null means everyone, and ValidateTargetPlayers expands it.
    /// EndQuiz resets it to null.
    /// </summary>
    private NetworkObjectReference[] targetPlayers;
    
    
    /// <summary>
    /// Offsets sent with each pool request; the tiebreaker and basic offsets grow by 5 before each
    /// refill so the next batch differs.
    /// </summary>
    private int tiebreakerPool;
    private int basicPool;
    private int fouranswersPool;
    private int trueorfalsePool;
    private int multichoicePool;
    private int guessthenumberPool;
    private int textanswerPool;


    // Game registering related variables
    private bool firstCardsReady;
    /// <summary>
    /// Set at the end of RegisterGameWebRequest, after both the basic and tiebreaker queues have
    /// loaded.
    /// </summary>
    private bool questionsReady;
    /// <summary>
    /// True from Awake, so the first non-battle tiebreaker hands out castles and then clears the
    /// flag.
    /// </summary>
    private bool castleRound;



    // QUESTION STUFF
    public void TieBreaker(NetworkPlayer attacker, NetworkPlayer defender)
    {
        // Battle form: only these two players may answer and be ranked.
        targetPlayers = new NetworkObjectReference[] {attacker.gameObject, defender.gameObject};
        TieBreaker();
    }

    public void TieBreaker()
    {
        ValidateTargetPlayers();
        
        // Example entry "GN;Q;NULL;42" splits into {"GN","Q","NULL","42"}, so GuessTheNumber gets
        // question "Q", no image and answer "42".
        string[] questionData = tiebreakers[0].Split(';').Select(Uri.UnescapeDataString).ToArray();
        tiebreakers.RemoveAt(0);

        
        // Only "MU" and "GN" are mapped; any other code finds no arm, and the switch expression
        // throws.
        questionType = questionData[0] switch
        {
            "MU" => QuestionType.MultiChoice,
            "GN" => QuestionType.GuessTheNumber
        };

        switch (questionType)
        {
            case QuestionType.MultiChoice:
                // Passes every field after the type code; Multichoice reads the question, image,
                // correct count and then the options.
                Multichoice(questionData[1..]);
                NotifyBots(questionType, null);
                break;

            case QuestionType.GuessTheNumber:
                GuessTheNumber(questionData[1], questionData[2], questionData[3]);
                // Bots get the answer string for guess-the-number; for multi-choice they get null.
                NotifyBots(questionType, questionData[3]);
                break;
        }
        
        
        // The timer starts only after the question RPC has been sent, so clients see the question
        // before the first tick.
        timer = fixTimer;
        CountDownTimer();

        musicManager.PlayQuestion();

        // The refill runs as a coroutine and appends to the queue later, so the queue is refilled
        // before it can run dry. Example: 2 entries left, so the offset goes from 0 to 5 and a
        // request for that batch starts.
        if (tiebreakers.Count < 3)
        {
            tiebreakerPool += 5;
            StartCoroutine(GetPoolWebRequest("tiebreaker", tiebreakerPool));
        }
    }

    private void RevealAnswerTiebreaker()
    {
        // Only the server ranks players and queues events; clients get the outcome through the
        // RPCs below.
        if (!IsServer) return;

        if (questionType == QuestionType.GuessTheNumber) GuessTheNumberEndscreenClientRpc(answer.ToString());
        if (questionType == QuestionType.MultiChoice) RevealAnswerMultiChoiceClientRpc(answers.ToArray());
        
        
        // Adds an entry for each target player who never answered, so every target player can be
        // ranked and shown on the end screen.
        foreach (NetworkObjectReference no in targetPlayers)
        {
            GameObject player = no;
            
            
            bool addPlayer = true;
            foreach (PlayerAnswer pa in playerAnswers)
            {
                if (pa.player == player)
                {
                    addPlayer = false;
                    break;
                }
            }

            if (!addPlayer) continue;


            // A player who did not answer gets a placeholder guess and the full fixTimer as time,
            // so they lose any tie on time.
            if (questionType == QuestionType.GuessTheNumber) playerAnswers.Add(new PlayerAnswer(player, -69420, fixTimer));
            if (questionType == QuestionType.MultiChoice) playerAnswers.Add(new PlayerAnswer(player, (int[])null, fixTimer));
        }
        

        if (questionType == QuestionType.GuessTheNumber)
        {
            // The distance is negated so that closer is larger. Example: answer 100, so guess 90
            // gives -10 and guess 120 gives -20, and the descending sort puts 90 first.
            foreach (PlayerAnswer pa in playerAnswers) pa.difference = -Math.Abs(answer - pa.guess);
        }

        if (questionType == QuestionType.MultiChoice)
        {
            // Each of the four options earns a point when the player's choice agrees with whether
            // it is correct. Example: correct {0,2}, picked {0,1}: option 0 +1, option 1 0, option
            // 2 0, option 3 +1, total 2.
            foreach (PlayerAnswer pa in playerAnswers)
            {
                // Players who did not answer get no vote markers and no points here.
                if (pa.guesses == null) continue;
                for (int i = 0; i < 4; i++)
                {
                    if (pa.guesses.Contains(i))
                    {
                        // Shows this player's vote marker on every option they picked, whether or
                        // not it was right.
                        MultiChoiceAddPlayerToEndscreenClientRpc(i, $"{pa.player.tag}Vote");
                        if (answers.Contains(i)) pa.score++;
                    }
                    else
                    {
                        if (!answers.Contains(i)) pa.score++;
                    }
                }
            }
        }

        List<PlayerAnswer> sortedPlayerAnswers = new List<PlayerAnswer>();
        if (questionType == QuestionType.GuessTheNumber)
        {
            // Higher score first; among equal scores, the faster answer (smaller time) ranks
            // higher.
            sortedPlayerAnswers = playerAnswers
                .OrderByDescending(p => p.difference)
                .ThenBy(p => p.time)
                .ToList();
        }

        if (questionType == QuestionType.MultiChoice)
        {
            sortedPlayerAnswers = playerAnswers
                .OrderByDescending(p => p.score)
                .ThenBy(p => p.time)
                .ToList();
        }


        if (!galtedexGameManager.IsBattle)
        {
            // In the first free round each player, in ranked order, gets a castle claim and an
            // attack turn. Every later free round gives whitespace claims in ranked order.
            if (castleRound)
            {
                castleRound = false;
                for (int i = 0; i < sortedPlayerAnswers.Count; i++)
                {
                    galtedexGameManager.AddEvent($"{sortedPlayerAnswers[i].player.tag}ClaimCastle");
                    galtedexGameManager.AddAttackTurn($"{sortedPlayerAnswers[i].player.tag}Attack");
                }
            }
            else
            {
                foreach (PlayerAnswer pa in sortedPlayerAnswers) galtedexGameManager.AddEvent($"{pa.player.tag}ClaimWhitespace");
            }
            
            
            // Stores this ranking for the next basic question, which gives out its claims in this
            // order.
            generalTopList = new List<GameObject>();
            foreach (PlayerAnswer pa in sortedPlayerAnswers) generalTopList.Add(pa.player);


            // Queues a basic question next; RevealAnswerBasic queues GlobalTiebreaker in turn, so
            // the two kinds alternate.
            galtedexGameManager.AddEvent("GlobalBasic");
        }
        else
        {
            GameObject attacker = targetPlayers[0];
            GameObject defender = targetPlayers[1];


            // The attacker wins only by ranking first; when the difference or score is equal, the
            // faster time decides.
            if (sortedPlayerAnswers[0].player == attacker) galtedexGameManager.InsertEvent($"ClaimAttackedHexagon");
            else
            {
                // The defender won. The attacker is offered a second chance, and a defender owning
                // a Church hexagon gets a card and a Wait event. The break counts at most one
                // church.
                attacker.GetComponent<PlayerCardManager>().OfferSecondChance(defender);

                foreach (Hexagon h in defender.GetComponent<NetworkPlayer>().Empire)
                {
                    if (h.HexType == Hexagon.HexagonType.Church)
                    {
                        defender.GetComponent<PlayerCardManager>().AddCard(h, 5);
                        galtedexGameManager.InsertEvent("Wait");
                        break;
                    }
                }
            }
        }


        
        // sortedPlayerAnswers holds at least targetPlayers.Length entries because the fill loop
        // above ran. The tag minus its last six characters is the colour key passed to
        // KunfoglaloColors.GetColor.
        for (int i = 0; i < targetPlayers.Length; i++)
        {
            if (questionType == QuestionType.GuessTheNumber) AddPlayerToEndscreenClientRpc(i, sortedPlayerAnswers[i].player.GetComponent<NetworkPlayer>().Name, sortedPlayerAnswers[i].guess.ToString(), sortedPlayerAnswers[i].time.ToString(), sortedPlayerAnswers[i].player.tag[..^6]);
            if (questionType == QuestionType.MultiChoice) MultiChoiceAddPlayerCardToEndScreenClientRpc(i, sortedPlayerAnswers[i].player.GetComponent<NetworkPlayer>().Name, sortedPlayerAnswers[i].score.ToString(), sortedPlayerAnswers[i].time.ToString(), sortedPlayerAnswers[i].player.tag[..^6]);
        }

        // Leaves the results on screen for five seconds before EndQuiz resets everything.
        Invoke("EndQuiz", 5);
    }
    
    



    public void Basic(NetworkPlayer attacker, NetworkPlayer defender)
    {
        // Battle form of a basic question, limited to the attacker and defender.
        targetPlayers = new NetworkObjectReference[] {attacker.gameObject, defender.gameObject};
        Basic();
    }
    
    public void Basic()
    {
        ValidateTargetPlayers();

        string[] questionData = basics[0].Split(';').Select(Uri.UnescapeDataString).ToArray();
        basics.RemoveAt(0);
        
        // Only "MA" and "TF" are mapped; any other code makes the switch expression throw.
        questionType = questionData[0] switch
        {
            "MA" => QuestionType.ManyAnswers,
            "TF" => QuestionType.TrueOrFalse
        };

        switch (questionType)
        {
            case QuestionType.TrueOrFalse:
                TrueOrFalse(questionData[1], questionData[2], questionData[3]);
                NotifyBots(questionType, questionData[3]);
                break;

            case QuestionType.ManyAnswers:
                ManyAnswers(questionData[1..]);
                // ManyAnswers has already set answer to the shuffled correct index, so the bots
                // get that int.
                NotifyBots(questionType, answer);
                break;
        }
        

        timer = fixTimer;
        CountDownTimer();
        
        
        musicManager.PlayQuestion();
        
        // Same refill rule as for tiebreakers: fewer than three queued means the next five are
        // requested.
        if (basics.Count < 3)
        {
            basicPool += 5;
            StartCoroutine(GetPoolWebRequest("basic", basicPool));
        }
    }

    private void RevealAnswerBasic()
    {
        if (!IsServer) return;

        if (questionType == QuestionType.ManyAnswers) RevealAnswerManyAnswersClientRpc(answer);
        if (questionType == QuestionType.TrueOrFalse) RevealAnswerTrueOrFalseClientRpc(answer);
        // Text answers are recognised by mode rather than questionType, because CreateQuestion
        // sets mode.
        if (mode == ".textanswer") RevealAnswerTextAnswerClientRpc(textanswer);
        
        List<GameObject> answeredCorrectly = new List<GameObject>();
        foreach (PlayerAnswer pa in playerAnswers)
        {
            string playerTag = pa.player.tag;
            
            if (questionType == QuestionType.ManyAnswers) ManyAnswersAddPlayerToEndscreenClientRpc(pa.guess, playerTag + "Vote");
            if (questionType == QuestionType.TrueOrFalse) TrueOrFalseAddPlayerToEndscreenClientRpc(pa.guess, playerTag + "Vote");
            
            // Text answers must match the stored string exactly, character for character; the
            // other types compare the chosen index. Players who did not answer have no entry here,
            // so they count as wrong.
            if (questionType == QuestionType.TextAnswer ? pa.textGuess == textanswer : pa.guess == answer) answeredCorrectly.Add(pa.player);
        }


        if (!galtedexGameManager.IsBattle)
        {
            // Uses the previous tiebreaker order, so correct players claim whitespace in that
            // rank; players missing from that list get nothing.
            foreach (GameObject g in generalTopList)
            {
                if (answeredCorrectly.Contains(g))
                {
                    galtedexGameManager.AddEvent($"{g.tag}ClaimWhitespace");
                } 
            }
            
            // Queues a tiebreaker next, which refreshes generalTopList.
            galtedexGameManager.AddEvent("GlobalTiebreaker");
        }

        else
        {
            GameObject attacker = targetPlayers[0];
            GameObject defender = targetPlayers[1];

            
            // Four outcomes. Only the attacker right: the hexagon is claimed. Both right: a
            // tiebreaker follows. Only the defender right: second chance plus the church bonus.
            // Neither right: only the second chance.
            if (answeredCorrectly.Contains((GameObject)targetPlayers[0]) && !answeredCorrectly.Contains((GameObject)targetPlayers[1]))
            {
                galtedexGameManager.InsertEvent($"ClaimAttackedHexagon");
            }

            else if (answeredCorrectly.Contains((GameObject)targetPlayers[0]) && answeredCorrectly.Contains((GameObject)targetPlayers[1]))
            {
                galtedexGameManager.InsertEvent($"TieBreaker");
            }
            
            else if (answeredCorrectly.Contains((GameObject)targetPlayers[1]))
            {
                attacker.GetComponent<PlayerCardManager>().OfferSecondChance(defender);
                
                foreach (Hexagon h in defender.GetComponent<NetworkPlayer>().Empire)
                {
                    if (h.HexType == Hexagon.HexagonType.Church)
                    {
                        defender.GetComponent<PlayerCardManager>().AddCard(h, 5);
                        galtedexGameManager.InsertEvent("Wait");
                        break;
                    }
                }
            }

            else attacker.GetComponent<PlayerCardManager>().OfferSecondChance(defender);
        }
        
        // Same five-second results pause as the tiebreaker reveal.
        Invoke("EndQuiz", 5);
    }


    
    
    // BOT FUNCTIONS

    private void NotifyBots(QuestionType questionType, object botAnswer)
    {
        // Only players carrying a NetworkBot component are asked, and each of those needs a
        // BotQuiz component. The hint is a string, an int or null depending on the question type.
        foreach (NetworkPlayer np in galtedexGameManager.Players)
        {
            if (np.GetComponent<NetworkBot>() != null)
            {
                np.GetComponent<BotQuiz>().Answer(questionType, botAnswer);
            }
        }
    }
    
    
    
    
    // FOUR ANSWERS

    public void FourAnswers(NetworkPlayer attacker, NetworkPlayer defender)
    {
        targetPlayers = new NetworkObjectReference[] {attacker.gameObject, defender.gameObject};
        FourAnswers();
    }
    
    public void FourAnswers()
    {
        // Guards the whole method, because CreateQuestion removes entries from the shared list and
        // only the server may do that.
        if (!IsServer) return;
        ValidateTargetPlayers();
        
        // Returns the question and then four answers, with the correct answer first before
        // shuffling.
        string[] questionData = CreateQuestion(".fouranswers");

        //find and store the index of the right answer
        string[] answers = {
            questionData[1],
            questionData[2],
            questionData[3],
            questionData[4],
        };

        string correctAnswer = answers[0];
        
        System.Random r = new System.Random();
        int n = answers.Length;
        // Fisher–Yates shuffle: each step swaps the last unshuffled slot with a random earlier or
        // equal slot, so every order is equally likely.
        while (n > 1)
        {
            int k = r.Next(n--);
            string temp = answers[n];
            answers[n] = answers[k];
            answers[k] = temp;
        }

        // Finds where the correct text landed. Example: after the shuffle {"B","D","A","C"} with
        // "A" correct gives answer = 2.
        for (int i = 0; i < 4; i++)
        {
            if (answers[i] == correctAnswer)
            {
                answer = i;
                break;
            }
        }
        
        
        FourAnswersClientRpc(questionData[0], answers[0], answers[1], answers[2], answers[3], targetPlayers);
        timer = fixTimer;
        
        CountDownTimer();
        // The split offer comes one second after the question, once answer holds the shuffled
        // index.
        Invoke("OfferSplit", 1);
    }

    [ClientRpc]
    private void FourAnswersClientRpc(string question, string answer1, string answer2, string answer3, string answer4, NetworkObjectReference[] targetPlayers)
    {
        string[] data = { question, answer1, answer2, answer3, answer4 };
        // Only the two target players, or everyone when no pair was set, get working buttons.
        bool isPlaying = CheckIsPlaying(targetPlayers);

        questionText.text = data[0];
        quizCanvas.SetActive(true);
        
        for (int i = 0; i < 4; i++)
        {
            fourAnswersObjects[i].transform.Find("Text").GetComponent<TMP_Text>().text = data[i + 1];
            fourAnswersObjects[i].GetComponent<DoButton>().enabled = isPlaying;
            fourAnswersObjects[i].SetActive(true);
        }
    }

    [ClientRpc]
    private void FourAnswersEndscreenClientRpc(int i)
    {
        // Clears the selection on every button and leaves all of them disabled, so nobody can
        // answer while the result shows.
        foreach (GameObject g in fourAnswersObjects)
        {
            g.GetComponent<DoButton>().enabled = true;
            g.GetComponent<DoButton>().selected = false;
            g.GetComponent<DoButton>().enabled = false;
        }
        
        // Highlights the option at index i.
        fourAnswersObjects[i].GetComponent<DoButton>().SetColor(Color.yellow, new Color(0, 0, 0));
    }
    
    [ClientRpc]
    private void FourAnsweresAddPlayerToEndscreenClientRpc(int i, string voteName)
    {
        fourAnswersObjects[i].transform.Find(voteName).gameObject.SetActive(true);
    }
    
    
    
    private void OfferSplit()
    {
        // Random.Range with ints excludes its upper bound, so the values are 0 to 3; the loop
        // draws again until the option is a wrong one.
        int randomAnswer = UnityEngine.Random.Range(0, 4);
        for (; randomAnswer == answer;) randomAnswer = UnityEngine.Random.Range(0, 4);
        
        // Sorted ascending, so the order of the pair does not show which one is correct. Example:
        // answer 2, random 0, gives {0, 2}.
        int[] splittedAnswers = randomAnswer > answer 
            ? new[] { answer, randomAnswer } 
            : new[] { randomAnswer, answer };

        
        foreach (NetworkObjectReference targetPlayer in targetPlayers)
        { 
            GameObject player = targetPlayer;
            player.GetComponent<PlayerCardManager>().OfferSplit(splittedAnswers);
        }
    }
    
    
    
    // Guess the number

    private void GuessTheNumber(string question, string imgData, string answer)
    {
        // int.Parse throws on a non-integer answer string, and nothing is shown in that case.
        this.answer = int.Parse(answer);
        
        // The literal "NULL" means the question has no image.
        if (imgData != "NULL") LoadImageClientRpc(imgData);

        GuessTheNumberClientRpc(question, imgData, targetPlayers);
        // One-second delay before the ruler offer, as with the split offer.
        Invoke("OfferRuler", 1);
    }
    
    [ClientRpc]
    private void LoadImageClientRpc(string imgData)
    {
        // Images always go into the visual root's Image.
        Image image = visualQuestionRoot
            .Find("Image")
            .GetComponent<Image>();
        
        questionImageLoader.PrintImage(imgData, image);
    }
    
    [ClientRpc]
    private void GuessTheNumberClientRpc(string question, string imgData, NetworkObjectReference[] targetPlayers)
    {
        bool isPlaying = CheckIsPlaying(targetPlayers);
        // The root chosen here is reused by every later client RPC of this question.
        questionRoot = imgData == "NULL" ? simpleQuestionRoot : visualQuestionRoot;
        
        questionRoot.gameObject.SetActive(true);
        questionRoot.Find("GuessTheNumber").gameObject.SetActive(isPlaying);
        
        // Registers the guess input with the canvas controller for this question;
        // SubmitAnswerGuessTheNumberClientRpc unregisters it.
        quizCanvas.GetComponent<QuizCanvasController>().SetNumberGuessInput(questionRoot.Find("GuessTheNumber").Find("Guess").GetComponent<TMP_InputField>());
        questionRoot.Find("Question").GetComponent<TMP_InputField>().text = question;
        quizCanvas.SetActive(true);
    }

    [ClientRpc]
    private void SubmitAnswerGuessTheNumberClientRpc(NetworkObjectReference _player)
    {
        // Every client receives this, but only the client that owns the submitting player hides
        // its numpad.
        if (!((NetworkObject)_player).IsLocalPlayer) return;
        questionRoot.Find("GuessTheNumber").Find("Numpad").gameObject.SetActive(false);
        
        quizCanvas.GetComponent<QuizCanvasController>().UnsetNumberGuessInput();
    }

    [ClientRpc]
    private void GuessTheNumberEndscreenClientRpc(string answer)
    {
        Transform parent = questionRoot.Find("GuessTheNumber");
        parent.Find("Guess").gameObject.SetActive(false);
        parent.Find("Numpad").gameObject.SetActive(false);
        
        parent.Find("CorrectAnswer").gameObject.SetActive(true);
        parent.Find("CorrectAnswer").Find("Text").GetComponent<TMP_Text>().text = answer;

        // Plays the reveal animation only after the correct value has been written to the text.
        animator.Play("RevealAnswerGuessTheNumber");
    }

    [ClientRpc]
    private void AddPlayerToEndscreenClientRpc(int i, string name, string guess, string time, string color)
    {
        // Result panels start at child index 3 of the GuessTheNumber panel, one for each ranked
        // player.
        Transform _panel = questionRoot.Find("GuessTheNumber").GetChild(3 + i);
        
        _panel.Find("Name").GetComponent<TMP_Text>().text = name;
        _panel.Find("Guess").GetComponent<TMP_Text>().text = guess;
        _panel.Find("Time").GetComponent<TMP_Text>().text = time;

        _panel.GetComponent<Image>().color = KunfoglaloColors.GetColor(color);
        
        _panel.gameObject.SetActive(true);
    }

    [ClientRpc]
    private void EndGuessTheNumberClientRpc()
    {
        Transform guessTheNumber = questionRoot.Find("GuessTheNumber");
        // Turns the first two children back on and every later child off, ready for the next
        // guess-the-number question.
        for (int i = 0; i < guessTheNumber.childCount; i++)
        {
            if (i <= 1)
            {
                guessTheNumber.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                guessTheNumber.GetChild(i).gameObject.SetActive(false);
            }
        }

        guessTheNumber.Find("Guess").GetComponent<TMP_InputField>().text = "";
        
        guessTheNumber.gameObject.SetActive(false);
    }
    
    
    
    /// <summary>
    /// Gives each target player two markings with the correct answer between them.
    /// </summary>
    private void OfferRuler()
    {
        int correctAnswer = answer, firstRulerMarking, secondRulerMarking;

        // Under 250, the first marking is in [0, answer) and the second in [answer, 2·answer+10).
        // Example: answer 40 gives 0–39 and 40–89.
        if (correctAnswer < 250)
        {
            firstRulerMarking = UnityEngine.Random.Range(0, correctAnswer);
            secondRulerMarking = UnityEngine.Random.Range(correctAnswer, 2 * correctAnswer + 10);
        }

        else
        {
            // From 250 up, the markings sit 10 to 250 away on each side. Example: answer 1000
            // gives 750–989 and 1010–1249.
            firstRulerMarking = UnityEngine.Random.Range(correctAnswer - 250, correctAnswer - 10);
            secondRulerMarking = UnityEngine.Random.Range(correctAnswer + 10, correctAnswer + 250);
        }
            
        
        foreach (NetworkObjectReference targetPlayer in targetPlayers)
        { 
            GameObject player = targetPlayer;
            player.GetComponent<PlayerCardManager>().OfferRuler(firstRulerMarking, secondRulerMarking);
        }
    }
    
    
    
    // Many answers

    private void ManyAnswers(string[] questionData)
    {
        // Layout: [0] question, [1] image or "NULL", [2..] answers with the correct one first.
        string question = questionData[0];
        
        (string[] answers, int correctAnswerNum) = ShuffleManyAnswers(questionData[2..]);
        answer = correctAnswerNum;
        if (questionData[1] != "NULL") LoadImageClientRpc(questionData[1]);
        
        // The answers are converted by SyvarexTools.StringArrayToCharArray before the RPC, and the
        // client converts them back with CharArrayToStringArray.
        ManyAnswersClientRpc(question, questionData[1], SyvarexTools.StringArrayToCharArray(answers), targetPlayers);
    }

    /// <summary>
    /// Shuffles the array in place and returns it together with the new index of the former first
    /// entry. If another answer has the same text, the first match wins.
    /// </summary>
    private (string[] answers, int correctAnswerNum) ShuffleManyAnswers(string[] answers)
    {
        string correctAnswer = answers[0];
        
        System.Random r = new System.Random();
        int n = answers.Length;
        while (n > 1)
        {
            int k = r.Next(n--);
            string temp = answers[n];
            answers[n] = answers[k];
            answers[k] = temp;
        }

        // Example: {"A","B","C"} with "A" correct, shuffled to {"C","A","B"}, returns 1.
        int correctAnswerNum = 0;
        for (int i = 0; i < answers.Length; i++)
        {
            if (answers[i] == correctAnswer)
            {
                correctAnswerNum = i;
                break;
            }
        }
        
        return (answers, correctAnswerNum);
    }


    [ClientRpc]
    private void ManyAnswersClientRpc(string question, string imgData, SyvarexTools.CharStringArray[] _answers, NetworkObjectReference[] targetPlayers)
    {
        bool isPlaying = CheckIsPlaying(targetPlayers);
        questionRoot = imgData == "NULL" ? simpleQuestionRoot : visualQuestionRoot;
        // The answer count picks the panel child named "2", "3" or "4".
        category = _answers.Length;


        questionRoot.gameObject.SetActive(true);
        questionRoot.Find("ManyAnswers").Find(category.ToString()).gameObject.SetActive(true);

        string[] answers = SyvarexTools.CharArrayToStringArray(_answers);

        questionRoot.Find("Question").GetComponent<TMP_InputField>().text = question;
        quizCanvas.SetActive(true);

        switch (category)
        {
            case 2:
            case 3:
            break;
        
            case 4:
            // Fills and enables the four buttons only when there are four answers.
            ManyFourAnswers(answers, isPlaying);
            break;
        }
    }

    private void ManyFourAnswers(string[] answers, bool playing)
    {
        // Child i of the panel is answer button i, and each button has a "Text" input field that
        // shows the answer.
        Transform parent = questionRoot.Find("ManyAnswers").Find(category.ToString());
        
        for (int i = 0; i < category; i++)
        {
            Transform buttonTransform = parent.GetChild(i);

            buttonTransform.GetComponent<Button>().interactable = playing;
            buttonTransform.Find("Text").GetComponent<TMP_InputField>().text = answers[i];
        }
    }

    [ClientRpc]
    private void SubmitAnswerManyAnswersClientRpc(NetworkObjectReference _player)
    {
        if (!((NetworkObject)_player).IsLocalPlayer) return;
        // Runs only on the submitting client and locks every button in the current panel.
        foreach (Transform g in questionRoot.Find("ManyAnswers").Find(category.ToString()))
        {
            g.GetComponent<Button>().interactable = false;
        }
    }

    [ClientRpc]
    private void RevealAnswerManyAnswersClientRpc(int correctAnswer)
    {
        // correctAnswer is a child index in the same shuffled order the server used.
        questionRoot.Find("ManyAnswers").Find(category.ToString()).GetChild(correctAnswer).GetComponent<Image>().color = KunfoglaloColors.CorrectAnswer;
    }
    
    [ClientRpc]
    private void ManyAnswersAddPlayerToEndscreenClientRpc(int i, string voteName)
    {
        // voteName is the player's tag plus "Vote", naming a marker under the button the player
        // chose.
        questionRoot.Find("ManyAnswers").Find(category.ToString()).GetChild(i).Find(voteName).gameObject.SetActive(true);
    }
    
    [ClientRpc]
    private void EndManyAnswersClientRpc()
    {
        Transform obj = questionRoot.Find("ManyAnswers").Find(category.ToString());
        foreach (Transform g in obj)
        {
            // Only disable icons
            for (int i = 1; i <= 4; i++)
            {
                g.GetChild(i).gameObject.SetActive(false);
            }
            // Resets the highlight colour so the next question starts plain.
            g.GetComponent<Image>().color = Color.white;
        }
        
        obj.gameObject.SetActive(false);
    }





    // Multiple Choice

    private void Multichoice(string[] questionData)
    {
        string question = questionData[0];
        // Layout: [0] question, [1] image, [2] number of correct answers, [3..] options with the
        // correct ones first. Example: "2" means the first two options are correct.
        int correctAnswerCount = int.Parse(questionData[2]);
        
        (string[] answers, int[] correctAnswers) = ShuffleMultiAnswers(questionData[3..], correctAnswerCount);
        this.answers = correctAnswers.ToList();
        if (questionData[1] != "NULL") LoadImageClientRpc(questionData[1]);
        
        MultiChoiceClientRpc(question, questionData[1], SyvarexTools.StringArrayToCharArray(answers), targetPlayers);
    }
    
    /// <summary>
    /// Records the first correctAnswerNum texts, shuffles in place, and returns every index whose
    /// text is in that record. Example: {"A","B","C","D"} with 2 correct, shuffled to
    /// {"C","A","D","B"}, returns {1,3}.
    /// </summary>
    private (string[] answers, int[] correctAnswerNum) ShuffleMultiAnswers(string[] answers, int correctAnswerNum)
    {
        System.Collections.Generic.List<string> correctAnswers = new System.Collections.Generic.List<string>();
        for (int i = 0; i < correctAnswerNum; i++) correctAnswers.Add(answers[i]);

        System.Random r = new System.Random();
        int n = answers.Length;
        while (n > 1)
        {
            // Same Fisher–Yates shuffle as above, with the swap done through a tuple.
            int k = r.Next(n--);
            (answers[k], answers[n]) = (answers[n], answers[k]);
        }

        System.Collections.Generic.List<int> correctAnswerNumbers = new List<int>();

        for (int i = 0; i < answers.Length; i++)
        {
            if (correctAnswers.Contains(answers[i])) correctAnswerNumbers.Add(i);
        }

        
        return (answers, correctAnswerNumbers.ToArray());
    }


    [ClientRpc]
    private void MultiChoiceClientRpc(string question, string imgData, SyvarexTools.CharStringArray[] _answers, NetworkObjectReference[] targetPlayers)
    {
        bool isPlaying = CheckIsPlaying(targetPlayers);
        // Sets this client's questionRoot and category for every later multi-choice RPC.
        questionRoot = imgData == "NULL" ? simpleQuestionRoot : visualQuestionRoot;
        category = _answers.Length;
        
        
        questionRoot.gameObject.SetActive(true);
        questionRoot.Find("MultiChoice").Find(category.ToString()).gameObject.SetActive(true);

        string[] answers = SyvarexTools.CharArrayToStringArray(_answers);

        questionRoot.Find("Question").GetComponent<TMP_InputField>().text = question;
        quizCanvas.SetActive(true);
        
        switch (category)
        {
            case 2:
            case 3:
            break;
        
            case 4:
            MultiFourAnswers(answers, isPlaying);
            break;
        }
    }


    private void MultiFourAnswers(string[] answers, bool playing)
    {
        // Always uses the panel named "4"; the caller only comes here when category is 4.
        Transform parent = questionRoot.Find("MultiChoice").Find("4");
        
        for (int i = 0; i < 4; i++)
        {
            Transform buttonTransform = parent.GetChild(i);

            buttonTransform.GetComponent<Button>().interactable = playing;
            buttonTransform.Find("Text").GetComponent<TMP_InputField>().text = answers[i];
        }
        
        questionRoot.gameObject.SetActive(true);
        parent.gameObject.SetActive(true);
    }

    [ClientRpc]
    private void SubmitAnswerMultiChoiceClientRpc(NetworkObjectReference _player)
    {
        if (!((NetworkObject)_player).IsLocalPlayer) return;

        Transform obj = questionRoot.Find("MultiChoice").Find(category.ToString());
        
        for (int i = 0; i < category; i++)
        {
            obj.GetChild(i).GetComponent<Button>().interactable = false;
        }
        
        // The child just after the option buttons, at index category, is hidden here, and
        // EndMultiChoiceClientRpc shows it again.
        obj.GetChild(category).gameObject.SetActive(false);
    }

    [ClientRpc]
    private void RevealAnswerMultiChoiceClientRpc(int[] correctAnswers)
    {
        animator.Play("RevealAnswerMultichoice");
        
        Transform obj = questionRoot.Find("MultiChoice").Find(category.ToString());
        foreach (int f in correctAnswers)
        {
            obj.GetChild(f).GetComponent<Image>().color = KunfoglaloColors.CorrectAnswer;   
        }

        // Hides the child named "Submit" for every client, including players who never answered.
        obj.Find("Submit").gameObject.SetActive(false);
    }

    [ClientRpc]
    private void MultiChoiceAddPlayerToEndscreenClientRpc(int i, string voteName)
    {
        questionRoot.Find("MultiChoice").Find(category.ToString()).GetChild(i).Find(voteName).gameObject.SetActive(true);
    }

    [ClientRpc]
    private void MultiChoiceAddPlayerCardToEndScreenClientRpc(int i, string playerName, string playerScore, string playerTime, string color)
    {
        // Player result panels start at child index 5 of the panel.
        Transform _panel = questionRoot.Find("MultiChoice").Find(category.ToString()).GetChild(5 + i);
        
        _panel.Find("Name").GetComponent<TMP_Text>().text = playerName;
        
        _panel.GetComponent<Image>().color = KunfoglaloColors.GetColor(color);

        _panel.Find("Score").GetComponent<TMP_Text>().text = playerScore;
        _panel.Find("Time").GetComponent<TMP_Text>().text = playerTime;
        
        _panel.gameObject.SetActive(true);
    }

    [ClientRpc]
    private void EndMultiChoiceClientRpc()
    {
        Transform obj = questionRoot.Find("MultiChoice").Find(category.ToString());
        // Option buttons stay as they are; the child at index category is shown again and every
        // later child is hidden.
        for (int i = 0; i < obj.childCount; i++)
        {
            if (i >= category)
            {
                if (i == category) obj.GetChild(category).gameObject.SetActive(true);
                else obj.GetChild(i).gameObject.SetActive(false);
            }
        }

        obj.gameObject.SetActive(false);
    }
    
    
    
    // Text answer
    
    public void TextAnswer(GameObject attacker, GameObject defender)
    {
        // Takes GameObjects directly, unlike the other battle forms, which take NetworkPlayer.
        targetPlayers = new NetworkObjectReference[] { attacker, defender };
        TextAnswer();
    }
    
    public void TextAnswer()
    {
        if (!IsServer) return;
        ValidateTargetPlayers();
        // Set before CreateQuestion so that submissions arriving during the question are matched
        // against the text type.
        questionType = QuestionType.TextAnswer;
        
        // Also stores the expected text in textanswer for RevealAnswerBasic.
        string[] questionData = CreateQuestion(".textanswer");
        TextAnswerClientRpc(questionData[0], targetPlayers);
        
        timer = fixTimer;
        CountDownTimer();
    }

    [ClientRpc]
    private void TextAnswerClientRpc(string question, NetworkObjectReference[] targetPlayers)
    {
        bool isPlaying = false;
        // A null list makes every client a player; otherwise only clients whose local player is a
        // target get the input.
        if (targetPlayers != null)
        {
            foreach (NetworkObjectReference targetPlayer in targetPlayers)
            {
                GameObject player = targetPlayer;
                if (player.GetComponent<NetworkObject>().IsLocalPlayer) isPlaying = true;
            }
        }
        else
        {
            isPlaying = true;
        }


        questionText.text = question;
        quizCanvas.SetActive(true);
        
        if (isPlaying)
        {
            foreach (GameObject g in textAnswerObjects) g.SetActive(true);
        }
    }
    
    [ClientRpc]
    private void RevealAnswerTextAnswerClientRpc(string answer)
    {
    }
    
    
    
    // True or False
    private void TrueOrFalse(string question, string imgData, string answer)
    {
        // answer must match the name of a button under TrueOrFalse, because the reveal finds that
        // child by answer.ToString().
        this.answer = int.Parse(answer);
        if (imgData != "NULL") LoadImageClientRpc(imgData);
        TrueOrFalseClientRpc(question, imgData, targetPlayers);
    }
    
    [ClientRpc]
    private void TrueOrFalseClientRpc(string question, string imgData, NetworkObjectReference[] targetPlayers)
    {
        bool isPlaying = CheckIsPlaying(targetPlayers);
        questionRoot = imgData == "NULL" ? simpleQuestionRoot : visualQuestionRoot;
        
        
        questionRoot.gameObject.SetActive(true);
        questionRoot.Find("TrueOrFalse").gameObject.SetActive(true);

        questionRoot.Find("Question").GetComponent<TMP_InputField>().text = question;
        quizCanvas.SetActive(true);
        
        // Every child of TrueOrFalse is expected to have a Button.
        foreach (Transform g in questionRoot.Find("TrueOrFalse"))
            g.GetComponent<Button>().interactable = isPlaying;
    }

    [ClientRpc]
    private void SubmitAnswerTrueOrFalseClientRpc(NetworkObjectReference _player)
    {
        if (!((NetworkObject)_player).IsLocalPlayer) return;
        
        foreach (Transform g in questionRoot.Find("TrueOrFalse"))
        {
            g.GetComponent<Button>().interactable = false;
        }
    }

    [ClientRpc]
    private void RevealAnswerTrueOrFalseClientRpc(int correctAnswer)
    {
        // Locks every button, including for players who never answered, before highlighting the
        // correct one.
        foreach (Transform g in questionRoot.Find("TrueOrFalse"))
        {
            g.GetComponent<Button>().interactable = false;
        }
        
        questionRoot.Find("TrueOrFalse").Find(correctAnswer.ToString()).GetComponent<Image>().color = KunfoglaloColors.CorrectAnswer;
    }

    [ClientRpc]
    private void TrueOrFalseAddPlayerToEndscreenClientRpc(int guess, string voteName)
    {
        questionRoot.Find("TrueOrFalse").Find(guess.ToString()).Find(voteName).gameObject.SetActive(true);
    }

    [ClientRpc]
    private void EndTrueOrFalseClientRpc()
    {
        Transform obj = questionRoot.Find("TrueOrFalse");
        foreach (Transform t in obj)
        {
            // Children 1 to 4 of each button are the vote markers switched on by
            // TrueOrFalseAddPlayerToEndscreenClientRpc.
            for (int i = 1; i <= 4; i++) t.GetChild(i).gameObject.SetActive(false);
            t.GetComponent<Image>().color = Color.white;
        }

        obj.gameObject.SetActive(false);
    }

    
    
    // Universal Functions
    
    private void Awake()
    {
        // castleRound is set here, so the first tiebreaker outside a battle hands out castles.
        castleRound = true;
        CheckForGameStart();
    }
    
    /// <summary>
    /// Polls every half second through Invoke until both flags are true, then starts the first game
    /// event exactly once.
    /// </summary>
    private void CheckForGameStart()
    {
        if (firstCardsReady && questionsReady)
        {
            galtedexGameManager.NextEvent();
        }

        else
        {
            Invoke("CheckForGameStart", 0.5f);
        }
    }
    
    private void SetFirstCardsReady()
    {
        firstCardsReady = true;
    }


    public void RegisterGame(string code, string[] questionPacks)
    {
        StartCoroutine(RegisterGameWebRequest(code, questionPacks));
    }

    private IEnumerator RegisterGameWebRequest(string code, string[] questionPacks)
    {
        // Example: packs {"a","b"} are sent as "a;b".
        string questionPackString = string.Join(';', questionPacks);
        
        WWWForm form = new WWWForm();
        form.AddField("Code", code);
        form.AddField("QuestionPacks", questionPackString);

        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/registergame.php", form))
        {
            yield return www.SendWebRequest();
            
            // On failure the coroutine stops without setting questionsReady, so CheckForGameStart
            // keeps polling.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                yield break;
            }
        }
        
        // Runs in sequence: the basic pool, then the tiebreaker pool, both at offset 0, and only
        // then the ready flag.
        yield return StartCoroutine(GetPoolWebRequest("basic", 0));
        yield return StartCoroutine(GetPoolWebRequest("tiebreaker", 0));

        questionsReady = true;
    }

    private IEnumerator GetPoolWebRequest(string category, int questionPool)
    {
        WWWForm form = new WWWForm();
        form.AddField("Category", category);
        form.AddField("Pool", questionPool);
        form.AddField("Code", galtedexGameManager.gameID);

        UnityWebRequest www = null;
        // Sends the request again until the response body is non-empty, disposing of the previous
        // request each time; failures are logged and do not end the loop.
        do
        {
            if (www != null) www.Dispose();
            www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/pullpool.php", form);
            yield return www.SendWebRequest();
            
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
        } while (www.downloadHandler.text == "");
        
        // The response holds entries separated by "|". Example: "x|y|z" gives three entries
        // appended to the queue.
        List<string> questions = www.downloadHandler.text.Split("|").ToList();

        switch (category)
        {
            case "tiebreaker":
                foreach (string question in questions) tiebreakers.Add(question);
                break;
            
            case "basic":
                foreach (string question in questions) basics.Add(question);
                break;
            
            default:
                Debug.Log("INVALID QUESTION CATEGORY");
                Debug.Log(www.downloadHandler.text);
                break;
        }
        www.Dispose();
    }
    
    
    
    // QUESTION ASSEMBLY
    
    
    
    // Convert question into friendly format
    private string[] CreateQuestion(string questionType)
    {
        // Stores mode on the server and mirrors it to clients, where SetTimerClientRpc uses it for
        // RemoveVisuals.
        mode = questionType;
        CreateQuestionClientRpc(questionType);

        string[] questionData;
        
        // Each mode removes its fixed block from the front of its list: 2 for guess-the-number,
        // true-or-false and text, 5 for four-answers, 6 for multi-choice. A list shorter than the
        // block makes the indexer throw.
        switch (mode)
        {
            case ".guessthenumber":
            answer = int.Parse(guessthenumberQuestions[1]);
            questionData = new string[]
            {
                guessthenumberQuestions[0],
            };

            for (int i = 0; i < 2; i++) guessthenumberQuestions.RemoveAt(0);
            break;

            case ".fouranswers":
            // Reset to 0 because the correct answer comes first; FourAnswers overwrites it after
            // shuffling.
            answer = 0;
            questionData = new string[]
            {
                fouranswersQuestions[0],
                fouranswersQuestions[1],
                fouranswersQuestions[2],
                fouranswersQuestions[3],
                fouranswersQuestions[4],
            };

            for (int i = 0; i < 5; i++) fouranswersQuestions.RemoveAt(0);
            break;

            case ".trueorfalse":
            answer = int.Parse(trueorfalseQuestions[1]);
            questionData = new string[]
            {
                trueorfalseQuestions[0],
            };

            for (int i = 0; i < 2; i++) trueorfalseQuestions.RemoveAt(0);
            break;

            case ".multichoice":
            questionData = new string[]
            {
                multichoiceQuestions[0],
                multichoiceQuestions[1],
                multichoiceQuestions[2],
                multichoiceQuestions[3],
                multichoiceQuestions[4],
                multichoiceQuestions[5],
            };

            for (int i = 0; i < 6; i++) multichoiceQuestions.RemoveAt(0);
            break;
            
            case ".textanswer":
            textanswer = textanswerQuestions[1];
            questionData = new string[]
            {
                textanswerQuestions[0],
            };

            for (int i = 0; i < 2; i++) textanswerQuestions.RemoveAt(0);
            break;
            
            default:
            // Unknown modes return null.
            return null;
        }

        return questionData;
    }

    [ClientRpc]
    private void CreateQuestionClientRpc(string _mode)
    {
        mode = _mode;
    }

    private bool CheckIsPlaying(NetworkObjectReference[] _targetPlayers)
    {
        // True when any target is this client's own player object.
        foreach (NetworkObjectReference targetPlayer in _targetPlayers)
        {
            GameObject player = targetPlayer;
            if (player.GetComponent<NetworkObject>().IsLocalPlayer) return true;
        }
        
        return false;
    }


    private void ValidateTargetPlayers()
    {
        // Only a null list is replaced, so a pair set by a battle call is kept; otherwise every
        // player in the game manager becomes a target.
        if (targetPlayers == null)
        {
            List<NetworkObjectReference> nor = new List<NetworkObjectReference>();
            foreach (NetworkPlayer np in galtedexGameManager.Players)
            {
                nor.Add(np.gameObject);
            }

            targetPlayers = nor.ToArray();
        }
    }



    // END QUIZ
    private void EndQuiz()
    {
        musicManager.ResumeMusic();
        
        
        // Clears the round state before the end RPCs so the next question starts empty.
        playerAnswers = new List<PlayerAnswer>();
        targetPlayers = null;
        answers = new List<int>();

        // Picks the client cleanup that matches the panel used for this question.
        switch (questionType)
        {
            case QuestionType.MultiChoice:
            EndMultiChoiceClientRpc();
            break;
            
            case QuestionType.GuessTheNumber:
            EndGuessTheNumberClientRpc();
            break;
            
            case QuestionType.ManyAnswers:
            EndManyAnswersClientRpc();
            break;
            
            case QuestionType.TrueOrFalse:
            EndTrueOrFalseClientRpc();
            break;
        }
        
        EndQuizClientRpc();
        // Called last, after the cleanup RPCs have been sent.
        galtedexGameManager.NextEvent();
    }

    [ClientRpc]
    private void EndQuizClientRpc()
    {
        // Hides whichever root this client last used.
        questionRoot.gameObject.SetActive(false);
        quizCanvas.SetActive(false);
    }

    public enum QuestionType
    {
        MultiChoice,
        GuessTheNumber,
        TrueOrFalse,
        ManyAnswers,
        TextAnswer,
    }



    /// <summary>
    /// Runs on clients when their timer reaches zero and disables answer input for the given mode.
    /// </summary>
    public void RemoveVisuals(string questionType)
    {
        switch (questionType)
        {
            case ".guessthenumber":
                foreach (GameObject g in guessTheNumberObjects)
                {
                    g.SetActive(false);
                }
                break;
            
            case ".fouranswers":
                foreach (GameObject g in fourAnswersObjects)
                {
                    g.GetComponent<DoButton>().enabled = false;
                }
                break;
            
            case ".trueorfalse":
                foreach (GameObject g in trueOrFalseObjects)
                {
                    g.GetComponent<DoButton>().enabled = false;
                }
                break;
            
            case ".multichoice":
                foreach (GameObject g in multiChoiceObjects)
                {
                    g.GetComponent<Button>().enabled = false;
                }

                // The fifth multi-choice object is hidden on top of disabling the buttons.
                multiChoiceObjects[4].SetActive(false);
                break;
            
            case ".textanswer":
                // The first text-answer object must have a TMP_InputField, and the second is
                // hidden.
                textAnswerObjects[0].GetComponent<TMP_InputField>().interactable = false;
                textAnswerObjects[1].SetActive(false);
                break;
        }
    }



    // SUBMIT ANSWERS

    [ServerRpc(RequireOwnership = false)]
    public void SubmitAnswerServerRpc(int guess, bool isBot = false, NetworkObjectReference bot = default, ServerRpcParams serverRpcParams = default)
    {
        // RequireOwnership = false lets any client call this. A bot answer counts only when the
        // server itself sends it; other answers come from the sender's player object.
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (isBot && clientId != NetworkManager.ServerClientId) return;
        GameObject player = isBot
            ? (GameObject)bot
            : NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject.gameObject;

        // Expects a question in progress, because targetPlayers is read here; non-target players
        // are ignored.
        if (!targetPlayers.Contains((NetworkObjectReference)player))
        {
            return;
        }

        // Locks the UI only for human players, and only on that player's own client.
        if (!isBot)
        {
            switch (questionType)
            {
                case QuestionType.GuessTheNumber:
                    SubmitAnswerGuessTheNumberClientRpc(player);
                    break;
                case QuestionType.ManyAnswers:
                    SubmitAnswerManyAnswersClientRpc(player);
                    break;
                case QuestionType.TrueOrFalse:
                    SubmitAnswerTrueOrFalseClientRpc(player);
                    break;
            }
        }
        
        SubmitAnswer(guess, player);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SubmitAnswersServerRpc(int[] guesses, bool isBot = false, NetworkObjectReference bot = default, ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (isBot && clientId != NetworkManager.ServerClientId) return;
        GameObject player = isBot
            ? (GameObject)bot
            : NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject.gameObject;

        // Here a null target list lets any player through.
        if (targetPlayers != null && !targetPlayers.Contains((NetworkObjectReference)player))
        {
            return;
        }

        if (!isBot)
        {
            // No question type check here: this RPC is used only for multi-choice.
            SubmitAnswerMultiChoiceClientRpc(player);
        }
        SubmitAnswer(guesses, player);
    }
    
    [ServerRpc(RequireOwnership = false)]
    public void SubmitTextAnswerServerRpc(string guess, ServerRpcParams serverRpcParams = default)
    {
        // Text answers have no bot path and no target check; SubmitAnswer still drops late and
        // repeat answers.
        var clientId = serverRpcParams.Receive.SenderClientId;
        GameObject player = NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject.gameObject;

        SubmitAnswer(guess, player);
    }

    private void SubmitAnswer<T>(T guess, GameObject player)
    {
        // Answers after the countdown ends are dropped, and so is any second answer from the same
        // player.
        if (timer <= 0) return;
        foreach (PlayerAnswer pa in playerAnswers)
        {
            if (pa.player == player) return;
        }

        // Picks the PlayerAnswer overload from T through a cast via object. Time taken is fixTimer
        // − timer. Example: fixTimer 20, timer 12.5, time 7.5.
        Type type = typeof(T);
            
        if (type == typeof(int))
        {
            playerAnswers.Add(new PlayerAnswer(player, (int)(object)guess, fixTimer - timer));
        }
        else if (type == typeof(int[]))
        {
            playerAnswers.Add(new PlayerAnswer(player, (int[])(object)guess, fixTimer - timer));
        }
        else if (type == typeof(string))
        {
            playerAnswers.Add(new PlayerAnswer(player, (string)(object)guess, fixTimer - timer));
        }

        // When every target has answered, the countdown is cancelled so RevealAnswer runs once,
        // early.
        if (playerAnswers.Count == targetPlayers.Length)
        {
            CancelInvoke("CountDownTimer");
            RevealAnswer(mode);
        }
    }

    private void RevealAnswer(string _questionType)
    {
        musicManager.StopMusic();

        foreach (NetworkObjectReference targetPlayer in targetPlayers)
        {
            GameObject player = targetPlayer;
            
        }
        
        // Ranked types go to RevealAnswerTiebreaker; right-or-wrong types, and the text mode, go
        // to RevealAnswerBasic.
        if (questionType == QuestionType.MultiChoice || questionType == QuestionType.GuessTheNumber)
        {
            RevealAnswerTiebreaker();
        }
        if (questionType == QuestionType.ManyAnswers || questionType == QuestionType.TrueOrFalse || _questionType == ".textanswer")
        {
            RevealAnswerBasic();
        }
    }

    // TIMER

    private void CountDownTimer()
    {
        // Sends the current value to clients every tick, including the final 0.
        SetTimerClientRpc(timer.ToString());
        
        
        if (timer <= 0)
        {
            timer = 0;
            RevealAnswer(mode);
        }
        else
        {
            // Each tick takes 0.01 and waits at least 0.015 s. A fixTimer of 20 therefore needs at
            // least 30 real seconds. Rounding to two decimals keeps values such as 19.99 exact.
            timer -= 0.01;
            timer = Math.Round(timer, 2);
            Invoke("CountDownTimer", 0.015f);
        }
    }
    
    [ClientRpc]
    private void SetTimerClientRpc(string time)
    {
        timerText.text = time;

        // On clients a zero value disables input for the current mode, which is why mode is
        // mirrored.
        if (float.Parse(time) <= 0)
        {
            RemoveVisuals(mode);
        }
    }
}
