/*
 * Event data reporting which backup, restore, delete, import or export operation ran and whether
 * it succeeded; both values are fixed at construction.
 */
using System;

namespace ZendeTia {
    public class BackupRestoreArgs : EventArgs {
        public enum BackupRestoreOperation { Backup, Restore, Delete, Import, Export }
        public BackupRestoreArgs(BackupRestoreOperation type, bool success) {
            Type = type;
            Success = success;
        }
        public readonly BackupRestoreOperation Type;
        public readonly bool Success;
    }
}
