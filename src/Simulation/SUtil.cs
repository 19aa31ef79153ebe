using System;
using System.Collections.Generic;
using UnityEngine;

// The game's asserts: ReleaseAssert holds in every build, DebugAssert only in debug builds; a failure is logged as an
// error (which ErrorHandler treats as fatal) and thrown.
public static class SUtil {
    public static void ReleaseAssert(bool condition, string message = "") {
        if (!condition) fail(message);
    }

    public static void ReleaseAssertEqual<T>(T actual, T expected) {
        if (!EqualityComparer<T>.Default.Equals(actual, expected)) fail($"expected {expected}, got {actual}");
    }

    [System.Diagnostics.Conditional("DEBUG")]
    public static void DebugAssert(bool condition, string message = "") {
        if (!condition) fail(message);
    }

    static void fail(string message) {
        string text = "Assertion failed: " + message;
        Debug.LogError(text);
        throw new Exception(text);
    }
}
