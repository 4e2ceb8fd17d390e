/*
 * A dropdown that builds one button per string in items at Awake and shows or hides the list with
 * Toggle. Each button is named by its index, which ItemClicked parses back to set SelectedIndex
 * and the label before closing the list. DisableItems may run before Awake; the index is then
 * stored and applied once the buttons exist.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KDropMenu : MonoBehaviour
{
    public System.Action OnOpen { get; set; }
    public System.Action OnClose { get; set; }

    public VerticalLayoutGroup verticalLayout;
    public GameObject listItemPrefab;
    public TextMeshProUGUI selectedText;
    
    public List<string> items;
    private List<GameObject> itemsGameObjects;
    public bool localizeStrings = true;
    
    public bool IsToggled { get; set; }

    public int SelectedIndex { get; set; }
    public string SelectedItem { get { return items[SelectedIndex]; } }

    /// <summary>
    /// Zero means no stored index; Awake then uses the item count, so nothing is disabled.
    /// </summary>
    private int disabledIndex;

    public void Awake()
    {
        itemsGameObjects = new List<GameObject>();
        for (int i = 0; i < items.Count; i++)
        {
            GameObject listItem = Instantiate(listItemPrefab);
            listItem.GetComponent<Button>().onClick.AddListener(delegate { ItemClicked(listItem); });

            listItem.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text = localizeStrings ? KUtil.Localize(items[i]) : items[i];
            listItem.GetComponent<RectTransform>().SetParent(verticalLayout.GetComponent<RectTransform>(), false);
            // The name carries the index that ItemClicked reads back with int.Parse.
            listItem.name = i + string.Empty;
            itemsGameObjects.Add(listItem);
        }

        IsToggled = false;
        verticalLayout.gameObject.SetActive(false);

        SelectedIndex = 0;
        // Requires items to be non-empty.
        selectedText.text = localizeStrings ? KUtil.Localize(items[0]) : items[0];

        Destroy(listItemPrefab);
        // With five items, DisableItems(3) before Awake makes items 3 and 4 non-interactable,
        // while DisableItems(0) before Awake disables none.
        if(disabledIndex == 0)
            disabledIndex = itemsGameObjects.Count;
        DisableItems(disabledIndex);
    }

    public void Toggle()
    {
        IsToggled = !IsToggled;
        verticalLayout.gameObject.SetActive(IsToggled);
        if (IsToggled && OnOpen != null)
            OnOpen();
        else if (!IsToggled && OnClose != null)
            OnClose();
    }

    public void ItemClicked(GameObject item)
    {
        int index = int.Parse(item.name);
        SelectedIndex = index;
        selectedText.text = localizeStrings ? KUtil.Localize(items[index]) : items[index];
        // Flips IsToggled, which closes the list when it is open and fires OnClose.
        Toggle();
    }

    public void DisableItems(int startIndex)
    {
        if(itemsGameObjects == null)
        {
            disabledIndex = startIndex;
            return;
        }
        
        for (int i = startIndex; i < itemsGameObjects.Count; i++)
            itemsGameObjects[i].GetComponent<Button>().interactable = false;
    }
}
