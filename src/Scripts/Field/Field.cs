/*
 * Field is a board tile. On Start it posts its map and region to a PHP endpoint, splits the reply
 * on '|' into questions and shuffles them, and NextQuestion then hands them out in order. Rise and
 * Lower move its height between minY, captured at Start, and maxY by rescheduling themselves with
 * Invoke, and each one cancels the other. Setting Attackable starts a gold blink, and Attack runs
 * a blue blink for four seconds. Both blinks go through FloatColor and _FloatColor, which share
 * destinationColor, colorDifference, disco and attacked.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class Field : MonoBehaviour {
    // Tulajdonságok
    [Header("FieldStats")]
    [SerializeField]
    private string map;
    [SerializeField]
    private string region;
    private string[] questions;
    private int questionIndex;

    // Vizuális
    [Space]
    [Header("Visuals")]
    [SerializeField]
    private float minY;
    [Space]
    [Header("Visuals")]
    [SerializeField]
    private float maxY;
    [SerializeField]
    private Color fieldColor;
    private Color destinationColor;
    private Color colorDifference;

    // Villogás
    private bool disco;
    private bool attacked;
    public bool asd;

    // Támadhatóság
    private bool attackable;
    public bool Attackable {
        get {
            return attackable;
        }
        set {
            attackable = value;
            if (attackable) {
                Blink();
            }
            else {
                // Any running fade is stopped before the base colour is restored and disco is
                // reset, so the next blink starts from fieldColor toward the glow.
                StopAllCoroutines();
                GetComponent<Renderer>().material.color = fieldColor;
                disco = false;
            }
        }
    }

    // Szomszédok
    [SerializeField]
    private Field[] neighbours;
    public Field[] Neighbours {
        get {
            return neighbours;
        }
        set {
            neighbours = value;
        }
    }

    // Alapbeállítások
    private void Start() {
        // Alapértelmezett pozíció lementése
        minY = transform.position.y;
        // Adatok automatikus lehívása
        StartCoroutine(GetQuestions());
    }

    // Kérdések lehívása mezőkre bontva
    private System.Collections.IEnumerator GetQuestions() {
        // Adatok hozzáadása
        WWWForm form = new WWWForm();
        form.AddField("map", map);
        form.AddField("region", region);
        // PHP 
        using (UnityWebRequest www = UnityWebRequest.Post("https://www.quizhost.example/singleplayer/php/load.php", form)) {
            yield return www.SendWebRequest();

            // The exception ends the coroutine before questions is assigned, so NextQuestion keeps
            // returning an empty string.
            if (www.result != UnityWebRequest.Result.Success)
                throw new Exception(www.error);

            questions = www.downloadHandler.text.Split('|');

            // Kérdések keverése
            System.Random rand = new System.Random();
            // This is a Fisher–Yates shuffle. i walks down from the last index and swaps with a
            // random j in 0..i. For example, with 3 questions, i=2 picks j from 0..2, then i=1
            // picks j from 0..1.
            for (int i = questions.Length - 1; i > 0; i--) {
                int j = rand.Next(0, i + 1);
                string save = questions[i];
                questions[i] = questions[j];
                questions[j] = save;
            }
        }
    }

    // Következő kérdés
    public string NextQuestion () {
        // Returns an empty string until the download finishes. After that, the post-increment
        // moves to the next question on each call.
        return questions == null ? "" : questions[questionIndex++];
    }

    // Emelkedési animáció folyamata
    public void Rise() {
        // Esési animáció leállítása
        CancelInvoke("Lower");
        // Emelkedési animáció folytatása
        if (transform.position.y < maxY) {
            // Emelés
            transform.position += new Vector3(0, 0.1f, 0);
            // Each call moves the tile 0.1 units and runs again after about 16 ms, until it
            // reaches maxY or Lower cancels it.
            Invoke("Rise", 0.016f);
        }
        // Maximum korlátozása
        else {
            // The 0.1 steps can overshoot the limit, so the height is snapped to exactly maxY.
            transform.position = new Vector3(transform.position.x, maxY, transform.position.z);
        }
    }

    // Esési animáció folyamata
    public void Lower() {
        // Emelkedési animáció leállítása
        CancelInvoke("Rise");
        // Esési animáció folytatása
        if (transform.position.y > minY) {
            // Esés
            transform.position -= new Vector3(0, 0.1f, 0);
            Invoke("Lower", 0.016f);
        }
        // Minimum korlátozása
        else {
            // The height is snapped to exactly minY in the same way.
            transform.position = new Vector3(transform.position.x, minY, transform.position.z);
        }
    }

    // Támadás
    public void Attack() {
        StartBlueBlink();
        // The blue blink keeps chaining through _FloatColor while attacked is true. After 4
        // seconds StopBlueBlink stops it and clears both flags.
        Invoke("StopBlueBlink", 4);
    }
    private void StartBlueBlink() {
        attacked = true;
        // disco tells which half of the cycle comes next. If it is set, fade back to fieldColor;
        // if not, fade to the glow colour.
        if (disco) {
            FloatColor(fieldColor, 0.5f);
        }
        else {
            FloatColor(KunfoglaloColors.BlueGlow, 0.5f);
        }
    }
    private void StopBlueBlink() {
        // Kék villogtatás leállítása
        StopAllCoroutines();
        // Eredeti szín visszaállítása
        GetComponent<MeshRenderer>().material.color = fieldColor;

        // Alapérték visszaállítása
        disco = false;
        attacked = false;
    }

    // Támadható mezők
    private void Blink() {
        // Clearing attacked makes the end of each fade chain into another gold blink instead of a
        // blue one.
        attacked = false;
        if (disco) {
            FloatColor(fieldColor, 1);
        }
        else {
            FloatColor(KunfoglaloColors.GoldenGlow, 1);
        }
    }

    // Színmódosítási animáció kiindulási pontja
    public void FloatColor(Color destinationColor, float time) {
        // Célszín letárolása
        this.destinationColor = destinationColor;
        // Animáció befejezéséhez szükséges lépések száma
        int finalTime = (int)Math.Round(time * 10);
        // Minimális lépés kiszámítása
        Color currentColor = GetComponent<Renderer>().material.color;
        // time 0.5 gives round(5) = 5 steps of 0.1 s. Each colour gap is split by 5, so red going
        // from 0.2 to 0.7 rises by 0.1 per step.
        colorDifference = new Color(destinationColor.r - currentColor.r, destinationColor.g - currentColor.g, destinationColor.b - currentColor.b) / finalTime;
        // Animáció indítása
        StartCoroutine(_FloatColor(finalTime, 0));
    }
    // Paraméteres színmódosítási animáció
    private System.Collections.IEnumerator _FloatColor (int finalTime, int tick) {
        // Animáció befejezése, és a "disco effekt" bevezetése
        if(finalTime == tick) {
            // The colour is set exactly to the target, disco flips, and the next fade starts: blue
            // while attacked, otherwise gold unless asd is set.
            GetComponent<Renderer>().material.color = destinationColor;
            disco = !disco;
            if (attacked) {
                StartBlueBlink();
            }
            else if(!asd){
                Blink();
            }
            yield break;
        }
        GetComponent<Renderer>().material.color += colorDifference;

        yield return new WaitForSeconds(0.1f);
        // Each tick starts a new coroutine instead of looping, so StopAllCoroutines ends the whole
        // chain.
        StartCoroutine(_FloatColor(finalTime, tick + 1));
    }
}
