using System.Collections.Generic;
using UnityEngine;

using Tween = BriteviaInterpolate;
 
/// <summary>
/// Loot cards meta-data script
/// </summary>
public class LootCards : MonoBehaviour
{
	// Data
	public enum Display
	{
		OwnedIcon,
		RarityIcon
	}
	
	/// <summary>
	/// Rarity icons to show when revealing loot cards
	/// </summary>

	public Texture2D[] rarityIcons;
	
	/// <summary>
	/// What icon to display when showing a card
	/// </summary>

	public Display iconToDisplay;
	
	public enum ShowType
	{
		Instant,
		Scale
	}
	
	/// <summary>
	/// What show type to display when showing a card
	/// </summary>
	public ShowType showType;
	
	/// <summary>
	/// Time scale timer should be set to when showing card
	/// </summary>
	public float scaleTime = 0.1f;
	
	/// <summary>
	/// Start scale to use when showing card
	/// </summary>
	public float startScale = 1;
	
	/// <summary>
	/// End scale to use when showing card
	/// </summary>
	public float endScale = 1;
	
	/// <summary>
	/// Object list
	/// </summary>
	
	List<GameObject> cards = new List<GameObject>();
	
	public List<GameObject> Cards
	{
		get
		{
			return cards;
		}
	}
	
	/// <summary>
	/// A card counts as active when any child sprite, including one on an inactive object, is
	/// visible. HideCards clears this for every card.
	/// </summary>
	public List<GameObject> ActiveCards
	{
		get
		{
			return Cards.FindAll(obj => 
			{
				BriteviaSprite[] sprites = obj.GetComponentsInChildren<BriteviaSprite>(true);
		
				foreach (BriteviaSprite sprite in sprites)
				{
					if (sprite.Visible)
					{
						return true;
					}
				}
				
				return false;
			});
		}
	}
	
	/// <summary>
	/// Timers for scale of now-shown cards
	/// </summary>
	List<float> scaleTimers = new List<float>();
	
	/// <summary>
	/// Tween object
	/// </summary>
    
	BriteviaInterpolate.Function easeFunc;
	
	void Awake()
	{
		// set card list (at least set list number)
		
		for (int i = 0; i < transform.childCount; ++i)
		{
			Cards.Add(transform.GetChild(i).gameObject);
			scaleTimers.Add(0);
		}
		
		// Slots are ordered by name, not by hierarchy. "Card02" sorts before "Card10", but "Card2"
		// would sort after it. Only cards is reordered, but every scaleTimer is still 0 here, so
		// the two parallel lists stay aligned.
		Cards.Sort((lhs, rhs) =>
		{
			return string.Compare(lhs.name, rhs.name);
		});
		
		// set functions
        easeFunc = Tween.Ease(Tween.EaseType.EaseInOutSine);
	}
	
