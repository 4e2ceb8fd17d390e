/*
 * Reads one store catalog entry from a JSON object. id is parsed from its text and throws when it
 * is not numeric. The other fields come through JSONUtil.Get, with empty-string, zero or false
 * fallbacks.
 */
using System;
using LitJson;

public class StoreItem {

    public StoreItem(JsonData item)
    {
        Id = Convert.ToInt32(item["id"].ToString());
        Name = JSONUtil.Get(item, "name", string.Empty);
        Description = JSONUtil.Get(item, "description", string.Empty);
        Image = JSONUtil.Get(item, "image", string.Empty);
        VirtualPrice = JSONUtil.Get(item, "virtual_price", 0);
        Amount = JSONUtil.Get(item, "amount", 0);
        ProductIdGlobal = JSONUtil.Get(item, "product_id_global", string.Empty);
        Duration = JSONUtil.Get(item, "duration", 0);
        IsAdvertisement = JSONUtil.Get(item, "is_advertisement", false);
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Image { get; set; }

    /// <summary>
    /// The constructor never sets Type, so it keeps the enum's default until a caller assigns it.
    /// </summary>
    public CATEGORY_TYPE Type { get; set; }

    public int VirtualPrice { get; set; }
    public int Amount { get; set; }
    public string ProductIdGlobal { get; set; }
    public long Duration { get; set; }
    public bool IsAdvertisement { get; set; }
}
