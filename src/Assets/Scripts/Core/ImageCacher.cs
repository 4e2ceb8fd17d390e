/*
 * Loads sprites for images, store items and avatars, and keeps them in memory and as files under
 * the app's persistent data folder; avatars are kept in a separate sorted list that Awake fills
 * from a SavedAvatars subfolder. The public Load methods answer from memory first, then from disk,
 * and otherwise start a download coroutine. PendingURLRequests groups concurrent requests for one
 * URL, so only the first caller starts a download and later callers are queued. When a download
 * ends, the coroutine calls the first caller's callback and then each queued one with the same
 * sprite, or null on error, and clears that URL's entry. CachImage is separate: it downloads a
 * file only if it is missing and reports the path through CardBackCachedWithPath.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

public class ImageCacher : Singleton<ImageCacher>
{
    public enum ImageType
    {
        StoreImage,
        Original,
        InGameImage,
        LobbyImage
    }
    /// <summary>
    /// Receives the local path plus the cardId and state that were passed to CachImage, unchanged.
    /// </summary>
    public delegate void DelegatePath(string path, int cardId, int state);
    public event DelegatePath CardBackCachedWithPath;

    /// <summary>
    /// Static and set in Awake, which must run before loadSavedAvatars or CacheAvater use it.
    /// </summary>
    private static string avatarDirectoryPath;
    [SerializeField]

    private Dictionary<string, Sprite> LoadedImages;
    /// <summary>
    /// Sorted by key, not by insertion, so positions in this list follow avatar ID order.
    /// </summary>
    private SortedList<string, Sprite> savedAvatars;
    /// <summary>
    /// A key being present means a download for that URL is in flight; its list holds only the
    /// later callers, because the first caller's callback goes straight to the coroutine.
    /// </summary>
    private Dictionary<string, List<ImageCacherAction>> PendingURLRequests;
    private int maximumSavedAvatars = 10;

    private static string imageDomainUrl

    {
        // Ends with a slash; GetAvatarID strips this many characters off avatar URLs.
        get { return Config.GetCurrentSFS().webUrl + "/"; }
    }

    private void Awake()
    {
        // Keeps the caches alive across scene loads.
        DontDestroyOnLoad(gameObject);
        avatarDirectoryPath = Application.persistentDataPath + "/SavedAvatars";
        LoadedImages = new Dictionary<string, Sprite>();
        PendingURLRequests = new Dictionary<string, List<ImageCacherAction>>();
        // Must come after avatarDirectoryPath is set.
        savedAvatars = loadSavedAvatars();
    }

    private SortedList<string, Sprite> loadSavedAvatars()
    {
        SortedList<string, Sprite> avatarList = new SortedList<string, Sprite>();

        if (Directory.Exists(avatarDirectoryPath))
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(avatarDirectoryPath);
            FileInfo[] Files = directoryInfo.GetFiles();
            foreach (FileInfo file in Files)
            {
                byte[] fileData = File.ReadAllBytes(file.FullName);
                // LoadImage resizes the texture to the decoded file, so the 292x520 start size
                // does not limit the sprite's Rect.
                Texture2D tex = new Texture2D(292, 520, TextureFormat.RGB565, false);
                tex.filterMode = FilterMode.Point;
                tex.LoadImage(fileData);
                tex.EncodeToPNG();
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                // The file name is the key because CacheAvater writes each avatar as
                // avatarDirectoryPath/avatarID.
                avatarList.Add(file.Name, sprite);
            }
        }
        else
        {
            // Creating the folder lets CacheAvater write into it later.
            Directory.CreateDirectory(avatarDirectoryPath);
        }

        return avatarList;
    }

    /// <summary>
    /// paths[0] is the local file and paths[1] the URL to fetch when that file is missing.
    /// </summary>
    public void CachImage(string[] paths, int cardId, int state = 0)
    {
        StartCoroutine(_CachImage(paths, cardId, state));
    }

    private IEnumerator _CachImage(string[] paths, int cardId, int state = 0)
    {
        if (!File.Exists(paths[0]))
        {
            WWW imageUrlwww = new WWW(paths[1]);

            yield return imageUrlwww;
            if (imageUrlwww.error == null)
            {
                File.WriteAllBytes(paths[0], imageUrlwww.bytes);
            }

            // The event fires even after a download error, when nothing was written, so a listener
            // can get a path with no file behind it.
            if (CardBackCachedWithPath != null)
            {
                CardBackCachedWithPath(paths[0], cardId, state);
            }
        }
        else
        {
            if (CardBackCachedWithPath != null)
            {
                CardBackCachedWithPath(paths[0], cardId, state);
            }
        }
    }

    public bool IsInRAM(string imageID)
    {
        return LoadedImages.ContainsKey(imageID);
    }

    public bool IsCached(string imageID)
    {
        // Item images are saved under GetImagePath with a version suffix and .png, so this check
        // does not find them under their image ID.
        string imagePath = Application.persistentDataPath + "/" + imageID;
        return File.Exists(imagePath);
    }

    public void LoadAvatar(string url, ImageCacherAction callback, bool storeLocally = true, bool forceUpdate = false)
    {

        string avatarID = GetAvatarID(url);
        // forceUpdate skips the saved copy, but if a download for this URL is already running the
        // call is only queued.
        if (savedAvatars.ContainsKey(avatarID) && !forceUpdate)
        {
            callback(savedAvatars[avatarID]);
            return;
        }

        // Requests are grouped by URL rather than by avatar ID.
        if (!PendingURLRequests.ContainsKey(url))
        {
            PendingURLRequests.Add(url, new List<ImageCacherAction>());
            StartCoroutine(CacheAvater(avatarID, url, callback, storeLocally));
        }
        else
        {
            PendingURLRequests[url].Add(callback);
        }
    }

    public void LoadImage(string imageID, string url, ImageCacherAction callback, bool storeLocally = true, bool forceUpdate = false)
    {
  

        if (LoadedImages.ContainsKey(imageID) && !forceUpdate)
        {
            callback(LoadedImages[imageID]);
            return;
        }
        string imagePath = Application.persistentDataPath + "/" + imageID;
        if (File.Exists(imagePath) && !forceUpdate)
        {
            byte[] fileData = File.ReadAllBytes(imagePath);
            Texture2D tex = new Texture2D(292, 520, TextureFormat.RGB565, false);
            tex.filterMode = FilterMode.Point;
            tex.LoadImage(fileData);
            tex.EncodeToPNG();
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            // Add cannot collide: this branch runs only after the memory lookup above missed.
            LoadedImages.Add(imageID, sprite);
            callback(sprite);
        }
        else
        {
            if (!PendingURLRequests.ContainsKey(url))
            {
                PendingURLRequests.Add(url, new List<ImageCacherAction>());
                StartCoroutine(CacheImage(imageID, url, callback, storeLocally));
            }
            else
            {
                PendingURLRequests[url].Add(callback);
            }
        }
    }

    public void LoadItemImage(int itemID, ImageType imageType, ImageCacherAction callback)
    {
        string imageID = GetImageID(itemID, imageType);

        if (LoadedImages.ContainsKey(imageID))
        {
            callback(LoadedImages[imageID]);
            return;
        }
        // An unknown item gets a null callback at once and nothing is cached.
        StoreItem item = Store.GetStoreItem(itemID);
        if (item == null)
        {
            callback(null);
            return;
        }
        // The URL here serves only as the grouping key; CacheItemImage works it out again from the
        // store item.
        string url = GetImageURL(item.Image, imageType);
      

        // The path includes the version from the item's image query string, so a new version
        // misses the file and triggers a download.
        if (File.Exists(GetImagePath(itemID, imageType)))
        {
            byte[] fileData = File.ReadAllBytes(GetImagePath(itemID, imageType));
            Texture2D tex = new Texture2D(292, 520, TextureFormat.RGB565, false);
            tex.filterMode = FilterMode.Point;
            tex.LoadImage(fileData);
            tex.EncodeToPNG();
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            LoadedImages.Add(imageID, sprite);
            callback(sprite);
        }
        else
        {
            if (!PendingURLRequests.ContainsKey(url))
            {
                PendingURLRequests.Add(url, new List<ImageCacherAction>());
                StartCoroutine(CacheItemImage(itemID, imageType, callback));
            }
            else
            {
                PendingURLRequests[url].Add(callback);
            }
        }
    }

    private IEnumerator CacheAvater(string avatarID, string url, ImageCacherAction callback, bool storeLocally = true)
    {
        WWW imageUrlwww = new WWW(url);
        yield return imageUrlwww;
        Sprite sprite;
        if (imageUrlwww.error == null)
        {
            string avatarPath = avatarDirectoryPath + "/" + avatarID;

            // At the cap, entries are deleted from both the folder and the list by sorted position
            // from maximumSavedAvatars-1 upward, so eviction goes by key order rather than age.
            if (savedAvatars.Count >= maximumSavedAvatars)
            {
                for (int i = maximumSavedAvatars-1; i < savedAvatars.Count; i++)
                {
                    DeleteCachedImage(savedAvatars.Keys[i], avatarDirectoryPath);
                    savedAvatars.RemoveAt(i);
                }
            }
            // With no folder argument this deletes persistentDataPath/avatarID and any
            // LoadedImages entry of that name; WriteAllBytes below overwrites the avatar file
            // itself.
            DeleteCachedImage(avatarID);
            File.WriteAllBytes(avatarPath, imageUrlwww.bytes);
            imageUrlwww.texture.EncodeToPNG();
            sprite = Sprite.Create(imageUrlwww.texture, new Rect(0, 0, imageUrlwww.texture.width, imageUrlwww.texture.height), new Vector2(0.5f, 0.5f));

            // The indexer replaces an existing entry on a forced re-download instead of throwing
            // on a duplicate key.
            savedAvatars[avatarID] = sprite;
        }
        else
        {
            sprite = null;
        }

        // Failures are not cached, so the next request for the URL tries the download again.
        callback(sprite);

        if (PendingURLRequests.ContainsKey(url))
        {
            foreach (ImageCacherAction action in PendingURLRequests[url])
            {
                action(sprite);
            }
            // Removing the entry lets a later request start a fresh download.
            PendingURLRequests.Remove(url);
        }
    }

    private IEnumerator CacheImage(string imageID, string url, ImageCacherAction callback, bool storeLocally = true)
    {
        WWW imageUrlwww = new WWW(url);
        yield return imageUrlwww;
        Sprite sprite;
        if (imageUrlwww.error == null)
        {
            string imagePath = Application.persistentDataPath + "/" + imageID;
            // With storeLocally false the sprite is kept only in memory.
            if (storeLocally)
            {
                DeleteCachedImage(imageID);
                File.WriteAllBytes(imagePath, imageUrlwww.bytes);
            }

            imageUrlwww.texture.EncodeToPNG();
            sprite = Sprite.Create(imageUrlwww.texture, new Rect(0, 0, imageUrlwww.texture.width, imageUrlwww.texture.height), new Vector2(0.5f, 0.5f));

            // When storeLocally is false and an entry already exists, the old sprite stays in
            // memory while callers get the new one.
            if (!LoadedImages.ContainsKey(imageID))
            {
                LoadedImages.Add(imageID, sprite);
            }
        }
        else
        {
            sprite = null;
        }

        callback(sprite);

        if (PendingURLRequests.ContainsKey(url))
        {
            foreach (ImageCacherAction action in PendingURLRequests[url])
            {
                action(sprite);
            }
            PendingURLRequests.Remove(url);
        }
    }

    private IEnumerator CacheItemImage(int itemID, ImageType imageType, ImageCacherAction callback)
    {
        StoreItem storeItem = Store.GetStoreItem(itemID);
        // The URL is recomputed from the store item; it matches the key LoadItemImage queued under
        // while the item's image text is unchanged.
        string url = GetImageURL(storeItem.Image, imageType);
        WWW imageUrlwww = new WWW(url);
        yield return imageUrlwww;
        Sprite sprite;

        if (imageUrlwww.error == null)
        {
            // Removes every stored version for this item and type, so only the new file remains.
            DeleteCachedItemImages(itemID, imageType);
            File.WriteAllBytes(GetImagePath(itemID, imageType), imageUrlwww.bytes);
            imageUrlwww.texture.EncodeToPNG();
            sprite = Sprite.Create(imageUrlwww.texture, new Rect(0, 0, imageUrlwww.texture.width, imageUrlwww.texture.height), new Vector2(0.5f, 0.5f));

            if (!LoadedImages.ContainsKey(GetImageID(itemID, imageType)))
            {
                LoadedImages.Add(GetImageID(itemID, imageType), sprite);
            }
        }
        else
        {

            sprite = null;
        }

        callback(sprite);

        if (PendingURLRequests.ContainsKey(url))
        {
            foreach (ImageCacherAction action in PendingURLRequests[url])
            {
                action(sprite);
            }
            PendingURLRequests.Remove(url);
        }
    }

    public void DeleteCachedImage(string imageID, string customImagePath = null)
    {
        string imagePath;

        if (customImagePath != null)
        {
            // customImagePath names a folder; the memory entry below is removed by imageID
            // whichever folder is used.
            imagePath = customImagePath + "/" + imageID;

        }
        else
        {
            imagePath = Application.persistentDataPath + "/" + imageID;
        }


        if (File.Exists(imagePath))
        {
            File.Delete(imagePath);
        }

        if (LoadedImages.ContainsKey(imageID))
        {

            LoadedImages.Remove(imageID);
        }
    }

    public void DeleteCachedItemImages(int itemID, ImageType imageType)
    {
        // For item 42 and StoreImage, the file search pattern becomes "42StoreImage*.png" inside
        // persistentDataPath.
        string pattern = Application.persistentDataPath + "/" + itemID + imageType.ToString();
        DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] filesInfo = directoryInfo.GetFiles(Path.GetFileName(pattern) + "*.png");

        foreach (FileInfo fileInfo in filesInfo)
        {
            string filePath = fileInfo.FullName;
            string fileName = fileInfo.Name;
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            if (LoadedImages.ContainsKey(fileName))
            {
                LoadedImages.Remove(fileName);
            }
        }
    }

    private string GetImageID(int itemID, ImageType imageType)
    {
        return itemID + imageType.ToString();
    }

    public string GetImageURL(string image, ImageType imageType)
    {
        // Every "large" in the path is replaced, for example "items/large/7.png?3" as Original
        // becomes domain plus "items/original/7.png?3"; StoreImage keeps the path as is.
        switch (imageType)
        {
            case ImageType.StoreImage:
                return imageDomainUrl + image;
            case ImageType.Original:
                return imageDomainUrl + image.Replace("large", "original");
            case ImageType.InGameImage:
                return imageDomainUrl + image.Replace("large", "ingame_original");
            case ImageType.LobbyImage:
                return imageDomainUrl + image.Replace("large", "lobby_original");
            default:
                return string.Empty;
        }
    }

    private string GetImagePath(int itemID, ImageType imageType)
    {
        string image = Store.GetStoreItem(itemID).Image;
        // Takes the text after the first '?', for example "v=5" from "items/7.png?v=5", giving
        // "42StoreImagev=5.png"; with no '?', IndexOf gives -1 and the whole image string is used.
        string version = image.Substring(image.IndexOf('?') + 1);
        return Application.persistentDataPath + "/" + itemID + imageType.ToString() + version + ".png";
    }

    private string GetAvatarID(string url)
    {
        int urlDomainLength = imageDomainUrl.Length;
        // For example, domain plus "avatars/u/5.png?v=3" becomes "avatars/u/5.png", then
        // "avatars_u_5.png", which is flat enough to serve as a file name.
        string avatarID = url.Substring(urlDomainLength);

        if (avatarID.Contains("?"))
        {
            int index = avatarID.IndexOf("?");
            avatarID = avatarID.Substring(0, index);
        }

        avatarID = avatarID.Replace("/", "_");

        return avatarID;
    }

    /// <summary>
    /// The sprite is null when a download fails or a store item is not found.
    /// </summary>
    public delegate void ImageCacherAction(Sprite sprite);
}
