/// <summary>
/// Sector panel behaviour fixed to the 2x3 panel cover prototype.
/// </summary>
public class PanelCover2x3Behaviour : SectorPanel
{
    public PanelCover2x3Behaviour() : base(PropPrototypeId.PanelCover2x3)
    {
    }
}
