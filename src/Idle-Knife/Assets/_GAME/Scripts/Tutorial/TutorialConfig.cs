/*
 * Defines tutorial data that Unity serializes. The asset holds a list of TutorialInfo entries, and
 * each entry holds an ordered list of TutorialSubStep entries.
 */
using RalraLia;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class TutorialConfig : ScriptableObject
{
    public List<TutorialInfo> ConfigInfos;

    public TutorialInfo GetConfig(int id)
    {
        // The id is a position in the list, not the TutorialInfo.id field, and an index outside
        // the list throws.
        return ConfigInfos[id];
    }
}

[System.Serializable]
public class TutorialSubStep{
    public float duration = 30f;
    public List<float> area;
    public bool show_fade_bg = true;
    public bool show_hand = true;

    public string button;
	public string button2;
	public string mask;

    public bool skip_button = true;

    public int click_type;
    public float delay;
	public float delay_after;
	public string text;
	public bool continue_on_overtime;

    public int needed_tap = 1;
    public List<float> fairy_pos;
    public bool flip_hand_animation;
    public List<string> on_done_commands;
}

[System.Serializable]
public class TutorialInfo
{
    public int id;
    public List<TutorialSubStep> steps;
    public float delay;
    public bool stay_popup = false;
    public float time_scale = -1f;

    public bool disable_popup = true;
}
