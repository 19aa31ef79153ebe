/// <summary>
/// Sector panel behaviour fixed to the 2x2 panel cover prototype.
/// </summary>
public class PanelCover2x2Behaviour : SectorPanel
{
    public PanelCover2x2Behaviour() : base(PropPrototypeId.PanelCover2x2)
    {
    }
}
