/*
 * Orders rooms for the lobby list; a negative result puts room1 first. Themed rooms come before
 * unthemed ones, and when both are themed, ad-themed rooms go after the others. Next come rooms
 * with a free seat that the player's rank allows, then full rooms, then free rooms the rank check
 * rejects with 0. After that come higher rank-check results, rooms without a password, fewer free
 * seats for sorting, fewer visits, and finally the higher id.
 */
using SmartFoxClientAPI.Data;
using System.Collections.Generic;
using UnityEngine;

public class RoomListComparer : IComparer<RoomData>
{
    public int Compare(RoomData room1, RoomData room2)
    {
        if (room1.HasTheme && room2.HasTheme)
        {
            if (room1.AdTheme && !room2.AdTheme)
                return 1;
            if (!room1.AdTheme && room2.AdTheme)
                return -1;
        }

        if (room1.HasTheme && !room2.HasTheme)
            return -1;
        if (!room1.HasTheme && room2.HasTheme)
            return 1;

        // A free room goes first only if the rank check is nonzero; a free room the player cannot
        // join goes after a full one.
        if (room1.HasFreeSeat() && !room2.HasFreeSeat())
        {
            if (room1.GetRankLimitForCurrentUser() != 0)
            {
                return -1;
            }
            return 1;
        }
        if (!room1.HasFreeSeat() && room2.HasFreeSeat())
        {
            if (room2.GetRankLimitForCurrentUser() != 0)
            {
                return 1;
            }
            return -1;
        }

        if (room1.GetRankLimitForCurrentUser() > room2.GetRankLimitForCurrentUser())
            return -1;
        if (room1.GetRankLimitForCurrentUser() < room2.GetRankLimitForCurrentUser())
            return 1;

        if (room1.isPasswordProtected() && !room2.isPasswordProtected())
            return 1;
        if (!room1.isPasswordProtected() && room2.isPasswordProtected())
            return -1;

        if (room1.GetFreeSeatsNumberForSorting() > room2.GetFreeSeatsNumberForSorting())
            return 1;
        if (room1.GetFreeSeatsNumberForSorting() < room2.GetFreeSeatsNumberForSorting())
            return -1;

        if (room1.VisitsCount > room2.VisitsCount)
            return 1;
        if (room1.VisitsCount < room2.VisitsCount)
            return -1;

        if (room1.id > room2.id)
            return -1;
        if (room1.id < room2.id)
            return 1;

        return 0;
    }
}
