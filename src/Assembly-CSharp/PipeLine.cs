using System.Collections.Generic;

// A run of pipes as PipeSplineBehaviour draws it: the connection points along it in order, from one end through the
// intermediate joints (both points of each) to the other. A closed loop runs round joints only and closes on the joint
// it starts at, whose other point it leaves out.
public class PipeLine
{
    public List<ConnectionPointHandle> points = new List<ConnectionPointHandle>();
    public bool isClosedLoop;
}
