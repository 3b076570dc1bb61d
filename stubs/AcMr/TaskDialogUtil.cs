// Stand-in for AcMr's task dialogs and its messages (Autodesk.AutoCAD.MacroRecorder): WPF message boxes.
using System.Windows;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public static class LocalResources
    {
        public const string ERROR_FILE_READONLY = "The file {0} is read-only.";
        public const string ERROR_FILE_OSRESERVED = "{0} is a name that the operating system reserves.";
    }

    public class TaskDialogUtil
    {
        private const string Caption = "Action Recorder";

        public enum NameAlreadyExistsChoice
        {
            Replace = 0,
            Cancel = 1,
        }

        public enum ConfirmDeletionOfActionMacroChoice
        {
            DeleteConfirmation = 0,
            CancelConfirmation = 1,
        }

        // While WPF lays out, no dialog shows: each answers as if cancelled.
        public bool DuringWPFLayoutUpdating { get; set; }

        public void InvalidName(bool modal, Window owner, MacroNameStatus status)
        {
            Show(owner, status == MacroNameStatus.TooLong
                ? "An action macro name can have at most 31 characters."
                : "An action macro name can hold only letters, digits, - and _.", MessageBoxButton.OK);
        }

        public void FileNameAlreadyExists(bool modal, Window owner, string fileName, string fullName)
        {
            Show(owner, string.Format("The file {0} already exists:\n{1}", fileName, fullName), MessageBoxButton.OK);
        }

        public NameAlreadyExistsChoice NameAlreadyExists(bool modal, Window owner, string name)
        {
            return Show(owner, string.Format("An action macro named {0} already exists. Replace it?", name), MessageBoxButton.OKCancel) == MessageBoxResult.OK
                ? NameAlreadyExistsChoice.Replace : NameAlreadyExistsChoice.Cancel;
        }

        public void Error(bool modal, Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK);
        }

        public void ConflictWithCommandName(bool modal, Window owner)
        {
            Show(owner, "A command already has this name.", MessageBoxButton.OK);
        }

        public ConfirmDeletionOfActionMacroChoice ConfirmDeletionOfActionMacro(bool modal, string name, Window owner)
        {
            return Confirm(owner, string.Format("Delete the action macro {0}?", name));
        }

        public ConfirmDeletionOfActionMacroChoice ConfirmMultipleDeletion(bool modal, Window owner)
        {
            return Confirm(owner, "Delete the selected action macros?");
        }

        private ConfirmDeletionOfActionMacroChoice Confirm(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.OKCancel) == MessageBoxResult.OK
                ? ConfirmDeletionOfActionMacroChoice.DeleteConfirmation : ConfirmDeletionOfActionMacroChoice.CancelConfirmation;
        }

        private MessageBoxResult Show(Window owner, string message, MessageBoxButton buttons)
        {
            if (DuringWPFLayoutUpdating)
                return MessageBoxResult.Cancel;
            return owner != null
                ? MessageBox.Show(owner, message, Caption, buttons)
                : MessageBox.Show(message, Caption, buttons);
        }
    }
}
