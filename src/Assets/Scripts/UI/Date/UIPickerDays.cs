/*
 * Limits the day picker to the length of the month chosen in a month picker. Whenever the month
 * changes, the last three day items are hidden or restored, and Reselect moves the selection back
 * into range.
 */
using UnityEngine;
using System;
using System.Linq;

public class UIPickerDays : MonoBehaviour
{
    public UIPicker monthsPicker;

    public UIPicker daysPicker;

    private int selection;


    private int fixedSelection;

    void Start()
    {

        monthsPicker.OnSelect += delegate ()
        {
            if (monthsPicker.currentSelectionIndex == 1)
            {
                // For month index 1, items 28 to 30 are hidden and moved to y 20000, so the
                // snapping picker never finds them closest; 28 items remain.
                for (int i = 28; i <= 30; i++)
                {
                    daysPicker.items[i].gameObject.SetActive(false);
                    daysPicker.items[i].transform.MoveTo("y", 20000);
                }
            }

            else if (new int[] { 3, 5, 8, 10 }.Contains(monthsPicker.currentSelectionIndex))
            {
                //30
                for (int i = 28; i <= 30; i++)
                {
                    daysPicker.items[i].gameObject.SetActive(true);
                    // Restored items go back to -100 per index, which assumes 100 units between
                    // items.
                    daysPicker.items[i].transform.MoveTo("y", -100 * i);
                    if (i == 30)
                    {
                        daysPicker.items[i].gameObject.SetActive(false);
                        daysPicker.items[i].transform.MoveTo("y", 20000);
                    }
                }
            }

            else
            {
                for (int i = 28; i <= 30; i++)
                {
                    daysPicker.items[i].gameObject.SetActive(true);
                    daysPicker.items[i].transform.MoveTo("y", -100 * i);
                }
            }

            Reselect();
        };
    }

    private void Reselect()
    {
        // With index 30 selected, a change to month index 3 gives fixedSelection 29 and a tween to
        // that item.
        int selection = daysPicker.currentSelectionIndex;
        if (selection > 27 && monthsPicker.currentSelectionIndex == 1)
        {
            fixedSelection = 27;
            daysPicker.LerpToItemWithIndex(fixedSelection);
        }
        else if (selection > 29 && new int[] { 3, 5, 8, 10 }.Contains(monthsPicker.currentSelectionIndex))
        {
            fixedSelection = 29;
            daysPicker.LerpToItemWithIndex(fixedSelection);
        }
        else
        {
            fixedSelection = selection;
        }
    }
}
