/*
 * Each BeforeFrame call first ages the held keys and releases the expired ones, then reads lines
 * until one takes the frame. Run reports whether a command takes the frame and sets waitFrames for
 * the calls after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Runs an input script before each frame. `hold`/`holdmouse` start a hold and go on to the next line;
// `screen` takes no frame; `wait N` takes N frames; every other line takes one frame.
public sealed class InputScript
{
    readonly string[] lines;
    int next, waitFrames;
    /// <summary>
    /// This maps each held key to the frames it stays down after the current one, and the key is
    /// released when that count drops below zero.
    /// </summary>
    readonly Dictionary<KeyCode, int> holds = new Dictionary<KeyCode, int>();

    public InputScript(string[] lines) { this.lines = lines; }

    public void BeforeFrame()
    {
        // The keys are copied so that entries can be removed while iterating; e.g. "hold X 2"
        // stores 1, then 0 keeps the key down, then -1 releases it after two frames.
        foreach (var k in new List<KeyCode>(holds.Keys))
            if (--holds[k] < 0) { holds.Remove(k); InputFeed.SetKey(k, false); }
        if (waitFrames > 0) { waitFrames--; return; }
        while (next < lines.Length)
        {
            string line = lines[next++].Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try { if (Run(line)) return; }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                // next is already past the line, so it is the 1-based line number; the bad line is
                // skipped and reading goes on in the same frame.
                Console.Error.WriteLine("input script line " + next + ": " + line + ": " + e.Message);
            }
        }
    }

    // Runs a line; true if it takes this frame.
    bool Run(string line)
    {
        int sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        string[] a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (cmd)
        {
            // This frame plus N-1 skipped ones makes N frames; "wait 0" stores -1 and takes no
            // frame.
            case "wait": waitFrames = int.Parse(a[0]) - 1; return waitFrames >= 0;
            case "key": Hold(Key(a[0]), 1); return true;
            case "hold": Hold(Key(a[0]), int.Parse(a[1])); return false;
            // The index counts from Mouse0, e.g. "mouse 1" is Mouse1.
            case "mouse": Hold(KeyCode.Mouse0 + int.Parse(a[0]), 1); return true;
            case "holdmouse": Hold(KeyCode.Mouse0 + int.Parse(a[0]), int.Parse(a[1])); return false;
            case "look": InputFeed.MoveMouse(F(a[0]), F(a[1])); return true;
            case "scroll": InputFeed.Scroll(F(a[0])); return true;
            case "type": InputFeed.Type(rest); return true;
            case "click": UiDriver.Click(rest); return true;
            case "set": UiDriver.Set(rest); return true;
            case "screen": UiDriver.PrintScreen(); return false;
            case "quit": Application.Quit(); return true;
            default: throw new FormatException("unknown command");
        }
    }

    // Held for the next n frames, then released.
    void Hold(KeyCode k, int n)
    {
        InputFeed.SetKey(k, true);
        holds[k] = n - 1;
    }

    static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    static KeyCode Key(string s)
    {
        // A lone digit maps to a top-row key, e.g. "5" to Alpha5, and other strings starting with
        // a digit are refused rather than parsed as numeric KeyCode values; names match
        // case-insensitively.
        if (s.Length == 1 && char.IsDigit(s[0])) return KeyCode.Alpha0 + (s[0] - '0');
        if (!char.IsDigit(s[0]) && Enum.TryParse(s, true, out KeyCode k)) return k;
        throw new FormatException("no KeyCode " + s);
    }
}
