/*
 * Code-behind for a collapsible panel that forwards its button clicks to a ChannelProcessingCtrl,
 * which also serves as the DataContext for its bindings. Bind must be called before any click, or
 * the handlers dereference a null controller.
 */
using System.Windows;
using System.Windows.Controls;

namespace CanSnoop.CanChannel
{
	public partial class ProcessActivationUC : UserControl
	{
        private ChannelProcessingCtrl m_cpctrl;

        public bool IsExpanded
        {
            // Passes straight through to the XAML expander, so callers can open or close it.
            get { return ChannelExpander.IsExpanded; } 
            set { ChannelExpander.IsExpanded = value; } 
        }

		public ProcessActivationUC()
		{
			this.InitializeComponent();
		}

		public void Bind(ChannelProcessingCtrl cpctrl)
		{
			this.DataContext = cpctrl;
			m_cpctrl = cpctrl;
		}
		
		private void OBDSettings_Click(object sender, RoutedEventArgs e)
		{
			m_cpctrl.ChangeObdSettings();
		}

        private void DecoderSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_cpctrl.ChangeDecoderSettings();
        }

        private void SequencerSettings_Click(object sender, RoutedEventArgs e)
        {
            m_cpctrl.ChangeSequencerSettings();
        }

        private void StartSettings_Click(object sender, RoutedEventArgs e)
        {
            m_cpctrl.StartSequence();
        }

        private void VehicleSimulatorOneShot_Click(object sender, RoutedEventArgs e)
        {
            m_cpctrl.VehicleSimulatorOneShot();
        }
	}
}
