/*
 * Shows one collectible as a two-sided card that can be flipped between a front face and a
 * type-specific back face, and can close itself. SetCardData builds the front once and rebuilds
 * the back only when the back type changes. It keeps whichever face is visible in currentFace and
 * the hidden one in nextFace. Both faces forward their flip requests to OnFlip, which drives a
 * small state machine: Flip shrinks the visible face, swaps the two slots, and FlipOut grows the
 * new face back before returning to Idle. The Close state destroys the card's GameObject.
 */
using UnityEngine;
using System;


public class ItemCard : MonoBehaviour
{
	public enum CardFace { Front, Back_Weapon, Back_Car, Back_Armor, Back_Treasure }
	
    public GameObject frontPrefab;
    public GameObject backPrefab;
    public float flipTime = 0.1f;
    /// <summary>
    /// One slot per Rarity value, sized from the count of the enum's names.
    /// </summary>
    public GameObject[] rarityGlow = new GameObject[System.Enum.GetNames( typeof(Rarity) ).Length];
	
	// FSM
	private Menu menu = new Menu();
	public System.Action OnCloseEvent { get; set; }

    private ItemCard_Front cardFront;
    public ItemCard_Front CardFront { get { return cardFront; } }
    // The back can be null.
    private ItemCard_Back cardBack;

    // So we can free it
    private CardFace? cardBackType = null;
    // These two are the objects that 'flip', one will be visible
    // at a time.
    private GameObject currentFace;
    /// <summary>
    /// The face that is not shown. Its slot swaps with currentFace at the middle of each flip.
    /// </summary>
    private GameObject nextFace;

    // What type of card is this.
    Inventory.Card card;
    public Inventory.Card Card { get { return card; } }
	
	// Flip
	private float flipTimer;
	private BriteviaInterpolate.Function easeFunction;
	
	/// <summary>
	/// True while the front sits in currentFace. Both SetCardData overloads read it to decide which
	/// slot each face goes into and which face starts active.
	/// </summary>
	private bool showingFront;
	
	private bool showComparison = false;
    /// <summary>
    /// While false, OnFlip ignores flip requests from either face.
    /// </summary>
    private bool flipEnabled = true;
	
