/*
 * A write-only property that sets the alpha of every Image and TextMeshProUGUI on this object and
 * its children, inactive ones included, while keeping their RGB.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransparentButtonUI : MonoBehaviour {

	public float transparency {
		set {
			foreach (Image image in GetComponentsInChildren<Image>(true)) {
				Color color = image.color;
				color.a = value;
				image.color = color;
			}
			foreach (TextMeshProUGUI text in GetComponentsInChildren<TextMeshProUGUI>(true)) {
				Color color = text.color;
				color.a = value;
				text.color = color;
			}
		}
	}
}
