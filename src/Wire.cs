namespace SandboxGen
{
    // One pipe of a plan: from an output point of one instance to an input point of another, carrying a resource.
    public class Wire
    {
        /// <summary>
        /// These fields have no constructor or checks; each starts at 0 until set.
        /// </summary>
        public int fromInst, fromNode, fromPoint;
        public int toInst, toNode, toPoint;
        public int resource;
    }
}
