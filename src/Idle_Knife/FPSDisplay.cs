/*
 * Shows a smoothed frame time and frame rate in the top-left corner. Update keeps a running
 * average, and OnGUI reads it on each GUI pass.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
    // Update is called once per frame
    void Update()
    {
        // Moves the average 10% toward this frame's time. For example, 0.016 + (0.026 − 0.016) ×
        // 0.1 = 0.017.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
        GUIStyle style = new GUIStyle();
        int barHeight = 50;
        Rect rect = new Rect(0, 0, w, h * 2 / barHeight);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / barHeight;
        style.normal.textColor = new Color(1.0f, 0, 1.0f, 1.0f);
        float ms = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);
        GUI.Label(rect, text, style);
    }
}
