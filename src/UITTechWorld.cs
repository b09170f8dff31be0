/// <summary>
/// Takes the technology from the world of a UIWorld page or from the planet of a UIPlanet page, and
/// otherwise returns null.
/// </summary>
public class UITTechWorld : UITTech {

    public override Technology Technology {
        get {
            return (PageUI is UIWorld) ? ((UIWorld)PageUI).WorldManager.World.Technology :
                (PageUI is UIPlanet) ? ((UIPlanet)PageUI).PlanetManager.Technology : null;
        }
    }
}
