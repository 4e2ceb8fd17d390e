/*
 * Holds the current user's Facebook link: id, name, token, email, and whether the photo and name
 * may be used. Load fills it from a server response or clears it when the response is null.
 * IsPhoto and GetPhotoURL only report a photo while the account is marked added.
 */
using UnityEngine;
using LitJson;

public class UserFBInfo
{
    private string uid;
    private bool photo;
    private string name;
    private bool useName;
    private bool added;
    private string accessToken;
    private string email;
    /// <summary>
    /// Clear does not touch this flag, so it keeps its value across Clear and Load.
    /// </summary>
    private bool untied = true; // after successful log out == true

    public UserFBInfo()
    {
        Clear();
    }

    public string GetUID()
    {
        return uid;
    }

    public void SetUID(string uid)
    {
        this.uid = uid;
    }

    public bool IsPhoto()
    {
        return IsAdded() && photo;
    }

    public void SetPhoto(bool photo)
    {
        this.photo = photo;
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string name)
    {
        this.name = name;
    }

    public bool IsUseName()
    {
        return useName;
    }

    public void SetUseName(bool useName)
    {
        this.useName = useName;
    }

    public bool IsAdded()
    {
        return added;
    }

    public void SetAdded(bool added)
    {
        this.added = added;
    }

    public string GetAccessToken()
    {
        return accessToken;
    }

    public void SetAccessToken(string accessToken)
    {
        this.accessToken = accessToken;
    }

    public bool IsUntied()
    {
        return untied;
    }

    public void SetUntied(bool untied)
    {
        this.untied = untied;
    }

    public string GetEmail()
    {
        return email;
    }

    public void SetEmail(string email)
    {
        this.email = email;
    }

    public void Clear()
    {
        added = false;
        uid = null;
        photo = false;
        useName = false;
        name = null;
        accessToken = null;
        email = null;
    }

    public void Load(JsonData responseData)
    {
        if (responseData != null)
        {
            // Any non-null response marks the account added, and missing keys fall back to empty
            // strings or 0.
            added = true;
            uid = JSONUtil.Get(responseData, "uid", string.Empty);
            // The JSON holds a number here, and Convert.ToBoolean turns any non-zero value into
            // true.
            photo = System.Convert.ToBoolean(JSONUtil.Get(responseData, "photo", 0));
            useName = System.Convert.ToBoolean(JSONUtil.Get(responseData, "use_name", 0));
            name = JSONUtil.Get(responseData, "name", string.Empty);
            accessToken = JSONUtil.Get(responseData, "access_token", string.Empty);
            email = JSONUtil.Get(responseData, "email", string.Empty);
        }
        else
        {
            Clear();
        }
    }

    public string GetPhotoURL()
    {
        if (!IsPhoto())
        {
            return null;
        }

        // Builds a Graph API picture link for the uid, square and 100 px high; the check above
        // returns null when no photo is allowed.
        return "http://graph.facebook.com/" + GetUID() + "/picture?type=square&height=100";
    }
}
