// Makes up the crew in storage: crew numbers run from 1 to the 5,000,000,000 humans aboard, and a crew number always
// gives the same bio.
public static class CrewGenerator
{
    const ulong CrewCount = Constants.humansOnBoard;
    // The ship left on 2080.11.3 (CrewMembers): ages are counted to then.
    const int DepartureYear = 2080, DepartureMonth = 11, DepartureDay = 3;
    const int MinAge = 18, MaxAge = 70;
    const ulong Golden = 0x9E3779B97F4A7C15UL; // splitmix64's step

    static readonly string[] femaleNames = {
        "Amara", "Anya", "Beatriz", "Chiara", "Dalia", "Elena", "Farah", "Greta", "Hana", "Ingrid", "Jia", "Kalani",
        "Leila", "Mei", "Nadia", "Olga", "Priya", "Rosa", "Sofia", "Tala", "Uma", "Valeria", "Yuki", "Zainab",
    };
    static readonly string[] maleNames = {
        "Ahmed", "Bruno", "Carlos", "Dmitri", "Emeka", "Felix", "Goran", "Hiro", "Isaac", "Jamal", "Kenji", "Lars",
        "Mateo", "Nikhil", "Omar", "Pavel", "Quentin", "Rajesh", "Samuel", "Tomas", "Viktor", "Wei", "Yusuf", "Zoltan",
    };
    static readonly string[] surnames = {
        "Abara", "Andersen", "Brenner", "Castillo", "Chen", "Dubois", "Eriksson", "Fernández", "Gallagher", "Haddad",
        "Ivanova", "Jensen", "Kowalski", "Lindqvist", "Mensah", "Nakamura", "Novak", "Okonkwo", "Petrov", "Quispe",
        "Rahman", "Sato", "Schmidt", "Sharma", "Tanaka", "Oduya", "Varga", "Voss", "Williams", "Xu", "Yilmaz", "Zhang",
    };
    static readonly string[] jobs = {
        "Hydroponics technician", "Structural engineer", "Nurse", "Teacher", "Geologist", "Welder", "Botanist",
        "Software engineer", "Electrician", "Cook", "Physician", "Pilot", "Miner", "Water reclamation technician",
        "Architect", "Farmer", "Chemist", "Mechanic", "Surveyor", "Biologist", "Midwife", "Carpenter",
    };

    // A crew number, spread evenly over the crew, for any seed.
    public static ulong RandomCrewNumber(ulong seed)
    {
        // Gives a number from 1 to CrewCount, so 0 is never a crew number.
        return Mix(seed + Golden) % CrewCount + 1;
    }

    public static CrewBio Generate(ulong crewNumber)
    {
        ulong state = crewNumber;
        // Each draw steps the state by Golden and mixes it, starting from the crew number. The
        // order of the draws fixes which value feeds which field, so adding or moving a draw
        // changes every bio.
        int next(int count) => (int)(Mix(state += Golden) % (ulong)count);

        bool female = next(2) == 0;
        string first = female ? femaleNames[next(femaleNames.Length)] : maleNames[next(maleNames.Length)];
        string last = surnames[next(surnames.Length)];
        int age = MinAge + next(MaxAge - MinAge + 1);
        int month = 1 + next(12);
        // Days only run to 28, so every month has them.
        int day = 1 + next(28);
        bool birthdayAfterDeparture = month > DepartureMonth || (month == DepartureMonth && day > DepartureDay);
        // A birthday after the departure day in its year means one year earlier: age 30 with a
        // birthday in month 12 gives DepartureYear - 31.
        int year = DepartureYear - age - (birthdayAfterDeparture ? 1 : 0);
        return new CrewBio {
            crewNumber = crewNumber,
            name = first + " " + last,
            gender = female ? "Female" : "Male",
            birthdate = $"{year}.{month}.{day}",
            age = age,
            siblings = next(5),
            job = jobs[next(jobs.Length)],
        };
    }

    // splitmix64's finaliser: every bit of the input stirs every bit of the output.
    static ulong Mix(ulong z)
    {
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }
}
