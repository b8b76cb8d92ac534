/*
 * Wraps MessageBox.Show so each helper shows a modal box with only an OK button and an icon for
 * its kind: information, error or warning. Exception and problem texts and titles go through
 * resource format strings.
 */
using System;
using System.Windows.Forms;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
	public static class MsgHelper
	{
		public static void ShowInfoMesssage(string msg, string title)
		{
			MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// An extension method on Exception. The exception's ToString text fills the ExceptionValue
		/// format, and its Message follows on a new line.
		/// </summary>
		public static void ShowExceptionMessage(this Exception exception, string title)
		{
			MessageBox.Show(string.Format(Resources.ExceptionValue, exception) + Environment.NewLine + exception.Message,
				string.Format(Resources.ExceptionTitle, title), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowProblemMesssage(string problem, string title, string moreInfo)
		{
			MessageBox.Show(problem + Environment.NewLine + moreInfo, string.Format(Resources.ProblemTitle, title), MessageBoxButtons.OK,
				MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Unlike the three-argument overload, the problem goes into the ProblemValue format and no
		/// extra line is added.
		/// </summary>
		public static void ShowProblemMesssage(string problem, string title)
		{
			MessageBox.Show(string.Format(Resources.ProblemValue, problem) + Environment.NewLine, string.Format(Resources.ProblemTitle, title), MessageBoxButtons.OK,
				MessageBoxIcon.Warning);
		}

		public static void ShowErrorMesssage(string problem, string title)
		{
			MessageBox.Show(problem + Environment.NewLine, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
