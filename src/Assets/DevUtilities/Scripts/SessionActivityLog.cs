using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Tracks per-mode playing time, travelled distance and respawns, plus the time
/// spent in each menu, for the dev log.
///
/// Time is credited to the active tool only while no menu is open; while a menu
/// is open, time is credited to that menu instead.
///
/// At every save, the session totals are appended to
///   &lt;profile folder&gt;/session-activity-log.txt
/// with percentages. After a load, the totals are appended as well and then all
/// session data is cleared, so a later save logs only what happened since the load.
/// </summary>
public class SessionActivityLog
{
    /// <summary>
    /// Totals for one mode key. Entries live until Clear, so a mode that comes back later keeps
    /// adding to the same totals.
    /// </summary>
    private class ModeStats
    {
        public double seconds;
        public float metres;
        public int respawns;
    }

    private const int MENU_COUNT = 3;

    private readonly Dictionary<string, ModeStats> modeStats = new Dictionary<string, ModeStats>();
    private readonly double[] menuSeconds = new double[MENU_COUNT];   // time the session spent in each menu
    /// <summary>
    /// Only meaningful while the matching menuOpen flag is set. Flush moves it forward so no
    /// stretch is counted twice.
    /// </summary>
    private readonly double[] menuOpenedAt = new double[MENU_COUNT];  // Now() value when currently-open period began
    private readonly bool[] menuOpen = new bool[MENU_COUNT];
    /// <summary>
    /// Mode time is credited only while this is zero. OnMenuState ignores repeated reports, so it
    /// stays equal to the number of true flags.
    /// </summary>
    private int openMenuCount;                                        // how many menus are currently open

    /// <summary>
    /// Null means no mode is active; trackedStats is then null too and nothing is credited.
    /// </summary>
    private InteractionMode trackedMode;      // last mode seen in Tick
    private ModeStats trackedStats;           // cached for the active mode
    private Vector3 segmentStartPos;
    /// <summary>
    /// A segment whose start is pending: <see cref="OnPlayerJump"/> credits the
    /// completed stretch and sets this; the next <see cref="Tick"/> starts the new
    /// segment at the player's position then. Time keeps running through the gap.
    /// </summary>
    private bool segmentStartPending;
    private Vector3 lastPos;                  // updated from every Tick
    private double lastAccrue;                // timestamp of last time accrual

    private double sessionStart = Now();

    private static double Now()
    {
        return Time.realtimeSinceStartupAsDouble;
    }

    private static string LogPath
    {
        get
        {
            return Path.Join(Constants.profileFolder, "session-activity-log.txt");
        }
    }

    /// <summary>
    /// Called with the mode chosen this frame and the player's current position.
    /// Opens a new segment when the tool changes.
    /// </summary>
    public void Tick(InteractionMode mode, Vector3 playerPos)
    {
        AccrueTime(Now());
        lastPos = playerPos;

        // The old mode has just been credited with time up to now. Its segment is measured to this
        // position before the new mode takes over.
        if (mode != trackedMode)
        {
            EndSegment(playerPos);
            trackedMode = mode;
            trackedStats = mode == null ? null : StatsFor(mode);
            segmentStartPos = playerPos;
            segmentStartPending = false;
        }
        else if (segmentStartPending)
        {
            // After a jump, the new segment starts where the player is on the first Tick after it,
            // so the jump itself adds no distance.
            segmentStartPos = playerPos;
            segmentStartPending = false;
        }
    }

    /// <summary>
    /// Credits the straight-line distance from the segment start to
    /// <paramref name="currentPos"/> and leaves the next segment's start pending
    /// until the next <see cref="Tick"/>.
    /// </summary>
    public void OnPlayerJump(Vector3 currentPos)
    {
        // A second jump before the next Tick adds nothing, because the segment was already
        // credited up to the first one.
        if (trackedStats == null || segmentStartPending)
        {
            return;
        }

        trackedStats.metres += Vector3.Distance(segmentStartPos, currentPos);
        segmentStartPending = true;
    }

    public void OnRespawn()
    {
        if (trackedStats != null)
        {
            trackedStats.respawns++;
        }
    }

    /// <summary>
    /// Records a menu opening or closing; repeated reports of the same state are ignored.
    /// </summary>
    public void OnMenuState(MenuId menu, bool open)
    {
        // The cast value indexes the arrays, so it must lie in 0..MENU_COUNT-1.
        int index = (int)menu;
        if (menuOpen[index] == open)
        {
            return;
        }

        double now = Now();
        // Time is settled before the open count changes, so the stretch so far goes to the state
        // it passed under.
        AccrueTime(now);
        if (open)
        {
            menuOpenedAt[index] = now;
            openMenuCount++;
        }
        else
        {
            // E.g. opened at 10.0 and closed at 14.5 adds 4.5 s.
            menuSeconds[index] += (now - menuOpenedAt[index]);
            openMenuCount--;
        }

        menuOpen[index] = open;
    }

    /// <summary>
    /// Settles the active mode's time and distance and every open menu's time,
    /// then forgets the active mode and marks all menus closed.
    /// </summary>
    public void CloseSegment()
    {
        double now = Now();
        AccrueTime(now);
        EndSegment(lastPos);
        // With the mode forgotten, the next Tick sees a change and starts a new segment, even for
        // the same mode.
        trackedMode = null;
        trackedStats = null;
        for (int i = 0; i < MENU_COUNT; i++)
        {
            if (menuOpen[i])
            {
                menuSeconds[i] += (now - menuOpenedAt[i]);
                menuOpen[i] = false;
            }
        }
        // This matches the flags just cleared, so the active mode earns time again from the next
        // Tick.
        openMenuCount = 0;
    }