	private void Awake()
	{
		menu.AddState( new Menu.State("Init",		"Idle") );
		menu.AddState( new Menu.State("Idle") );
		menu.AddState( new Menu.State("Flip",		"FlipOut",	InitFlip,	UpdateFlip) );
		menu.AddState( new Menu.State("FlipOut",	InitFlipOut,	UpdateFlipOut) );
        // The Close state has no follow-on state, and entering it destroys this GameObject.
        menu.AddState(new Menu.State("Close", string.Empty, Close));
        showingFront = true;
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		menu.Update();
        // Escape only closes the card while one of these three screens exists. Elsewhere the key
        // is ignored here.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (GameObject.Find("GUI_MissionWinScreen(Clone)") != null
            || GameObject.Find("GUI_MissionFailScreen(Clone)") != null
            || GameObject.Find("GUI_Collection") != null)
                OnClose();
        }
	}
    /// <summary>
    /// Looks up the card's collectible data by name. A null card or missing data yields Front,
    /// which callers treat as "no back face".
    /// </summary>
    public static CardFace GetBackCardFace(Inventory.Card card)
    {
        if (card == null)
            return CardFace.Front;

        var data = GameData.Find<CollectibleData>(card.Name);
  
        return GetBackCardFace(data);
    }
    public static CardFace GetBackCardFace(CollectibleData collectibleData)
    {
        if (collectibleData == null)
            return CardFace.Front;
        // Item slots pick the back layout: Side and Front give the armor back, Hood and Top give
        // the weapon back. Any other slot is logged and falls back to Front, so no back is built.
        if (collectibleData is ItemData)
        {
            var itemData = (ItemData)collectibleData;
            switch (itemData.itemSlot)
            {
                case ItemSlot.Side:
                case ItemSlot.Front:
                    return CardFace.Back_Armor;
                case ItemSlot.Hood:
                case ItemSlot.Top:
                    return CardFace.Back_Weapon;
                default:
                    L.LogError("Invalid slot: " + itemData.itemSlot);
                    return CardFace.Front;
            }
        }
        else if (collectibleData is CarData)
            return CardFace.Back_Car;
        else if (collectibleData is TreasureData)
            return CardFace.Back_Treasure;
        else
            return CardFace.Front;
    }

    /// <summary>
    /// Tints the widget white when available and gray when not. It also rewrites every tweener
    /// frame's color, so a running tween keeps the same tint.
    /// </summary>
    public void SetAvailable(bool available)
    {
        var widget = GetComponent<BriteviaWidget>();
        if (widget != null)
        {
            var finalColor = available ? Color.white : Color.gray;

            widget.Color = finalColor;
            var tweener = GetComponent<BriteviaTweener>();
            if (tweener != null)
                Array.ForEach(tweener.frames, (frame) => frame.color = finalColor);
        }
    }
    // Collection page needs to be able to set the card data itself
    public void SetCardData(Inventory.Card card)
    {
        SetCardData(card, true);
    }

    /// <summary>
    /// Stores the card and flag, then makes sure a front face exists. The back is replaced only
    /// when its CardFace type differs from the last one built. For example, going from a Hood item
    /// to another Top item keeps the weapon back, but going to a Side item creates an armor back
    /// and destroys the old one.
    /// </summary>
    public void SetCardData(Inventory.Card card, bool showComparison)
    {
        this.card = card;
        this.showComparison = showComparison;

        // The card field is already updated before this early return; only the current face is
        // hidden.
        if (card == null || card.CollectibleData == null)
        {
            SetVisible(false);
            return;
        }
        SetVisible(true);
        // Make sure we have a front side
        GameObject frontGameObject;
        if (cardFront == null)
        {
            frontGameObject = Instantiate(CardFace.Front);
            if (frontGameObject == null)
            {
                // Missing a prefab most likely.
                SetVisible(false);
                return;
            }
            // A newly created face starts active only if it is going to be the visible one.
            frontGameObject.SetActiveRecursively(showingFront);
        }
        else
        {
            frontGameObject = cardFront.gameObject;
        }
        cardFront = frontGameObject.GetComponent<ItemCard_Front>();
        // Flip requests from the front's own controls come back to OnFlip.
        cardFront.AddFlip(OnFlip);
        if (showingFront)
            currentFace = frontGameObject;
        else
            nextFace = frontGameObject;
        cardFront.SetCardData(card, showComparison);


        // Do the same for the back side
        GameObject otherGameObject;
        var backCardType = GetBackCardFace(card);
        var backChanged = false;
        // A null cardBackType means no back has been built yet, so the first call always creates
        // one.
        if (cardBackType == null || cardBackType != backCardType)
        {
            backChanged = true;
            otherGameObject = CreateCardBack(card);

            if (otherGameObject != null)
                otherGameObject.SetActiveRecursively(showingFront ? false : true);
            // The remembered type is updated even when CreateCardBack returned null, for example
            // when the card's data has no back type.
            cardBackType = backCardType; // keep track
        }
        else
        {
            otherGameObject = cardBack != null ? cardBack.gameObject : null;
        }
        cardBack = (otherGameObject == null) ? null : otherGameObject.GetComponent<ItemCard_Back>();
        if (cardBack != null)
            cardBack.AddFlip(OnFlip);
        if (showingFront)
        {
            if (backChanged)
            {
                // In the editor the old back is removed at once with DestroyImmediate; at runtime
                // Destroy defers removal to the end of the frame.
                if (Application.isEditor)
                    DestroyImmediate(nextFace);
                else
                    Destroy(nextFace);
            }
            // With the front showing, the back lives in the hidden slot.
            nextFace = otherGameObject;
        }
        else
        {
            if (backChanged)
            {
                if (Application.isEditor)
                    DestroyImmediate(currentFace);
                else
                    Destroy(currentFace);
            }
            // With the back showing, the new back replaces whatever was visible.
            currentFace = otherGameObject;
        }
        if (cardBack != null)
            cardBack.SetCardData(card, showComparison);
    }
    // Collection page needs to be able to set the collectible data itself.
    public void SetCardData(CollectibleData collectibleData)
    {
        SetCardData(collectibleData, true);
    }

    /// <summary>
    /// Builds a card from the collectible's name and Inventory.InvalidGuid, so it is not tied to
    /// any owned inventory entry. It otherwise follows the same front-then-back steps as the
    /// Inventory.Card overload, without the early hide for missing data.
    /// </summary>
    public void SetCardData(CollectibleData collectibleData, bool showComparison)
    {
        this.card = new Inventory.Card(collectibleData.name, Inventory.InvalidGuid);
        this.showComparison = showComparison;

        // Make sure we have a front side
        GameObject frontGameObject;
        if (cardFront == null)
        {
            frontGameObject = Instantiate(CardFace.Front);
            frontGameObject.SetActiveRecursively(showingFront);
        }
        else
        {
            frontGameObject = cardFront.gameObject;
        }
        cardFront = frontGameObject.GetComponent<ItemCard_Front>();
        cardFront.AddFlip(OnFlip);
        if (showingFront)
            currentFace = frontGameObject;
        else
            nextFace = frontGameObject;
        cardFront.SetCardData(collectibleData, showComparison);


        // Do the same for the back side
        GameObject otherGameObject = null;
        var backCardType = GetBackCardFace(collectibleData);
        bool backChanged = false;
        if (cardBackType == null || cardBackType != backCardType)
        {
            backChanged = true;
            otherGameObject = CreateCardBack(collectibleData);

            if (otherGameObject != null)
                otherGameObject.SetActiveRecursively(showingFront ? false : true);
            cardBackType = backCardType; // keep track
        }
        else
        {
            if (cardBack != null)
                otherGameObject = cardBack.gameObject;
        }
        if (otherGameObject != null)
        {
            cardBack = otherGameObject.GetComponent<ItemCard_Back>();
            cardBack.AddFlip(OnFlip);
        }
        else
        {
            cardBack = null;
        }
        if (showingFront)
        {
            if (backChanged)
            {
                if (Application.isEditor)
                    DestroyImmediate(nextFace);
                else
                    Destroy(nextFace);
            }
            nextFace = otherGameObject;
        }
        else
        {
            if (backChanged)
            {
                if (Application.isEditor)
                    DestroyImmediate(currentFace);
                else
                    Destroy(currentFace);
            }
            currentFace = otherGameObject;
        }

        if (cardBack != null)
            cardBack.SetCardData(collectibleData, showComparison);
    }

    /// <summary>
    /// When the front is visible, the front animates the change itself. When the front is hidden,
    /// it is fully refreshed instead, with the last showComparison setting.
    /// </summary>
    public void UpdateCardData(Inventory.Card card)
    {
        if (currentFace == cardFront.gameObject)
        {
            cardFront.UpdateCardData(card);
        }
        else
        {
            cardFront.SetCardData(card, showComparison);
        }
    }

    /// <summary>
    /// Only the visible face is toggled; the hidden face keeps its own state.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (currentFace != null)
        {
            currentFace.SetActiveRecursively(visible);
        }
    }
    /// <summary>
    /// Reversed sense: showing the sale hides the current face.
    /// </summary>
    public void SetSaleVisible(bool visible)
    {
        if (currentFace != null)
        {
            currentFace.SetActiveRecursively(!visible);
        }
    }

    /// <summary>
    /// Listeners run before the Close state destroys this GameObject.
    /// </summary>
    public void OnClose()
    {
        if (OnCloseEvent != null)
        {
            OnCloseEvent();
        }
        menu.SetState("Close");
    }

    public void OnFlip()
    {
        if (flipEnabled)
            menu.SetState("Flip");
    }

    public void SetFlipEnabled(bool enabled)
    {
        flipEnabled = enabled;
    }
    private void Close()
    {
        Destroy(gameObject);
    }
	
	
	private void InitFlip()
	{
        flipTimer		= 0f;
	}
	
	/// <summary>
	/// Shrinks the visible face along x with an ease-in-out sine curve until flipTime has passed.
	/// With flipTime 0.1 and flipTimer 0.05, the eased value is 0.5, so the x scale is 0.5. Once
	/// time is up, the faces swap slots, only the new current face is activated, showingFront
	/// flips, and the state machine moves on to FlipOut.
	/// </summary>
	private void UpdateFlip()
	{
		flipTimer += Time.deltaTime;
		
        if (flipTimer >= flipTime)
		{
            var tempFace = currentFace;
            currentFace = nextFace;
            nextFace    = tempFace;


            // Both faces are left at zero height here. FlipOut rewrites the current face's scale
            // on its next frame.
            var newScale = new Vector3(1.0f, 0.0f, 0.0f);
            nextFace.transform.localScale = newScale;
            currentFace.transform.localScale = newScale;

            currentFace.SetActiveRecursively(true);
            nextFace.SetActiveRecursively(false);
			showingFront = !showingFront;
			menu.GotoNextState();
		}
		else
		{
			BriteviaInterpolate.Function easeFunction = BriteviaInterpolate.Ease(BriteviaInterpolate.EaseType.EaseInOutSine);
			
			float scale = 1.0f - easeFunction(0f, 1f, flipTimer, flipTime);
            currentFace.transform.localScale = new Vector3(scale, 1f, 1f);
		}
	}
	
	private void InitFlipOut()
	{
		
        flipTimer = 0f;
	}
	
	private void UpdateFlipOut()
	{
		flipTimer += Time.deltaTime;
		
        // Idle is requested here, but the scale below is still written this frame so the face ends
        // at its final width.
        if (flipTimer >= flipTime)
		{
			menu.SetState("Idle");
		}
		
		
        BriteviaInterpolate.Function easeFunction = BriteviaInterpolate.Ease(BriteviaInterpolate.EaseType.EaseInOutSine);
        float scale = 1.0f;
        // With a flipTime of 0, the face snaps to full width instead of being eased over no time.
        // UpdateFlip needs no such guard, because its timer check succeeds on the first frame.
        if (flipTime != 0)
            scale = easeFunction(0f, 1f, flipTimer, flipTime);
        currentFace.transform.localScale = new Vector3(scale, 1f, 1f);
	}

    /// <summary>
    /// Returns null when the card's name has no collectible data, so the card is left without a
    /// back.
    /// </summary>
    GameObject CreateCardBack(Inventory.Card equippedData)
    {
        // Get the currently equipped item.
        var collectibleData = GameData.Find<CollectibleData>(equippedData.Name);
		if ( collectibleData == null )
		{
			// data not found we likely just deleted an item so show nothing.
			return( null );
		}
		
        var obj = CreateCardBack(collectibleData);
       
        return obj;
    }
    /// <summary>
    /// Front is the "no back" result from GetBackCardFace, so nothing is created for it.
    /// </summary>
    GameObject CreateCardBack(CollectibleData collectibleData)
    {
        var cardFace = GetBackCardFace(collectibleData);
        if (cardFace == CardFace.Front)
            return null;
        var obj = Instantiate(cardFace);


        return obj;
    }

    /// <summary>
    /// Only Front and non-Front are told apart: every back type uses the same backPrefab. The copy
    /// is parented to this card at local origin and unit scale, and null is returned if the prefab
    /// is not assigned.
    /// </summary>
    GameObject Instantiate(CardFace face)
    {
        GameObject prefab = (face == CardFace.Front) ? frontPrefab : backPrefab;
        if (prefab == null)
        {
            return null;
        }
        var obj = (GameObject)GameObject.Instantiate(prefab);
        obj.transform.parent = gameObject.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        return obj;
    }
 
}
