/*
 * Reads one owned store item from a JSON object. id and item_id are parsed from their text and
 * throw when they are not numeric. type, is_default and is_expired come through JSONUtil.Get, with
 * fallbacks of -1 and false.
 */
using System;
using LitJson;

public class StoreOwnedItem {

    public StoreOwnedItem(JsonData item)
    {
        Id = Convert.ToInt32(item["id"].ToString());
        ItemId = Convert.ToInt32(item["item_id"].ToString());
        Type = CATEGORY_TYPEMethods.fromIntRepresentation(JSONUtil.Get(item, "type", -1));
        IsDefault = JSONUtil.Get(item, "is_default", false);
        IsExpired = JSONUtil.Get(item, "is_expired", false);
    }

    public int Id { get; set; }
    public int ItemId { get; set; }
    public CATEGORY_TYPE Type { get; set; }
    public bool IsDefault { get; set; }
    public bool IsExpired { get; set; }
}
