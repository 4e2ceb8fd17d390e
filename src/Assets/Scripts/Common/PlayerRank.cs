/*
 * Turns a server rank string and point total into a Ranks value and a count of sub-rank steps
 * passed within that rank, and maps the rank to a sprite resource. Each visible rank spans a point
 * range split into fifths, and SubRanksCount counts how many of the four inner boundaries the
 * points exceed.
 */
using System;
using UnityEngine;

public class PlayerRank
{
    public int SubRanksCount { get; set; }

    public Ranks Rank { get; set; }

    public string RankName { get; private set; }
    public int Points { get; private set; }

    public PlayerRank(string rank, int points)
    {
        this.RankName = rank;
        this.Points = points;

        bool visible = true;
        int rangeBegining = 0;
        int rangeEnd      = 0;

        // Any string not listed throws, so rank names must match exactly, in lower case.
        switch (rank)
        {
            case "new": 
                // The hidden ranks (new, elite, king) skip the range, so their SubRanksCount stays
                // 0.
                visible = false; 
                this.Rank = Ranks.New;
                break;
            
            case "beginner":
                rangeBegining = 0;       
                rangeEnd      = 99999;   
                this.Rank = Ranks.Beginner;
                break;

            case "intermediate": 
                rangeBegining = 100000;  
                rangeEnd      = 399999;  
                this.Rank = Ranks.Intermediate;
                break;

            case "advanced":     
                rangeBegining = 400000;  
                rangeEnd      = 999999;  
                this.Rank = Ranks.Advanced;
                break;

            case "professional": 
                rangeBegining = 1000000; 
                rangeEnd      = 1999999; 
                this.Rank = Ranks.Professional;
                break;

            case "expert":       
                rangeBegining = 2000000; 
                rangeEnd      = 3999999; 
                this.Rank = Ranks.Expert;
                break;

            case "master":       
                rangeBegining = 4000000; 
                // -1 marks Master as open-ended, and its step is fixed at 400000 below.
                rangeEnd      = -1;      
                this.Rank = Ranks.Master;
                break;

            case "elite":
                visible = false;
                this.Rank = Ranks.Elite;
                break;

            case "king":
                visible = false;
                this.Rank = Ranks.King;
                break;


            default: throw new System.Exception("Invalid rank: '" + rank + "'.");
        }

        var rangeLength = 0;

        if( rangeEnd == -1)
            rangeLength = 400000;
        else
            rangeLength = (rangeEnd - rangeBegining + 1) / 5;

        for (int i = 0; i < 4; i++)
        {
            // The comparison is strictly greater, so points equal to a boundary do not count, and
            // the result ranges from 0 to 4.
            if (visible && points > rangeBegining + rangeLength * (i + 1))
            {
                SubRanksCount++;
            } 
        }
    }

    public enum Ranks
    {
        New,
        Beginner,
        Intermediate,
        Advanced,
        Professional,
        Expert,
        Master,
        Elite,
        King,
    }

    public Sprite GetRankSprite(RankUI.RankUISize size)
    {
        string sizeStr = (size == RankUI.RankUISize.Small ? " " : "-");
        
        // Loads, for example, "Rank 5" for a small Expert and "Rank-5" for other sizes, using the
        // enum's integer value.
        return Resources.Load<Sprite> ("Rank" + sizeStr + ((int)Rank));
    }
}
