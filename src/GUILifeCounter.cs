/*
 * Each frame shows the current life count and, below the maximum, the time until the next life; at
 * full lives the timer reads FULL.
 */
using UnityEngine;

public class GUILifeCounter : MonoBehaviour
{
    public UILabel lifeText;
    public UILabel lifeTimer;

    void Start()
    {
    }

    private void Update()
    {
        int lives = LifeManager.instance.GetLifeCount();
        lifeText.text = lives.ToString();

        if (lives < LifeManager.CalculateMaxLives())
        {
            lifeTimer.text = LifeManager.instance.GetTimeUntilNextLifeString();
        }
        else
        {
            lifeTimer.text = "FULL";
        }
    }
}
