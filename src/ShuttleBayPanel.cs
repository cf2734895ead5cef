using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShuttleBayPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    public ShuttleListItem shuttleItemPrefab;
    public FactionItem factionItemPrefab;
    public ScrollRect factionListScrollRect;
    public RectTransform shuttleListRoot;
    public Button btnClose;

    public int focusFactionId; //Used  to set the initial location of the scroll upon panel entry

    public UIPanel openingContext; // used to remember where this was opened from and reopen that on close

    List<ShuttleListItem> _shuttleListItems = new List<ShuttleListItem>();
    List<FactionItem> _factionItems = new List<FactionItem>();

    public void Start()
    {
        openingContext = null;
        focusFactionId = 0;

        btnClose.onClick.AddListener(() =>
        {
            OnCloseClick();
        });

        shuttleListRoot.ClearChildren();

        //Create faction items
        for( int i = 0; i < 20; i++ )
        {
            AddFactionItem();
        }

        //Create shuttle items
        for( int i = 0; i < 10; i++ )
        {
            AddShuttleItem();
        }
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        //We need to listen for changes
        Account.Instance.character.ShuttleBaysChanged += OnShuttlesChanged;
        Account.Instance.character.ShuttlesChanged += OnShuttlesChanged;

        UpdateShuttleAndFactionDisplay();
        SetInitialScrollLocation();
    }

    protected override void OnExit()
    {
        base.OnExit();

        Account.Instance.character.ShuttlesChanged -= OnShuttlesChanged;
        Account.Instance.character.ShuttleBaysChanged -= OnShuttlesChanged;
        openingContext = null;
    }

    public void OnShuttlesChanged()
    {
        StartCoroutine(UpdateShuttleListNextFrame());
    }

    IEnumerator UpdateShuttleListNextFrame()
    {
        //This prefents an ordering issue when deploying shuttles, where risk adjusting would sometimes move after the animations
        yield return new WaitForEndOfFrame();
        AddItemsIfNecessary();
        yield return new WaitForEndOfFrame();
        UpdateShuttleAndFactionDisplay();
    }

    /// <summary>
    /// This lists both shuttles and factions
    /// </summary>
    void UpdateShuttleAndFactionDisplay()
    {
        //Adds items to the list when the amount of factions grows
        if ( Account.Instance.character.factions.Count > _factionItems.Count )
        {
            int missingFactionItems = Account.Instance.character.factions.Count - _factionItems.Count;
            for ( int i = 0; i < missingFactionItems; i++ )
            {
                AddFactionItem();
            }
        }

        //Now properly set each item
        var itemsIt = _factionItems.GetEnumerator();

        FactionItem item;
        for ( int j = 0; j < Account.Instance.character.factions.Count; j++ )
        {
            Faction faction = Account.Instance.character.factions[j];
            if ( itemsIt.MoveNext() )
            {
                item = itemsIt.Current;
                item.Show( faction );

                //Make undiscocovered factions low priority AND make them always appear last to more easily sort the list below
                if ( !faction.discovered )
                {
                    item.transform.SetAsLastSibling();
                }
                else
                {
                    Item shuttleToken = Account.Instance.character.FindItemByArchetypeId( faction.shuttle_token_id );

                    if ( shuttleToken != null )
                    {
                        //We want the shuttle bay completed or expired factions to be shown first. Put these at the top of the list (but not undiscovered)
                        item.transform.SetAsFirstSibling();
                    }
                }

                item.gameObject.SetActive( true );
            }
            else
            {
                throw new System.Exception( "Not enough Faction Items created on Faction Page" );
            }
        }
        //Disable the exsessive faction items
        while ( itemsIt.MoveNext() )
        {
            item = itemsIt.Current;
            item.gameObject.SetActive( false );
        }

        List<Shuttle> shuttles = Account.Instance.character.AllShuttles();
        //Adds items to the list when the amount of shuttles grows
        if ( shuttles.Count > _shuttleListItems.Count )
        {
            int missingShuttleItems = shuttles.Count - _shuttleListItems.Count;
            for ( int i = 0; i < missingShuttleItems; i++ )
            {
                AddShuttleItem();
            }
        }


        //So we can set the priority of items after, but acheive it all here. This is what was easiest to code up at the time
        var shuttlesIt = shuttles.GetEnumerator();
        var itemsListIt = _shuttleListItems.GetEnumerator();
        List<ShuttleListItem> doAfter = new List<ShuttleListItem>();

        //set the priority of the first several items (cold start)
        ShuttleListItem listItem;
        while ( shuttlesIt.MoveNext() )
        {
            if ( itemsListIt.MoveNext() )
            {
                listItem = itemsListIt.Current;
                listItem.gameObject.SetActive( true );
                listItem.ShowShuttle( shuttlesIt.Current );
                listItem.transform.SetAsFirstSibling();

                if ( shuttlesIt.Current.state == Shuttle.State.InProcess || shuttlesIt.Current.state == Shuttle.State.Completed )
                {
                    doAfter.Add( listItem );
                }
            }
            else
            {
                throw new System.Exception( "Not enough Shuttle List Items created on Faction Page" );
            }
        }
        //Disable the exsessive shuttle items
        while ( itemsListIt.MoveNext() )
        {
            listItem = itemsListIt.Current;
            listItem.gameObject.SetActive( false );
        }

        // In process and completed shuttles are moved to the very top of the list
        // This can't be done in the loop above, because the shuttles need to be placed in the list in a certain order first

        foreach ( var shuttle in doAfter )
        {
            shuttle.transform.SetAsFirstSibling();
        }
    }

    public void ShowTransmissions()
    {
    }

    /// <summary>
    /// Instantiates a new faction item on the list.
    /// </summary>
    /// <returns> The reference to the newly instantiated item </returns>
    FactionItem AddFactionItem()
    {
        FactionItem item = Object.Instantiate( factionItemPrefab );
        item.transform.SetParent( shuttleListRoot );
        item.transform.localScale = Vector3.one;
        _factionItems.Add( item );
        return item;
    }

    /// <summary>
    /// Instantiates a new shuttle on the list.
    /// </summary>
    /// <returns> The reference to the newly instantiated item </returns>
    ShuttleListItem AddShuttleItem()
    {
        ShuttleListItem item = Object.Instantiate( shuttleItemPrefab );
        item.transform.SetParent( shuttleListRoot );
        item.transform.localScale = Vector3.one;
        _shuttleListItems.Add( item );
        return item;
    }

    /// <summary>
    /// Will check if we have enough items in the lists, and make and add new ones if not enough are there
    /// </summary>
    private void AddItemsIfNecessary()
    {
        //Adds items to the list when the amount of factions grows
        if ( Account.Instance.character.factions.Count > _factionItems.Count )
        {
            int missingFactionItems = Account.Instance.character.factions.Count - _factionItems.Count;
            for ( int i = 0; i < missingFactionItems; i++ )
            {
                AddFactionItem();
            }
        }

        List<Shuttle> shuttles = Account.Instance.character.AllShuttles();
        //Adds items to the list when the amount of shuttles grows
        if ( shuttles.Count > _shuttleListItems.Count )
        {
            int missingShuttleItems = shuttles.Count - _shuttleListItems.Count;
            for ( int i = 0; i < missingShuttleItems; i++ )
            {
                AddShuttleItem();
            }
        }
    }

    /// <summary>
    /// Scrolls to an initial location to the faction item for the faction given in focusFactionId.
    /// </summary>
    private void SetInitialScrollLocation()
    {
        if(focusFactionId != 0 )
        {
            FactionItem targetItem = null;
            var factionIt = _factionItems.GetEnumerator();
            ResetFactionFocusHighlights();
            while ( factionIt.MoveNext() )
            {
                if ( factionIt.Current.isActiveAndEnabled && factionIt.Current.GetCurrentFactionID() == focusFactionId  )
                {
                    targetItem = factionIt.Current;
                    break;
                }
            }

            if(targetItem != null)
            {
                RectTransform rectObj = targetItem.gameObject.GetComponent<RectTransform>();
                CenterToItem( rectObj );
                targetItem.SetFocusHighlight( true );
            }
            focusFactionId = 0;
        } else
        {
            ResetFactionFocusHighlights();
            factionListScrollRect.horizontalNormalizedPosition = 0;
        }
    }

    /// <summary>
    /// Resets the faction highlights
    /// </summary>
    public void ResetFactionFocusHighlights()
    {
        var factionIt = _factionItems.GetEnumerator();
        while ( factionIt.MoveNext() )
        {
            if ( factionIt.Current != null )
            {
                factionIt.Current.SetFocusHighlight( false );
            }
        }
    }

    /// <summary>
    /// Scrolls the faction list so that the given item comes into view
    /// </summary>
    /// <param name="obj">Must be a rect transform belonging to the scroll</param>
	public void CenterToItem( RectTransform obj )
    {
        float centeringLocation;
        RectTransform scrollItem = factionListScrollRect.content;
        Transform itemHolder = scrollItem.transform;

        int count = 0; //Approx the amount of visible items in the scroll view

        for ( int i = 0; i < itemHolder.childCount; i++ )
        {
            Transform child = itemHolder.GetChild( i );
            if ( child.gameObject.activeSelf )
            {
                count++;
            }
        }

        //Centers the given object
        centeringLocation = (float)obj.GetSiblingIndex() / (float)count;
        factionListScrollRect.horizontalNormalizedPosition = centeringLocation;
    }

    public void OnCloseClick()
    {
        focusFactionId = 0;
        ResetFactionFocusHighlights();
        UIPanel opener = openingContext;
        Close();
        if ( opener != null )
        {
            opener.Open();
        }
    }
}
