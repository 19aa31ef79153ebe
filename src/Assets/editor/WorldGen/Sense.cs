namespace SandboxGen
{
    // Which way a simplex Row binds: equal to, at most or at least its right hand side.
    public enum Sense
    {
        EQ,
        LE,
        GE,
    }
}
