/*
 * Draws the text of a legacy InputField through a TextMeshPro label. Passwords are masked and
 * Arabic text is shaped and set right to left. A placeholder and a clear button are shown or
 * hidden based on the content and focus. Value changes call SetText, end of edit hides the clear
 * button, and a click inside the clear button's rectangle empties the field.
 */
using UnityEngine; 
using UnityEngine.UI; 
using UnityEngine.EventSystems; 
using TMPro; 


public class InputFieldTMProUGUI : MonoBehaviour, ISelectHandler, IPointerClickHandler
{
	public TextMeshProUGUI text;
	public TextMeshProUGUI placeholder;
	public Button clear;

	public InputField input;

	void Awake()
	{
		input.onValueChanged.AddListener((a) =>
		{
			SetText();
		});
		input.onEndEdit.AddListener((a) => 
		{
			OnDeselect(input);
		});
	}

	public void SetText()
	{
		if(input.contentType == InputField.ContentType.Password)
		{
			// Writes one asterisk per character, so the mask's length matches the real text.
			string hiddenChar = string.Empty;
			for (int i = 0; i < input.text.Length; i++) 
			{
				hiddenChar += "*";
			}
			text.text = hiddenChar; 
		}
		else
		{

			if(KUtil.HasArabicCharacters(input.text))
			{
				text.text = KUtil.FixArabicWithNoRTL(input.text);
				text.isRightToLeftText = true;
			}
			else
			{
				text.text = input.text; 
				text.isRightToLeftText = false; 
			}
		}

		// Empty input shows the placeholder only. Non-empty input shows the text and clear button,
		// but the check below hides the clear button again whenever the field is not focused.
		if(input.text.Length == 0)
		{
			placeholder.gameObject.SetActive(true); 
			clear.gameObject.SetActive(false); 
			text.gameObject.SetActive(false); 
		}
		else
		{
			text.gameObject.SetActive(true); 
			clear.gameObject.SetActive(true); 
			placeholder.gameObject.SetActive(false); 
		}

		if(!input.isFocused)
		{
			clear.gameObject.SetActive(false); 
		}
	}

	public void ShowClearButton(InputField input)
	{
		if(input.text.Length > 0)
		{
			clear.gameObject.SetActive(true); 
		}
	}

	public void HideClearButton()
	{
		clear.gameObject.SetActive(false); 
	}

	public void ClearInput()
	{
		input.text = string.Empty; 

		placeholder.gameObject.SetActive(true); 
		clear.gameObject.SetActive(false); 
		text.gameObject.SetActive(false); 
	}

	public void OnPointerClick(PointerEventData data)
	{
		Vector3[] corners = new Vector3[4]; 
		// If clear is null, the corners stay at zero and form an empty rectangle that contains no
		// point, so the click does nothing.
		if(clear != null)
		{ 
			clear.GetComponent<RectTransform>().GetWorldCorners(corners); 
		}
		if(new Rect(corners[0], corners[2] - corners[0]).Contains(data.position))
		{
			ClearInput(); 
		}
	}

	public void OnSelect(BaseEventData e)
	{
		ShowClearButton(input); 
	}

	public void OnDeselect(InputField selectedInput)
	{
		HideClearButton();
	}
}
