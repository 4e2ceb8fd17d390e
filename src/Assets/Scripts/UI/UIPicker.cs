/*
 * A scroll-snapping picker over a ScrollRect that scrolls on one axis only. Start measures the
 * spacing between the first two items and places an empty "center" marker at the ScrollRect's
 * origin. Every frame, Snap measures each item's distance from that marker, fades text by it and
 * takes the closest item as the current selection. Unless a drag is in progress, it then eases the
 * content toward that item. LerpToItemWithIndex instead tweens straight to a computed position,
 * and Snap then picks up the selection from there.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UIPicker : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public delegate void OnSelectDelegate();
    public event OnSelectDelegate OnSelect;

    private bool wasDragging;

    public GameObject[] items;
    public List<GameObject> itemsList;
    
    RectTransform center;
    private RectTransform content;

    /// <summary>
    /// Sized once in Start, so the item count must stay the same after Start.
    /// </summary>
    private float[] distance;

    private bool isDragging = false;

    /// <summary>
    /// Spacing between items 0 and 1 along the scroll axis; it stays 0 with a single item.
    /// </summary>
    private int offset;
    private int closestItemIndex;
    private ScrollRect scrollRect;
    private Vector3 previousSnapPoint;

    [System.NonSerialized] public GameObject currentSelection;
    [System.NonSerialized] public int currentSelectionIndex;

    /// <summary>
    /// Keeps the array and the list in sync; Snap reads only the array.
    /// </summary>
    public void setItemsList(List<GameObject> gOL)
    {
        itemsList = gOL;
        items = itemsList.ToArray();
    }

    public void setItems(GameObject[] i)
    {
        items = i;
        itemsList = items.ToList();
    }


    // Use this for initialization
    void Start ()
    {
        currentSelectionIndex = 0;
        currentSelection = items[0];
        scrollRect = GetComponent<ScrollRect>();
        content = scrollRect.content;
        GameObject center_gameobject = new GameObject("center");
        center_gameobject.AddComponent<RectTransform>();
        center = center_gameobject.GetComponent<RectTransform>();
        center.transform.SetParent(scrollRect.transform);
        center.transform.localPosition = Vector3.zero;

        int n = items.Length;
        distance = new float[n];

        if (scrollRect.vertical && scrollRect.horizontal)
            throw new NotSupportedException();
        if (scrollRect.vertical && !scrollRect.horizontal)
        { 
            if (n > 1)
                offset = (int) Mathf.Abs(items[1].transform.localPosition.y - items[0].transform.localPosition.y);
        }
         
        else if (scrollRect.horizontal && !scrollRect.vertical) {
            if (n > 1)
                offset = (int) Mathf.Abs(items[1].transform.localPosition.x - items[0].transform.localPosition.x);
        }

        previousSnapPoint = items[0].transform.localPosition;

        Snap();
    }

    void Update()
    {
        Snap();
    }

    void Snap()
    {
        if (scrollRect.vertical && !scrollRect.horizontal)
        {
            for (int i=0; i< items.Length; i++)
            {
                distance[i] = Mathf.Abs(center.transform.position.y - items[i].transform.position.y);

                // Alpha falls linearly with distance: 150 units from the center gives 0.5, and 300
                // or more gives 0 or less.
                if (items[i].GetComponent<TextMeshProUGUI>() != null)
                    items[i].GetComponent<TextMeshProUGUI>().SetTextAlpha(1 - distance[i] / 300);
            }                
        }

        else if (scrollRect.horizontal && !scrollRect.vertical)
        {
            for (int i = 0; i < items.Length; i++)
            {
                distance[i] = Mathf.Abs(center.transform.position.x - items[i].transform.position.x);

                if (items[i].GetComponent<TextMeshProUGUI>() != null)
                    items[i].GetComponent<TextMeshProUGUI>().SetTextAlpha(1 - distance[i] / 300);

            }
        }

        // Exact float comparison works because minDistance is one of the array values. On a tie
        // the later item wins.
        float minDistance = Mathf.Min(distance);
        for (int i = 0; i < items.Length; i++)
        {
            if (minDistance == distance[i])
            {
                closestItemIndex = i;
                currentSelectionIndex = i;
                currentSelection = items[i];
            }
        }
            
        
        if (!isDragging)
        {
            if (scrollRect.vertical && !scrollRect.horizontal)
            {
                // An inactive item closest to the center stops the easing for this frame.
                if (!items[closestItemIndex].gameObject.activeSelf)
                    return;
                
                LerpToItem(-items[closestItemIndex].transform.localPosition.y);
            }
            else if (scrollRect.horizontal && !scrollRect.vertical)
            {
                if (!items[closestItemIndex].gameObject.activeSelf)
                    return;

                var posValue = items[closestItemIndex].transform.localPosition;
                LerpToItem(-items[closestItemIndex].transform.localPosition.x);

                var position_distance = Vector3.Distance(previousSnapPoint, posValue);
                // With OnSelect subscribed, a snap target within a tenth of the spacing of the
                // previous one leaves previousSnapPoint unchanged; for a spacing of 100 that is 10
                // units.
                if ( OnSelect != null && position_distance < offset / 10f)
                {
                    return;
                }
                
                previousSnapPoint = posValue;
            }
        }
    }

    void LerpToItem(float position)
    {
        float newX = content.anchoredPosition.x;
        float newY = content.anchoredPosition.y;
        if (scrollRect.vertical && !scrollRect.horizontal)
        {
            newX = content.anchoredPosition.x;
            // Each frame covers deltaTime*5 of the remaining gap, so the motion slows as the item
            // nears the center.
            newY = Mathf.Lerp(content.anchoredPosition.y, position, Time.deltaTime * 5f);
        }

        else if (scrollRect.horizontal && !scrollRect.vertical)
        {
            newX = Mathf.Lerp(content.anchoredPosition.x, position, Time.deltaTime * 5f);
            newY = content.anchoredPosition.y;
        }

        Vector2 newPosition = new Vector2(newX, newY);
        content.anchoredPosition = newPosition;
    }

    public void LerpToItemWithIndex(int index)
    {
        // A spacing of 100 and index 3 give 300. The content tweens to local y 300, or to x -300
        // when horizontal, over 0.3 s, snapping to whole units.
        float value = index * offset;
        if (scrollRect.vertical && !scrollRect.horizontal)
        {
            content.DOLocalMoveY(value, 0.3f, true);
        }

        else if (scrollRect.horizontal && !scrollRect.vertical)
        {
            content.DOLocalMoveX(-(value), 0.3f, true);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // While true, Snap still updates the selection but does not ease the content.
        isDragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
    }
}
