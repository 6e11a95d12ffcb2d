/*
 * Counts down from timeOutInSeconds after start and shows the time left as minutes:seconds in
 * guitext. It shows a red warning during the last ten seconds and calls MissionManager.TimeOut
 * once time runs out.
 */
using UnityEngine;

/// <summary>
/// Mostra o tempo restante para a missão terminar.
/// </summary>
public class CountDown : MonoBehaviour
{
    public int timeOutInSeconds = 420; // 7 minutos
    public SpriteText guitext;

    MissionManager missionManager;
    float endTime;
    bool displayed;

    void Start()
    {
        missionManager = (MissionManager)GameObject.Find("MissionManager").GetComponent(typeof(MissionManager));
        endTime = Time.time + timeOutInSeconds;
    }

    void Update()
    {
        if (displayed)
        {
            return;
        }

        // The cast truncates, so 65.7 seconds left gives 65, shown as "1:05".
        int left = (int)(endTime - Time.time);
        if (left <= 0)
        {
            missionManager.TimeOut();
            // Stops all later updates, so TimeOut is called only once.
            displayed = true;
            return;
        }

        int sec = left % 60;
        string time = (left / 60).ToString();
        time = time + (sec < 10 ? ":0" + sec : ":" + sec);
        guitext.Text = time;

        if (left < 11)
        {
            missionManager.warnings.setText(string.Empty + left, Color.red, 1);
        }
    }
}
