using System;

/// <summary>
/// There are dialog overloads for text and for arbitrary content, and message overloads with a
/// close action. Only the string-text ShowMessage overload takes an isTextSelectable flag.
/// ShutdownApplication ends the application.
/// </summary>
internal interface IDialogService
{
   void ShutdownApplication();

   void ShowDialog(string title, string text, Action onConfirm, Action onCancel, string confirmText, string cancelText);

   void ShowDialog(string title, object content, Action onConfirm, Action onCancel, string confirmText, string cancelText);

   void ShowDialog(object content);

   void ShowMessage(string title, string text, Action onClose, string closeText, bool isTextSelectable);

   void ShowMessage(string title, object content, Action onClose, string closeText);
}
