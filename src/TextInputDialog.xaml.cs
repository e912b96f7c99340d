/*
 * Asks the user for one line of text. Caption and Message set the labels before showing, and Value
 * reads the entry afterwards. OK and Cancel set DialogResult to true or false and close the
 * window.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace AdamDsk
{
	/// <summary>
	/// Interaction logic for TextInputDialog.xaml
	/// </summary>
	public partial class TextInputDialog : Window
	{
		public string Caption {
			set {this.lblCaption.Text = value;}
		}
		
		public string Message {
			set {this.lblMessage.Text = value;}
		}
		
		public string Value {
			get {return this.txtInput.Text;}
		}

		public TextInputDialog()
		{
			this.InitializeComponent();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}
	}
}