    public void WriteSave(string saveName)
    {
        WriteEvent("SAVE " + saveName);
    }

    public void WriteEvent(string header)
    {
        Flush();
        Append(BuildSummary(header));
    }

    /// <summary>
    /// Called after a save has loaded. Logs the current totals, then clears the
    /// session data - so a post-load save logs only what happened since the load.
    /// </summary>
    public void WriteLoad(string saveName)
    {
        // Flush comes first so the logged totals include the stretch up to now.
        Flush();
        Append(BuildSummary("LOAD " + saveName));
        Append("[" + Timestamp() + "] CLEAR session data (session time " + SessionTime() + ")\n");
        // Clear leaves the menu flags and open count as they are, so a menu open across the load
        // keeps counting from the Flush.
        Clear();
    }

    // Called before every state change, so the elapsed stretch is credited
    // under the state that was in effect while it passed.
    private void AccrueTime(double now)
    {
        // lastAccrue advances even when nothing is credited, so menu time or mode-less time is
        // never later credited to a mode.
        if (trackedStats != null && openMenuCount == 0)
        {
            trackedStats.seconds += (now - lastAccrue);
        }
        lastAccrue = now;
    }

    private void EndSegment(Vector3 endPos)
    {
        // A pending start means the distance up to the jump was already credited.
        if (trackedStats == null || segmentStartPending)
        {
            return;
        }
        trackedStats.metres += Vector3.Distance(segmentStartPos, endPos);
    }

    /// <summary>
    /// Settles the open time/distance segment and any open-menu period up to now:
    /// an in-progress segment is credited (unless its start is pending) to the
    /// tracked mode's totals, segmentStartPos is advanced to lastPos, and every
    /// open menu's menuOpenedAt is moved to now. Does not clear anything. Called
    /// before each summary is built.
    /// </summary>
    private void Flush()
    {
        double now = Now();
        AccrueTime(now);
        if (trackedStats != null && !segmentStartPending)
        {
            trackedStats.metres += Vector3.Distance(segmentStartPos, lastPos);
            // Moving the start keeps the next Flush or EndSegment from crediting this stretch
            // again.
            segmentStartPos = lastPos;
        }
        for (int i = 0; i < MENU_COUNT; i++)
        {
            if (menuOpen[i])
            {
                menuSeconds[i] += (now - menuOpenedAt[i]);
                menuOpenedAt[i] = now;
            }
        }
    }

    private void Clear()
    {
        modeStats.Clear();
        Array.Clear(menuSeconds, 0, MENU_COUNT);
        trackedMode = null;
        trackedStats = null;
        // With no tracked mode, the next Tick with any mode starts a fresh segment and fresh
        // totals.
        segmentStartPending = false;
        sessionStart = Now();
    }

    private string SessionTime()
    {
        return Utils.formatSecondsAsTime(Now() - sessionStart);
    }

    /// <summary>
    /// Keyed by the mode's GameObject name + its runtime type name (e.g.
    /// "BuildingInteraction/BuildingInteraction").
    /// </summary>
    private ModeStats StatsFor(InteractionMode mode)
    {
        // Two modes with the same object name and type share one entry.
        string key = mode.gameObject.name + "/" + mode.GetType().Name;
        ModeStats stats;
        if (!modeStats.TryGetValue(key, out stats))
        {
            stats = new ModeStats();
            modeStats[key] = stats;
        }
        return stats;
    }

    private string BuildSummary(string header)
    {
        double session = Now() - sessionStart;
        // Mode shares are of the summed mode time, not the session. E.g. 30 s and 90 s show as
        // 25.0% and 75.0% even if menus took most of the session.
        double modeSeconds = 0;
        foreach (var stats in modeStats.Values)
        {
            modeSeconds += stats.seconds;
        }

        StringBuilder sb = new StringBuilder();
        sb.Append("[" + Timestamp() + "] " + header + " (session time " + Utils.formatSecondsAsTime(session) + ")\n");
        foreach (var entry in modeStats)
        {
            ModeStats stats = entry.Value;
            sb.Append(string.Format("  {0}  time {1}  distance {2:F1} m  respawns {3}\n",
                entry.Key,
                TimeWithPercent(stats.seconds, modeSeconds),
                stats.metres,
                stats.respawns));
        }
        // Indices 0, 1 and 2 are labelled Main, Debug and Escape, in that order.
        sb.Append("  Menus: Main " + TimeWithPercent(menuSeconds[0], session)
            + "  Debug " + TimeWithPercent(menuSeconds[1], session)
            + "  Escape " + TimeWithPercent(menuSeconds[2], session) + "\n");

        return sb.ToString();
    }

    // Mode times are shown as a share of the total mode time; menu times as a
    // share of the whole session.
    private static string TimeWithPercent(double seconds, double of)
    {
        // A zero total shows 0% instead of dividing by zero.
        double percent = of > 0 ? (seconds / of) * 100d : 0;
        return string.Format("{0} ({1:F1}%)", Utils.formatSecondsAsTime(seconds), percent);
    }

    private static string Timestamp()
    {
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    private static void Append(string text)
    {
        try
        {
            // The profile folder may not exist yet on the first write.
            Directory.CreateDirectory(Constants.profileFolder);
            File.AppendAllText(LogPath, text);
        }
        catch (Exception e)
        {
            // Don't let a logging failure break the save/load itself.
            Debug.LogWarning("SessionActivityLog: could not write " + LogPath + ": " + e.Message);
        }
    }
}
