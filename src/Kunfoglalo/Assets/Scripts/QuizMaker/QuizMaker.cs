/*
 * Runs an editor for a quiz pack that is held as a list of text records, one per question, and
 * shows one record at a time in either a plain layout or an image layout. Loading a record splits
 * and decodes it, hands it to the Load method for its type, and fills the widgets. Saving reads
 * the widgets back through the matching Save method into the same list slot, so navigation always
 * saves, then unloads, then loads. Images are picked in a file dialog, uploaded, and cached under
 * the path the server returns, and missing ones are downloaded on load. The whole pack goes back
 * to the server as one '|'-joined string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class QuizMaker : MonoBehaviour
{
    [Header("Question")]
    [SerializeField] TMP_InputField questionInput;
    /// <summary>
    /// The image-less ("simple") and image ("visual") layouts each have their own inputs;
    /// questionInput, strAnswers and activeQuestion are repointed at whichever layout is in use,
    /// and Save methods read through those references.
    /// </summary>
    [SerializeField] TMP_InputField visualQuestionInput, simpleQuestionInput;
    [SerializeField] GameObject activeQuestion, visualQuestion, simpleQuestion;
    [SerializeField] Image image;
    Texture2D texture;
    /// <summary>
    /// "NULL" is the sentinel for "no image" and is written into records as is; any other value is
    /// the server-side path returned by the upload.
    /// </summary>
    string imgPath = "NULL";
    /// <summary>
    /// Image bytes keyed by server path, so revisiting a question with a known path skips the
    /// download request.
    /// </summary>
    Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
    bool isTrueOrFalse = true;
    /// <summary>
    /// Number of correct answers in a multi-choice question; the first muCorrectAnswers answer
    /// fields are the correct ones.
    /// </summary>
    int muCorrectAnswers = 1;

    [Space]
    [Header("Answers")]
    [SerializeField] TMP_InputField[] strAnswers;
    [SerializeField] TMP_InputField[] visualStrAnswers, simpleStrAnswers;
    int gnAnswer;
    /// <summary>
    /// Number of answer slots, which is also the name of the child object holding them (for example
    /// "4").
    /// </summary>
    int category = 4;
    TMP_Text simpleMuAnswers, visualMuAnswers;

    [Space]
    [Header("Navigation")]
    [SerializeField] KeyCode menuKey = KeyCode.Escape;
    [Space]
    [SerializeField] GameObject menuObject;
    [SerializeField] GameObject changeQuestionTypeMenu;

    Login login;
    QuizMakerData quizMakerData;
    /// <summary>
    /// One serialized record per question, indexed by currentIndex; a trailing new question is held
    /// as "" until it is first saved.
    /// </summary>
    List<string> questionData = new List<string>();
    /// <summary>
    /// Two-letter type code (MA, MU, TF, GN) that selects the Save and Unload branch; Unload
    /// methods set it to empty.
    /// </summary>
    string questionType = "MA";
    bool isPackLoaded;
    bool isSaved;
    int currentIndex;

    void Awake()
    {
        login = GameObject.FindGameObjectWithTag("Login").GetComponent<Login>(); 
        quizMakerData = GameObject.FindGameObjectWithTag("QuizMakerData").GetComponent<QuizMakerData>();
        // Labels that show the correct-answer count in each layout, found by a fixed child path
        // that the scene must provide.
        simpleMuAnswers = simpleQuestion.transform.Find("MultiChoice").Find("CorrectAnswersNum").Find("Value").GetComponent<TMP_Text>();
        visualMuAnswers = visualQuestion.transform.Find("MultiChoice").Find("CorrectAnswersNum").Find("Value").GetComponent<TMP_Text>();
    }

    void Start()
    {
        // The pack content comes back through the public LoadQuestionData(string) below.
        quizMakerData.LoadQuestionData(this);
    }

    void Update()
    {
        UpdateMenu();
    }

    /// <summary>
    /// Moves the current text from the simple to the visual layout before switching, so nothing
    /// typed is lost; only MA and MU have answer fields to copy.
    /// </summary>
    public void AddImage()
    {
        visualQuestionInput.text = simpleQuestionInput.text;
        if (questionType == "MA" || questionType == "MU")
        {
            for (int i = 0; i < simpleStrAnswers.Length; i++)
            {
                visualStrAnswers[i].text = simpleStrAnswers[i].text;
            }
        }
        simpleQuestion.SetActive(false);
        visualQuestion.SetActive(true);
        activeQuestion = visualQuestion;
        questionInput = visualQuestionInput;
        strAnswers = visualStrAnswers;

        // The layout switch happens before the dialog opens; a cancelled dialog undoes it through
        // RemoveImage.
        StartCoroutine(ShowLoadDialogCoroutine());
    }

    public void RemoveImage()
    {
        // Mirror of AddImage: text flows back to the simple layout, and resetting imgPath makes
        // the next save write "NULL". The cached bytes stay in images.
        simpleQuestionInput.text = visualQuestionInput.text;
        if (questionType == "MA" || questionType == "MU")
        {
            for (int i = 0; i < visualStrAnswers.Length; i++)
            {
                simpleStrAnswers[i].text = visualStrAnswers[i].text;
            }
        }
        visualQuestion.SetActive(false);
        simpleQuestion.SetActive(true);
        activeQuestion = simpleQuestion;
        questionInput = simpleQuestionInput;
        strAnswers = simpleStrAnswers;

        imgPath = "NULL";
    }

    IEnumerator ShowLoadDialogCoroutine()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("Képfájlok", ".jpg", ".png", ".jpeg"));
        FileBrowser.SetDefaultFilter(".jpg");

        // Suspends this coroutine until the user picks or cancels; only the first selected file is
        // used.
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files);

        if (FileBrowser.Success)
        {
            // Load the selected image
            byte[] imageData = System.IO.File.ReadAllBytes(FileBrowser.Result[0]);
            LoadImage(imageData);
            // The picture is shown at once from the local bytes, while imgPath is set only when
            // the upload response arrives.
            StartCoroutine(UploadImageWebRequest());
        }
        else
        {
            RemoveImage();
        }
    }

    private void LoadImage(byte[] imageData)
    {
        // The 2x2 size is only a start; Texture2D.LoadImage resizes the texture to the decoded
        // image.
        texture = new Texture2D(2, 2);
        texture.LoadImage(imageData);
        Rect rect = new Rect(0, 0, texture.width, texture.height);
        // The sprite covers the whole texture with a centred pivot.
        Sprite sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
        image.sprite = sprite;
    }

    /// <summary>
    /// Fetches an image by its server path and caches it; a body of "ERROR" is treated as failure
    /// and nothing is stored.
    /// </summary>
    IEnumerator DownloadImage(string url)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        form.AddField("url", url);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/download_image.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(www.error);
            }
            else if (www.downloadHandler.text != "ERROR")
            {
                byte[] data = www.downloadHandler.data;
                images[url] = data;
                // The user may have moved to another question while the request ran, so the
                // picture is shown only if the current question still refers to this path.
                if (imgPath == url) LoadImage(data);
            }
        }
    }

    IEnumerator UploadImageWebRequest()
    {
        // Encoding happens before the first yield, so the upload carries the texture that is
        // showing now even if another is loaded later; JPEGs are sent as PNG too.
        byte[] imageBytes = texture.EncodeToPNG();
        // The question index is captured now because navigation may change currentIndex before the
        // response arrives.
        int index = currentIndex;
        
        // Create a form and add the image file
        WWWForm form = new WWWForm();
        form.AddBinaryData("image", imageBytes, "upload.png", "image/png");

        form.AddField("username", login.username);
        form.AddField("loginkey", login.loginKey);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/uploadimage.php", form);

        // Wait for the web request to complete
        yield return www.SendWebRequest();

        // Check for any errors
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error);
        }
        else if (www.downloadHandler.text != "ERROR")
        {
            // The image belongs to the question it was added to, which may have been left (and saved) meanwhile.
            if (index == currentIndex)
            {
                imgPath = www.downloadHandler.text;
            }
            else
            {
                // The record for that question was already saved with its old image field, so
                // field 2 (the image path in every record type) is replaced in place. For example
                // "TF;Q;NULL;1" becomes "TF;Q;<path>;1".
                string[] fields = questionData[index].Split(';');
                fields[2] = www.downloadHandler.text;
                questionData[index] = string.Join(";", fields);
            }
            // Caching under the returned path lets later loads of this question skip
            // DownloadImage.
            images[www.downloadHandler.text] = imageBytes;
        }
    }

    public void NextQuestion()
    {
        // Saving must come before UnloadQuestion, which clears the inputs and sets questionType to
        // empty, and an empty type makes SaveQuestion throw.
        SaveQuestion();
        UnloadQuestion();
        // With 3 records and currentIndex 2, 2 > 2 is false, so a blank four-answer MA question is
        // appended at index 3; its "" placeholder is replaced on the next save.
        if (questionData.Count - 1 > currentIndex)
        {
            LoadQuestion(++currentIndex);
        }
        else
        {
            InitManyAnswers(4);
            questionData.Add("");
            ++currentIndex;
        }
    }
    
    public void PreviousQuestion()
    {
        // Saves even at the first question; unloading and loading happen only when a previous
        // record exists.
        SaveQuestion();
        if (currentIndex - 1 >= 0) 
        {
            UnloadQuestion();
            LoadQuestion(--currentIndex);
        }
    }

    void UpdateMenu()
    {
        if (Input.GetKeyDown(menuKey))
        {
           ToggleMenu();
        }
    }
    
    public void ToggleMenu()
    {
       menuObject.SetActive(!menuObject.activeSelf);
    }
    
    public void BackToMenu()
    {
        StartCoroutine(BackToMenuEnumerator());
    }

    /// <summary>
    /// Same serialization as SaveQuestionData, but it waits for the request so the scene changes
    /// only after the save is known to have succeeded.
    /// </summary>
    IEnumerator BackToMenuEnumerator()
    {
        SaveQuestion();

        string data = "";
        foreach (var item in questionData)
        {
            // Each record gets a trailing '|', and SaveQuestionDataWebRequest cuts off the final
            // one.
            data += item + "|";
        }
        // Yielding the IEnumerator runs the save inside this coroutine and resumes when it ends,
        // so isSaved is current on the next line.
        yield return SaveQuestionDataWebRequest(data);

        // A failed save keeps the editor open with the edits.
        if (isSaved) SceneManager.LoadScene("Main Menu");
    }

    /// <summary>
    /// The imgPath parameter only chooses the layout and is not stored; callers that have an image
    /// set the field themselves.
    /// </summary>
    public void InitManyAnswers(int category, string imgPath = "NULL")
    {
        this.category = category;
        questionType = "MA";
        GameObject simpleManyAnswers = simpleQuestion.transform.Find("ManyAnswers").gameObject;
        GameObject visualManyAnswers = visualQuestion.transform.Find("ManyAnswers").gameObject;
        // The answer slots live under a child named after the count, so category 4 uses the child
        // "4" in both layouts.
        Transform simpleCategory = simpleManyAnswers.transform.Find(category.ToString());
        Transform visualCategory = visualManyAnswers.transform.Find(category.ToString());
        
        simpleManyAnswers.SetActive(true);
        visualManyAnswers.SetActive(true);
        simpleCategory.gameObject.SetActive(true);
        visualCategory.gameObject.SetActive(true);
        
        List<TMP_InputField> tempStrAnswers = new List<TMP_InputField>();
        foreach (Transform child in simpleCategory)
        {
            // Answer order follows the child order in the hierarchy, which is the order Save and
            // Load use for the answer fields.
            tempStrAnswers.Add(child.Find("Text").GetComponent<TMP_InputField>());
        }
        simpleStrAnswers = tempStrAnswers.ToArray();

        List<TMP_InputField> temp2StrAnswers = new List<TMP_InputField>();
        foreach (Transform child in visualCategory)
        {
            temp2StrAnswers.Add(child.Find("Text").GetComponent<TMP_InputField>());
        }
        visualStrAnswers = temp2StrAnswers.ToArray();

        // Both answer arrays are built, but only the layout that matches the image state is
        // activated and targeted by questionInput and strAnswers.
        if (imgPath != "NULL")
        {
            questionInput = visualQuestionInput;
            strAnswers = visualStrAnswers;
            visualQuestion.SetActive(true);
        }
        else
        {
            questionInput = simpleQuestionInput;
            strAnswers = simpleStrAnswers;
            simpleQuestion.SetActive(true);
        }
    }

    void LoadManyAnswers(string[] data)
    {
        // An MA record is type, question, image and then one field per answer, so 7 fields give 3
        // + 4 answers and category 4.
        int category = data.Length - 3;
        InitManyAnswers(category, data[2]);
        if (data[2] == "NULL") simpleQuestion.transform.Find("ManyAnswers");
        else
        {
            visualQuestion.transform.Find("ManyAnswers");
            if (images.Keys.Contains(data[2]))
            {
                LoadImage(images[data[2]]);
            }
            else
            {
                StartCoroutine(DownloadImage(data[2]));
            }
            // InitManyAnswers does not set the field, so without this the next save would write
            // "NULL" and drop the image.
            imgPath = data[2];
            simpleQuestion.SetActive(false);
            visualQuestion.SetActive(true);
        }

        questionInput.text = data[1];
        // The number of answer inputs under the category object must match the answer fields in
        // the record, or the indexing runs outside one of the arrays.
        for (int i = 0; i < strAnswers.Length; ++i)
        {
            strAnswers[i].text = data[i+3];
        }
    }

    /// <summary>
    /// Hides and clears both layouts so the next question starts empty, and resets the type and
    /// image state; SaveQuestion cannot run afterwards until an Init or Load sets a type again.
    /// </summary>
    void UnloadManyAnswers()
    {
        GameObject simpleManyAnswers = simpleQuestion.transform.Find("ManyAnswers").gameObject;
        GameObject visualManyAnswers = visualQuestion.transform.Find("ManyAnswers").gameObject;
        Transform simpleCategory = simpleManyAnswers.transform.Find(category.ToString());
        Transform visualCategory = visualManyAnswers.transform.Find(category.ToString());

        simpleManyAnswers.SetActive(false);
        visualManyAnswers.gameObject.SetActive(false);
        simpleCategory.gameObject.SetActive(false);
        visualCategory.gameObject.SetActive(false);

        // Clears both layouts because either may have been filled, for example after AddImage
        // copied the text across.
        foreach (Transform child in simpleCategory)
        {
            child.Find("Text").GetComponent<TMP_InputField>().text = string.Empty;
        }

        foreach (Transform child in visualCategory)
        {
            child.Find("Text").GetComponent<TMP_InputField>().text = string.Empty;
        }

        simpleQuestion.SetActive(false);
        visualQuestion.SetActive(false);
        simpleStrAnswers = null;
        visualStrAnswers = null;
        questionInput = simpleQuestionInput;
        strAnswers = null;
        simpleQuestionInput.text = "";
        visualQuestionInput.text = "";
        category = 0;
        questionType = "";
        imgPath = "NULL";
    }

    string SaveManyAnswers()
    {
        bool isImage = imgPath != "NULL";
        // Only user text is encoded; imgPath is written as is.
        string value = $"MA;{Encode(questionInput.text)};";
        value += (isImage ? imgPath : "NULL") + ";";

        if (isImage)
        {
            foreach (var item in visualStrAnswers)
            {
                value += Encode(item.text) + ";";
            }
        }
        else
        {
            foreach (var item in simpleStrAnswers)
            {
                value += Encode(item.text) + ";";
            }
        }

        // Every field is followed by ';', so the last character is cut off to end the record
        // without one.
        return value.Substring(0, value.Length - 1);
    }

    /// <summary>
    /// Same wiring as InitManyAnswers, with the correct-answer count reset to 1 once the answer
    /// arrays exist, since SetMuCorrectAnswers colours them.
    /// </summary>
    public void InitMultiChoice(int category, string imgPath = "NULL")
    {
        this.category = category;
        questionType = "MU";
        GameObject simpleMultiChoice = simpleQuestion.transform.Find("MultiChoice").gameObject;
        GameObject visualMultiChoice = visualQuestion.transform.Find("MultiChoice").gameObject;
        Transform simpleCategory = simpleMultiChoice.transform.Find(category.ToString());
        Transform visualCategory = visualMultiChoice.transform.Find(category.ToString());
        
        simpleMultiChoice.SetActive(true);
        visualMultiChoice.SetActive(true);
        simpleCategory.gameObject.SetActive(true);
        visualCategory.gameObject.SetActive(true);
        
        List<TMP_InputField> tempStrAnswers = new List<TMP_InputField>();
        foreach (Transform child in simpleCategory)
        {
            tempStrAnswers.Add(child.Find("Text").GetComponent<TMP_InputField>());
        }
        simpleStrAnswers = tempStrAnswers.ToArray();

        List<TMP_InputField> temp2StrAnswers = new List<TMP_InputField>();
        foreach (Transform child in visualCategory)
        {
            temp2StrAnswers.Add(child.Find("Text").GetComponent<TMP_InputField>());
        }
        visualStrAnswers = temp2StrAnswers.ToArray();

        if (imgPath != "NULL")
        {
            questionInput = visualQuestionInput;
            strAnswers = visualStrAnswers;
            visualQuestion.SetActive(true);
        }
        else
        {
            questionInput = simpleQuestionInput;
            strAnswers = simpleStrAnswers;
            simpleQuestion.SetActive(true);
        }

        SetMuCorrectAnswers(1);
    }
    
    void LoadMultiChoice(string[] data)
    {
        // An MU record has an extra correct-count field before the answers, so 8 fields give 4
        // answers.
        int category = data.Length - 4;
        InitMultiChoice(category, data[2]);
        if (data[2] == "NULL") simpleQuestion.transform.Find("MultiChoice");
        else
        {
            visualQuestion.transform.Find("MultiChoice");
            if (images.Keys.Contains(data[2]))
            {
                LoadImage(images[data[2]]);
            }
            else
            {
                StartCoroutine(DownloadImage(data[2]));
            }
            imgPath = data[2];
            simpleQuestion.SetActive(false);
            visualQuestion.SetActive(true);
        }

        questionInput.text = data[1];
        for (int i = 0; i < strAnswers.Length; ++i)
        {
            strAnswers[i].text = data[i+4];
        }
        // Runs after category and the answer arrays are set, since the count is checked against
        // category; a count outside 1..category leaves the default of 1.
        SetMuCorrectAnswers(int.Parse(data[3]));
    }

    void UnloadMultiChoice()
    {
        GameObject simpleMultiChoice = simpleQuestion.transform.Find("MultiChoice").gameObject;
        GameObject visualMultiChoice = visualQuestion.transform.Find("MultiChoice").gameObject;
        Transform simpleCategory = simpleMultiChoice.transform.Find(category.ToString());
        Transform visualCategory = visualMultiChoice.transform.Find(category.ToString());

        simpleMultiChoice.SetActive(false);
        visualMultiChoice.gameObject.SetActive(false);
        simpleCategory.gameObject.SetActive(false);
        visualCategory.gameObject.SetActive(false);

        foreach (Transform child in simpleCategory)
        {
            child.Find("Text").GetComponent<TMP_InputField>().text = string.Empty;
        }

        foreach (Transform child in visualCategory)
        {
            child.Find("Text").GetComponent<TMP_InputField>().text = string.Empty;
        }

        simpleQuestion.SetActive(false);
        visualQuestion.SetActive(false);
        simpleStrAnswers = null;
        visualStrAnswers = null;
        questionInput = simpleQuestionInput;
        strAnswers = null;
        simpleQuestionInput.text = "";
        visualQuestionInput.text = "";
        category = 0;
        questionType = "";
        imgPath = "NULL";
    }

    string SaveMultiChoice()
    {
        bool isImage = imgPath != "NULL";
        // Layout: MU, question, image, correct count, then the answers, the same layout
        // LoadMultiChoice reads.
        string value = $"MU;{Encode(questionInput.text)};{imgPath};{muCorrectAnswers};";

        if (isImage)
        {
            foreach (var item in visualStrAnswers)
            {
                value += Encode(item.text) + ";";
            }
        }
        else
        {
            foreach (var item in simpleStrAnswers)
            {
                value += Encode(item.text) + ";";
            }
        }

        return value.Substring(0, value.Length - 1);
    }
    
    void SetMuCorrectAnswers(int correctAnswers)
    {
        // Out-of-range values are ignored, so stepping past 1 or past the answer count leaves the
        // count and colours unchanged.
        if (correctAnswers < 1 || correctAnswers > this.category) return;
        muCorrectAnswers = correctAnswers;
        simpleMuAnswers.text = visualMuAnswers.text = correctAnswers.ToString();
        // With category 4 and a count of 2, answers 0 and 1 get the correct-answer colour and 2
        // and 3 turn white, in both layouts.
        for (int i = 0; i < category; ++i)
        {
            if (i < correctAnswers)
            {
                simpleStrAnswers[i].transform.parent.GetComponent<Image>().color = KunfoglaloColors.CorrectAnswer;
                visualStrAnswers[i].transform.parent.GetComponent<Image>().color = KunfoglaloColors.CorrectAnswer;
            }
            else
            {
                simpleStrAnswers[i].transform.parent.GetComponent<Image>().color = Color.white;
                visualStrAnswers[i].transform.parent.GetComponent<Image>().color = Color.white;
            }
        }
    }

    public void ChangeMuCorrectAnswers(int i)
    {
        // Relative step from the current count; the range check in SetMuCorrectAnswers limits it.
        SetMuCorrectAnswers(muCorrectAnswers + i);
    }

    void UnloadTrueOrFalse()
    {
        GameObject simpleTrueOrFalse = simpleQuestion.transform.Find("TrueOrFalse").gameObject;
        GameObject visualTrueOrFalse = visualQuestion.transform.Find("TrueOrFalse").gameObject;
        
        simpleTrueOrFalse.SetActive(false);
        visualTrueOrFalse.SetActive(false);
        
        simpleQuestion.SetActive(false);
        visualQuestion.SetActive(false);
        
        questionInput = simpleQuestionInput;
        simpleQuestionInput.text = "";
        visualQuestionInput.text = "";
        questionType = string.Empty;
        imgPath = "NULL";
    }

    public void InitTrueOrFalse(string imgPath = "NULL")
    {
        questionType = "TF";
        GameObject simpleTrueOrFalse = simpleQuestion.transform.Find("TrueOrFalse").gameObject;
        GameObject visualTrueOrFalse = visualQuestion.transform.Find("TrueOrFalse").gameObject;
        
        simpleTrueOrFalse.SetActive(true);
        visualTrueOrFalse.SetActive(true);

        if (imgPath != "NULL")
        {
            questionInput = visualQuestionInput;
            visualQuestion.SetActive(true);
        }
        else
        {
            questionInput = simpleQuestionInput;
            simpleQuestion.SetActive(true);
        }

        // A new TF question starts as "true"; LoadTrueOrFalse overrides it from the record.
        SetTrueOrFalse(true);
    }

    string SaveTrueOrFalse()
    {
        // The answer is stored as 1 for true and 0 for false.
        return $"TF;{Encode(questionInput.text)};{imgPath};{Convert.ToInt32(isTrueOrFalse)}";
    }
    
    void LoadTrueOrFalse(string[] data)
    {
        InitTrueOrFalse(data[2]);
        if (data[2] != "NULL")
        {
            if (images.Keys.Contains(data[2]))
            {
                LoadImage(images[data[2]]);
            }
            else
            {
                StartCoroutine(DownloadImage(data[2]));
            }
            imgPath = data[2];
            simpleQuestion.SetActive(false);
            visualQuestion.SetActive(true);
        }
        // Any value other than "1" loads as false.
        SetTrueOrFalse(data[3] == "1");

        questionInput.text = data[1];
    }

    public void SetTrueOrFalse(bool b)
    {
        // The child index comes from the bool, so child 1 is the "true" option and child 0 the
        // "false" option; the chosen one is tinted and the other is set to white.
        Image trueImageSimple = simpleQuestion.transform.Find("TrueOrFalse").GetChild(Convert.ToInt32(b)).GetComponent<Image>();
        Image trueImageVisual = visualQuestion.transform.Find("TrueOrFalse").GetChild(Convert.ToInt32(b)).GetComponent<Image>();
        Image falseImageSimple = simpleQuestion.transform.Find("TrueOrFalse").GetChild(Convert.ToInt32(!b)).GetComponent<Image>();
        Image falseImageVisual = visualQuestion.transform.Find("TrueOrFalse").GetChild(Convert.ToInt32(!b)).GetComponent<Image>();
        trueImageSimple.color = KunfoglaloColors.CorrectAnswer;
        trueImageVisual.color = KunfoglaloColors.CorrectAnswer;
        falseImageSimple.color = Color.white;
        falseImageVisual.color = Color.white;
        isTrueOrFalse = b;
    }

    void UnloadGuessTheNumber()
    {
        GameObject simpleGuessTheNumber = simpleQuestion.transform.Find("GuessTheNumber").gameObject;
        GameObject visualGuessTheNumber = visualQuestion.transform.Find("GuessTheNumber").gameObject;
        
        simpleGuessTheNumber.SetActive(false);
        visualGuessTheNumber.SetActive(false);
        
        simpleQuestion.SetActive(false);
        visualQuestion.SetActive(false);
        
        questionInput = simpleQuestionInput;
        simpleQuestionInput.text = "";
        visualQuestionInput.text = "";
        questionType = "";
        imgPath = "NULL";
    }

    public void InitGuessTheNumber(string imgPath = "NULL")
    {
        questionType = "GN";
        GameObject simpleGuessTheNumber = simpleQuestion.transform.Find("GuessTheNumber").gameObject;
        GameObject visualGuessTheNumber = visualQuestion.transform.Find("GuessTheNumber").gameObject;
        
        simpleGuessTheNumber.SetActive(true);
        visualGuessTheNumber.SetActive(true);

        if (imgPath != "NULL")
        {
            questionInput = visualQuestionInput;
            visualQuestion.SetActive(true);
            // activeQuestion is used by the public SetGnAnswer to find the input the user typed
            // into.
            activeQuestion = visualQuestion;
        }
        else
        {
            questionInput = simpleQuestionInput;
            simpleQuestion.SetActive(true);
            activeQuestion = simpleQuestion;
        }

        // A new GN question starts with 0 as its answer.
        SetGnAnswer(0);     
    }

    string SaveGuessTheNumber()
    {
        return $"GN;{Encode(questionInput.text)};{imgPath};{gnAnswer}";
    }
    
    void LoadGuessTheNumber(string[] data)
    {
        InitGuessTheNumber(data[2]);
        if (data[2] != "NULL")
        {
            if (images.Keys.Contains(data[2]))
            {
                LoadImage(images[data[2]]);
            }
            else
            {
                StartCoroutine(DownloadImage(data[2]));
            }
            imgPath = data[2];
            simpleQuestion.SetActive(false);
            visualQuestion.SetActive(true);
        }
        // int.Parse throws if the stored answer is not a whole number.
        SetGnAnswer(int.Parse(data[3]));

        questionInput.text = data[1];
    }

    void SetGnAnswer(int answer)
    {
        // The answer is written to both layouts so switching between them shows the same value.
        simpleQuestion.transform.Find("GuessTheNumber").transform.Find("Answer").GetComponent<TMP_InputField>().text = answer.ToString();
        visualQuestion.transform.Find("GuessTheNumber").transform.Find("Answer").GetComponent<TMP_InputField>().text = answer.ToString();
        gnAnswer = answer;
    }

    public void SetGnAnswer()
    {
        // An empty or non-numeric entry keeps (and shows again) the answer before it.
        int answer = int.TryParse(activeQuestion.transform.Find("GuessTheNumber").Find("Answer").GetComponent<TMP_InputField>().text, out int parsed) ? parsed : gnAnswer;
        SetGnAnswer(answer);
    }

    public void LoadQuestionData(string data)
    {
        // On "ERROR" questionData stays as it was, so no question is shown.
        if (data == "ERROR") Debug.LogError("VAN BAJ");
        else
        {
            // Records are separated by '|', which Encode keeps out of user text.
            questionData = new List<string>(data.Split('|'));
            LoadQuestion(0);
        }

        // Set whether or not the pack content was usable.
        isPackLoaded = true;
    }

    /// <summary>
    /// Unlike BackToMenu, this starts the request without waiting, so isSaved is updated later.
    /// </summary>
    public void SaveQuestionData()
    {
        SaveQuestion();

        string data = "";
        foreach (var item in questionData)
        {
            data += item + "|";
        }
        StartCoroutine(SaveQuestionDataWebRequest(data));
    }

    IEnumerator SaveQuestionDataWebRequest(string value)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        // The pack name sent is the part after the first '/', so packName must contain one.
        form.AddField("packname", quizMakerData.packName.Split('/')[1]);
        form.AddField("value", value.Substring(0, value.Length - 1));
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/save_question_pack.php", form))
        {
            yield return www.SendWebRequest();

            // A response body of "ERROR" counts as a failed save even when the request itself
            // succeeded.
            isSaved = www.result == UnityWebRequest.Result.Success && www.downloadHandler.text != "ERROR";
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(www.error);
            }
        }
    }

    /// <summary>
    /// Overwrites the current slot with what the widgets show now; with an empty type (after an
    /// Unload) it throws.
    /// </summary>
    void SaveQuestion()
    {
        switch (questionType)
        {
            case "MA":
                questionData[currentIndex] = SaveManyAnswers();
                break;
            case "TF":
                questionData[currentIndex] = SaveTrueOrFalse();
                break;
            case "MU":
                questionData[currentIndex] = SaveMultiChoice();
                break;
            case "GN":
                questionData[currentIndex] = SaveGuessTheNumber();
                break;
            default:
                throw new System.Exception("Unknown question type: " + questionType);
        }
    }

    // The records part on ';' and the pack on '|': these (and '%') are percent-encoded in the user's text, and each field is decoded on load.
    static string Encode(string text)
    {
        // '%' is replaced first so the escapes added by the later replaces are not encoded again;
        // "a;b" becomes "a%3Bb", and Uri.UnescapeDataString in LoadQuestion turns it back.
        return text.Replace("%", "%25").Replace(";", "%3B").Replace("|", "%7C");
    }

    void LoadQuestion(int index)
    {
        // Decoding every field also covers the image path and numbers; a question saved as "2%3B3"
        // loads as "2;3".
        var data = questionData[index].Split(';').Select(Uri.UnescapeDataString).ToArray();
        
        Debug.Log(data[0]);
        switch (data[0])
        {
            case "MA":
                LoadManyAnswers(data);
                break;
            case "TF":
                LoadTrueOrFalse(data);
                break;
            case "MU":
                LoadMultiChoice(data);
                break;
            case "GN":
                LoadGuessTheNumber(data);
                break;
            default:
                throw new System.Exception("Unknown question type: " + data[0]);
        }
    }
    /// <summary>
    /// Picks the cleanup for the current type; the branches reset the type so a second unload
    /// throws.
    /// </summary>
    void UnloadQuestion()
    {
        switch (questionType)
        {
            case "MA":
                UnloadManyAnswers();
                break;
            case "MU":
                UnloadMultiChoice();
                break;
            case "TF":
                UnloadTrueOrFalse();
                break;
            case "GN":
                UnloadGuessTheNumber();
                break;
            default:
                throw new System.Exception("Unknown question type: " + questionType);
        }
    }

    public void ToggleChangeTypeMenu()
    {
        changeQuestionTypeMenu.SetActive(!changeQuestionTypeMenu.activeSelf);
    }

    /// <summary>
    /// The type menu is closed first; unknown codes change nothing else.
    /// </summary>
    public void ChangeQuestionType(string newType)
    {
        changeQuestionTypeMenu.SetActive(false);
        switch (newType)
        {
            case "MA":
                ChangeTypeToManyAnswers();
                break;
            case "MU":
                ChangeTypeToMultiChoice();
                break;
            case "TF":
                ChangeTypeToTrueOrFalse();
                break;
            case "GN":
                ChangeTypeToGuessTheNumber();
                break;
        }
    }
    
    void ChangeTypeToTrueOrFalse()
    {
        // Text and image are captured before UnloadQuestion clears them, then passed to the loader
        // already decoded, which is what Load methods expect.
        var question = questionInput.text;
        var img = imgPath;
        
        UnloadQuestion();
        // The new TF question starts as true, and the image layout is kept if an image was set.
        LoadTrueOrFalse(new string[] {"TF", question, img, "1"});
    }

    void ChangeTypeToGuessTheNumber()
    {
        var question = questionInput.text;
        var img = imgPath;

        UnloadQuestion();
        LoadGuessTheNumber(new string[] {"GN", question, img, "0"});
    }

    void ChangeTypeToManyAnswers()
    {
        List<string> data = new List<string>();
        data.AddRange(new string[] {"MA", questionInput.text, imgPath });
        // Answers carry over only from MU, which has the same count of answer slots; any other
        // type, MA included, gets four empty answers and so category 4.
        if (questionType == "MU")
        {
            foreach (var input in strAnswers)
            {
                data.Add(input.text);
            }
        }
        else
        {
            data.AddRange(new string[] {"", "", "", ""});
        }
        UnloadQuestion();
        LoadManyAnswers(data.ToArray());
    }
    
    void ChangeTypeToMultiChoice()
    {
        List<string> data = new List<string>();
        // The correct count starts at 1; answers carry over only from an MA question, and other
        // types get four empty answers.
        data.AddRange(new string[] {"MU", questionInput.text, imgPath, "1" });
        if (questionType == "MA")
        {
            foreach (var input in strAnswers)
            {
                data.Add(input.text);
            }
        }
        else
        {
            data.AddRange(new string[] {"", "", "", ""});
        }
        UnloadQuestion();
        LoadMultiChoice(data.ToArray());
    }
}
