using System.Collections.Generic;

/// <summary>
/// Locks the sector map for the tutorial: the camera no longer follows input and only the listed
/// stars and places answer clicks. "lock": false lifts it.
/// </summary>
public class LockMapCommand : TutorialCommand
{
    public class MapLock
    {
        public List<string> stars = new List<string>();
        public List<string> pois = new List<string>();

        public bool StarLocked(string symbol)
        {
            return !stars.Contains(symbol);
        }

        public bool PoiLocked(string symbol)
        {
            return !pois.Contains(symbol);
        }
    }

    public bool locked = true;

    public List<string> stars;

    public List<string> pois;

    public LockMapCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("lock", ref locked);
        s.SerializeList("stars", ref stars);
        s.SerializeList("pois", ref pois);
    }

    public override void Execute(System.Action callback)
    {
        MapLock mapLock = null;
        if (locked)
        {
            mapLock = new MapLock();
            if (stars != null)
            {
                mapLock.stars.AddRange(stars);
            }
            if (pois != null)
            {
                mapLock.pois.AddRange(pois);
            }
        }
        SectorMapPanel.instance.mapLock = mapLock;
        callback();
    }
}
