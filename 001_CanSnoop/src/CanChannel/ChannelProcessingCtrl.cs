/*
 * Wires the processing pipeline of one CAN channel together and exposes its switches for WPF data
 * binding. The constructor builds the CAN I/O and control objects, then registers read and write
 * monitors, a file-logging callback and the decoder as listeners on the control, then builds the
 * digital readout, OBD tester, sequencer and vehicle simulator on top of it. Received messages go
 * to the decoder, and each decoded value is forwarded to an external callback, may be printed to
 * the view monitor, and is pushed into a throttled readout. Most toggle properties store their
 * state in the ChannelProcessingVM and call its Serialize, and the constructor takes its starting
 * states from the VM returned by ChannelProcessingVM.Create.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Quavoria.DsCanLib.DecoderSettings;
using Quavoria.DsCanLib.DigitalReadout;
using Quavoria.DsCanLib.OBD;
using Quavoria.DsCanLib.Playback;
using Quavoria.DsCanLib.Sequencer;
using Quavoria.DsCanLib.Utils;
using DsCanAnalysis;
using DsCanDriverShell;
using Quavoria.WpfTools.Monitor;

namespace CanSnoop.CanChannel
{
	/// <summary>
	/// This class is the controller of the can channel processing components. 
	/// </summary>
	public class ChannelProcessingCtrl : INotifyPropertyChanged
	{
        #region Members

        private CanControl m_canControl;
        private CanIo m_canIo;
        private CanMonitor m_readMonitor;
        private CanMonitor m_writeMonitor;
        /// <summary>
        /// Must exist before BuildReadOutDisplay runs, because the readout list is built from this
        /// decoder's Signals.
        /// </summary>
        private MDbcDecoder m_dbcDecoder;
        private OBDTester m_obdTester;
        private OBDVehicleSimulator m_vehicleObdSimulator;
        private SequencerController m_sequencerController;
        private DigRdOutController m_digRdOutController;

        private int m_canChannelId;

        private TsMonitor m_viewMonitor;

        private ChannelProcessingVM m_cpVM;

        private OnManagedCanMessageDecodedCb m_onManagedDecodeCb;

        private string m_instanceName;

        #endregion
        #region Properties

        public CanControl TheCanControl
        {
            get { return m_canControl; }
        }

        public CanIo TheCanIo
        {
            get { return m_canIo; }
        }

        public SequencerController TheSequenceController
        {
            get { return m_sequencerController; }
        }

        /// <summary>
        /// Filled by CreateAppSignals and handed to the decoder settings dialog by
        /// ChangeDecoderSettings.
        /// </summary>
        private List<AppSignal> ApplicationSignals { get; set; }

        /// <summary>
        /// Keys are the rate part of an enum name, such as "500k", and values are the full eBitrate
        /// member name that SelectedBitRate parses back.
        /// </summary>
        private Dictionary<string, string> bitRates;

        public Dictionary<string, string> BitRates
        {
            get { return bitRates; }
            set 
            {
                bitRates = value;
                OnPropertyChanged("BitRates");
            }
        }

        private KeyValuePair<string, string> selectedBitRate;

        public KeyValuePair<string, string> SelectedBitRate
        {
            get { return selectedBitRate; }
            set 
            {
                selectedBitRate = value;
                // The channel is taken off the bus and stopped before the new rate is parsed, so
                // the old rate never stays active.
                StopCan();

                var rate = (CanInfo.eBitrate)System.Enum.Parse(typeof(CanInfo.eBitrate), selectedBitRate.Value);
                // A member whose value is 0 leaves the controller stopped. Any other rate restarts
                // it and goes back on the bus only if the stored CanBusEnabled flag is set.
                if (0 != rate)
                {
                    m_canControl.Start(rate);
                    GoOnBus(m_cpVM.CanBusEnabled);
                }

                OnPropertyChanged("SelectedBitRate");
            }
        }

		public bool CanBusEnabled
		{
			get
			{
				return m_cpVM.CanBusEnabled;
			}
			set
			{
				// The flag is stored and persisted before it is applied, so later restarts by
				// SelectedBitRate or playback stop use the new value.
				m_cpVM.CanBusEnabled = value;
				m_cpVM.Serialize();

				GoOnBus(m_cpVM.CanBusEnabled);
			}
		}
        public string ChannelHeader
        {
            get { return m_instanceName + " Processing"; }
        }

        public bool ReadMonitorActive
        {
            get
            {
                return m_cpVM.ReadMonitorActive;
            }
            set 
            {
                m_cpVM.ReadMonitorActive = value;
                // The monitor follows the stored flag here. OnPauseMonitorCommand can still switch
                // it off without changing the stored flag.
                m_readMonitor.Active = value;
                m_cpVM.Serialize();
            }
        }

        public bool WriteMonitorActive 
        {
            get
            {
                return m_cpVM.WriteMonitorActive;
            }
            set 
            {
                m_cpVM.WriteMonitorActive = value;
                m_writeMonitor.Active = value;
                m_cpVM.Serialize();
            }
        }

        public void ChangeObdSettings()
        {
            m_obdTester.ChangeSettings();
        }

        public void ChangeSequencerSettings()
        {
            m_sequencerController.ChangeSettings();
        }

        public void StartSequence()
        {
            m_sequencerController.OnControlAction(SequencerController.eControlAction.START_SEQUENCE);
        }

        public void VehicleSimulatorOneShot()
        {
            m_vehicleObdSimulator.OneShot();
        }
	
        public void ChangeDecoderSettings()
        {
            m_dbcDecoder.ChangeSettings(ApplicationSignals);
        }

        public bool ObdTimerActive
        {
            get
            {
                // Reads the live state from the tester rather than from the VM, although the
                // setter writes both.
                return m_obdTester.IsTimerEnabled();
            }
            set
            {
                if (value) m_obdTester.StartTimer();
                else m_obdTester.StopTimer();

                m_cpVM.ObdTimerActive = value;
                m_cpVM.Serialize();
            }
        }

        public bool SequencerTimerActive
        {
            get
            {
                return m_cpVM.SequencerTimerActive;
            }
            set
            {
                if (value) m_sequencerController.StartTimer();
                else m_sequencerController.StopTimer();

                m_cpVM.SequencerTimerActive = value;
                m_cpVM.Serialize();
            }
        }

        public bool DecoderMonitorActive
        {
            get
            {
                return m_cpVM.DecoderMonitorActive;
            }
            set
            {
                m_cpVM.DecoderMonitorActive = value;
                m_cpVM.Serialize();
            }
        }

        public bool DecoderActive
        {
            get
            {
                return m_cpVM.DecoderActive;
            }
            set
            {
                m_cpVM.DecoderActive = value;
                m_cpVM.Serialize();
            }
        }

        public bool VehicleSimulatorActive
        {
            get
            {
                return m_cpVM.VehicleSimulatorActive;
            }
            set 
            {
                // Simulator and ramp are mutually exclusive. Setting this true clears
                // VehicleRampActive, whose setter gets false and so does not call back here. The
                // other property's change is raised because it may have changed.
                if (value) VehicleRampActive = false;
                m_cpVM.VehicleSimulatorActive = value;
                m_cpVM.Serialize();

                m_vehicleObdSimulator.Active = value;

                OnPropertyChanged("VehicleRampActive");
            }
        }

        private bool m_vehicleRampActive;

        public bool VehicleRampActive
        {
            get { return m_vehicleRampActive; }
            set
            {
                // Mirror of the exclusion in VehicleSimulatorActive. The ramp flag itself lives
                // only in this field, while Serialize is still called.
                if (value) VehicleSimulatorActive = false;
                m_vehicleRampActive = value;
                m_cpVM.Serialize();

                m_vehicleObdSimulator.RampActive = value;

                OnPropertyChanged("VehicleSimulatorActive");
            }
        }

        #endregion


        // Create the OnPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Constructor

        public bool HasVehicleSimulator
        {
            // Always true, so the simulator is always created and ShowVehicleSimulator always
            // returns Visible.
            get { return true; }
        }

        public Visibility ShowVehicleSimulator
        {
            get { return HasVehicleSimulator ? Visibility.Visible : Visibility.Collapsed; }
        }


        /// <summary>
        /// The order of steps matters. InitializeBitrate must run first because CanControl.Start
        /// parses selectedBitRate. The decoder must exist before BuildReadOutDisplay. Going on the
        /// bus is the last step, after every listener is registered.
        /// </summary>
        public ChannelProcessingCtrl(int channelId, string instanceName, TsMonitor viewMonitor,
            StackPanel digInstrumentPanel, 
            OnManagedCanMessageDecodedCb onManagedDecodeCb,
            ProcessCanMessageCb logToFileWriteCb)
		{
            InitializeBitrate();

			m_cpVM = ChannelProcessingVM.Create(instanceName);

            m_instanceName = instanceName;
            m_viewMonitor = viewMonitor;
            m_canChannelId = channelId;
            m_onManagedDecodeCb = onManagedDecodeCb;

            m_canIo = new CanIo(instanceName, channelId);

            m_canControl = new CanControl(instanceName, m_canIo);
            // Starts at the default 500k rate chosen in InitializeBitrate. The field is used
            // rather than the SelectedBitRate setter, which would call StopCan.
            m_canControl.Start((CanInfo.eBitrate)System.Enum.Parse(typeof(CanInfo.eBitrate), selectedBitRate.Value));
	
			m_readMonitor = new CanMonitor(viewMonitor, instanceName);
			m_writeMonitor = new CanMonitor (viewMonitor, instanceName);

			m_readMonitor.Active = m_cpVM.ReadMonitorActive;
			m_writeMonitor.Active = m_cpVM.WriteMonitorActive;

            m_canControl.AddCanReadMonitor(m_readMonitor.Monitor);
            m_canControl.AddCanWriteMonitor(m_writeMonitor.Monitor);

            // The logging task writes the messages to a file.
            m_canControl.AddCanReadMonitor(logToFileWriteCb);
            m_canControl.AddCanWriteMonitor(logToFileWriteCb);

            m_dbcDecoder = new MDbcDecoder(instanceName, OnCanMessageDecodedCb);
            m_dbcDecoder.Create();
            m_dbcDecoder.RegisterOnDecoderModification(OnDecoderSettingsChanged);
			m_canControl.AddCanReadMonitor(OnCanDecoderMessage);

            m_digRdOutController = new DigRdOutController(instanceName, digInstrumentPanel);
            BuildReadOutDisplay();

			m_obdTester = new OBDTester(instanceName, m_canControl, viewMonitor);
			// Timer period is set once here. Whether the timer runs comes from the persisted
			// ObdTimerActive flag.
			m_obdTester.SetTimer(50);
			if (m_cpVM.ObdTimerActive) m_obdTester.StartTimer();
            else m_obdTester.StopTimer();

			m_sequencerController = new SequencerController(instanceName, m_canControl);

			if (HasVehicleSimulator)
			{
				m_vehicleObdSimulator = new OBDVehicleSimulator(instanceName, m_canControl);
				m_vehicleObdSimulator.Active = m_cpVM.VehicleSimulatorActive;
				// The ramp always starts off, because its flag is not restored from the VM.
				m_vehicleRampActive = false;
			}

            CreateAppSignals();
    
            // The channel joins the bus only if the persisted flag says so.
            GoOnBus(m_cpVM.CanBusEnabled);
		}

        /// <summary>
        /// Builds the bit-rate choices from the eBitrate member names. Each name is split on '_',
        /// and its second part, minus the last character, is the number. For example, "500k" gives
        /// 500. SortedList.Add throws if two members give the same number, and a name without '_'
        /// makes parts[1] throw.
        /// </summary>
        private void InitializeBitrate()
        {
            var bRates = new Dictionary<string, string>();

            var sortedRates = new SortedList<int, string>();

            foreach (var value in System.Enum.GetValues(typeof(CanInfo.eBitrate)))
            {
                var enumName = System.Enum.GetName(typeof(CanInfo.eBitrate), value);
                var parts = enumName.Split('_');

                var rateText = parts[1];
                var rate = System.Convert.ToInt32(rateText.Substring(0, rateText.Length - 1));

                sortedRates.Add(rate, enumName);
            }

            // Add the M sorted values to the dictionary
            foreach (var str in sortedRates.Values.Where(i => i.Contains("M")))
            {
                var parts = str.Split('_');
                var key = parts[1];
                bRates.Add(key, str);
            }


            // Now add the k sorted values to the dictionary in descending order
            foreach (var id in sortedRates.Keys.OrderByDescending(i => i))
            {
                int index = sortedRates.IndexOfKey(id);
                if (sortedRates.Values[index].Contains("k"))
                {
                    var enumName = sortedRates.Values[index];
                    var parts = enumName.Split('_');
                    var key = parts[1];
                    bRates.Add(key, enumName);
                }
            }

            this.BitRates = bRates;
            // Single throws if no "500k" key exists. The field is set directly so the setter's
            // StopCan does not run before m_canControl exists.
            this.selectedBitRate = this.BitRates.Where(i => i.Key == "500k").Single();
        }

		public void ActivateSequencers()
		{
			// Writing the current true value back runs the setter again, which calls StartTimer
			// and Serialize. A false value does nothing.
			if (SequencerTimerActive) SequencerTimerActive = true;
		}

        protected void CreateAppSignals()
        {
            ApplicationSignals = new List<AppSignal>();
            // The ids 0, 1 and 10 are the application signal ids that the decoder settings can map
            // signals to.
            ApplicationSignals.Add(new AppSignal(0, "RPM", "RPM"));
            ApplicationSignals.Add(new AppSignal(1, "Speed", "km/h"));
            ApplicationSignals.Add(new AppSignal(10, "Dig. Readout", "-"));
        }

		/// <summary>
		/// Pausing overrides both monitors without touching the stored flags, so unpausing brings
		/// back each monitor's saved state.
		/// </summary>
		public void OnPauseMonitorCommand(bool paused)
		{
			m_readMonitor.Active = !paused && m_cpVM.ReadMonitorActive;
			m_writeMonitor.Active = !paused && m_cpVM.WriteMonitorActive;
		}

        /// <summary>
        /// Played-back messages go to the read monitor and the decoder directly, not through
        /// CanControl. The method always returns false.
        /// </summary>
        public bool OnCanPlaybackMessage(CanMessage cm)
        {
            m_readMonitor.Monitor(cm);
            OnCanDecoderMessage(cm);

            return false;
        }

        public bool OnCanDecoderMessage(CanMessage cm)
        {
            // The decoder is registered as a listener at all times, and this flag gates whether it
            // does any work. The method always returns false.
            if (!DecoderActive) return false;

            m_dbcDecoder.Decode(cm);

            return false;
        }

        /// <summary>
        /// Called by the decoder for each decoded value. The external callback is optional and is
        /// checked for null. The readout update always runs, while monitor printing depends on
        /// DecoderMonitorActive.
        /// </summary>
        private void OnCanMessageDecodedCb(int dataId, int appSignalId, float value, int time)
        {
            if (m_onManagedDecodeCb != null) m_onManagedDecodeCb(dataId, appSignalId, value, time);

            if (DecoderMonitorActive) MonitorDecodedMessage(dataId, appSignalId, value, time);
            DisplayDigitalReadout(dataId, appSignalId, value, time);
        }

		public void StopCan()
		{
            // The channel goes off the bus before the controller is stopped.
            m_canControl.GoOffBus();
            m_canControl.Stop();
		}

		public void ShutDown()
		{
			// Null checks let ShutDown run even if construction failed part way. StopCan itself
			// has no such check.
			if (m_obdTester != null) m_obdTester.Shutdown();
			if (m_sequencerController != null) m_sequencerController.Shutdown();
			StopCan();
		}

        protected void GoOnBus(bool go)
        {
            if (go) m_canControl.GoOnBus();
            else m_canControl.GoOffBus();
        }

        public void OnPlaybackActionCb(PlaybackController.ePlaybackAction action)
        {
            switch (action)
            {
                case PlaybackController.ePlaybackAction.START_PLAYBACK:
                    // Playback takes the channel off the bus. Stop restores the stored enable
                    // state, and other actions are ignored.
                    GoOnBus(false);
                    break;
                case PlaybackController.ePlaybackAction.STOP_PLAYBACK:
                    GoOnBus(m_cpVM.CanBusEnabled);
                    break;
            }
        }

        protected void MonitorDecodedMessage(int dataId, int appSignalId, float value, int time)
        {
            var data = m_digRdOutController.Model.ReadoutDataList[dataId];
            if (data != null)
            {
                // time is scaled by 0.001 before printing, so a time of 12345 shows as 12.345.
                var str = string.Format("V   {0,20} {1,10:0.000} {2,10}  {3,10:0.000} ms",
                    data.Name, value, data.Unit, time * (0.001));

                m_viewMonitor.PrintLine(str);
            }
            else
            {
                // this section should not be need, but put in as safe guard.
                var str = string.Format("V   {0}: {1,10:0.000} | {2,10:0.000}", appSignalId, value, time * (0.001));
                m_viewMonitor.PrintLine(str);
            }
        }

        protected void DisplayDigitalReadout(int dataId, int appSignalId, float value, int time)
        {
            const int TIME_SCALING = 100; // read out number resolution is 100 ms
            var data = m_digRdOutController.Model.ReadoutDataList[dataId];
            if (data != null)
            {
                var oldTimeMs = data.TimeMs;
                // Only strictly more than TIME_SCALING since the last stored time counts. With a
                // stored time of 1000, a value at 1100 is dropped and one at 1101 is shown. Values
                // in between are discarded, not averaged.
                if ((time - oldTimeMs) > TIME_SCALING)
                {
                    data.ReadoutValue = value;
                    data.TimeMs = time;
                }
            }
        }

        /// <summary>
        /// Registered with the decoder in the constructor, so each settings change rebuilds the
        /// readouts from the new signal list.
        /// </summary>
        protected void OnDecoderSettingsChanged()
        {
            BuildReadOutDisplay();
        }

        protected void BuildReadOutDisplay()
        {
            // The model is cleared and refilled with one entry per decoder signal, keyed by
            // DataId, which is the key the decoded callbacks index with. Setup then runs on the
            // new contents.
            m_digRdOutController.Model.Clear();
            foreach (var sig in m_dbcDecoder.Signals)
            {
                var readOutData = new ReadOutData(sig.Name, sig.Minimum, sig.Maximum, sig.Unit);
                m_digRdOutController.Model.Add(sig.DataId, readOutData);
            }

            m_digRdOutController.Setup();
        }
        #endregion
	}
}
