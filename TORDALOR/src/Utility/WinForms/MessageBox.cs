namespace TORDALOR.Utility.WinForms
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.Windows.Forms;
	
	/// <summary>
	/// Утилитарный класс показа окон сообщений.
	/// </summary>
	public static class MessageBox
	{
		/// <summary>
		/// Отображает информационное окно сообщения.
		/// </summary>
		/// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
		/// <param name="msg">Сообщение, которое должно отображаться.</param>
		public static void Info(IWin32Window owner, string msg)
		{
			// Every box here uses Application.ProductName as its caption.
			System.Windows.Forms.MessageBox.Show(
				owner,
				msg,
				Application.ProductName,
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);
		}

		/// <summary>
		/// Отображает информационное окно сообщения.
		/// </summary>
		/// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
		/// <param name="msg">Сообщение, которое должно отображаться.</param>
		public static void Exclamation(IWin32Window owner, string msg)
		{
			System.Windows.Forms.MessageBox.Show(
				owner,
				msg,
				Application.ProductName,
				MessageBoxButtons.OK,
				MessageBoxIcon.Exclamation);
		}

        /// <summary>
        /// Отображает окно сообщения с кнопками ОК и Отмена.
        /// </summary>
        /// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
        /// <param name="msg">Сообщение, которое должно отображаться.</param>
        /// <returns>true если пользователь нажал Ок, иначе - false</returns>
		public static bool OkCancel(IWin32Window owner, string msg)
		{
			// show the dialog
			DialogResult result = System.Windows.Forms.MessageBox.Show(
				owner,
				msg,
				Application.ProductName,
				MessageBoxButtons.OKCancel,
				MessageBoxIcon.Question);

			// Closing the box any way other than OK, such as with Escape, yields false.
			return DialogResult.OK == result;
		}

        /// <summary>
        /// Отображает окно сообщения с кнопками Да и Нет.
        /// </summary>
        /// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
        /// <param name="msg">Сообщение, которое должно отображаться.</param>
        /// <returns>true если пользователь нажал Да, иначе - false</returns>
		public static bool YesNo(IWin32Window owner, string msg)
		{
			// Yes is the preselected button.
			return YesNo(owner, msg, false);
		}

        /// <summary>
        /// Отображает окно сообщения с кнопками Да и Нет.
        /// </summary>
        /// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
        /// <param name="msg">Сообщение, которое должно отображаться.</param>
        /// <param name="noIsDefault">Должна ли кнопка Нет быть выделенной по умолчанию.</param>
        /// <returns>true если пользователь нажал Да, иначе - false</returns>
		public static bool YesNo(IWin32Window owner, string msg, bool noIsDefault)
		{
			// show the dialog
			DialogResult result = System.Windows.Forms.MessageBox.Show(
				owner,
				msg,
				Application.ProductName,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question,
				noIsDefault
					? MessageBoxDefaultButton.Button2
					: MessageBoxDefaultButton.Button1);
			// With noIsDefault, Button2, the No button, is preselected so Enter declines. Any
			// result but Yes returns false.
			return DialogResult.Yes == result;
		}

        /// <summary>
        /// Отображает окно сообщения об ошибке.
        /// </summary>
        /// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
        /// <param name="msg">Сообщение об ошибке.</param>
		public static void Error(IWin32Window owner, string msg)
		{
			System.Windows.Forms.MessageBox.Show(
				owner,
				msg,
				Application.ProductName,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}

        /// <summary>
        /// Отображает окно сообщения об ошибке.
        /// </summary>
        /// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
        /// <param name="ex">Экземпляр класса, представляющего ошибку, произошедшую во время выполнения приложения.</param>
		public static void Error(IWin32Window owner, Exception ex)
		{
			// A null exception shows an empty message box instead of throwing.
			Error(owner, ex == null ? string.Empty : ex.Message);
		}

        /// <summary>
        /// Отображает окно сообщения об ошибке.
        /// </summary>
        /// <param name="owner">Дескриптор окна которое владеет показываемым окном.</param>
        /// <param name="prompt">Предварительное сообщение об ошибке.</param>
        /// <param name="errors">Собственно сообщения об ошибке.</param>
		public static void Error(IWin32Window owner, string prompt, List<string> errors)
		{
			// Builds the prompt, a line break, then the errors numbered from 1. For prompt "Save
			// failed" and errors "A", "B", the text is "Save failed", "1. A", "2. B" on separate
			// lines. The errors list must not be null, and an empty list shows the prompt alone.
			StringBuilder sb = new StringBuilder(prompt);
			sb.AppendLine();
			int index = 0;
			foreach (string error in errors)
			{
				// Pre-increment makes the numbering start at 1, not 0.
				sb.AppendLine(string.Format("{0}. {1}", ++index, error));
			}
			Error(owner, sb.ToString());
		}
	}
}
