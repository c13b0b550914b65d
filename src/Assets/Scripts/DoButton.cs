/*
 * Button subclass that colours its own Image and a nested TMP text for its default, selected and
 * disabled states. Each click toggles selected and swaps the image colour. Awake needs the text at
 * Text/Text Area/Text, or the chained Find calls throw.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// 버튼 활성화 비활성화 통합
// Animator 쓰기 전 임시
public class DoButton : Button, IPointerEnterHandler, IPointerExitHandler
{
	Image targetImage;
	TMP_Text targetText;
	public bool selected = false;

	public Color defaultImageColor = Color.white;
	public Color defaultTextColor = Color.black;
	public Color hoverImageColor = Color.yellow;
	public Color hoverTextColor = Color.black;
	public Color disabledImageColor = Color.gray;
	public Color disabledTextColor = Color.gray;

	void Awake(){
		targetImage = GetComponent<Image>();
		targetText = transform.Find("Text").Find("Text Area").Find("Text").GetComponent<TMP_Text>();
	}
	void Start(){
		onClick.AddListener(()=>{ClickColor();});
	}

	protected override void OnEnable(){ 
		base.OnEnable();
		targetImage.color = defaultImageColor;
		targetText.color = defaultTextColor;
	}

	protected override void OnDisable(){ 
		base.OnDisable();
		// A selected button keeps its highlight while disabled, not the grey disabled colours.
		if(selected){return;}
		targetImage.color = disabledImageColor;
		targetText.color = disabledTextColor;
	}

	void ClickColor(){
		// The hover colour marks selection, and only the image changes while the text colour stays
		// as it is.
		if(!selected){targetImage.color = hoverImageColor;}
		else{targetImage.color = defaultImageColor;}
		selected = !selected;
	}

	public void SetColor(Color imageColor, Color textColor){
		// Returns without effect if called before Awake has found the components.
		if(targetImage == null || targetText == null){ return; }
		targetImage.color = imageColor;
		targetText.color = textColor;
	}
}
