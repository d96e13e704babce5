/*
 * Bindable data for a message-box check box: its text, its checked state and an IsModified flag. A
 * change to any other property raises PropertyChanged and then sets IsModified to true, but only
 * while a listener is attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MsgBoxEx
{
	public class MsgBoxExCheckBoxData : INotifyPropertyChanged
	{
		private bool isModified;
		public bool IsModified
		{
			get { return isModified; }
			set
			{
				if (value != isModified)
				{
					isModified = value;
					NotifyPropertyChanged();
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				// The name test keeps the IsModified setter from re-entering this step, so setting
				// IsModified to false raises only its own event.
				if (propertyName != "IsModified") IsModified = true;
			}
		}

		private string checkBoxText;
		public string CheckBoxText
		{
			get { return checkBoxText; }
			set
			{
				if (value != checkBoxText)
				{
					checkBoxText = value;
					NotifyPropertyChanged();
				}
			}
		}

		private bool checkBoxIsChecked;
		public bool CheckBoxIsChecked
		{
			get { return checkBoxIsChecked; }
			set
			{
				if (value != checkBoxIsChecked)
				{
					checkBoxIsChecked = value;
					NotifyPropertyChanged();
				}
			}
		}
	}

}
