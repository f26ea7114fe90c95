/*
 * Shows one leaderboard row with a player's avatar and score, and gives the local player a
 * distinct border, background and size. Init fills the row from profile data, SetScore keeps the
 * stored score and its text in step, and UpdateMyImage reapplies the avatar once an asynchronous
 * load delivers it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class LeaderboardEntry : MonoBehaviour
{
	[SerializeField] public RawImage fbAvatar;
	public TextMeshProUGUI fbScore;
    public RawImage fbBorder;
    public Image fbScoreBG;
	public FBProfileData fbProfieData;
	private long m_score;
	/// <summary>
	/// Holds 1 for the local player's row and 0 otherwise; the manager uses it to break ties on
	/// score.
	/// </summary>
	private int m_iIsUser;
    private bool m_bIsUserRank;
    private int m_iRank;
    public long Score
	{
		get
		{
			return m_score;
		}
		set
		{
			m_score = value;
		}
	}

	public int IsUser
	{
		get
		{
			return m_iIsUser;
		}
		set
		{
			m_iIsUser = value;
		}
	}

    public bool IsUserRank
    {
        get
        {
            return m_bIsUserRank;
        }
        set
        {
            m_bIsUserRank = value;
        }
    }

    public int Rank
    {
        get
        {
            return m_iRank;
        }
        set
        {
            m_iRank = value;
        }
    }
    public void Init(FBProfileData thisData, long thisScore, int thisRank, bool bIsUserRank = false)
	{
		fbProfieData = thisData;
		fbAvatar.texture = thisData.ProfileTexture;
		Score = thisScore;
        Rank = thisRank;
        IsUserRank = bIsUserRank;
        fbScore.text = thisScore.ToString();
    }

	public void SetScore(long thisScore)
	{
		Score = thisScore;
		fbScore.text = thisScore.ToString();
	}

	/// <summary>
	/// Reads fbProfieData, so Init must have run first.
	/// </summary>
	public void UpdateMyImage()
	{
		fbAvatar.texture = fbProfieData.ProfileTexture;
	}

	/// <summary>
	/// Loads the sprites from Resources by name on every call; the local row is enlarged to 1.25
	/// times.
	/// </summary>
	public void SetIsMyEntry(bool isMe)
	{
        if(isMe)
        {
            fbBorder.texture = Resources.Load<Texture>("lb_avatar_border_me");
            fbScoreBG.sprite = Resources.Load<Sprite>("lb_avatar_score_bg_me");
            this.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
            IsUser = 1;
        }
        else
        {
            fbBorder.texture = Resources.Load<Texture>("lb_avatar_border");
            fbScoreBG.sprite = Resources.Load<Sprite>("lb_avatar_score_bg");
            this.transform.localScale = Vector3.one;
            IsUser = 0;
        }
    }
}
