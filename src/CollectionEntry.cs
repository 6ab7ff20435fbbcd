/*
 * One card in the collection list. It shows a collectible's localized name, flavor text and
 * unlocked icon when the profile owns the collectible, and question marks with the locked icon
 * otherwise. It forwards taps to a handler object by SendMessage. Data set before the first Update
 * is only stored, and that Update applies it.
 */
using UnityEngine;

public class CollectionEntry : MonoBehaviour
{
    public BriteviaText numberText;
    public BriteviaText nameText;
    public BriteviaText descriptionText;
    public BriteviaSprite iconSprite;
    public BriteviaHotspot hotspot;

    private CollectibleData data;
    private GameObject handler;
    private string methodName;
    private bool shownAsCollected;
    /// <summary>
    /// Stays true until the first Update, so SetCardData calls made right after Instantiate only
    /// store the data.
    /// </summary>
    private bool firstUpdate = true;

    void Update ()
    {
        if (firstUpdate) {
            firstUpdate = false;
            SetCardData(CollectibleData);
        }
    }

    public CollectibleData CollectibleData
    {
        get { return data; }
        private set { data = value; }
    }

    public bool ShownAsCollected
    {
        get { return shownAsCollected; }
    }

    public void SetCardData(CollectibleData data)
    {
        if (data == null)
            return;

        // Defers the text and icon work to the call in Update.
        if (firstUpdate)
        {
            CollectibleData = data;
            return;
        }

        if (Profile.HasCollectible(data.name))
        {
            nameText.SetLocText(data.fancyName, data.fancyNameLocalized);
            descriptionText.SetLocText(data.flavorText, data.flavorTextLocalized);
            iconSprite.Texture = (Texture2D)data.iconUnlocked;
            // Records which face is displayed, so Collection_V2 can refresh entries whose
            // ownership has changed.
            shownAsCollected = true;
        }
        else
        {
            nameText.Text = "?????????????";
            descriptionText.Text = string.Empty;
            iconSprite.Texture = (Texture2D)data.iconLocked;
            shownAsCollected = false;
        }

        CollectibleData = data;
    }

    public void SetCardData(Inventory.Card card)
    {
        SetCardData(GameData.Find<CollectibleData>(card.Name));
    }

    public void SetSelectHandler(GameObject handler, string methodName)
    {
        this.handler = handler;
        this.methodName = methodName;
    }

    public void EntrySelected()
    {
        if (data == null || handler == null || string.IsNullOrEmpty(methodName))
            return;

        // Passes this entry as the argument to the named method on the handler object's
        // components.
        handler.SendMessage(methodName, this);
    }
}