	void Update()
	{
		for (int i = 0; i < scaleTimers.Count; ++i)
		{
			if (scaleTimers[i] > 0)
			{
				// The arguments are start, change, elapsed and duration, where elapsed is
				// scaleTime minus the time left.
				float scale = easeFunc(startScale, endScale - startScale, scaleTime - scaleTimers[i], scaleTime);
				
				cards[i].gameObject.transform.localScale = new Vector3(scale, scale, 1);
				
				scaleTimers[i] -= Time.deltaTime;
				
				if (scaleTimers[i] <= 0)
				{
					// The last step can stop short of the end value, so the scale snaps to
					// endScale.
					scaleTimers[i] = 0;
					cards[i].gameObject.transform.localScale = new Vector3(endScale, endScale, 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Hides all cards
	/// </summary>
	public void HideCards()
	{
		Cards.ForEach(obj =>
		{
			SetCardVisible(obj, false);
		});
	}
	
	/// <summary>
	/// Sets the card at index to be card of type
	/// </summary>
	/// <param name='index'>
	/// Index.
	/// </param>
	/// <param name='data'>
	/// Type of card to put there.
	/// </param>
	public void UpdateCard(int index, CollectibleData data)
	{
		if (data == null)
		{
			Debug.LogError("Invalid CollectibleData");
			return;
		}
		
		GameObject card;
		
		if (!TryGetCard(index, out card))
		{
			return;
		}
		
		UpdateCardTexture(card, data);
	}
	
	/// <summary>
	/// Shows the card.
	/// </summary>
	/// <param name='index'>
	/// Index of card
	/// </param>
	public void ShowCard(int index)
	{
		ShowCard(index, null);
	}
	
	public void ShowCard(int index, System.Action<GameObject> showAction)
	{
		GameObject card;
		
		if (!TryGetCard(index, out card))
		{
			return;
		}
		
		SetCardVisible(card, true);
		
		if (showType == ShowType.Scale)
		{
			// Instant leaves localScale as it is.
			scaleTimers[index] = scaleTime;
		}
		
		if (showAction != null)
		{
			showAction(card);
		}
	}
	
	/// <summary>
	/// Returns false if not exist
	/// </summary>
	/// <returns>
	/// The card.
	/// </returns>
	/// <param name='index'>
	/// Index.
	/// </param>
	/// <param name='card'>
	/// Card.
	/// </param>
	public bool TryGetCard(int index, out GameObject card)
	{
		card = null;
		
		if (!CheckIndexValid(index))
		{
			return false;
		}
		
		card = Cards[index];
		
		if (card == null)
		{
			Debug.LogError("Invalid card at index (" + index + ")");
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Updates the texture for icon depending on type
	/// </summary>
	/// <param name='card'>
	/// Card to change.
	/// </param>
	/// <param name='data'>
	/// Type.
	/// </param>
	void UpdateCardTexture(GameObject card, CollectibleData data)
	{
		if (card == null)
		{
			Debug.LogError("Invalid card");
			return;
		}
		
		BriteviaSprite britevia = card.GetComponent<BriteviaSprite>();
		
		if (britevia == null)
		{
			Debug.LogError("No BriteviaSprite for card");
			return;
		}
		
		switch (iconToDisplay)
		{
			case Display.OwnedIcon:
				britevia.Texture = (Texture2D) data.iconUnlocked;
				break;
			case Display.RarityIcon:
				// Rarity indexes rarityIcons directly. An out-of-range value leaves the previous
				// texture in place.
				if ((int) data.rarity >= rarityIcons.Length)
				{
					L.LogError(data.name + " has invalid rarity (" + data.rarity + "); index is greater than Rarity Icons length (" + rarityIcons.Length + ")");
					return;
				}
				britevia.Texture = rarityIcons[(int)data.rarity];
				break;
			default:
				L.LogError("Invalid Icon To Display (" + iconToDisplay + ")");
				break;
		}
	}
	
	/// <summary>
	/// Sets the visiblity of the card at index
	/// </summary>
	/// <param name='index'>
	/// Index.
	/// </param>
	/// <param name='visible'>
	/// If set to <c>true</c> visible.
	/// </param>
	void SetCardVisible (int index, bool visible)
	{
		if (!CheckIndexValid(index))
		{
			return;
		}
				
		SetCardVisible(Cards[index], visible);
	}
	
	/// <summary>
	/// Sets the card visiblity
	/// </summary>
	/// <param name='card'>
	/// Card.
	/// </param>
	/// <param name='visible'>
	/// If set to <c>true</c> visible.
	/// </param>
	void SetCardVisible(GameObject card, bool visible)
	{
		if (card == null)
		{
			Debug.LogError("Invalid card");
			return;
		}
		
		// Sprite visibility is set as well, because ActiveCards checks sprites rather than the
		// active flag.
		card.SetActiveRecursively(visible);
		
		// hide sprites as well
		BriteviaSprite[] sprites = card.GetComponentsInChildren<BriteviaSprite>(true);

		foreach (BriteviaSprite sprite in sprites)
		{
			sprite.Visible = visible;
		}
	}
	
	/// <summary>
	/// Checks the validility of the given index
	/// </summary>
	/// <returns>
	/// True if valid
	/// </returns>
	/// <param name='index'>
	/// Index to test validility
	/// </param>
	bool CheckIndexValid(int index)
	{
		if (index < 0 || index >= Cards.Count)
		{
			Debug.LogError("Invalid card index (" + index + ")");
			return false;
		}
		
		return true;
	}
}
