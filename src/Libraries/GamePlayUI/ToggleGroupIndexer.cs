/*
 * Gives a ToggleGroup index-based selection through a ToggleGroupIndexer component on the same
 * object. SelectedIndex returns the first toggle that is on, or -1 when the array is null or no
 * toggle is on. Its setter turns on the toggle at that index, and an index out of range throws.
 * The extension methods find the indexer and log an error when it is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleGroupIndexer : MonoBehaviour
{
    public Toggle[] Toggles;

    public int SelectedIndex
    {
        get{
            int index = -1;
            if (Toggles == null) return index;

            for (int i = 0; i < Toggles.Length; i++)
            {
                if (Toggles[i].isOn)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        set
        {
            // Only turns the given toggle on; whether others turn off depends on how the toggles
            // are grouped.
            Toggles[value].isOn = true;
        }
    }

    public void DisableToggles()
    {
        foreach (var toggle in Toggles)
        {
            toggle.interactable = false;
        }
    }
}

public static class ToggleGroupExtensions
{
    /// <summary>
    /// Returns -1 when no indexer is present or no toggle is on. It repeats the scan itself instead
    /// of using SelectedIndex, so unlike that getter it does not check for a null array.
    /// </summary>
    public static int GetSelectedIndex(this ToggleGroup group)
    {
        ToggleGroupIndexer indexer = group.GetComponent<ToggleGroupIndexer>();

        if (indexer == null)
        {
			UnityEngine.Debug.LogError("Object doesn't have index componenet on it");
            return -1;
        }

        int index = -1;

        for (int i = 0; i < indexer.Toggles.Length; i++)
		{
			if (indexer.Toggles[i].isOn)
			{
                index = i;
                break;
			}
		}

        return index;

    }

    /// <summary>
    /// Does nothing except log an error when the indexer is missing.
    /// </summary>
    public static void SetSelectedIndex(this ToggleGroup group, int index)
    {
        ToggleGroupIndexer indexer = group.GetComponent<ToggleGroupIndexer>();

        if (indexer == null)
        {
            UnityEngine.Debug.LogError("Object doesn't have index componenet on it");
            return;
        }

        indexer.SelectedIndex = index;
    }

    /// <summary>
    /// Makes every toggle non-interactive without changing which toggles are on.
    /// </summary>
    public static void DisableToggles(this ToggleGroup group)
    {
        ToggleGroupIndexer indexer = group.GetComponent<ToggleGroupIndexer>();

        if (indexer == null)
        {
            UnityEngine.Debug.LogError("Object doesn't have index componenet on it");
            return;
        }

        indexer.DisableToggles();
    }
}
