/// <summary>
/// Sector panel behaviour fixed to the 2x1 panel cover prototype.
/// </summary>
public class PanelCover2x1Behaviour : SectorPanel
{
    public PanelCover2x1Behaviour() : base(PropPrototypeId.PanelCover2x1)
    {
    }
}
