/// <summary>
/// Plain prop behaviour bound to the SourceMatter prototype, with no added logic.
/// </summary>
public class SourceMatterBehaviour : PropBehaviour
{
    public SourceMatterBehaviour() : base(PropPrototypeId.SourceMatter)
    {
    }
}
