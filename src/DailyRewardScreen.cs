/*
 * Shows the daily reward screen. Awake registers Init, Idle and Exit states, and OnUpdate advances
 * them each frame. Init lays out one card per valid day of the current week, sets the texts and
 * slides the tweener in. Once the slide is done, it collects the reward and tells every card the
 * screen is ready. OnDone starts Exit, which slides the tweener out and then replaces this screen
 * with nextScreen.
 */
using UnityEngine;
using System.Collections.Generic;

public class DailyRewardScreen : FrontEndScreen
{
    public string nextScreen;
    public BriteviaTweener tweener;

	public BriteviaText titleText;
	public BriteviaText subtitleText;
    public BriteviaText rewardMessage;
    public BriteviaTweener briteviaTweener;
    public BriteviaTweener continueTweener;

    public BriteviaWidget rewardParent;
	public GameObject rewardCardPrefab;

	public float cardSpacing = 10.0f; // spacing between the center edges of two card

    private Menu menu = new Menu();
    private List<DailyRewardCard> cards = new List<DailyRewardCard>();

    public override void OnShow()
    {
		tweener.Go(BriteviaTweener.Position.End);
    }

    public override void OnHide()
    {
		tweener.Go(BriteviaTweener.Position.Start);
    }

    public override bool IsReady
    {
        get
        {
            // check tweener
            if (tweener != null && !tweener.IsDone)
                return false;
            return true;
        }
    }

    public override void OnUpdate()
    {
        menu.Update();
    }

    void Awake()
    {
        menu.AddState(new Menu.State("Init", "Idle", State_Init_Init, State_Update_Init));
        menu.AddState(new Menu.State("Idle"));
        menu.AddState(new Menu.State("Exit", string.Empty, State_Init_Exit, State_Update_Exit));
    }
	
	public void OnDone()
    {
        menu.SetState("Exit");
    }

    public void DailyRewardUnlockAnimComplete()
    {
        if (continueTweener != null)
        {
            continueTweener.Go(BriteviaTweener.Position.End);
        }
    }

    // State Functions

    private void State_Init_Init()
    {
		// Snaps the tweener to Start with a time of zero, so the slide to End at the end of this
		// method begins from the start position.
		tweener.Go(BriteviaTweener.Position.Start, 0f);

		int currentDay = GameData.DailyRewardData.GetCurrentDay();
		int currentWeek = GameData.DailyRewardData.GetCurrentWeek();
		
		// The first day number of the week, counted from 1. For example, with 7 days per week,
		// week 2 gives (2 - 1) * 7 + 1 = 8.
		int firstDay = (currentWeek - 1) * GameData.DailyRewardData.daysPerWeek + 1;
		
		// Late collections show random title and subtitle strings, with localization turned off so
		// the text is used as given.
		if(GameData.DailyRewardData.IsLateCollection())
		{
			titleText.Localize = false;
			titleText.Text = GameData.DailyRewardData.GetRandomTitle();

			subtitleText.Localize = false;
			subtitleText.Text = GameData.DailyRewardData.GetRandomSubtitle();			
		}

		int daysInWeek = GameData.DailyRewardData.ValidDaysInWeek(currentWeek);
        for (int i = 0; i < daysInWeek; i++)
        {
            int day = i + firstDay;
            GameObject cardObj = (GameObject) Instantiate(rewardCardPrefab);
			cardObj.name = string.Format("{0} (Day {1}) (Clone)", rewardCardPrefab.name, day);
			cards.Add(cardObj.GetComponent<DailyRewardCard>());

			
			// Position Card
            cardObj.transform.parent = rewardParent.transform;
			
			float size = cardObj.GetComponent<DailyRewardCard>().GetSize().x;
			// Centres the row of cards on rewardParent. With 3 days, i = 0, 1, 2 gives -2, 0, 2,
			// and multiplying by half of (size + spacing) places the cards at -(size + spacing), 0
			// and +(size + spacing).
			float posInc = (float)(2.0f * i - daysInWeek + 1.0f);
			float posOffset = (size + cardSpacing) / 2.0f;

			cardObj.transform.localPosition = new Vector3(posInc * posOffset, 0, 0);

			// Find and Set Reward
            DailyRewardData.Reward reward = GameData.DailyRewardData.GetReward(day);
            cardObj.GetComponent<DailyRewardCard>().SetRewardData(gameObject, currentDay, day, reward);
        }

        DailyRewardData.Reward currentReward = GameData.DailyRewardData.GetCurrentReward();
        if (currentReward != null)
        {
            rewardMessage.Text = currentReward.message;
        }

		if(tweener!=null)
		{
        	tweener.Go(BriteviaTweener.Position.End);
		}
    }

    private void State_Update_Init()
    {
		// A null tweener counts as finished. The state then moves on to Idle, so CollectReward
		// runs once per Init.
		if(tweener==null || tweener.IsDone)
        {
            GameData.DailyRewardData.CollectReward();

            foreach (DailyRewardCard card in cards)
            {
                card.DailyRewardScreenReady();
            }

			menu.GotoNextState();
		}
    }

    private void State_Init_Exit()
    {
		if(tweener != null)
		{
			tweener.Go(BriteviaTweener.Position.Start);
		}
    }

    private void State_Update_Exit()
    {
		// Switching to Idle right after the replacement keeps ReplaceWithScreen from being called
		// again on later frames.
		if(tweener==null || tweener.IsDone)
		{
			ScreenManager_V2.Instance.ReplaceWithScreen(nextScreen);
			menu.SetState("Idle");		
		}
    }
}
