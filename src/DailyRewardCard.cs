/*
 * Shows one day's card on the daily reward screen: its label, its icon, a today or tomorrow tag,
 * and a cover prefab. The owner calls SetRewardData and then DailyRewardScreenReady. Today's card
 * then plays its cover's unlock clip, messages the owner shortly before the clip ends, and starts
 * pulsing its icon in Update.
 */
using UnityEngine;

public class DailyRewardCard : MonoBehaviour
{
    public BriteviaSprite iconSprite;
    public BriteviaText dayText;
    public BriteviaWidget todayTomorrowParent;
    public BriteviaText todayTomorrowText;
    public BriteviaSprite cardBackground;
    public BriteviaSprite todayTommorowBackground;
    public Texture2D unknownIcon;
    public Texture2D highlightedCardTexture;
    public Texture2D highlightedTodayTomorrowTexture;
    public GameObject hiddenPrefab;
    public GameObject lockedPrefab;
    public AnimationClip unlockAnimClip;

    private GameObject owner;
    private string dayFormatText;
    private GameObject coverObject;
    private bool shouldUnlock;
    private bool unlockAnimStarted;
    /// <summary>
    /// Null when no unlock is pending; otherwise it counts down to the moment the owner is
    /// notified.
    /// </summary>
    private float? unlockAnimTimer;
    /// <summary>
    /// Null until pulsing starts; after that it counts down each half-cycle of pulseSpeed seconds.
    /// </summary>
    private float? pulseTimer;
    public float pulseSpeed = 0.25f;
    public float pulseWait = 1.5f;
    public float pulseScale = 1.5f;
    public float pulseRotate = 5f;
    private bool pulseLarger = true;

    private BriteviaInterpolate.Function interpolateFunc =
        BriteviaInterpolate.Ease(BriteviaInterpolate.EaseType.EaseInOutQuad);

    private void Awake()
    {
        // Keeps the prefab's original text as a format key, so each SetRewardData call formats
        // from it and not from an already formatted label.
        dayFormatText = dayText.Text;
    }

    private void Update()
    {
        if (unlockAnimTimer != null)
        {
            if ((unlockAnimTimer -= Time.deltaTime) <= 0f)
            {
                owner.SendMessage("DailyRewardUnlockAnimComplete");
                unlockAnimTimer = null;
                StartPulsing();
            }
        }

        if (pulseTimer != null)
        {
            // Scale moves between 1 and pulseScale, and rotation between 0 and pulseRotate
            // degrees, growing or shrinking in each half-cycle.
            float scale = Lerp(1f, pulseScale);
            iconSprite.transform.localScale = new Vector3(scale, scale, 1f);

            float heading = Lerp(0f, pulseRotate);
            iconSprite.transform.localEulerAngles = new Vector3(0f, 0f, heading);

            // Every pulseSpeed seconds the timer restarts and the direction flips: with 0.25, the
            // icon grows for a quarter second and shrinks for the next.
            if ((pulseTimer = pulseTimer - Time.deltaTime) <= 0f)
            {
                pulseTimer = pulseSpeed;
                pulseLarger = !pulseLarger;
            }
        }
    }

    private float Lerp(float start, float end)
    {
        if (!pulseLarger)
        {
            var tmp = start;
            start = end;
            end = tmp;
        }

        float change = end - start;
        // Elapsed time in the half-cycle runs from 0 up to pulseSpeed as pulseTimer counts down;
        // start and end are swapped while shrinking.
        float currTime = pulseSpeed - (float)pulseTimer;
        return interpolateFunc(start, change, currTime, pulseSpeed);
    }

    public void DailyRewardScreenReady()
    {
        if (shouldUnlock)
        {
            var clip = AnimatedUnlock();
            if (clip != null)
            {
                // The owner is told the unlock is done pulseWait seconds before the clip ends: a
                // 2.5 second clip with the default 1.5 notifies after 1 second.
                unlockAnimTimer = clip.length - pulseWait;
            }
        }
    }

    public Vector2 GetSize()
    {
        Vector2 size = Vector2.zero;
        // Takes the widest and the tallest child separately: children of 100 by 40 and 80 by 60
        // give 100 by 60.
        foreach (BriteviaWidget widget in GetComponentsInChildren<BriteviaWidget>())
        {
            size.x = Mathf.Max(size.x, widget.Size.x);
            size.y = Mathf.Max(size.y, widget.Size.y);
        }
        return size;
    }

    public void SetRewardData(
        GameObject owner,
        int activeDay,
        int day,
        DailyRewardData.Reward reward)
    {
        // The owner is stored before validation, so it is set even when the reward data is
        // rejected.
        this.owner = owner;
        if (reward == null) {
            Debug.LogError("Reward (day " + day + ") is unavailable");
            return;
        }
        if (reward.storeData == null) {
            Debug.LogError("Reward (day " + day + ") has no Store Data");
            return;
        }

        string formatText = BriteviaCore.FindString(dayFormatText);
        dayText.Localize = false;
        dayText.Text = string.Format(formatText, day);
        dayText.GlyphScale = 0.4f;

        // set icon from reward data here
        if (day <= (activeDay + 1))
        {
            // Days up to tomorrow show the real icon. Today and tomorrow also get a locked cover,
            // kept in coverObject as the only cover that can animate, and only today is marked to
            // unlock.
            iconSprite.Texture = (Texture2D)reward.storeData.iconTexture;

            if (day == activeDay || day == activeDay + 1)
			{
                iconSprite.Texture = (Texture2D)reward.storeData.iconTexture;
                coverObject = CreateCoverPrefab(lockedPrefab);
                if(day == activeDay)
				{
                    shouldUnlock = true;
                }
			}
        }
        else
        {
            // Later days get a hidden cover that isn't kept in coverObject.
            iconSprite.Texture = (Texture2D)reward.storeData.iconTexture;
            CreateCoverPrefab(hiddenPrefab);
        }

        if (day == activeDay)
        {
            cardBackground.Texture = highlightedCardTexture;
            todayTommorowBackground.Texture = highlightedTodayTomorrowTexture;
        }

        string t2str = string.Empty;
        if (day == activeDay)
        {
            t2str = GameData.DailyRewardData.todayString;
        }
        else if (day == activeDay + 1)
        {
            t2str = GameData.DailyRewardData.tomorrowString;
        }
        // The tag shows only for today or tomorrow, since only those set a non-empty string.
        todayTomorrowParent.SetVisible(!string.IsNullOrEmpty(t2str), true);
        todayTomorrowText.Text = t2str;
    }

    private GameObject CreateCoverPrefab(GameObject prefab)
    {
        var instance = (GameObject)Instantiate(prefab);

        // The cover is parented to the card and placed at its origin.
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;

        return instance;
    }

    private AnimationClip AnimatedUnlock()
    {
        if (coverObject != null)
        {
            Animation animation = coverObject.GetComponent<Animation>();
            if (animation != null)
            {
                // Plays only the state whose clip is unlockAnimClip. It returns null when there is
                // no cover, no Animation component or no match, so no unlock timer starts.
                foreach (AnimationState state in animation)
                {
                    // you cannot compare the name, name is the defined name within the animation 
                    // component
                    // you can only compare the clips
                    if (state.clip == unlockAnimClip)
                    {
                        animation.Play(state.name);
                        return state.clip;
                    }
                }
            }
        }
        return null;
    }

    private void StartPulsing()
    {
        pulseTimer = pulseSpeed;
    }
}
