using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DrameNia
{
    /// <summary>
    /// Wraps the Windows Restart Manager to list, stop and restart the processes that hold the
    /// files about to be replaced. Each public method opens its own session. The session opened by
    /// ShutDown stays open until Restart ends it, so the two calls must be paired and use the same
    /// handle.
    /// </summary>
    class RestartManager
    {
        /// <summary>
        /// Describes the type of action that should be performed on a resources's owning processes.
        /// </summary>
        [Flags]
        enum RM_SHUTDOWN_TYPE : uint
        {
            /// <summary>
            /// Forces unresponsive applications and services to shut down after the timeout period.
            /// </summary>
            
            RmForceShutdown = 0x1,
            /// <summary>
            /// Only shut down applications that are registered for restart using RegisterApplicationRestart
            /// </summary>
            RmShutdownOnlyRegistered = 0x10
        }
        /// <summary>
        /// Uniquely identifies a process by its identifier and the time the process began.
        /// </summary>
        struct RM_UNIQUE_PROCESS
        {
            /// <summary>
            /// Process identifier
            /// </summary>
            public int dwProcessId;
            /// <summary>
            /// Creation time of the process
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }
        /// <summary>
        /// Describes an application that is registered with the Restart Manager session.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct RM_PROCESS_INFO
        {
            /// <summary>
            /// Identifies the process
            /// </summary>
            public RM_UNIQUE_PROCESS Process;
            /// <summary>
            /// Friendly name of the application
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strAppName;
            /// <summary>
            /// Short name of the service, if the process is a service
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string strServiceShortName;
            /// <summary>
            /// Type of the application
            /// </summary>
            public uint ApplicationType;
            /// <summary>
            /// Current status of the application
            /// </summary>
            public uint AppStatus;
            /// <summary>
            /// Terminal Services session identifier of the process
            /// </summary>
            public uint TSSessionId;
            /// <summary>
            /// Whether the application can be restarted by the Restart Manager
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }
        /// <summary>
        /// Represents a function pointer to a progress of shutdown.
        /// </summary>
        /// <param name="nPercentComplete">The parameter of type System.UInt32 that represents the completion status of the shutdown. The percentage is based on the number of processes that have registered with the Restart Manager that have posted status messages divided by the number of processes that have registered with the Restart Manager.</param>
        private delegate void RM_WRITE_STATUS_CALLBACK(uint nPercentComplete);
        /// <summary>
        /// Defines a new Restart Manager session.
        /// </summary>
        /// <param name="pSessionHandle">A pointer to the handle of the session</param>
        /// <param name="dwSessionFlags">Reserved; set to zero</param>
        /// <param name="strSessionKey">The user key of the session</param>
        /// <returns>Error-code if fail, otherwise zero</returns>
        [DllImport(@"rstrtmgr.dll")]
        static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, [In, Out] char[] strSessionKey);
        /// <summary>
        /// Ends a Restart Manager session.
        /// </summary>
        /// <param name="pSessionHandle">A pointer to the handle of the session</param>
        /// <returns>Error-code if operation fails, otherwise zero.</returns>
        [DllImport(@"rstrtmgr.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RmEndSession(uint pSessionHandle);
        /// <summary>
        /// Registers resources to a Restart Manager session.
        /// </summary>
        /// <param name="pSessionHandle">The handle of the session returned by the RmStartSession function.</param>
        /// <param name="nFiles">The number of files being registered.</param>
        /// <param name="rgsFilenames">An array of null-terminated strings that contain full filenames.</param>
        /// <param name="nApplications">The number of the Application array.</param>
        /// <param name="rgApplications">An array of RM_UNIQUE_PROCESS structures that represent running applications to register</param>
        /// <param name="nServices">The number of the service short names that are being registered.</param>
        /// <param name="rgsServiceNames">An array of service short name that are being registered.</param>
        /// <returns>Error-code if the operation fails, otherwise zero.</returns>
        [DllImport(@"rstrtmgr.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[]
        rgsFilenames,
        uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint
        nServices,
        string[] rgsServiceNames);
        /// <summary>
        /// Shuts-down applications that are using the files to be updated.
        /// </summary>
        /// <param name="pSessionHandle">A pointer to the handle of the session being used.</param>
        /// <param name="lActionFlags">The parameter that describes how the processes should be shutdown. see RM_SHUTDOWN_TYPE, 0 represents a graceful shutdown by sending a WM_QUIT message.</param>
        /// <param name="fnStatus">A callback that receives the shutdown progress.</param>
        /// <returns>Error-code if the operation fails, otherwise zero.</returns>
        [DllImport(@"rstrtmgr.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RmShutdown(uint pSessionHandle, RM_SHUTDOWN_TYPE lActionFlags, RM_WRITE_STATUS_CALLBACK fnStatus);
        /// <summary>
        /// Restarts the applications and services that were shut down using the RmShutdown function.
        /// </summary>
        /// <param name="pSessionHandle">A pointer to the handle of the used session being used.</param>
        /// <param name="dwRestartFlags">This parameter is reserved for future use.</param>
        /// <param name="fnStatus">A callback that receives the restart progress.</param>
        /// <returns>Error-code if the operation fails, otherwise zero.</returns>
        [DllImport(@"rstrtmgr.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RmRestart(uint pSessionHandle, int dwRestartFlags, RM_WRITE_STATUS_CALLBACK fnStatus);
        /// <summary>
        /// Retrieves information about the collection of the executables that are being used.
        /// </summary>
        /// <param name="pSessionHandle">The handle of the current Restart Manager session.</param>
        /// <param name="nProcInfoNeeded">Receives the number of RM_PROCESS_INFO structures needed.</param>
        /// <param name="nAffectedApps">On input the size of the array, on output the number of structures filled.</param>
        /// <param name="rgAffectedApps">An array of RM_PROCESS_INFO structures.</param>
        /// <param name="dwRebootReasons">Receives the reasons why a restart of the system is needed.</param>
        /// <returns>Error-code if the operation fails, otherwise zero.</returns>
        [DllImport(@"rstrtmgr.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RmGetList(uint pSessionHandle, ref uint nProcInfoNeeded, ref
        uint nAffectedApps, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref
        uint dwRebootReasons);
        /// <summary>
        /// Retrieves timing information for a process.
        /// </summary>
        /// <param name="hProcess">A handle of the process.</param>
        /// <param name="lpCreationTime">Receives the creation time of the process.</param>
        /// <param name="lpExitTime">Receives the exit time of the process.</param>
        /// <param name="lpKernelTime">Receives the time the process has executed in kernel mode.</param>
        /// <param name="lpUserTime">Receives the time the process has executed in user mode.</param>
        /// <returns>Returns true if the operation is completed successfully, otherwise false.</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetProcessTimes(uint hProcess, out System.Runtime.InteropServices.ComTypes.FILETIME
        lpCreationTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpExitTime, out
        System.Runtime.InteropServices.ComTypes.FILETIME lpKernelTime, out System.Runtime.InteropServices.ComTypes.FILETIME
        lpUserTime);
        /// <summary>
        /// Initializes a new instance of <see cref="T:RestartManager"/> class.
        /// </summary>
        public RestartManager()
        {

        }
        /// <summary>
        /// Gets an array of strings that specifies affected application names.
        /// </summary>
        /// <param name="filePathes">List of the full path names of files that are going to be updated.</param>
        /// <returns>Names of the affected applications.</returns>
        public string[] GetAffectedApplications(string[] filePathes)
        {
            // Starts out empty, so every failure before the list is read returns no names instead
            // of null.
            string[] affectedApplications = new string[0];
            uint sessionHandle = uint.MaxValue;
            //Dummy cache value loaded to avoid errors in the call to start the session.
            char[] cache = new char[256];
            // The key buffer is passed [In, Out] so the native call can write the session key into
            // it; its content is never read here. A nonzero result skips all the work and returns
            // the empty array, so a failed session start looks the same as "no application
            // affected".
            if (RmStartSession(out sessionHandle, 0, cache) == 0)
            {
                // Register the files to check

                int errorCode = RmRegisterResources(sessionHandle, (uint)filePathes.Length, filePathes, 0, null, 0, null);
                // If registration fails, no list is requested, the session is still ended and the
                // empty array is returned.
                if (errorCode == (int)Win32ErrorCode.ERROR_SUCCESS)
                {
                    // nProcInfo is both input and output. On input it is the capacity of
                    // processInfo; on output it is the number of entries filled. nProcInfoNeeded
                    // receives how many entries the full list requires.
                    uint nProcInfo = 0;
                    uint nCount = 0;
                    uint nProcInfoNeeded = 0;
                    uint RebootReasons = 0;
                    // Get a list of all the applications that are affected
                    RM_PROCESS_INFO[] processInfo = null;
                    //It is posibble that you are getting an ERORR_MORE_DATA appears when there is more than one application affected.
                    do
                    {
                        // The first call passes a null array with capacity 0 to learn the count.
                        // If nothing holds the files, it returns success at once and the result
                        // stays empty. nCount rises after every ERROR_MORE_DATA, so RmGetList is
                        // called at most four times. Any other result throws, and the exception
                        // leaves this method.
                        errorCode = RmGetList(sessionHandle,ref nProcInfoNeeded, ref nProcInfo, processInfo,ref RebootReasons);
                        if ((int)Win32ErrorCode.ERROR_SUCCESS == errorCode)
                            break;//all apps already listed.
                        else if ((int)Win32ErrorCode.ERROR_MORE_DATA == errorCode)
                        {
                            // The array is sized to the count the previous call reported. A
                            // process that opens the files in between can raise that count again,
                            // which is why the call is retried.
                            nProcInfo = nProcInfoNeeded;
                            if (null != processInfo)
                                processInfo = null;
                            processInfo = new RM_PROCESS_INFO[nProcInfo];
                        }
                        else
                            throw new Exception("RmGetList");
                    }
                    while ((int)Win32ErrorCode.ERROR_MORE_DATA == errorCode && nCount++ < 3);
                    // On success nProcInfo holds the number of entries RmGetList filled, so only
                    // those names are copied.
                    affectedApplications = new string[nProcInfo];
                    // Load affected applications names
                    for (int i = 0; i < nProcInfo; i++)
                        affectedApplications[i] = processInfo[i].strAppName;
                }
                //Close the session
                RmEndSession(sessionHandle);
            }
            return affectedApplications;
        }

        /// <summary>
        /// Shutdowns all process that is using files to be updated.
        /// </summary>
        /// <param name="filePathes">List of the full path names of files that are going to be updated.</param>
        /// <returns>Restart session identifier, required to restart the applications later.</returns>
        public uint ShutDown(string[] filePathes)
        {
            uint sessionHandle = uint.MaxValue;
            //Dummy cache value loaded to avoid errors in the call to start the session.
            char[] cache = new char[256];
            // A failed session start is not logged here, unlike the registration and shutdown
            // results below.
            if (RmStartSession(out sessionHandle, 0, cache) == 0)
            {
                // Register the resources you want to shut down

                int errorCode = RmRegisterResources(sessionHandle, (uint)filePathes.Length, filePathes, 0, null, 0, null);
                //Force shut-down of all processes that are using the files to be replaced
                if (errorCode == (int)Win32ErrorCode.ERROR_SUCCESS)
                    errorCode = RmShutdown(sessionHandle, RM_SHUTDOWN_TYPE.RmForceShutdown, null);
                // ERROR_FAIL_NOACTION is accepted without a log entry. Any other nonzero code,
                // from either registration or shutdown, is only logged, and the handle is returned
                // anyway.
                if ((errorCode != (int)Win32ErrorCode.ERROR_SUCCESS) && (errorCode != (int)Win32ErrorCode.ERROR_FAIL_NOACTION))
                    FileProcessor.AddToLogFile("Restart manager error: " + errorCode.ToString());
            }
            // The session is left open because Restart needs this handle to bring back the stopped
            // processes, and Restart is also the call that ends it.
            return sessionHandle;
        }

        /// <summary>
        /// Restart all process affected the update operation.
        /// </summary>
        /// <param name="session">Restart session identifier, obtained at the end of the shutdown operation.</param>
        public void Restart(uint session)
        {
           // Restarts only what RmShutdown stopped in this same session. The reserved flags stay 0
           // and no progress callback is passed.
           int errorCode = RmRestart(session, 0, null);
           if (errorCode != (int)Win32ErrorCode.ERROR_SUCCESS)
               FileProcessor.AddToLogFile("Restart manager error: " + errorCode.ToString());
           // Ends the session whatever RmRestart returned, so the handle must not be used after
           // this call.
           RmEndSession(session);
        }

        /// <summary>
        /// The numeric results of the native calls are compared against these values. All three fit
        /// in an int, so the casts in those comparisons keep their values.
        /// </summary>
        enum Win32ErrorCode : uint
        {
            ERROR_SUCCESS = 0x00000000,
            ERROR_FAIL_NOACTION = 0x0000015E,
            ERROR_MORE_DATA = 0x000000EA
        }
    }
}
