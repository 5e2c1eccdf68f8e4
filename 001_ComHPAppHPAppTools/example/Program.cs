using System;
using Com.HP.App.HPAppTools;

namespace Com.HP.App.HPAppTools.Example
{
	/// <summary>
	/// Shows an OOVMessageBox with the title, message, buttons (Ok, OkCancel, YesNo) and optional
	/// image type given on the command line, and prints the DialogResult.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("usage: MessageBoxExample <title> <message> <Ok|OkCancel|YesNo> [None|Warning|Error|NotAllowed|Question|Information]");
				return 1;
			}

			OOVMessageBoxButtons buttons = (OOVMessageBoxButtons)Enum.Parse(typeof(OOVMessageBoxButtons), args[2], true);
			System.Windows.Forms.DialogResult result;
			if (args.Length > 3)
				result = OOVMessageBox.Show(args[0], args[1], buttons, (OOVMessageBoxImageType)Enum.Parse(typeof(OOVMessageBoxImageType), args[3], true));
			else
				result = OOVMessageBox.Show(args[0], args[1], buttons);

			Console.WriteLine(result);
			return 0;
		}
	}
}
