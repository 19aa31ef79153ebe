// One of the crew in storage, as the Implant Reclaimer's screen shows them (made up by CrewGenerator from a crew number).
public class CrewBio
{
    public ulong crewNumber;
    public string name;
    public string gender;
    public string birthdate;   // year.month.day, as the crew records write it
    public int age;            // at departure
    public int siblings;
    public string job;
}
