/*
 * Creates a new, empty disk image file from the dialog's inputs. The chosen format sets the block
 * count and extension, a DskFile of that size gets a header with the volume name, and SaveFile
 * writes it under Path. On success the full path goes to Result and DialogResult is set to true.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace AdamDsk
{
	/// <summary>
	/// Interaction logic for NewImageDialog.xaml
	/// </summary>
	public partial class NewImageDialog : Window
	{
		public NewImageDialog()
		{
			this.InitializeComponent();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		
		public string Path {get;set;}
		
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if(!string.IsNullOrEmpty(this.txtName.Text)) {
				int blocks = 160;
				string ext = ".dsk";
				// Custom sizes are capped at 65536 blocks and keep the .dsk extension; any checked
				// preset below overrides them.
				if(this.radCustom.IsChecked == true) {
					// Two blocks (boot and directory) are the least an image holds.
					if(!int.TryParse(this.txtInput.Text, out blocks) || blocks < 2) {
						MessageBox.Show(this,"You must supply a number of blocks of 2 or more.","Error",MessageBoxButton.OK,MessageBoxImage.Exclamation);
						return;
					}
					blocks = Math.Min(blocks,65536);
				}
				
				if(this.radDDP.IsChecked == true)
				{
					blocks = 256;
					ext = ".ddp";
				}
				if(this.radDSK.IsChecked == true)
				{
					blocks = 160;
					ext = ".dsk";
				}
				if(this.radDS1.IsChecked == true)
				{
					blocks = 320;
					ext = ".ds1";
				}
				if(this.radDS2.IsChecked == true)
				{
					blocks = 720;
					ext = ".ds2";
				}
				if(this.radDS3.IsChecked == true)
				{
					blocks = 1440;
					ext = ".ds3";
				}
				
				DskFile file = new DskFile((uint)(blocks*1024));
				// The volume name is cut to 11 characters, so with 0x03 it fills the 12-byte
				// field.
				file.Directory.Header = new DirectoryHeader(this.txtName.Text.Substring(0,Math.Min(this.txtName.Text.Length,11)) + '\x03', blocks);
				string actualPath = System.IO.Path.Combine(this.Path,this.txtName.Text + ext);
				// An existing file of the same name is deleted and replaced.
				if(File.Exists(actualPath)) new FileInfo(actualPath).Delete();
				FileStream targetFile = File.OpenWrite(actualPath);
				file.SaveFile(targetFile);
				targetFile.Close();
				this.Result = actualPath;
				this.DialogResult = true;
				this.Close();
			} else {
				MessageBox.Show(this,"You must supply a name before continuing.","Error",MessageBoxButton.OK,MessageBoxImage.Exclamation);
			}
		}
		
		public string Result {get;private set;}
	}
}
