/*
 * Shows a modal text window that runs an action once the window is displayed. It appends a start
 * line, then either a done line or the exception message. The second form shows an HTML string in
 * a browser control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Domino
{
	/// <summary>Окно сообщений: выполняет действие после показа и пишет его итог</summary>
	public class MessageForm : Form
	{
		private TextBox text = new TextBox();
		private Action action;

		private MessageForm(string caption, Action action)
		{
			this.action = action;
			Text = caption;
			Size = new Size(600, 300);
			text.Multiline = true;
			text.ReadOnly = true;
			text.ScrollBars = ScrollBars.Vertical;
			text.Dock = DockStyle.Fill;
			Controls.Add(text);
			// The action runs on Shown rather than in the constructor, so the window appears
			// first. It runs on the UI thread, so the window does not repaint until the action
			// ends.
			Shown += (s, e) => run();
		}

		private void run()
		{
			text.AppendText(Text + " ..." + Environment.NewLine);
			try
			{
				action();
				text.AppendText("Выполнено." + Environment.NewLine);
			}
			catch (Exception e)
			{
				text.AppendText("Ошибка : " + e.Message + Environment.NewLine);
			}
		}

		public static void Show(string caption, Action action)
		{
			// ShowDialog blocks until the user closes the window, and the using block then
			// disposes the form.
			using (MessageForm form = new MessageForm(caption, action))
				form.ShowDialog();
		}
	}

	/// <summary>Окно показа html</summary>
	public class WebForm : Form
	{
		public WebForm(string html)
		{
			Size = new Size(800, 600);
			WebBrowser browser = new WebBrowser();
			browser.Dock = DockStyle.Fill;
			Controls.Add(browser);
			browser.DocumentText = html;
		}
	}
}
