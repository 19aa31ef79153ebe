using System;
using System.Collections.Generic;

// The game's asserts: ReleaseAssert holds in every build, DebugAssert only in debug builds; a failure throws, so a
// caller can catch it (Tests.testCrcMismatchDetected) and an uncaught one is logged as an exception by the loop.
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
        throw new Exception("Assertion failed: " + message);
    }
}
