using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "Card" screen: shows the cards that a store purchase gave. StoreScreen hands over the
/// purchase with SetPendingCardData and then pushes this screen; Continue (or the back key) pops
/// back to the store.
/// </summary>
public class CardScreen_V2 : FrontEndScreen
{
	public BriteviaTweener tweener;
	public BriteviaText titleText;
	public BriteviaWidget cardParent;
	public GameObject itemCardPrefab;

	/// <summary>
	/// Distance between the centres of two neighbouring cards.
	/// </summary>
	public float cardSpacing = 220.0f;

	// Set by the store before the push, taken (and cleared) when the screen shows.
	private static StoreData s_pendingStoreData;
	private static Inventory.Card[] s_pendingCards;

	private List<ItemCard> cards = new List<ItemCard>();

	public static void SetPendingCardData(StoreData storeData, Inventory.Card[] cards)
	{
		s_pendingStoreData = storeData;
		s_pendingCards = cards;
	}

	public override bool IsReady
	{
		get
		{
			return tweener == null || tweener.IsDone;
		}
	}

	public override void OnShow()
	{
		StoreData storeData = s_pendingStoreData;
		Inventory.Card[] newCards = s_pendingCards;
		s_pendingStoreData = null;
		s_pendingCards = null;

		if (titleText != null && storeData != null)
			titleText.SetLocText(storeData.itemName, storeData.itemNameLocalized);

		ClearCards();
		if (newCards != null)
		{
			// Cards are centred on the parent: with 3 cards and a spacing of 220 the centres
			// land at -220, 0 and 220.
			for (int i = 0; i < newCards.Length; i++)
			{
				GameObject cardObj = (GameObject)Instantiate(itemCardPrefab);
				cardObj.transform.parent = cardParent.transform;
				cardObj.transform.localPosition = new Vector3((i - (newCards.Length - 1) * 0.5f) * cardSpacing, 0, 0);

				ItemCard card = cardObj.GetComponent<ItemCard>();
				card.SetCardData(newCards[i]);
				cards.Add(card);
			}
		}

		if (tweener != null)
			tweener.Go(BriteviaTweener.Position.End);
	}

	public override void OnHide()
	{
		if (tweener != null)
			tweener.Go(BriteviaTweener.Position.Start);
	}

	public override void OnHidden()
	{
		ClearCards();
	}

	public override void OnUpdate()
	{
		// Treat esc as back
		if (Input.GetKeyUp(KeyCode.Escape))
			OnContinue();
	}

	public void OnContinue()
	{
		ScreenManager_V2.Instance.PopScreen();
	}

	private void ClearCards()
	{
		foreach (ItemCard card in cards)
		{
			if (card != null)
				Destroy(card.gameObject);
		}
		cards.Clear();
	}
}
