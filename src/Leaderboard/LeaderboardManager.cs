/*
 * Runs a persistent singleton leaderboard panel built from one row for the local player and a pool
 * of five reusable rows for others. SubmitScore sends the score in a GET request whose query is
 * Base64 encoded. When a refresh is wanted, GetLeaderBoardScore fetches nearby ranks and
 * RefreshLeaderboard parses the reply into the pooled rows, adding generated players when real
 * ones are scarce or the request fails. SortLeaderboardData then orders the rows by score, and
 * Update hides pool rows whose score is not positive. Only one submit request is in flight at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class LeaderboardManager : MonoBehaviour
{
    #region Leaderboard Variables
    [Header("Leaderboard")]
	public Transform leaderboardContainer;
	public LeaderboardEntry leaderboardEntryPrefab;
    public Transform leaderboardScrollView;
    public LeaderboardEntry MyLeaderboardEntry;
    /// <summary>
    /// Awake appends the pooled rows here; later refreshes overwrite their contents instead of
    /// creating new rows.
    /// </summary>
    public List<LeaderboardEntry> OtherLeaderboardEntry;

    /// <summary>
    /// Holds the rows shown in the current refresh, local row included; each full refresh rebuilds
    /// it and the sort reorders it.
    /// </summary>
    private List<LeaderboardEntry> m_leaderboardData;

    // leaderboard data
    private const int LEADERBOARD_DAILY_TYPE = 0;
    private const int LEADERBOARD_WEEKLY_TYPE = 1;
    private const int LEADERBOARD_MONTHLY_TYPE = 2;
    private const int LEADERBOARD_ALL_TYPE = 3;

    private const string LEADERBOARD_PACKAGE_NAME = "idle_knife";
    /// <summary>
    /// The local row plus the five pooled rows.
    /// </summary>
    private const int LEADERBOARD_TOTAL_ENTRY = 6;
    private const int LEADERBOARD_MIN_FAKE = 4;
    private const string LEADERBOARD_SERVER_URL = "http://leaderboard-server.example:30002/leaderboard?";
    private static LeaderboardManager _instance = null;
    public Action<string> onGetScoreLeaderBoard;
    private bool isWaitingSubmitScoreDone;
    private int lastScoreRank;

    /// <summary>
    /// Candidate IDs for generated players; InitFakeLeaderboardData draws from a copy without
    /// replacement.
    /// </summary>
    private List<string> LEADERBOARD_DEFAULT_FBID = new List<string>() { "100000000000001", "100000000000002", "100000000000003", "100000000000004", "100000000000005", "100000000000006", "100000000000007", "100000000000008", "100000000000009", "100000000000010", "100000000000011", "100000000000012", "100000000000013", "100000000000003", "100000000000014", "100000000000015", "100000000000016", "100000000000017", "100000000000018", "100000000000019", "100000000000020", "100000000000021", "100000000000022", "100000000000023", "100000000000024", "100000000000025", "100000000000026", "100000000000027", "100000000000028", "100000000000029", "100000000000030", "100000000000031", "100000000000032", "100000000000033", "100000000000034", "100000000000035", "100000000000036", "100000000000037", "100000000000007", "100000000000038", "100000000000039", "100000000000040", "100000000000041", "100000000000042", "100000000000043", "100000000000044", "100000000000045", "100000000000046", "100000000000047", "100000000000048", "100000000000049", "100000000000050", "100000000000051", "100000000000052", "100000000000053", "100000000000054", "100000000000055", "100000000000056", "100000000000057", "100000000000058", "100000000000059", "100000000000060", "100000000000061", "100000000000062", "100000000000063", "100000000000064", "100000000000065", "100000000000066", "100000000000067", "100000000000068", "100000000000069", "100000000000070", "100000000000071", "100000000000072", "100000000000073", "100000000000074", "100000000000075", "100000000000076", "100000000000077", "100000000000078", "100000000000079", "100000000000080", "100000000000081", "100000000000082", "100000000000083", "100000000000084", "100000000000085", "100000000000086", "100000000000087", "100000000000088", "100000000000089", "100000000000090", "100000000000091", "100000000000092", "100000000000093", "100000000000094", "100000000000095", "100000000000096", "100000000000097", "100000000000098" };
    private string[] LEADERBOARD_DEFAULT_ICON = new string[] { "Avatar/apple", "Avatar/coconut", "Avatar/durian", "Avatar/hamburger", "Avatar/kiwi", "Avatar/mushroom", "Avatar/orange", "Avatar/pineApple", "Avatar/watermelon" };

    public static LeaderboardManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // The first instance becomes the singleton and builds the rows; any later instance
        // destroys itself.
        if (_instance == null)
        {
            _instance = this; //assign the object:

            // Init leaderboard

            m_leaderboardData = new List<LeaderboardEntry>();
            
            MyLeaderboardEntry = Instantiate(leaderboardEntryPrefab, leaderboardContainer);
            MyLeaderboardEntry.Init(new FBProfileData(), 0, 0, false);
            MyLeaderboardEntry.SetIsMyEntry(true);

            DontDestroyOnLoad(MyLeaderboardEntry.gameObject);

            // LEADERBOARD_MIN_FAKE + 1 gives five pooled rows, which is LEADERBOARD_TOTAL_ENTRY
            // minus the local row.
            for (int i = 0; i < LEADERBOARD_MIN_FAKE + 1; i++)
            {
                LeaderboardEntry _leaderboardEntry = Instantiate(leaderboardEntryPrefab, leaderboardContainer);
                _leaderboardEntry.Init(new FBProfileData(), 0, 0, false);
                OtherLeaderboardEntry.Add(_leaderboardEntry);
                DontDestroyOnLoad(_leaderboardEntry.gameObject);
            }

            leaderboardScrollView.gameObject.SetActive(false);
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject); //if a duplicate exists - destroy it 
        }
    }

    public List<LeaderboardEntry> LeaderboardData
    {
        get { return m_leaderboardData; }
        set { m_leaderboardData = value; }      
    }

    #endregion

    #region Leaderboard Methods

    public void ShowLeaderboard(bool isShow)
    {
        leaderboardScrollView.gameObject.SetActive(isShow);
    }

    public void InitLeaderboard(int GameLevel)
    {
        // Uses the game level as the score; forceUpdate makes the submit trigger a fetch and a
        // full refresh.
        MyLeaderboardEntry.Init(FBHelper.MyFBProfileData, GameLevel, 0, false);
        ShowLeaderboard(true);
        SubmitScore(GameLevel, true);
    }

    public void GetLeaderBoardScore(string userID)
    {
        // Replaces a null or empty ID with "1" so the request still goes out.
        if (userID == null || userID.Length == 0) { userID = "1"; }
        Debug.Log("LB - GetLeaderBoardScore:" + userID);
        StartCoroutine(getRequest(LEADERBOARD_SERVER_URL, userID));
    }

    IEnumerator getRequest(string uri, string userID)
    {
        string parame = "request=getrangerank&package_game_name=" + LEADERBOARD_PACKAGE_NAME
                        + "&user_id=" + userID + "&type=" + LEADERBOARD_ALL_TYPE;

        // Base64 encodes the query and appends it after the URL's "?".
        uri += Base64URL(parame);

        using UnityWebRequest uwr = UnityWebRequest.Get(uri);
        // On a network or HTTP error the refresh gets no data and fills every other row with
        // generated players.
        uwr.timeout = 2;
        yield return uwr.SendWebRequest();

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log("Error While Sending: " + uwr.error);
            RefreshLeaderboard(false);
        }
        else
        {
            Debug.Log("URL: " + uri);
            Debug.Log("Received: " + uwr.downloadHandler.text);
            RefreshLeaderboard(false, uwr.downloadHandler.text);
        }
    }

    /// <summary>
    /// Fills numEntry pooled rows, starting at startIdx, with generated players. If no row before
    /// startIdx scores below the local player, the first generated row gets local - 1; every other
    /// generated row gets local plus a distinct pick from 1 to numEntry. With local 50, numEntry 5
    /// and startIdx 0, one row gets 49 and the other four get different values from 51 to 55.
    /// startIdx + numEntry must not exceed the pool size.
    /// </summary>
    public void InitFakeLeaderboardData(int numEntry, int startIdx)
    {
        Debug.Log("LB - InitFakeLeaderboardData " + numEntry + "|" + startIdx);
        bool bIsSmaller = false;
        // Rows before startIdx hold the real players filled earlier in this refresh.
        for (int i = 0; i < startIdx; i++)
        {
            if (this.OtherLeaderboardEntry[i].Score < this.MyLeaderboardEntry.Score)
            {
                bIsSmaller = true;
                break;
            }
        }

        List<int> randomScore = new List<int>();
        for (int i = 1; i <= numEntry; i++)
        {
            randomScore.Add(i);
        }

        List<string> fbIDs = new List<string>(LEADERBOARD_DEFAULT_FBID);
        for (int i = 0; i < numEntry; i++)
        {
            int index = UnityEngine.Random.Range(0, fbIDs.Count);
            string thisFBID = fbIDs[index];
            fbIDs.RemoveAt(index);

            long thisScore = this.MyLeaderboardEntry.Score;
            if (!bIsSmaller)
            {
                thisScore -= 1;
                bIsSmaller = true;
            }
            else
            {
                int oScoreindex = UnityEngine.Random.Range(0, randomScore.Count);
                int oScore = randomScore[oScoreindex];
                randomScore.RemoveAt(oScoreindex);
                thisScore += oScore;
            }

            string name = "Player";

            LeaderboardEntry entry = OtherLeaderboardEntry[startIdx];
            entry.SetScore(thisScore);
            entry.fbProfieData.ID = thisFBID;
            entry.fbProfieData.Name = name;

            // The avatar arrives asynchronously, and the callback updates the row when it does.
            FBHelper.GetFBProfiePicWithID(entry.fbProfieData.ID, (Texture thisTexture) =>
            {
                entry.fbProfieData.ProfileTexture = thisTexture;
                entry.UpdateMyImage();
            });

            startIdx += 1;

            LeaderboardData.Add(entry);
        }
    }

    IEnumerator SortLeaderboardData()
    {
        // Puts the highest score first; on equal scores the local row (IsUser 1) goes above.
        // Setting the sibling order then makes the layout follow the list.
        LeaderboardData = LeaderboardData.OrderByDescending(o => o.Score).ThenByDescending(o => o.IsUser).ToList();

        int index = 0;
        foreach (LeaderboardEntry entry in LeaderboardData)
        {
            entry.transform.SetSiblingIndex(index++);
        }

        yield return new WaitForSecondsRealtime(1f);
    }

    /// <summary>
    /// With lazyRefresh true only the existing list is re-sorted, and the callback is not invoked.
    /// </summary>
    public void RefreshLeaderboard(bool lazyRefresh, string data = "")
    {
        leaderboardContainer.gameObject.SetActive(true);
        if (lazyRefresh == false)
        {
            LeaderboardData.Clear();

            LeaderboardData.Add(MyLeaderboardEntry);

            if (data == string.Empty)
            {
                InitFakeLeaderboardData(LEADERBOARD_MIN_FAKE + 1, 0);
            }
            else
            {
                int _totalFake = 0;
                // Splits the reply on "~^" into rank, score, entry count and entry block. Entries
                // are split on "@$", and each entry on "!&" into ID, name and score.
                string[] splitData = data.Split(new string[] { "~^" }, System.StringSplitOptions.None);
                int _rank = int.Parse(splitData[0]);
                int _teamScore = int.Parse(splitData[1]);
                lastScoreRank = _rank;

                // Sets the local score to the larger of the server score and the local one.
                if (_teamScore < this.MyLeaderboardEntry.Score)
                {
                    MyLeaderboardEntry.SetScore(this.MyLeaderboardEntry.Score);
                }
                else
                {
                    MyLeaderboardEntry.SetScore(_teamScore);
                }

                int thisTotalEntry = int.Parse(splitData[2]);
                string[] allEntryData = splitData[3].Split(new string[] { "@$" }, System.StringSplitOptions.None);
                int dataEntry = 0;

                for (int i = 0; i < thisTotalEntry; i++)
                {
                    // Stops once enough server rows have been examined or the pool is full.
                    if (i + _totalFake >= LEADERBOARD_TOTAL_ENTRY || dataEntry >= OtherLeaderboardEntry.Count) { break; }
                    string[] allInfoEntry = allEntryData[i].Split(new string[] { "!&" }, System.StringSplitOptions.None);
                    string fbID = allInfoEntry[0];
                    string fbName = allInfoEntry[1];
                    int fbScore = int.Parse(allInfoEntry[2]);
                    if (fbID != MyLeaderboardEntry.fbProfieData.ID)
                    {
                        // A real row needs an ID without '-', a name other than the text "null",
                        // and a score strictly within 20 of the local one; with a local score of
                        // 100 that means 81 to 119. Rejected rows are counted.
                        if (!fbID.Contains("-") && fbName != "null" 
                            && fbScore < this.MyLeaderboardEntry.Score + 20 
                            && fbScore > this.MyLeaderboardEntry.Score - 20)
                        {
                            LeaderboardEntry entry = OtherLeaderboardEntry[dataEntry];
                            entry.SetScore(fbScore);
                            entry.fbProfieData.ID = fbID;
                            entry.fbProfieData.Name = fbName;

                            FBHelper.GetFBProfiePicWithID(entry.fbProfieData.ID, (Texture thisTexture) =>
                            {
                                entry.fbProfieData.ProfileTexture = thisTexture;
                                entry.UpdateMyImage();
                            });

                            dataEntry += 1;
                            LeaderboardData.Add(entry);
                        }
                        else
                        {
                            _totalFake++;
                        }
                    }
                }

                // Replaces four or more rejected rows with as many generated players, placed after
                // the accepted ones.
                if (_totalFake >= LEADERBOARD_MIN_FAKE)
                {
                    InitFakeLeaderboardData(_totalFake, dataEntry);
                    dataEntry += _totalFake;
                }

                // Tops the list up to five other rows; with two accepted, three generated rows
                // fill positions 2 to 4.
                if (dataEntry < LEADERBOARD_MIN_FAKE + 1)
                {
                    InitFakeLeaderboardData(LEADERBOARD_TOTAL_ENTRY - dataEntry - 1, dataEntry);
                }
            }
        }

        StartCoroutine(SortLeaderboardData());

        if (lazyRefresh == false)
        {
            if (onGetScoreLeaderBoard != null)
            {
                // Receives the raw reply, or an empty string after a failed request.
                onGetScoreLeaderBoard(data);
            }
        }
    }

    public void SubmitScore(long score, bool forceUpdate = false)
    {
        // Nothing is submitted or changed until the local profile has loaded.
        if (!MyLeaderboardEntry.fbProfieData.IsLoaded)
        {
            return;
        }
        Debug.Log("LB - SUBMIT SCORE " + score);

        MyLeaderboardEntry.SetScore(score);

        bool refreshAfterSubmit = false;
        LeaderboardEntry _entry = LeaderboardData.FirstOrDefault();
        // After a sort, the first row holds the top score. Matching or beating it requests a
        // server refresh after the submit. Otherwise, or when the list is empty, the rows are only
        // re-sorted locally.
        if (_entry != null && this.MyLeaderboardEntry.Score >= _entry.Score)
        {
            refreshAfterSubmit = true;
        }
        else
        {
            RefreshLeaderboard(true);
        }

        if (forceUpdate)
        {
            refreshAfterSubmit = forceUpdate;
        }

        // While a request is pending, later scores are stored locally but not sent.
        if (!isWaitingSubmitScoreDone)
        {
            isWaitingSubmitScoreDone = true;
            StartCoroutine(postRequest(
                LEADERBOARD_SERVER_URL,
                MyLeaderboardEntry.fbProfieData.ID,
                score,
                MyLeaderboardEntry.fbProfieData.Name,
                refreshAfterSubmit
            ));
        }
    }

    IEnumerator postRequest(string url, string userID, long score, string userName, bool bForceRefresh = false)
    {
        // Joins eight parameters with '&' and Base64 encodes them the same way as the fetch query.
        string[] param = new string[8] { "request=update", "package_game_name=" + LEADERBOARD_PACKAGE_NAME,
                                        "user_id=" + userID, "user_score=" + score,
                                        "type=" + LEADERBOARD_ALL_TYPE, "user_name=" + userName,
                                        "score_overwrite=1", "user_params=1" };

        string parames = string.Join("&", param);
        Debug.Log("LB - SUBMIT SCORE " + parames);
        url += Base64URL(parames);

        using UnityWebRequest uwr = UnityWebRequest.Get(url);
        uwr.timeout = 2;
        yield return uwr.SendWebRequest();

        isWaitingSubmitScoreDone = false;
        if (uwr.isNetworkError)
        {
            Debug.Log("Error While Sending: " + uwr.error);
        }

        // The refresh happens whether or not the request failed.
        if (bForceRefresh)
        {
            GetLeaderBoardScore(userID);
        }
    }

    private string Base64URL(string url)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(url);
        // Produces standard Base64 of the UTF-8 bytes, prefixed with the literal "!&;".
        string _encodeText = "!&;" + System.Convert.ToBase64String(plainTextBytes);
        return _encodeText;
    }

    private void Update()
    {
        foreach (LeaderboardEntry _entry in OtherLeaderboardEntry)
        {
            // Pooled rows start at score 0, so rows that no refresh has filled stay hidden.
            _entry.gameObject.SetActive(_entry.Score > 0);
        }
    }

    #endregion
}
