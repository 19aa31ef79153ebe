/// <summary>Crew member record. Add entries to <see cref="CrewMembers"/> to extend the crew.</summary>
public class CrewMemberData {
    /// <summary>
    /// Every field is a display string or string array. Measurements such as heightCm and weightKg,
    /// and all dates, are held as text rather than numbers, so nothing here validates or formats
    /// them.
    /// </summary>
    public string  fullName;
    public string  rank;
    public string  role;
    public string  serviceNumber;
    public string  securityClearance;
    public string  dateOfBirth;
    public string  homeColony;
    public string  bloodType;
    public string  heightCm;
    public string  weightKg;
    public string  emergencyContact;
    public string  awokenDate;
    public string  timeInHibernation;
    /// <summary>
    /// The array fields hold one display line per entry and have no default, so an instance built
    /// without setting them leaves them null.
    /// </summary>
    public string[] reasonsForAwakening;
    public string[] serviceRecordEntries;
    public string[] hobbies;
    /// <summary>
    /// personalNotes and psychProfile are single free-text paragraphs, unlike the list fields
    /// around them.
    /// </summary>
    public string  personalNotes;
    public string[] medicalNotes;
    public string  psychProfile;
    public string[] commendations;
}

/// <summary>
/// Static crew registry.
/// </summary>
public static class CrewMembers {
    /// <summary>
    /// The one registry entry, built with an object initializer. The static readonly field cannot
    /// be reassigned, but the fields of the object it holds remain public and writable. The crew
    /// list screen compares this entry's fullName with its names to mark the active row.
    /// </summary>
    public static readonly CrewMemberData OzzyMandiaz = new CrewMemberData {
        fullName           = "Ozzy Mandiaz",
        rank               = "Chief Engineer",
        role               = "Systems Engineering & Life Support",
        serviceNumber      = "SCE-7741-M",
        securityClearance  = "Level 4 — Senior",
        dateOfBirth        = "2041.3.22",
        homeColony         = "New Seville, Mars Colony 3",
        bloodType          = "O+",
        heightCm           = "182",
        weightKg           = "81",
        emergencyContact   = "Lena Mandiaz (spouse) — New Seville",
        awokenDate         = "2154.8.10  02:47",
        timeInHibernation  = "112 years 3 months 4 days",
        reasonsForAwakening = new[] {
            "Anomalous shipboard activity",
            "Automation unresolvable problems"
        },
        serviceRecordEntries = new[] {
            "2061 — Graduated top of class, Martian Engineering Institute",
            "2063 — Assigned to MSV Copernicus, Junior Systems Tech",
            "2067 — Promoted to Senior Engineer after cascading life support failure repair",
            "2071 — Led retrofitting of dual-redundant O2 cycling arrays on Copernicus",
            "2074 — Transferred to Project Exodus crew, pre-launch systems lead",
            "2080 — Completed full systems audit on Exodus vessel. Cleared for departure.",
            "2080.11.3 — Entered hibernation on Exodus departure"
        },
        hobbies = new[] {
            "Amateur xenobotany",
            "Chess (rated 2104 pre-departure)",
            "Guitar — classical and flamenco",
            "Cooking — Martian-Andalusian fusion"
        },
        personalNotes =
            "Known for exceptional calm under pressure. Keeps a handwritten logbook. " +
            "Requests assignment near hydroponics bay if crew rotation permits.",
        medicalNotes = new[] {
            "Pre-departure checkup passed all metrics (2080.10.15)",
            "Mild arrhythmia noted on hibernation entry — monitored, stable",
            "Post-hibernation wake: slight disorientation (expected), cleared within 6 hours"
        },
        psychProfile =
            "Highly stable personality index (94th percentile). " +
            "Strong sense of duty, low anxiety baseline. " +
            "Sociable — recommended for morale duties if situation permits. " +
            "Minor grief response noted re: family separation; counselled pre-departure.",
        commendations = new[] {
            "Martian Systems Excellence Award — 2067",
            "Copernicus Crew Citation for Life Support Recovery — 2067",
            "Project Exodus Pre-Flight Safety Medal — 2080"
        }
    };
}
