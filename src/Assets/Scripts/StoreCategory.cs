/*
 * Builds StoreCategory objects from server category data. CATEGORY_TYPEMethods converts between
 * the enum and the server's integer codes, which do not follow the enum's declaration order. The
 * JSON constructor stamps the category's type on each of its items.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public enum CATEGORY_TYPE
{
    GOLDEN_CARDS,
    CARDS,
    PREMIUM_CARDS,
    ROOMS,
    ACES,
    TROPHIES,
    GIFTS
}

public static class CATEGORY_TYPEMethods
{
    /// <summary>
    /// PREMIUM_CARDS, ACES and TROPHIES all return 2, so ACES or TROPHIES come back as
    /// PREMIUM_CARDS after a round trip.
    /// </summary>
    public static int toIntRepresentation(this CATEGORY_TYPE categoryType) {
        switch (categoryType) {
            case CATEGORY_TYPE.GOLDEN_CARDS:
                return 0;
            case CATEGORY_TYPE.CARDS:
                return 1;
            case CATEGORY_TYPE.ROOMS:
                return 3;
            case CATEGORY_TYPE.GIFTS:
                return 6;
            default:
                return 2;
        }
    }

    /// <summary>
    /// Any code other than 0, 1, 3 and 6, including the -1 used for a missing type, gives
    /// PREMIUM_CARDS.
    /// </summary>
    public static CATEGORY_TYPE fromIntRepresentation(int intRepresentation) {
        switch (intRepresentation) {
            case 0:
                return CATEGORY_TYPE.GOLDEN_CARDS;
            case 1:
                return CATEGORY_TYPE.CARDS;
            case 3:
                return CATEGORY_TYPE.ROOMS;
            case 6:
                return CATEGORY_TYPE.GIFTS;
            default:
                return CATEGORY_TYPE.PREMIUM_CARDS;
        }
    }
}

public class StoreCategory {

    public StoreCategory()
    {
    }

    public StoreCategory(JsonData jsonObject)
    {
        // id is required and read through its text form; name defaults to an empty string.
        Id = System.Convert.ToInt32(jsonObject["id"].ToString());
        Type = CATEGORY_TYPEMethods.fromIntRepresentation(JSONUtil.Get(jsonObject, "type", -1));
        Name = JSONUtil.Get(jsonObject, "name", string.Empty);
        ListOfStoreItems = new List<StoreItem>();

        for (int i = 0; i < jsonObject["items"].Count; i++)
        {
            StoreItem item = new StoreItem(jsonObject["items"][i]);
            // Each item is given the category's Type after it is constructed.
            item.Type = Type;
            ListOfStoreItems.Add(item);
        }
    }

    public int Id { get; set; }
    public string Name { get; set; }

    public CATEGORY_TYPE Type { get; set; }

    public List<StoreItem> ListOfStoreItems { get; set; }
}
