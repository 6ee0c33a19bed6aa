/*
 * Runs the Voxtral capture configuration page and resolves a task with the chosen capture options.
 * The constructor builds child view models that share the owner window's dispatcher and reads the
 * persisted skip flag from the registry. startCapture checks its preconditions, appends the
 * capture's live text segment and opens a session. handleSession then waits for that session to
 * end and restores the idle state. actNext and actBack first stop any running session, then save
 * preferences and complete the task with the options or with null.
 */
using Dictation.ViewModels;
using EngineCommon;
using EngineCommon.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Voxtral.Views;

namespace Voxtral.ViewModels
{
    using static RegistryExt;

    public sealed class VoxtralConfigVM : PropertyChangedBase, iCaptureConfigVM, IDisposable
    {
        readonly MainWindowVM owner;
        readonly iVoxtralTranscribe transcribe;
        /// <summary>
        /// Completion slot for the whole page: options from actNext, null from actBack, an
        /// exception from a failed stop, or cancellation from Dispose or actCancel. TrySet* keeps
        /// only the first outcome.
        /// </summary>
        readonly TaskCompletionSource<EngineCaptureOptions> tcsResult;

        public string captureButtonText { get; private set; } = "Capture";

        internal Window window => owner.window;

        internal VoxtralConfigVM(MainWindowVM owner, TranscribeEngine engine)
        {
            this.owner = owner;
            transcribe = engine.voxtral;
            tcsResult = new TaskCompletionSource<EngineCaptureOptions>();
            segmentPrefsVm = new TextViewPrefsVM(eWordHighlight.Recent);
            Dispatcher disp = owner.window.Dispatcher;
            liveIndicator = new LiveIndicatorVM(disp, 750);
            voiceActivity = new VoiceActivityStatusVM(disp, 64);
            captureVm = new VoxtralCaptureVM(disp, segmentPrefsVm, liveIndicator, voiceActivity);
            captureOptions = new CaptureOptionsVM(owner.registryKey);
            captureOptions.initialise(engine);
            captureOptions.state = eLiveCaptureState.Ready;
            segments = new ObservableCollection<iTextSegmentBase>();
            performanceStats = new PerformanceStatsVM(disp);
            performanceStats.subscribe(engine);
            captureButtonEnabled = true;
            // A missing or false registry value leaves the page shown; when true, canSkip can
            // bypass it.
            skipCaptureConfig = getBool(owner.registryKey, "skipCaptureConfig");
        }

        Task<EngineCaptureOptions> iCaptureConfigVM.task => tcsResult.Task;

        public TextViewPrefsVM segmentPrefsVm { get; }

        public VoxtralCaptureVM captureVm { get; }

        public VoiceActivityStatusVM voiceActivity { get; }

        public bool captureButtonEnabled { get; private set; }

        public CaptureOptionsVM captureOptions { get; }

        public LiveIndicatorVM liveIndicator { get; }

        internal iLiveCaptureSession session { get; private set; }

        public PerformanceStatsVM performanceStats { get; }

        public ObservableCollection<iTextSegmentBase> segments { get; }

        public bool skipCaptureConfig { get; set; }

        public iLiveCaptureSession startCapture()
        {
            if (captureOptions == null)
            {
                MessageBox.Show(window, "Model is not initialized", "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            if (captureOptions.captureSources.Length == 0)
            {
                MessageBox.Show(window, "This computer doesn't have any microphones", "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            if (transcribe == null)
            {
                MessageBox.Show(window, "Model is not loaded", "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            string errMsg = captureOptions.validate(); if (errMsg != null)
            {
                MessageBox.Show(window, errMsg, "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }
            iLiveCaptureSession session;
            try
            {
                // The live segment is added before the session exists so the view can show text as
                // it arrives. handleSession later relies on it being the last entry.
                segments.Add(captureVm.mutableText);
                VoxtralCaptureOptions options = captureOptions.result();
                liveIndicator.postUpdate();
                session = new CaptureSession(transcribe, options, captureVm);
            }
            catch (Exception x)
            {
                // Undo the append so a failed start leaves the segment list unchanged.
                segments.Remove(captureVm.mutableText);
                MessageBox.Show(window, x.Message, "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            // Capturing state and the Stop label are set only once the session was created without
            // throwing.
            captureOptions.state = eLiveCaptureState.Capturing;
            captureButtonText = "Stop";
            this.session = session;
            Refresh();
            captureOptions.save();
            // Not awaited: the session is returned at once, and cleanup runs when its task ends.
            handleSession(session);
            return session;
        }

        public void stopCapture()
        {
            // Stays disabled until handleSession's finally re-enables it, so a second stop cannot
            // be issued while the session winds down.
            captureButtonEnabled = false;
            NotifyOfPropertyChange(nameof(captureButtonEnabled));
            session.Dispose();
        }

        async void handleSession(iLiveCaptureSession session)
        {
            try
            {
                // Forces the remaining steps to run after startCapture has returned. Otherwise an
                // already finished session task would run the finally block, and clear
                // this.session, before startCapture assigned and returned it.
                await Task.Delay(10);
                // Failures are swallowed here; stopCaptureAsync awaits the same task and handles
                // its errors.
                await session.task;
            }
            catch { }
            finally
            {
                this.session = null;
                captureOptions.state = eLiveCaptureState.Ready;
                captureButtonText = "Capture";
                captureButtonEnabled = true;
                // Example: three finished segments plus the live one give Count 4, so index 3 is
                // replaced by the segment clear() returns, or removed when it returns null.
                int last = segments.Count - 1;
                iTextSegmentBase newTs = captureVm.clear();
                if (newTs != null)
                    segments[last] = newTs;
                else segments.RemoveAt(last);
                // Resets the voice activity meter to silence once the session ends.
                voiceActivity.onVoiceActivity(0);
                Refresh();
            }
        }

        internal bool disposed { get; private set; }

        public void Dispose()
        {
            // Cancels the result so anything awaiting the page's task is released.
            disposed = true;
            session?.Dispose();
            performanceStats.Dispose();
            tcsResult.TrySetCanceled();
        }

        internal void actCancel() => tcsResult.TrySetCanceled();

        async Task<bool> stopCaptureAsync()
        {
            // True means the caller may proceed; with no running session there is nothing to stop.
            Task task = session?.task; if (task == null)
                return true;
            stopCapture();
            try
            {
                await task;
                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation counts as a normal stop.
                return true;
            }
            catch (Exception x) { tcsResult.TrySetException(x); }
            return false;
        }

        void savePreferences()
        {
            captureOptions.save();
            setBool(owner.registryKey, "skipCaptureConfig", skipCaptureConfig);
        }

        internal async void actNext()
        {
            // Options are read before the stop, from the state the user left on the page.
            var options = captureOptions.result();
            if (!await stopCaptureAsync()) return;
            savePreferences();
            tcsResult.TrySetResult(options);
        }

        internal async void actBack()
        {
            if (!await stopCaptureAsync()) return;
            savePreferences();
            tcsResult.TrySetResult(null);
        }

        /// <summary>
        /// Skipping needs both the saved flag and a selected capture source.
        /// </summary>
        bool iCaptureConfigVM.canSkip() => skipCaptureConfig && captureOptions.selectedCaptureSource != null;

        EngineCaptureOptions iCaptureConfigVM.result() => captureOptions.result();

        UserControl iCaptureConfigVM.createView() => new VoxtralConfigView();
    }
}
