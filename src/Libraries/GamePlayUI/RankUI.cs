/*
 * Shows a player's rank as a sprite in the chosen size, plus one visible marker per sub-rank.
 * Every marker is hidden first and then the first SubRanksCount are shown, so subranks must hold
 * at least that many images.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankUI : MonoBehaviour
{

    public RankUISize size;
    public Image rankImage;
    public Image[] subranks;

    public void SetRank(PlayerRank playerRank)
    {
        rankImage.sprite = playerRank.GetRankSprite(size);
        foreach (Image image in subranks)
        {
            image.gameObject.SetActive(false);
        }
        for (int i = 0; i < playerRank.SubRanksCount; i++)
        {
            subranks[i].gameObject.SetActive(true);
        }
    }

    public void SetRank(string rank, int points)
    {
        SetRank(new PlayerRank(rank, points));
    }

    public enum RankUISize
    {
        Small,
        Large
    }
}
