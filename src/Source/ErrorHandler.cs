using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Math = System.Math;

public static class ErrorHandler
{
    private static object mutex;
    private static bool hasShownError;

    public static void setup()
    {
        mutex = new object();
        hasShownError = false;
        Application.logMessageReceivedThreaded += logMessageReceivedThreadedCallback;
    }

    public static void teardown()
    {
        Application.logMessageReceivedThreaded -= logMessageReceivedThreadedCallback;
    }

    public static void update()
    {
    }

    private static void logMessageReceivedThreadedCallback(string logEntry, string stackTrace,
        LogType logType)
    {
        // Only Exception, Assert and Error end the process; warnings and plain logs pass through.
        // The Debug.Log calls below re-enter this callback as LogType.Log, so they never recurse.
        if(logType == LogType.Exception || logType == LogType.Assert || logType == LogType.Error) {
            // The threaded hook can fire on several threads at once; the lock lets one caller
            // print and exit while others wait.
            lock(mutex) {
                Debug.Log("FATAL ERRROR");
                Debug.Log(logEntry + "\n" + stackTrace);
                Debug.Log("\n\n");
                /* Unity doesn't provide an actual way to exit in debug mode, so throwing an exception
                 * as normal is not possible.  Instead the process exit function is used directly, which
                 * also wipes out any other threads and any Unity finalizers that might interfere. */
                Console.Out.Flush();
                Console.Error.Flush();
                NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 1);
            }
        }
    }
}
