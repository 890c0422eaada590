/*
 * A modal save-or-cancel prompt shown before switching power profiles, with all its texts
 * translated through Multi_Language.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Power_Manager.Controls;

namespace Power_Manager.Controls {
	public partial class WPF_MessageBox : Window {

		bool SaveIf;

		public WPF_MessageBox() {
			InitializeComponent();

			ShowInTaskbar = false;
			Topmost = true;
			MessageName.Text = Multi_Language.Translate("Power Manager");
			Message.Text =
									 Multi_Language.Translate(
											 "Do you want to save the changes before switching to another power profile? The new settings will be applied to the system when you switch back to this power profile."
											);
			Savebtn.Content = Multi_Language.Translate("Save");
			Cancelbtn.Content = Multi_Language.Translate("Cancel");
		}

		public Boolean ShowWPFMessageBox() {
			// This resets the result so a reused window starts at cancel. ShowDialog blocks until
			// close, and only Save sets true, so Cancel or any other close returns false.
			SaveIf = false;
			this.ShowDialog();
			return SaveIf;
		}

		private void SavebtnClick(object sender, RoutedEventArgs e) {
			SaveIf = true;
			this.Close();
		}

		private void CancelbtnClick(object sender, RoutedEventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Lets the user move the window by dragging it with the left mouse button.
		/// </summary>
		private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
			this.DragMove();
		}

	}
}
