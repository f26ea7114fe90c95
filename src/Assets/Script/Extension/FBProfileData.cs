/*
 * Holds one profile's id, name, image URL and texture as plain get/set values; nothing here
 * fetches or validates them.
 */
using UnityEngine;

public class FBProfileData
{
    private Texture m_profile_texture;
    private string m_id = string.Empty;
    private string m_name = string.Empty;
    private string m_imgUrl = string.Empty;

    /// <summary>
    /// Counts as loaded only when an id is set; name, URL and texture are not checked, so a profile
    /// with no texture still reports loaded.
    /// </summary>
    public bool IsLoaded {
        get {
            return (m_id != null && m_id != string.Empty);
        }
    }

    public string ID
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public string ImgUrl
    {
        get { return m_imgUrl; }
        set { m_imgUrl = value; }
    }

    public Texture ProfileTexture
    {
        get
        {
            return m_profile_texture;
        }
        set
        {
            m_profile_texture = value;
        }
    }
}
