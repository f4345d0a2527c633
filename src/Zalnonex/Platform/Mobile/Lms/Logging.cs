/*
 * Sends usage events to the LMS through static helpers, each forwarding to a ZalnonexLms call when
 * shouldLog allows it, which its getter always does. The callbacks passed to those calls are
 * empty, so success and failure are both ignored and callers get no result. Module time is
 * reported by a coroutine that checks an idle flag fed by a DetectIdleUser component. Muting is
 * reported at most once, through a static flag.
 */
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.Utilities;
using System.Collections;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform.Mobile.Lms
{
    public static class Logging
    {
        /// <summary>
        /// Static, so once set it stays set for the life of the app domain and later mute calls
        /// send nothing.
        /// </summary>
        private static bool _moduleMuted = false;

        private static bool shouldLog
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Starts periodic time reporting on coroutineTarget and attaches a new DetectIdleUser to
        /// its GameObject. Calling it again adds a second reporter and detector rather than
        /// replacing the first.
        /// </summary>
        public static void BeginPeriodicModuleTime(
            ZalnonexLms zalnonexLms,
            MonoBehaviour coroutineTarget,
            string userName,
            string moduleName,
            float interval)
        {
            if (userName == null) userName = "";

            // This local is captured by both the idle-event lambda and the coroutine, which is how
            // the detector's state reaches the loop.
            bool _isIdle = false;

            if (shouldLog)
            {
                coroutineTarget.StartCoroutine(LogTimePeriodically());
                coroutineTarget.gameObject.AddComponent<DetectIdleUser>().OnIdleStateChange += (isIdle) => { _isIdle = isIdle; };
            }

            IEnumerator LogTimePeriodically()
            {
                // The first report carries 0 seconds, and each later tick reports the full
                // interval. For example, interval 60 sends 60 once a minute, and a tick that ends
                // while idle sends nothing for that whole minute.
                zalnonexLms.LogTimeInModule(userName, moduleName, 0, null, null);

                while (coroutineTarget != null)
                {
                    yield return new WaitForSeconds(interval);
                    if (!_isIdle)
                        zalnonexLms.LogTimeInModule(userName, moduleName, interval, null, null);
                }
            }
        }

        public static void LogModuleLaunch(ZalnonexLms zalnonexLms)
        {
            if (shouldLog)
            {
                zalnonexLms.LogModuleLaunched(Location.moduleName, OnSuccess, OnFailure);
            }

            void OnSuccess() { }
            void OnFailure(ZalnonexLmsError error) { }
        }

        public static void LogModuleMuted(ZalnonexLms zalnonexLms)
        {
            if (shouldLog && !_moduleMuted)
            {
                // Set before the request, so a failed send is not retried.
                _moduleMuted = true;
                zalnonexLms.LogModuleMuted(Location.moduleName, OnSuccess, OnFailure);
            }

            void OnSuccess() { }
            void OnFailure(ZalnonexLmsError error) { }
        }

        public static void LogVirtualTrainerLaunched(ZalnonexLms zalnonexLms, string virtualTrainerName)
        {
            if (shouldLog && (virtualTrainerName != null) && (virtualTrainerName != ""))
            {
                zalnonexLms.LogVirtualTrainerLaunched(virtualTrainerName, OnSuccess, OnFailure);
            }

            void OnSuccess() { }
            void OnFailure(ZalnonexLmsError error) { }
        }

        public static void LogVirtualTrainerLaunched(ZalnonexLms zalnonexLms, XmlNode interaction)
        {
            if (shouldLog && interaction != null)
            {
                string unityFile = ExternalWindowUtilities.GetUnityInteractionFile(interaction);
                string unityPdf = ExternalWindowUtilities.GetUnityInteractionPdf(interaction);
                string unitySetup = ExternalWindowUtilities.GetUnityInteractionSetup(interaction);

                // Sent only when the file name is not null, empty or "_"; the pdf and setup values
                // are passed on as read.
                if ((unityFile != null) && (unityFile != "") && (unityFile != "_"))
                {
                    zalnonexLms.LogVirtualTrainerLaunched(unityFile, unityPdf, unitySetup, OnSuccess, OnFailure);
                }
            }

            void OnSuccess() { }
            void OnFailure(ZalnonexLmsError error) { }
        }

        // Logs named item with type()
        public static void LogClick(ZalnonexLms zalnonexLms, ButtonBase target)
        {
            // The label comes from the button's XML element name, so an element named Next logs
            // "Button: Next". Buttons without XML are not logged.
            if (target != null && target.xml != null)
            {
                LogClick(zalnonexLms,   // Button: XmlNodeName
                    "Button: " + target.xml.LocalName);
            }
        }

        public static void LogClick(ZalnonexLms zalnonexLms, string name)
        {
            if (shouldLog)
            {
                zalnonexLms.LogNamedItem(name, OnSuccess, OnFailure);
            }

            void OnSuccess() { }
            void OnFailure(ZalnonexLmsError error) { }
        }
    }
}
