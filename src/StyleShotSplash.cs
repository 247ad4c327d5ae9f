/*
 * Shows a style-shot feedback splash. SetText fills in the localized shot name and score, and
 * FadeOut fades both sprites and both text meshes; with useTween it also slides the object down
 * and destroys it when the duration ends. Each started instance stays in activeSplashes until
 * destroyed. The two flags let FadeOut be called again and again while the fade and the tween each
 * start once.
 */
using UnityEngine;
using System.Collections.Generic;

public class StyleShotSplash : MonoBehaviour
{
    public tk2dSprite image;
    public tk2dSprite glow;
    public tk2dTextMesh nameText;
    public tk2dTextMesh points;

    /// <summary>
    /// Shared by all instances: Start adds an entry and OnDestroy removes it.
    /// </summary>
    public static List<StyleShotSplash> activeSplashes = new List<StyleShotSplash>();

    private const string ShotNameLocalizationKey = "FeedbackStyleShotName";
    private const string ScoreLocalizationKey = "FeedbackStyleShotPoints";

    private bool _isFading;
    private bool _isTweening;

    private void Start()
    {
        activeSplashes.Add(this);
    }

    private void OnDestroy()
    {
        activeSplashes.Remove(this);
    }

    public void SetText(string styleShotName, int score)
    {
        LocalizationManager localization = SharedManagers.localizationManager;

        // set style shot name
        var shotNameArgs = new Dictionary<string, string>(2);
        shotNameArgs["{SHOT_NAME}"] = styleShotName;
        nameText.text = localization.GetLocalizedString(ShotNameLocalizationKey, shotNameArgs);
        nameText.Commit();

        // set score
        if(Managers.bossBattleManager.isBossBattleActive)
        {
            // During a boss battle the shown score is halved and rounded down, so 7 becomes 3.
            score = Mathf.FloorToInt(score * 0.5f);
        }
        // The same dictionary, still holding {SHOT_NAME}, is reused, so the points string receives
        // both placeholders.
        shotNameArgs["{SCORE}"] = ScoreUIController.FormatScoreString(score);
        points.text = localization.GetLocalizedString(ScoreLocalizationKey, shotNameArgs);
        points.Commit();
    }

    public void DelayedFadeOut(float delay, float duration, bool useTween, float downTweenDistance)
    {
        this.InvokeAsync(delay, () => FadeOut(duration, useTween, downTweenDistance));
    }

    public void FadeOut(float duration, bool useTween = false, float downTweenDistance = 4)
    {
        // fade sprites and text
        if(!_isFading)
        {
            _isFading = true;

            EffectManager effectManager = Managers.effectManager;
            EffectManager.FadeSprite(image, duration);
            EffectManager.FadeSprite(glow, duration);
            effectManager.FadeTextMesh(nameText, duration);
            effectManager.FadeTextMesh(points, duration);
        }

        // a tween to snuff out background rays
        if (useTween && !_isTweening)
        {
            _isTweening = true;

            iTween.MoveTo(gameObject, transform.position + downTweenDistance * Vector3.down, duration);
            this.InvokeAsync(duration, () => Destroy(gameObject));
        }
    }
}
