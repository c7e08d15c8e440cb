// A stand-in for the WiX 3 Burn engine, the Windows host that loads InstallerGUI. It is not
// Burn: it installs nothing, and implements only what InstallerGUI calls on IBootstrapperEngine.
// It keeps variables, and runs Detect, Plan and Apply on an engine thread of its own, calling the
// bootstrapper application back in Burn's order with the related bundles and statuses it is given.
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace InstallerGUI.Stubs
{
    public class BurnEngine : IBootstrapperEngine
    {
        const int E_NOTFOUND = unchecked((int)0x80070490);
        const int E_MOREDATA = unchecked((int)0x800700EA);

        readonly Dictionary<String, String> stringVariables = new Dictionary<String, String>();
        readonly Dictionary<String, long> versionVariables = new Dictionary<String, long>();
        readonly BlockingCollection<Action> engineQueue = new BlockingCollection<Action>();
        readonly ManualResetEventSlim quit = new ManualResetEventSlim();
        IBootstrapperApplication application;

        /// <summary>Related bundles that detection reports: id and operation.</summary>
        public List<KeyValuePair<String, RelatedOperation>> RelatedBundles = new List<KeyValuePair<String, RelatedOperation>>();
        /// <summary>The status that Apply completes with.</summary>
        public int ApplyStatus;
        /// <summary>Every action the application planned, in order.</summary>
        public List<LaunchAction> PlannedActions = new List<LaunchAction>();
        public int ExitCode { get; private set; }

        public BurnEngine()
        {
            Thread engineThread = new Thread(delegate ()
            {
                foreach (Action work in engineQueue.GetConsumingEnumerable())
                    work();
            });
            engineThread.IsBackground = true;
            engineThread.Start();
        }

        /// <summary>
        /// Builds the command line Burn hands over and asks BootstrapperCore's factory for the
        /// application named in this program's configuration.
        /// </summary>
        public IBootstrapperApplication CreateApplication(LaunchAction action, Display display)
        {
            object command = new Command();
            typeof(Command).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, action);
            typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, display);
            Command handedOver = (Command)command;
            application = new BootstrapperApplicationFactory().Create(this, ref handedOver);
            return application;
        }

        public bool WaitForQuit(TimeSpan timeout)
        {
            return quit.Wait(timeout);
        }

        public void Detect(IntPtr hwndParent)
        {
            engineQueue.Add(delegate
            {
                application.OnDetectBegin(false, 1);
                foreach (KeyValuePair<String, RelatedOperation> bundle in RelatedBundles)
                    application.OnDetectRelatedBundle(bundle.Key, RelationType.Upgrade, "", false, 0, bundle.Value);
                application.OnDetectComplete(0);
            });
        }

        public void Plan(LaunchAction action)
        {
            engineQueue.Add(delegate
            {
                PlannedActions.Add(action);
                application.OnPlanBegin(1);
                // In this stub, Plan always completes with status 0 and plans no packages, whereas
                // Burn's Plan reports each package and can fail.
                application.OnPlanComplete(0);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            engineQueue.Add(delegate
            {
                application.OnApplyBegin();
                application.OnCacheAcquireProgress("Package", "Package", 100, 100, 100);
                application.OnExecuteBegin(1);
                application.OnExecuteProgress("Package", 100, 100);
                // In this stub, Apply caches and runs nothing and reports each phase with one
                // full-progress call, whereas Burn acquires and executes every planned package and
                // reports progress as it goes.
                application.OnApplyComplete(ApplyStatus, ApplyRestart.None);
            });
        }

        public void Quit(int dwExitCode)
        {
            ExitCode = dwExitCode;
            engineQueue.CompleteAdding();
            quit.Set();
        }

        public void SetVariableString(String wzVariable, IntPtr wzValue)
        {
            lock (stringVariables)
                stringVariables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        /// <summary>
        /// Burn's contract: a buffer too small gets E_MOREDATA and the size it needs.
        /// </summary>
        public int GetVariableString(String wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            String value;
            lock (stringVariables)
            {
                if (!stringVariables.TryGetValue(wzVariable, out value))
                    return E_NOTFOUND;
            }
            if (pcchValue <= value.Length)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy(value.ToCharArray(), 0, wzValue, value.Length);
            Marshal.WriteInt16(wzValue, value.Length * 2, 0);
            pcchValue = value.Length;
            return 0;
        }

        public void SetVariableVersion(String wzVariable, long qwValue)
        {
            lock (versionVariables)
                versionVariables[wzVariable] = qwValue;
        }

        public int GetVariableVersion(String wzVariable, out long pqwValue)
        {
            lock (versionVariables)
                return versionVariables.TryGetValue(wzVariable, out pqwValue) ? 0 : E_NOTFOUND;
        }

        /// <summary>Burn writes this to its log; the stand-in has none.</summary>
        public void Log(LogLevel level, String wzMessage)
        {
        }

        /// <summary>
        /// Each member from here on throws NotSupportedException in this stub, while Burn
        /// implements them all; a call such as FormatString fails here but would work under Burn.
        /// </summary>
        public void GetPackageCount(out int pcPackages) { throw new NotSupportedException(); }
        public int GetVariableNumeric(String wzVariable, out long pllValue) { throw new NotSupportedException(); }
        public void SetVariableNumeric(String wzVariable, long llValue) { throw new NotSupportedException(); }
        public int FormatString(String wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotSupportedException(); }
        public int EscapeString(String wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotSupportedException(); }
        public void EvaluateCondition(String wzCondition, out bool pf) { throw new NotSupportedException(); }
        public void SendEmbeddedError(int dwErrorCode, String wzMessage, int dwUIHint, out int pnResult) { throw new NotSupportedException(); }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotSupportedException(); }
        public void SetUpdate(String wzLocalSource, String wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotSupportedException(); }
        public void SetLocalSource(String wzPackageOrContainerId, String wzPayloadId, String wzPath) { throw new NotSupportedException(); }
        public void SetDownloadSource(String wzPackageOrContainerId, String wzPayloadId, String wzUrl, String wzUser, String wzPassword) { throw new NotSupportedException(); }
        public void CloseSplashScreen() { throw new NotSupportedException(); }
        public int Elevate(IntPtr hwndParent) { throw new NotSupportedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, String wzApprovedExeForElevationId, String wzArguments, int dwWaitForInputIdleTimeout) { throw new NotSupportedException(); }
    }
}
