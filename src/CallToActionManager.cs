using UnityEngine;
using System.Collections.Generic;

public class CallToActionManager
{
	// call to action located on the map, these represent an open item on the world map, such as an active quest marker or a dispute bubble
	private static CallToActionManager _instance;
	public static CallToActionManager instance
	{
		get
        {
			if (_instance == null)
				_instance = new CallToActionManager();
			return _instance;
		}
	}
	
	public static void Reset()
	{
		if(_instance != null)
		{
			_instance.all = new List<NavMapCallToAction>();
			_instance.prioritizedByLocation = new List<NavMapCallToAction>();
			_instance.currentIndex = -1;
		}
	}
	
	// entire unsorted list of all available call to actions
	public List<NavMapCallToAction> all = new List<NavMapCallToAction>();
	
	// sorted by location, so quests on minor poi's will only be accessible if no major poi quests are on the same square
	public List<NavMapCallToAction> prioritizedByLocation = new List<NavMapCallToAction>();

	// index of currently selected call to action
	private int currentIndex = -1;
	public event System.Action CurrentIndexChanged;
	public event System.Action NotificationCountChanged;
	
	public enum Direction
	{
		Previous,
		Next
	}
	
	public void SetSortedCallsToAction()
	{
		// grab current call to action
		NavMapCallToAction current = null;
		if (currentIndex != -1 && all.Count != 0)
        {
			current = all[currentIndex];
		}
		
		// gather all call to action
		all = CollectAndReconcileVisits();
		
		// sort all call to actions by type, then state, then id
		all.Sort(delegate(NavMapCallToAction p1, NavMapCallToAction p2)
		{
			int comparison = p1.externalType.CompareTo(p2.externalType);
			if (comparison != 0)
				return comparison; // type
			
			comparison = p1.state.CompareTo(p2.state);
			if (comparison != 0)
				return comparison; // state
				
			return p1.id.CompareTo(p2.id); // id
		});
		
		// set the current index to the currently selected call to action
		if (current != null)
        {
			int index = all.FindIndex(poi => poi.externalType == current.externalType && poi.id == current.id);
			if (index != -1)
            {
				currentIndex = index;
			}
			else
            {
				currentIndex = -1;
			}
		}
		
		DispatchEvent(NotificationCountChanged);


		// sorted by location, so quests on minor poi's will only be accessible if no major poi quests are on the same square
		List<NavMapCallToAction> locationSorted = new List<NavMapCallToAction>(all);
		locationSorted.Sort(delegate(NavMapCallToAction p1, NavMapCallToAction p2) {
			int comparison = p1.position.x.CompareTo(p2.position.x);
			if( comparison != 0 )
				return comparison; // x
			
			return p1.position.y.CompareTo(p2.position.y); // y
		});
		
		prioritizedByLocation = new List<NavMapCallToAction>();
		NavMapCallToAction last = null;
		foreach(NavMapCallToAction poi in locationSorted)
		{
			if(last == null || poi.position.x != last.position.x || poi.position.y != last.position.y)
			{
				prioritizedByLocation.Add(poi);
			}
			else if(prioritizedByLocation[prioritizedByLocation.Count - 1].state > poi.state)
			{
				prioritizedByLocation[prioritizedByLocation.Count - 1] = poi;
			}
			
			last = poi;
		}
	}
	
	List<NavMapCallToAction> CollectAndReconcileVisits()
	{
		List<NavMapCallToAction> c2as = new List<NavMapCallToAction>();

		// collect dispute bubbles
		List<Dispute> disputes = Account.Instance.character.GetKnownDisputes();
		foreach (Dispute d in disputes)
        {
			c2as.Add(new NavMapCallToAction(d));
		}

        // shuttle adventures
        foreach (ShuttleAdventure sa in Account.Instance.character.shuttle_adventures)
        {
            c2as.Add(new NavMapCallToAction(sa));
        }

		// quests & milestones
		List<Mission> missions = Account.Instance.character.GetActiveMissions();
		foreach( Mission m in missions )
		{
			if( m.dispute_id == 0 )
			{
				if(m.episode_title != null)
				{
					c2as.Add( new NavMapCallToAction( m ) );
				}
				else if(m.current_quest != null && m.current_quest.status != Quest.Status.Completed && m.current_quest.placeSymbol != null)
				{
					c2as.Add( new NavMapCallToAction( m.current_quest ) );
				}
			}
			
		}
		
		// other freestanding Quests
		foreach(Quest q in Account.Instance.character.freestandingQuests)
		{
			if(q.status != Quest.Status.Completed && q.placeSymbol != null)
			{
				c2as.Add(new NavMapCallToAction(q));
			}
		}
		
		// make sure we maintain visited state
		foreach(NavMapCallToAction c2a1 in c2as)
		{
			NavMapCallToAction c2a = c2a1;
			NavMapCallToAction beforeReload = all.Find( x => x.externalType == c2a.externalType && x.externalId == c2a.externalId );
			if( beforeReload != null )
			{
				c2a.visited = beforeReload.visited;
			}
		}
		
		return c2as;
	}
	
	public void ResetCurrentIndex()
	{
		currentIndex = -1;
	}
	
	public NavMapCallToAction LocateCallToAction(Direction direction = Direction.Next)
	{
		if(all.Count == 0)
			return null;
			
		switch(direction)
		{
		case Direction.Next:
			++currentIndex;
			currentIndex %= all.Count;
			break;
		case Direction.Previous:
			if( currentIndex == 0 || currentIndex == -1)
			{
				currentIndex = all.Count;
			}
			--currentIndex;
			break;
		}
		
		DispatchEvent(CurrentIndexChanged);
		
		NavMapCallToAction c2a = all[currentIndex];
		c2a.Visit();
		return c2a;
	}
	
	public int NumUnvisited()
	{
		int unvisitedNum = 0;
		for( int i = 0; i < all.Count; ++i )
		{
			if( !all[i].visited )
			{
				unvisitedNum++;
			}
		}
		return unvisitedNum;
	}
	
	public string PositionString()
	{
		int count = all != null ? all.Count : 0;
		string locateCount;
		if(currentIndex == -1)
        {
			locateCount = string.Format("({0})", count);
		}
		else
        {
			locateCount = string.Format("{0}/{1}", currentIndex + 1, count);
		}

        return LanguageManager.instance.GetValue("MapHUDNextPOI", locateCount);
	}
	
	void DispatchEvent(System.Action action)
	{
		if (action != null)
        {
			action();
		}
	}
	
	public static void DispatchNotificationChange()
	{
		instance.DispatchEvent(instance.NotificationCountChanged);
	}
}
